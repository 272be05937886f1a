/*
 * Exercises the language engine returned by ParsedLanguage() on editors built with
 * EditorTests.Open: reference search, rename, completion names, hover nodes, diagnostic
 * navigation, quick fixes, formatting, parameter info and member-list modes. Expected offsets are
 * found in the source with At, so each check is tied to a marker in the text rather than a literal
 * number. Tests that depend on semantic diagnostics wait for Program.ParseAsync before asking, and
 * the editor caret decides where the "next" searches start.
 */
using System.IO;
using System.Linq;
using System.Threading;
using ActiproSoftware.SyntaxEditor;
using LINQPad;
using LINQPad.LanguageServices;
using Xunit;

public class EngineTests
{
	/// <summary>
	/// count is declared once and used twice on "count = count + 1", which gives three references.
	/// </summary>
	const string Counter = "Module M\n    Sub Main()\n        Dim count As Integer = 1\n        count = count + 1\n    End Sub\nEnd Module\n";

	/// <summary>
	/// Returns the first index of marker plus skip; a missing marker gives skip - 1. For example At
	/// (text, "New Box", 4) skips the four characters of "New " and points at Box.
	/// </summary>
	static int At (string text, string marker, int skip = 0) => text.IndexOf (marker) + skip;

	[Fact]
	public void ReferencesListDeclarationFirstThenUses ()
	{
		var services = EditorTests.Open (Counter);
		var engine = services.ParsedLanguage();
		// Searching from the assignment target still puts the declaration first, followed by the
		// two uses.
		var ranges = engine.FindReferenceRanges (At (Counter, "count =")).ToArray();
		Assert.Equal (At (Counter, "count As"), ranges[0].StartOffset);
		Assert.Equal (3, ranges.Select (r => r.StartOffset).Distinct().Count());
		Assert.Equal ("count", engine.GetTokenTextAt (At (Counter, "count + 1")));
		// Stepping one occurrence forward from the assignment target reaches the right-hand
		// operand.
		Assert.Equal (At (Counter, "count + 1"), engine.FindNextOccurrence (At (Counter, "count ="), 1).Value.StartOffset);
		// At (Counter, "1\n") is the literal in the declaration, which is not a symbol and has no
		// references.
		Assert.Empty (engine.FindReferenceRanges (At (Counter, "1\n")));
	}

	[Fact]
	public void RenameEditsDeclarationAndEveryUse ()
	{
		var engine = EditorTests.Open (Counter).ParsedLanguage();
		var changes = engine.CreateRenameChanges (At (Counter, "count As"), "total").ToArray();
		Assert.All (changes, c => Assert.Equal ("total", c.NewText));
		// Each change may repeat a span, so starts are made distinct and sorted before comparing
		// with the declaration and both uses.
		Assert.Equal (new[] { At (Counter, "count As"), At (Counter, "count ="), At (Counter, "count +") }, changes.Select (c => c.Span.Start).Distinct().OrderBy (x => x));
		// Renaming a type keyword gives null rather than an empty set.
		Assert.Null (engine.CreateRenameChanges (At (Counter, "Integer"), "Long"));
	}

	[Fact]
	public void RenameOfClassRenamesItsConstructor ()
	{
		const string text = "Class Box\n    Sub New()\n    End Sub\nEnd Class\nModule M\n    Sub Main()\n        Dim b As New Box()\n    End Sub\nEnd Module\n";
		var engine = EditorTests.Open (text).ParsedLanguage();
		var starts = engine.CreateRenameChanges (At (text, "Box"), "Crate").Select (c => c.Span.Start).ToArray();
		Assert.Contains (At (text, "Box"), starts);
		// Renaming from the class name must also edit the Box that follows New in Main.
		Assert.Contains (At (text, "New Box", 4), starts);
	}

	[Fact]
	public void CompletionNamesAreDistinctNamesInScope ()
	{
		var engine = EditorTests.Open (Counter).ParsedLanguage();
		var names = engine.GetCompletionNames (At (Counter, "count = count"));
		Assert.Contains ("count", names);
		// Equal counts before and after Distinct mean no name is listed twice.
		Assert.Equal (names.Length, names.Distinct().Count());
	}

	[Fact]
	public void HoverOverLocalShowsItsType ()
	{
		var engine = EditorTests.Open (Counter).ParsedLanguage();
		var html = engine.CreateSymbolNode (At (Counter, "count +")).ToHtml();
		Assert.Contains ("Integer", html);
		Assert.Contains ("count", html);
		// An offset before the text gives null instead of a node.
		Assert.Null (engine.CreateSymbolNode (-1));
	}

	[Fact]
	public void HoverOverMethodShowsTypeNameParametersAndReturn ()
	{
		const string text = "Module M\n    Function Add(a As Integer, Optional b As Integer = 2) As Integer\n        Return a + b\n    End Function\n    Sub Main()\n        Add(1)\n    End Sub\nEnd Module\n";
		var html = EditorTests.Open (text).ParsedLanguage().CreateSymbolNode (At (text, "Add(1)")).ToHtml();
		// Tags are stripped so the checks see the signature text alone, whatever markup wraps each
		// part.
		var plain = System.Text.RegularExpressions.Regex.Replace (html, "<[^>]+>", "");
		Assert.Contains ("Add", plain);
		Assert.Contains ("(a As Integer", plain);
		Assert.Contains ("b As Integer", plain);
		// The return type must close the signature, after both parameters.
		Assert.EndsWith (") As Integer", plain);
	}

