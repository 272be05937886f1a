/*
 * Builds code-change suggestions on a private Roslyn workspace. GetWorkspace and GetDocument
 * lazily create, under syncLock, one workspace holding a single project and document built from
 * the program's source and references. Later calls reuse them. AddSuggestion resolves a
 * CodeAction's operations into a suggestion. CreateCodeChangeAction applies operations to that
 * workspace and diffs the result against the stored document. The static helpers shrink a
 * TextChange by dropping text it shares with the source at the span's edges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LINQPad;
using LINQPad.LanguageServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.Text;

namespace CodeSuggestions
{
    internal abstract partial class MemberListBuilder
    {
		private CodeChangeSuggestion CreateNamespaceSuggestion(NamespaceSuggestion suggestion, int offset, int length, string identifier, bool importNamespace) {
			var factory = new NamespaceImportFactory();
			factory.offset = offset;
			factory.length = length;
			factory.importNamespace = importNamespace;
			factory.ns = suggestion;
			// Falls back to the typed identifier when the suggestion carries no case-corrected
			// form.
			factory.caseFixedIdentifier = factory.ns.CaseFixedIdentifier ?? identifier;

			string text = factory.importNamespace
				? string.Concat(GetImportKeyword(Program), ResourceStrings.StringTable.GetString(3180), factory.ns.Namespace)
				: string.Concat(factory.ns.Namespace, ResourceStrings.StringTable.GetString(6664), factory.caseFixedIdentifier);

			if (factory.ns.ExtraReference != null)
				text = (string)ConcatStrings(text, ResourceStrings.StringTable.GetString(9092), GetFileName(factory.ns.ExtraReference), ResourceStrings.StringTable.GetString(9106));

			// Importing leaves the identifier untouched, so the prefix is empty; otherwise the
			// namespace and separator are prepended to qualify it in place.
			factory.nsPrefix = factory.importNamespace ? "" : string.Concat(factory.ns.Namespace, ResourceStrings.StringTable.GetString(6664));
			return new CodeChangeSuggestion(text, factory.CreateAction);
		}

		private IEnumerable<INamedTypeSymbol> GetAllNamedTypes(INamespaceSymbol namespaceSymbol) {
			if (namespaceSymbol == null) return new INamedTypeSymbol[0];
			// Recurses lazily through nested namespaces via SelectMany; GetTypeMembers yields only
			// types declared directly in each namespace, so types nested in other types are not
			// visited.
			return namespaceSymbol.GetTypeMembers().Concat(namespaceSymbol.GetNamespaceMembers().SelectMany(GetAllNamedTypes));
		}

        private void AddSuggestion(string title, CodeAction codeAction, List<CodeChangeSuggestion> suggestions, CancellationToken cancelToken) {
			var state = new CodeActionState();
			state.Suggester = this;
			state.codeAction = codeAction;
			if (cancelToken.IsCancellationRequested) return;

			// Blocks until the operations are computed, so each suggestion is handed ready
			// operations; a cancellation checked just before means nothing is added.
			state.Operations = LINQPad.TaskExtensions.GetResult(state.codeAction.GetOperationsAsync(cancelToken));
			
			suggestions.Add(new CodeChangeSuggestion(title.Replace(ResourceStrings.StringTable.GetString(9112), string.Empty), state.ToCodeChangeAction));
		}

		private CodeChangeAction CreateCodeChangeAction(CodeAction codeAction, IEnumerable<CodeActionOperation> operations) {
			var state = new ChangeActionState();
			state.Suggester = this;
			var original = GetDocument();
			// The old text is captured before the operations mutate the workspace, since it is
			// needed later to diff against.
			state.oldSource = original.GetTextAsync().Result.ToString();

			foreach (var op in operations)
				op.Apply(GetWorkspace(), CancellationToken.None);

			var applyChanges = operations.LastOrDefault() as ApplyChangesOperation;
			if (applyChanges == null) return null;
			// Single throws unless the changed solution holds exactly one project with exactly one
			// document.
			var doc = applyChanges.ChangedSolution.Projects.Single().Documents.Single();

			var diff = LINQPad
						.TaskExtensions
						.GetResult(
							doc.GetTextChangesAsync(original)
						);
			// Changes matched by HasNoRange become namespaces to add; every change that keeps a
			// replacement range becomes a text replacement.
			return new CodeChangeAction {
				NamespacesToAdd = diff
					.Where(state.HasNoRange)
					.Select(state.MatchChange)
					.Where(DelegateCache.Instance.IsImportMatched)
					.Select(DelegateCache.Instance.GetImportName)
					.ToArray(),
				TextReplacements = diff
					.Select(state.PairChange)
					.Select(state.RangeChange)
					.Where(DelegateCache.Instance.HasReplacementRange)
					.Select(DelegateCache.Instance.CreateReplacement)
					.Select(DelegateCache.Instance.CreateReplacementTuple)
					.ToArray(),
				LeaveCaret = true
			};
		}
		
    	/// <summary>
    	/// Creates the workspace once; every later call returns the same instance.
    	/// </summary>
    	protected AdhocWorkspace GetWorkspace(){lock(syncLock) return (AdhocWorkspace)(scratchWorkspace ?? (scratchWorkspace = CreateWorkspace(Editor)));}
    	
		protected Document GetDocument(){
			lock(syncLock) {
				if(document==null) {
					var info = ProjectInfo.Create((ProjectId)CreateProjectId(null), CreateVersionStamp(), ResourceStrings.StringTable.GetString(9136), ResourceStrings.StringTable.GetString(9148), ((EditorHosting.EditorHostBase)Editor).LanguageName, null, null, null, null, null, null, ((UserProgram)Program).Input.References.Select(RoslynProgram.GetMetadataReference), null, null, false, null, null);
					var project = (Project)AddProject(GetWorkspace(), info);
					document = AddDocument(GetWorkspace(), GetProjectId(project), ResourceStrings.StringTable.GetString(9168), SourceText.From(((UserProgram)Program).Input.Source, null, SourceHashAlgorithm.Sha1));
					OpenDocument(GetWorkspace(), GetDocumentId(document), false);
					// Opening forks the solution, so the opened document is the one kept.
					document = GetWorkspace().CurrentSolution.GetDocument((DocumentId)GetDocumentId(document));
				}
				return (Document)document;
			}
		}
		
    	public static TextChange GetMinimalPrefixChange(TextChange change, object source) {
			int x = 0, y = change.Span.Start;
			// Advances while the new text matches the source from the span start. For source
			// "abcdef", span (1,3) and new text "bcX", two characters match, giving span (3,1)
			// with text "X".
			for(; x < change.Span.Length && x < change.NewText.Length && y < ((string)source).Length; x++, y++)
				if(GetStringChar(change.NewText, x) != GetStringChar(source, y))
					break;
			// No shared prefix means the change is returned unchanged.
			if(x == 0) return change;
			return new TextChange(new TextSpan(y, change.Span.Length - x), change.NewText.Substring(x));
		}

		/// <summary>
		/// Trims characters that the end of the new text shares with the source near the span end.
		/// When whitespaceOnly is set, only a matching whitespace tail is trimmed.
		/// </summary>
		public static TextChange GetMinimalSuffixChange(TextChange change, object source, bool whitespaceOnly = false) {
			if(change.Span.IsEmpty || change.NewText.Length == 0) return change;
			int x = 0;
			for(; x < change.NewText.Length; x++) {
				var y = change.Span.End - x - 1;
				// Stopping at the span length keeps the trimmed span length from going negative.
				if(y < 0 || x >= change.Span.Length) break;
				if(GetStringChar(change.NewText, change.NewText.Length - x - 1) != GetStringChar(source, y))
					break;
				if(whitespaceOnly && !IsWhiteSpace(GetStringChar(source, y)))
					break;
			}
			// For source "abcdef", span (1,3) and new text "Xcd", "d" and "c" match backwards, so
			// x is 2 and the result is span (1,1) with text "X".
			if(x == 0) return change;
			return new TextChange(new TextSpan(change.Span.Start, change.Span.Length - x), change.NewText.Substring(0, change.NewText.Length - x));
		}
	}
}
