/*
 * Provides script-editor code intelligence on one Roslyn workspace that is obtained once and
 * cached under syncLock. That workspace holds a single project containing the user's script and
 * its references, and it is also cached. Symbol lookup reads the semantic model of that document.
 * Namespace fixes and code actions become suggestions whose work runs only when one is chosen.
 * Applying a code action diffs the changed document against the cached one to produce text
 * replacements and namespace names.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using System.ServiceProcess;
using System.Management;
using LINQPad;
using LINQPad.LanguageServices;
using Microsoft.CSharp;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Classification;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeRefactorings;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Text;
using EditorHosting;
using LP = LINQPad;
namespace RoslynServices
{
	internal abstract partial class CompletionBridge
	{
		#region Text changes

		/// <summary>
		/// Advances while the new text matches the document from the span start, bounded by the
		/// span length and both text lengths, then removes the matched prefix from the span and the
		/// new text. Example: replacing span [10,15) with "foobar" where the document reads "foox"
		/// at 10 gives span [13,15) with "bar". With no match the change is returned as is.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TextChange AdjustTextChange(TextChange tc, object text)
		{
			int start = 0;
			int pos = tc.Span.Start;

			while ((start < tc.Span.Length) &&
				(GetLength(tc.NewText) > start) &&
				(GetLength(text) > pos) &&
				(GetCharAt(tc.NewText, start) == GetCharAt(text, pos)))
			{
				pos += 1;
				start += 1;
			}

			if (start == 0)
				return tc;

			TextSpan ts = tc.Span;
			return new TextChange(
				new TextSpan(
					pos,
					ts.Length - start),
				(string)SubstringFrom(tc.NewText, start)
			);
		}

		#endregion
		#region References

		/// <summary>
		/// Fetches the workspace from EditorHost on first use and caches it in pendingState, so
		/// every caller shares the same workspace and its projects.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected AdhocWorkspace GetWorkspace()
		{
			lock (syncLock)
			{
				if (pendingState == null)
				{
					pendingState = CreateWorkspace(EditorHost);
				}

				return (AdhocWorkspace)pendingState;
			}
		}

		/// <summary>
		/// Builds the project only once, with the script's language and metadata references from
		/// the program inputs, then adds and opens the script source as its one document and caches
		/// it. GetWorkspace takes syncLock again while it is held, which works because Monitor
		/// locks are reentrant.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected Document GetDocument()
		{
			lock (syncLock)
			{
				if (documentCache == null)
				{
					var pi = ProjectInfo.Create(
						(ProjectId)CreateProjectId(null),
						CreateVersionStamp(),
						(string)GetResource(9136),
						(string)GetResource(9148),
						(string)((EditorHostBase)EditorHost).LanguageName,
						null,
						null,
						null,
						null,
						null,
						null,
						((UserProgram)Program).Input.References.Select(RoslynProgram.GetMetadataReference),
						null,
						null,
						false,
						null);

					var project = GetWorkspace().AddProject(pi);
					documentCache = AddDocument(GetWorkspace(), GetProjectId(project), GetResource(9168), CreateSourceText(((UserProgram)Program).Input.Source, null, SourceHashAlgorithm.Sha1));
					OpenDocument(GetWorkspace(), GetTextDocumentId(documentCache), false);
				}

				return (Document)documentCache;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Tries the bound symbol first, then a candidate (only when includeType is set or exactly
		/// one candidate exists), then the declared symbol when lookupCandidates is set. A method
		/// for which GetReducedFrom yields a symbol is replaced by that symbol.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ISymbol FindReferencedSymbol(SyntaxToken token, bool includeType, bool lookupCandidates)
		{
			//On synthetized token (not parsed)
			if (token.Parent == null)
				return null;

			//Try to find symbol info
			var node = token.Parent;
			var symbolInfo = GetSymbolInfo(GetSemanticModel(), node, default(System.Threading.CancellationToken));

			//Try to find symbol on node first
			ISymbol symbol = symbolInfo.Symbol;

			//if could not find it, try to find it within candidates
			if (includeType || symbolInfo.CandidateSymbols.Length == 1)
				symbol = symbol ?? symbolInfo.CandidateSymbols.FirstOrDefault();

			//Otherwise try the declared symbol
			if (lookupCandidates)
				symbol = symbol ?? (ISymbol)GetDeclaredSymbol(GetSemanticModel(), node, default(System.Threading.CancellationToken));

			var method = symbol as IMethodSymbol;
			var reducedFrom = method != null
				? (ISymbol)GetReducedFrom(method)
				: null;

			return reducedFrom ?? symbol;
		}

		/// <summary>
		/// Only stores the arguments in a NamespaceChangeBuilder; its CreateAction performs the
		/// edit when the suggestion is picked. Importing shows the import keyword and namespace and
		/// leaves nsPrefix empty. Otherwise the identifier, case-fixed when available, is shown
		/// qualified by the namespace. An extra reference adds its file name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		CodeChangeSuggestion CreateNamespaceSuggestion(NamespaceSuggestion nsSuggestion, int offset, int length, string txtIdentifier, bool importNamespace)
		{
			var nsFixArgument = new NamespaceChangeBuilder() { offset = offset, length = length, importNamespace = importNamespace, ns = nsSuggestion };
			nsFixArgument.caseFixedIdentifier = nsFixArgument.ns.CaseFixedIdentifier ?? txtIdentifier;

			var desc = (string)(nsFixArgument.importNamespace
				? ConcatStrings(GetImportKeyword(Program), GetResource(3180), nsFixArgument.ns.Namespace)
				: ConcatStrings(nsFixArgument.ns.Namespace, GetResource(6664), nsFixArgument.caseFixedIdentifier));

			if (nsFixArgument.ns.ExtraReference != null)
				desc = (string)ConcatFourStrings(desc, GetResource(9092), GetFileName(nsFixArgument.ns.ExtraReference), GetResource(9106));

			nsFixArgument.nsPrefix = nsFixArgument.importNamespace ? "" : (string)ConcatStrings(nsFixArgument.ns.Namespace, GetResource(6664));

			return new CodeChangeSuggestion(desc, nsFixArgument.CreateAction);
		}

		/// <summary>
		/// Recurses lazily through nested namespaces; a null namespace yields an empty sequence.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		IEnumerable<INamedTypeSymbol> GetAllNamedTypes(INamespaceSymbol namespaceSymbol)
		{
			if (namespaceSymbol == null) return new INamedTypeSymbol[0];
			return namespaceSymbol.GetTypeMembers().Concat(namespaceSymbol.GetNamespaceMembers().SelectMany(GetAllNamedTypes));
		}


		/// <summary>
		/// Resolves the operations now, blocking, so choosing the suggestion only applies them; if
		/// cancellation is already requested, nothing is added.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void AddCodeActionSuggestion(string name, CodeAction codeAction, List<CodeChangeSuggestion> suggestions, System.Threading.CancellationToken cancelToken)
		{
			if (cancelToken.IsCancellationRequested) return;
			var ops = codeAction.GetOperationsAsync(cancelToken).GetResult();
			suggestions.Add(new CodeChangeSuggestion(name.Replace((string)GetResource(9112), ""), () => BuildCodeChangeAction(codeAction, ops)));
		}

		/// <summary>
		/// Applies every operation to the shared workspace and reads only the last one's changed
		/// solution, returning null when it is not an ApplyChangesOperation. Single throws unless
		/// that solution has exactly one project and one document.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		CodeChangeAction BuildCodeChangeAction(CodeAction action, IEnumerable<CodeActionOperation> operations)
		{
			var mapper = new TextChangeMapper();
			mapper.Owner = this;
			var oldDoc = GetDocument();
			// Captured before the operations run, so the mapper keeps the pre-change text.
			mapper.oldSource = oldDoc.GetTextAsync().Result.ToString();

			foreach (var op in operations) op.Apply(GetWorkspace(), System.Threading.CancellationToken.None);

			var ca = operations.LastOrDefault() as ApplyChangesOperation;
			if (ca == null) return null;

			var newDoc =
				ca.ChangedSolution.Projects.Single()
					.Documents.Single();

			// Changes the mapper places outside its range are passed through the import filters to
			// become NamespacesToAdd. All changes are mapped into the range, and those with a
			// replacement range become TextReplacements.
			var changes = newDoc.GetTextChangesAsync(oldDoc).GetResult();

			return new CodeChangeAction
			{
				NamespacesToAdd = changes.Where(mapper.IsOutsideRange)
					.Select(mapper.MatchNewText)
					.Where(DelegateCache.Instance.IsImportMatch)
					.Select(DelegateCache.Instance.GetImportName)
					.ToArray(),
				TextReplacements = changes
					.Select(mapper.PairChange)
					.Select(mapper.MapToRange)
					.Where(DelegateCache.Instance.HasReplacementRange)
					.Select(DelegateCache.Instance.CreateReplacement)
					.Select(DelegateCache.Instance.CreateReplacementTuple)
					.ToArray(),
				LeaveCaret = true
			};
		}

		#endregion
	}
}