	[Fact]
	public void NextDiagnosticOffsetIsFirstErrorAfterCaret ()
	{
		const string text = "Module M\n    Sub Main()\n        Dim x As Integer = y\n        Dim z As Integer = w\n    End Sub\nEnd Module\n";
		var services = EditorTests.Open (text);
		services.Editor.Caret.Offset = 0;
		var engine = services.ParsedLanguage();
		// With the caret at 0, the first error is the undeclared y; .Result blocks until the task
		// finishes.
		Assert.Equal (At (text, "y\n"), engine.GetNextDiagnosticOffsetAsync (CancellationToken.None).Result);
		services.Editor.Caret.Offset = At (text, "w\n");
		// With the caret on w, the last error, nothing is found after it.
		Assert.Null (engine.GetNextDiagnosticOffsetAsync (CancellationToken.None).Result);
	}

	[Fact]
	public void NextFixableDiagnosticIsUnknownTypeAfterCaret ()
	{
		const string text = "Module M\n    Sub Main()\n        Dim x As Integer = 1\n        Dim sb As StringBuilder = Nothing\n    End Sub\nEnd Module\n";
		var services = EditorTests.Open (text);
		var engine = services.ParsedLanguage();
		services.Program.ParseAsync (CancellationToken.None).Wait();
		services.Editor.Caret.Offset = 0;
		// The first declaration is valid, so the first fixable diagnostic is the unknown
		// StringBuilder type.
		Assert.Equal (At (text, "StringBuilder"), engine.GetNextFixableDiagnosticOffsetAsync (CancellationToken.None).Result);
		services.Editor.Caret.Offset = At (text, "Nothing");
		// From the caret at Nothing, past StringBuilder, no fixable diagnostic remains.
		Assert.Null (engine.GetNextFixableDiagnosticOffsetAsync (CancellationToken.None).Result);
	}

	[Fact]
	public void QuickFixForUnknownTypeImportsNamespace ()
	{
		const string text = "Module M\n    Sub Main()\n        Dim sb As StringBuilder = Nothing\n    End Sub\nEnd Module\n";
		var services = EditorTests.Open (text);
		var engine = services.ParsedLanguage();
		services.Program.ParseAsync (CancellationToken.None).Wait();
		// The offset is three characters inside the StringBuilder token.
		var suggestions = engine.GetCodeChangeSuggestions (At (text, "StringBuilder", 3), false, CancellationToken.None).Result;
		Assert.NotNull (suggestions);
		var fix = suggestions.Suggestions.First (s => s.Text.Contains ("System.Text"));
		var action = fix.Action();
		// Either form of import is accepted: a text replacement that writes the namespace or an
		// entry in NamespacesToAdd.
		Assert.True (action.TextReplacements.Any (r => r.Item3.Contains ("System.Text")) || action.NamespacesToAdd.Contains ("System.Text"));
		// On the Module keyword no suggestions apply, so the result is null.
		Assert.Null (engine.GetCodeChangeSuggestions (At (text, "Module"), false, CancellationToken.None).Result);
	}

	[Fact]
	public void FormatChangesApplyAtEditorOffsets ()
	{
		const string text = "Module M\n    Sub Main()\nDim   a   =   1\n    End Sub\nEnd Module\n";
		var services = EditorTests.Open (text);
		var document = services.Editor.Document;
		// Changes are applied from the last start backwards, so replacing text cannot shift the
		// offsets of changes still to come.
		foreach (var change in services.ParsedLanguage().FormatTextChanges (At (text, "a "), 0).OrderByDescending (c => c.Span.Start).ToArray())
			document.ReplaceText (DocumentModificationType.Custom, new TextRange (change.Span.Start, change.Span.End), change.NewText);
		// The misaligned line must end up with eight spaces of indentation and single spaces
		// between tokens.
		Assert.Equal ("        Dim a = 1", document.Lines[2].Text);
	}

	[Fact]
	public void ParameterInfoShowsSignature ()
	{
		var services = EditorTests.Open ("Module M\n    Sub Main()\n        System.Math.Max(1, |)\n    End Sub\nEnd Module\n");
		var engine = services.ParsedLanguage();
		Assert.True (engine.ShowParams());
		Assert.Contains ("Max", services.Editor.IntelliPrompt.ParameterInfo.Text);
		services.Editor.Document.Text += "\n\n";
		services.Editor.Caret.Offset = services.Editor.Document.Length;
		// Moving the caret two lines below the code, outside any call, makes ShowParams report
		// false.
		Assert.False (engine.ShowParams());
	}

	[Fact]
	public void TablesListStartsWithStatusNote ()
	{
		var services = EditorTests.Open ("Module M\n    Sub Main()\n        |\n    End Sub\nEnd Module\n");
		var items = services.ParsedLanguage().GetMemberList (MemberListMode.Tables);
		Assert.Equal ("7856", items[0].Text);
	}

	[Fact]
	public void OverrideCompletionInsertsMemberStub ()
	{
		var services = EditorTests.Open ("Class C\n    Overrides |\nEnd Class\n");
		var items = services.ParsedLanguage().GetMemberList (MemberListMode.CtrlSpace);
		var toString = items.First (i => i.Text.StartsWith ("ToString"));
		// Running the item's action writes an override stub for ToString into the document.
		toString.CustomAction (services.Editor);
		Assert.Contains ("Function ToString() As String", services.Editor.Document.Text);
	}
}
