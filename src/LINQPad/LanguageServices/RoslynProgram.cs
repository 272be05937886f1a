/*
 * Parses and compiles a user program with Roslyn, then reports its diagnostics, emits its assembly
 * and computes semantic highlights. Work is lazy and runs in two stages: parseTask builds the
 * syntax tree, and parseDataTask awaits that tree and builds the compilation and semantic model
 * from it. When a parent program has already parsed, its tree is reused with the new text. Roslyn
 * positions are shifted into editor lines by subtracting EditorStartLine. A static, locked cache
 * shares metadata references across every instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Emit;
using Microsoft.CodeAnalysis.Text;
using LINQPad.IO;
using LINQPad.Threading;

namespace LINQPad.LanguageServices
{
	#region RoslynProgram

	public abstract class RoslynProgram : UserProgram
	{
		public abstract string ImportKeyword { get; }
		protected internal abstract SyntaxTree CreateSyntaxTree (string source, bool partialProgram, CancellationToken cancelToken);
		protected abstract Compilation CreateCompilation (SyntaxTree tree, PortableExecutableReference[] refs);	
		protected abstract bool IsResolvedTypeToken (SemanticModel semanticModel, SyntaxToken token);
		protected abstract bool IsKeyword (SyntaxToken token);
		protected abstract bool IsContextualKeyword (SyntaxToken token);

		/// <summary>
		/// Holds the tree, compilation, semantic model and root that are built once per program and
		/// shared by diagnostics, emit and highlighting.
		/// </summary>
		public class RoslynParseData : InstanceTrackedObject
		{
			public readonly SyntaxTree			SyntaxTree;
			public readonly Compilation			Compilation;
			public readonly SemanticModel		SemanticModel;
			public readonly SyntaxNode			Root;
			
			public static async Task<RoslynParseData> Parse (RoslynProgram program, LazyTask<SyntaxTree> treeTask, CancellationToken cancelToken)
			{
				// Awaiting the lazy tree task starts the tree build if no caller has requested it
				// yet.
				var tree = await treeTask.GetValue (cancelToken).CAF();

				return await Task.Run (() => 
				{
					// The task may start after cancellation was requested, so this check runs
					// before the costly compilation.
					cancelToken.ThrowIfCancellationRequested();

					// Each reference path goes through the shared cache, so programs with the same
					// references share reference objects.
					var refs = program.Input.References.Select (GetMetadataReference).ToArray();

					Compilation comp = program.CreateCompilation (tree, refs);
					// Only BuildSyntaxTree reads the parent, and it has already finished because
					// the tree was awaited. Clearing the link lets the parent stop being reachable
					// from this program, and ToString then shows "(none)".
					program.ParentProgram = null;
					SemanticModel model;
					
					return new RoslynParseData (tree, comp, model = comp.GetSemanticModel (tree, false));
				}).CAF();
			}
			
			RoslynParseData (SyntaxTree tree, Compilation compilation, SemanticModel semanticModel)
			{ 
				// The root is fetched here once so highlighting can walk its tokens without
				// fetching it again.
				Root = tree.GetRoot();
				SyntaxTree = tree;
				Compilation = compilation;
				SemanticModel = semanticModel;
			}
		}

		protected RoslynProgram (ProgramInput input, RoslynProgram parent) : base (input)
		{
			ParentProgram = parent;
			// Nothing is parsed until something asks for the tree or the parse data.
			parseTask = new LazyTask<SyntaxTree> (StartSyntaxTreeTask);
			parseDataTask = new LazyTask<RoslynParseData> (StartParseDataTask);
		}

		internal RoslynProgram ParentProgram { get; private set; }
		readonly LazyTask<SyntaxTree>				parseTask;
		readonly LazyTask<RoslynParseData>			parseDataTask;
		
		protected Task<RoslynParseData> GetParseData (CancellationToken cancelToken)
		{
			return parseDataTask.GetValue (cancelToken);
		}

		public RoslynParseData RawParseData
		{
			// Returns null while parsing is incomplete rather than waiting, so it is meant for
			// callers that must not block.
			get { return !IsParseComplete ? null : parseDataTask.GetValue (CancellationToken.None).GetResult(); }
		}

		static string GetStringByKey (int key)
		{
			return ResourceStrings.StringTable.GetString (key);
		}
		
		#region Parse	
		/// <summary>
		/// Keys are compared case-insensitively. Each entry pairs file version info with a weak
		/// reference, so a reference is reused only while the file is unchanged and something else
		/// still holds it.
		/// </summary>
		static readonly Dictionary<string, Tuple<FileWithVersionInfo, WeakReference<PortableExecutableReference>>> metadataReferenceCache = new Dictionary<string, Tuple<FileWithVersionInfo, WeakReference<PortableExecutableReference>>> (StringComparer.OrdinalIgnoreCase);
		
		public static PortableExecutableReference GetMetadataReference (string path)
		{
			lock (metadataReferenceCache)
			{
				Tuple<FileWithVersionInfo, WeakReference<PortableExecutableReference>> tup;
				PortableExecutableReference metadata;
				
				// A hit needs all three: an entry exists, the file is unchanged, and the reference
				// has not been collected.
				if (metadataReferenceCache.TryGetValue (path, out tup) && tup.Item1.IsCurrent() && tup.Item2.TryGetTarget (out metadata))
				{
					return metadata;
				}

				// On any miss, a new reference with a documentation provider replaces the entry.
				// Entries are overwritten but never removed.
				metadataReferenceCache[path] = Tuple.Create (new FileWithVersionInfo (path), new WeakReference<PortableExecutableReference> (metadata = MetadataReference.CreateFromFile (path, default (MetadataReferenceProperties), Documentation.Caching.CachedDocumentationProvider.GetForReferences (path))));
				return metadata;
			}
		}

		Task<SyntaxTree> StartSyntaxTreeTask (CancellationToken cancelToken)
		{
			return Task.Run (() => BuildSyntaxTree (cancelToken));
		}

		SyntaxTree BuildSyntaxTree (CancellationToken cancelToken)
		{
			// Reuses the parent's tree only if the parent has already produced it. WithChangedText
			// lets Roslyn reparse incrementally, and the file path is rebuilt from this program's
			// assembly path.
			if (ParentProgram != null && ParentProgram.parseTask.HasValue)
			{
				return ParentProgram.GetSyntaxTree (CancellationToken.None).GetResult()
					.WithChangedText (SourceText.From (Input.Source, Encoding.UTF8, SourceHashAlgorithm.Sha1))
					.WithFilePath (Path.ChangeExtension (Input.AssemblyPath, SourceFileExtension));
			}

			// Without a usable parent, the full source is parsed from scratch with partialProgram
			// set to false.
			return CreateSyntaxTree (Input.Source, false, cancelToken);
		}

		Task<RoslynParseData> StartParseDataTask (CancellationToken cancelToken)
		{
			return RoslynParseData.Parse (this, parseTask, cancelToken);
		}

		public override bool IsParseComplete
		{
			get { return parseDataTask.HasValue; }
		}
		
		public Task<SyntaxTree> GetSyntaxTree (CancellationToken cancelToken)
		{
			return parseTask.GetValue (cancelToken);
		}
		
		public Task<RoslynParseData> ParseWithoutDiagnostics (CancellationToken cancelToken)
		{
			return parseDataTask.GetValue (cancelToken);
		}
		
		public override async Task<SourceDiagnostic[]> ParseAsync (CancellationToken cancelToken)
		{
			RoslynParseData parseInfo = await parseDataTask.GetValue (cancelToken).CAF();
			
			return await Task.Run (() =>
			{
#pragma warning disable 618
				// Drops hidden and info diagnostics and keeps only warnings and errors.
				return parseInfo.Compilation.GetDiagnostics (cancelToken).Where (d => d.Severity >= DiagnosticSeverity.Warning).Select (MapDiagnostic).ToArray();
#pragma warning restore 618
			}).CAF();

		}

		SourceDiagnostic MapDiagnostic (Diagnostic d)
		{
			FileLinePositionSpan mappedSpan = d.Location.GetMappedLineSpan();
			var start = mappedSpan.StartLinePosition;
			var startPos = start.Character;

			// Messages are passed as delegates, so the text is formatted only when it is
			// requested.
			return new SourceDiagnostic (
				start.Line - Input.EditorStartLine, 
				startPos,
				d.Location.SourceSpan.Length,
				d.Severity == DiagnosticSeverity.Warning && !d.IsWarningAsError,
				d.Id,
				d.Id.In ("CS0126", "CS1622"),		// Unreachable return, yield return in catch
				d.Id.In ("CS1002", "CS1022", "CS2029", "CS1056", "CS1646") ||			// ; }, )  ]   expected   LINQPad!
#pragma warning disable 618
					d.Id.Substring (2).TrimStart ('0').In ("150", "103", "19", "161", "155", "133", "1955"),	// Object, array initializer expected, Type casting errors, CS0161=not all code paths return value, CS0155=a catch clause must derive from Exception ...
#pragma warning restore
				() => d.Id + GetStringByKey (3180) + d.GetMessage (CultureInfo.InvariantCulture),
				() => d.Id + GetStringByKey (3180) + d.GetMessage (CultureInfo.CurrentCulture),
				d.ToString);
		}

		public override async Task<SourceDiagnostic[]> EmitAsync (string outputPath, CancellationToken cancelToken)
		{
			var parseData = await GetParseData (cancelToken).CAF();
			// The PDB is always written next to the output, while the XML doc file is written only
			// when the input asks for it.
			var resp = await Task.Run (() => parseData.Compilation.Emit (outputPath, Path.ChangeExtension (outputPath, ".pdb"), Input.EmitXmlDocFile ? Path.ChangeExtension (outputPath, ".xml") : null, cancellationToken: cancelToken)).CAF();

			return resp.Diagnostics.Where (d => d.Severity >= DiagnosticSeverity.Warning).Select (MapDiagnostic).ToArray();
		}
		#endregion
		
		#region Highlighting
		public override async Task<HighlightInfo[]> GetSemanticHighlights (CancellationToken cancelToken)
		{
			RoslynParseData parseInfo = await parseDataTask.GetValue (cancelToken).CAF();
			
			return await Task.Run (() => 
			{
				// Keeps only tokens that get a highlight, then converts their mapped positions to
				// editor lines as MapDiagnostic does.
				var items = from t in parseInfo.Root.DescendantTokens()
							select new { t, highlight = GetHighlightKind (parseInfo, t) } into a
							where a.highlight != 0
							select new { token = a, location = a.t.GetLocation().GetMappedLineSpan() } into a
							select new HighlightInfo 
								(
									a.location.StartLinePosition.Line - Input.EditorStartLine,
									a.location.StartLinePosition.Character,
									a.token.t.Span.Length,
									a.token.highlight
								);

				return items.ToArray();
			}).CAF();
		}

		SemanticHighlightKind GetHighlightKind (RoslynParseData parseInfo, SyntaxToken token)
		{
			var text = token.Text;
			SemanticHighlightKind ret = SemanticHighlightKind.None;		// unset
			
			// A "partial" token is never highlighted, even where it could resolve as a type.
			if (text == "partial")
			{
				ret = SemanticHighlightKind.None;
			}
			else if (text == "var"
				&& parseInfo.SemanticModel.GetSymbolInfo (token.Parent, CancellationToken.None).Symbol == null
				&& parseInfo.SemanticModel.GetDeclaredSymbol (token.Parent, CancellationToken.None) == null)
			{
				ret = SemanticHighlightKind.Keyword;
			}
			else if (IsResolvedTypeToken (parseInfo.SemanticModel, token))
			{
				ret = SemanticHighlightKind.TypeName;
			}

			return ret;
		}
		#endregion
		
		#region ToString
		public override string ToString ()
		{
			// Includes the whole parent chain, because it calls ToString on the parent
			// recursively.
			return $"{GetType().Name}: {Input.Source.Length}\r\nCompatible with: {(ParentProgram == null ? "(none)" : ParentProgram.ToString())}";
		}
		#endregion
	}
	#endregion
}
