/*
 * Tests VBProgram parsing, emitting and semantic highlighting, and the parts around it: the
 * documentation cache, documentation lookup beside a referenced library, CustomDocument change
 * suppression, the Log event and NullProgram. The Program helper builds a ProgramInput with
 * framework references, and its editorStartLine shifts reported line numbers so they count from
 * the editor's first line. Tests that need a documentation file write it into a fresh folder under
 * the temp path.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ActiproSoftware.SyntaxEditor;
using Documentation.Caching;
using LINQPad;
using LINQPad.LanguageServices;
using Xunit;

public class PartsTests
{
	/// <summary>
	/// Each program gets a new GUID-named .dll path, so no two programs share an output file.
	/// </summary>
	static VBProgram Program (string source, int editorStartLine = 0, bool xmlDoc = false, string folder = null, VBProgram parent = null) =>
		new VBProgram (new ProgramInput (source, Path.Combine (folder ?? Path.GetTempPath(), "Q" + Guid.NewGuid().ToString ("N") + ".dll"), MemberListing.VBEditorServices.FrameworkReferences,
			false, false, false, false, xmlDoc, new[] { 0 }, editorStartLine, 0, DataContextStatus.None), parent);

	[Fact]
	public void ParseGivesErrorsOnEditorLines ()
	{
		var diagnostics = Program ("Module M\n\n    Sub Main()\n        Dim x As Integer = y\n    End Sub\nEnd Module\n", editorStartLine: 2).ParseAsync (CancellationToken.None).Result;
		var error = diagnostics.Single (d => d.Id == "BC30451");
		Assert.Equal (1, error.Line);
		Assert.False (error.IsWarning);
		Assert.Equal ("BC30451", error.Id);
	}

	[Fact]
	public void ChildProgramReparsesParentTreeIncrementally ()
	{
		var parent = Program ("Module M\nEnd Module\n");
		// The parent is parsed before the child is built on it.
		parent.ParseAsync (CancellationToken.None).Wait();
		var child = Program ("Module M\n    Sub Main()\n    End Sub\nEnd Module\n", parent: parent);
		Assert.DoesNotContain (child.ParseAsync (CancellationToken.None).Result, d => d.Id == "BC30002");
		// The child's tree must show the child's source, not the parent's.
		Assert.Contains ("Sub Main", child.GetSyntaxTree (CancellationToken.None).Result.ToString());
	}

	[Fact]
	public void EmitReportsDiagnosticsOnEditorLines ()
	{
		var program = Program ("Module M\n\n    Sub Main()\n        Dim x As Integer = y\n    End Sub\nEnd Module\n", editorStartLine: 2);
		// Emitting to the input's own assembly path reports errors with the same line shift as
		// parsing.
		var error = program.EmitAsync (program.Input.AssemblyPath, CancellationToken.None).Result.Single (d => d.Id == "BC30451");
		Assert.Equal (1, error.Line);
	}

	[Fact]
	public void SemanticHighlightsMarkTypeNames ()
	{
		var highlights = Program ("Class Box\nEnd Class\nModule M\n    Dim b As Box\nEnd Module\n").GetSemanticHighlights (CancellationToken.None).Result;
		Assert.Equal (new[] { 0, 2, 3 }, highlights.Where (h => h.Kind == SemanticHighlightKind.TypeName).Select (h => h.Line));
		// Even an empty program lists keywords.
		Assert.Contains ("Dim", Program ("").GetKeywords());
	}

	[Fact]
	public void DocumentationCacheFollowsChainAndReindexesChangedFile ()
	{
		string folder = Path.Combine (Path.GetTempPath(), Guid.NewGuid().ToString ("N"));
		Directory.CreateDirectory (folder);
		string first = Path.Combine (folder, "a.xml"), second = Path.Combine (folder, "b.xml");
		File.WriteAllText (first, "<doc>\n<members>\n<member name=\"T:A\"><summary>first</summary></member>\n</members>\n</doc>");
		// The double space before name checks that the member is still found.
		File.WriteAllText (second, "<doc>\n<members>\n<member  name=\"T:B\"><summary>second</summary></member>\n</members>\n</doc>");
		var provider = CachedDocumentationProvider.GetOrCreate (new[] { first, second });
		// A second request whose path list begins with the same file returns the same provider
		// instance.
		Assert.Same (provider, CachedDocumentationProvider.GetOrCreate (new[] { first }));
		Assert.Contains ("first", provider.Lookup ("T:A"));
		Assert.Contains ("second", provider.Lookup ("T:B"));
		// An unknown member gives an empty string, not null.
		Assert.Equal ("", provider.Lookup ("T:C"));
		// The rewritten file ends partway through a member tag, yet the complete member before it
		// must still be indexed.
		File.WriteAllText (first, "<doc>\n<members>\n<member name=\"T:C\"><summary>changed</summary></member>\n<member name=\"T:Truncated");
		// The write time is moved a minute ahead so it differs from the first write even if both
		// fall within the same clock tick.
		File.SetLastWriteTimeUtc (first, DateTime.UtcNow.AddMinutes (1));
		Assert.Contains ("changed", provider.Lookup ("T:C"));
	}

	[Fact]
	public void DocumentationComesFromXmlBesideReference ()
	{
		string folder = Path.Combine (Path.GetTempPath(), Guid.NewGuid().ToString ("N"));
		Directory.CreateDirectory (folder);
		string libraryPath = Path.Combine (folder, "Tool.dll");
		// Compiles a small library into the folder with Roslyn so it has a real reference to
		// document.
		using (var stream = File.Create (libraryPath))
			Microsoft.CodeAnalysis.VisualBasic.VisualBasicCompilation.Create ("Tool",
			new[] { Microsoft.CodeAnalysis.VisualBasic.VisualBasicSyntaxTree.ParseText ("Public Class Tool\n    Public Shared Function Run(count As Integer) As Integer\n        Return count\n    End Function\nEnd Class\n") },
			MemberListing.VBEditorServices.FrameworkReferences.Select (r => Microsoft.CodeAnalysis.MetadataReference.CreateFromFile (r)),
			new Microsoft.CodeAnalysis.VisualBasic.VisualBasicCompilationOptions (Microsoft.CodeAnalysis.OutputKind.DynamicallyLinkedLibrary)).Emit (stream);
		// The XML file shares the library's name with an .xml extension and uses the standard
		// documentation IDs.
		File.WriteAllText (Path.ChangeExtension (libraryPath, ".xml"),
			"<doc>\n<members>\n<member name=\"M:Tool.Run(System.Int32)\"><summary>Runs the tool.</summary><param name=\"count\">How often.</param></member>\n</members>\n</doc>");
		var refs = MemberListing.VBEditorServices.FrameworkReferences.Concat (new[] { libraryPath }).ToArray();
		var program = new VBProgram (new ProgramInput ("Module M\nEnd Module\n", Path.Combine (folder, "q.dll"), refs, false, false, false, false, false, new[] { 0 }, 0, 0, DataContextStatus.None));
		program.ParseAsync (CancellationToken.None).Wait();
		var run = program.RawParseData.Compilation.GetTypeByMetadataName ("Tool").GetMembers ("Run").Single();
		// Documentation for Run must be read from the XML beside Tool.dll.
		var documentation = LinqPadSymbols.SymbolNameHelper.GetDocumentation (run, null, false, CancellationToken.None);
		Assert.Equal ("Runs the tool.", documentation.Summary());
		Assert.Equal ("How often.", documentation.GetParameter ("count"));
	}

	[Fact]
	public void SuppressedDocumentRaisesLatestChangeOnceWhenResumed ()
	{
		var document = new CustomDocument();
		int raised = 0;
		document.TextChanged += (s, e) => raised++;
		document.SuppressChanges = true;
		document.Text = "a";
		document.Text = "ab";
		Assert.Equal (0, raised);
		document.SuppressChanges = false;
		// Two changes made while suppressed raise no events; resuming raises exactly one.
		Assert.Equal (1, raised);
	}

	[Fact]
	public void LogReachesSubscribersAndSwallowsTheirFaults ()
	{
		string seen = null;
		Action<string> failing = s => throw new InvalidOperationException();
		Action<string> listening = s => seen = s;
		Log.StringWriter += listening;
		// The failing handler is added after the listener, and Write must still return without
		// throwing.
		Log.StringWriter += failing;
		Log.Write ("hello");
		// Both handlers are removed because the event is static and would otherwise stay
		// subscribed for other tests.
		Log.StringWriter -= failing;
		Log.StringWriter -= listening;
		Assert.Equal ("hello", seen);
	}

	[Fact]
	public void NullProgramAnswersWithItsNote ()
	{
		var program = new NullProgram (null);
		// Parsing and emitting each return exactly one diagnostic carrying the not-installed note.
		Assert.Equal ("This query language is not installed", Assert.Single (program.ParseAsync (CancellationToken.None).Result).Message);
		Assert.Equal ("This query language is not installed", Assert.Single (program.EmitAsync ("x", CancellationToken.None).Result).Message);
		Assert.Empty (program.GetKeywords());
	}
}
