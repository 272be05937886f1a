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
		private CodeChangeSuggestion CreateNamespaceSuggestion(NamespaceSuggestion a, int b, int c, string d, bool e) {
			var factory = new NamespaceImportFactory();
			factory.offset = b;
			factory.length = c;
			factory.importNamespace = e;
			factory.ns = a;
			factory.caseFixedIdentifier = factory.ns.CaseFixedIdentifier ?? d;

			string text = factory.importNamespace
				? string.Concat(GetImportKeyword(Program), ResourceStrings.StringTable.GetString(3180), factory.ns.Namespace)
				: string.Concat(factory.ns.Namespace, ResourceStrings.StringTable.GetString(6664), factory.caseFixedIdentifier);

			if (factory.ns.ExtraReference != null)
				text = (string)ConcatStrings(text, ResourceStrings.StringTable.GetString(9092), GetFileName(factory.ns.ExtraReference), ResourceStrings.StringTable.GetString(9106));

			factory.nsPrefix = factory.importNamespace ? "" : string.Concat(factory.ns.Namespace, ResourceStrings.StringTable.GetString(6664));
			return new CodeChangeSuggestion(text, factory.CreateAction);
		}

		private IEnumerable<INamedTypeSymbol> GetAllNamedTypes(INamespaceSymbol a) {
			// A null namespace gives an empty sequence, so the recursion can end on missing
			// namespaces.
			if (a == null) return new INamedTypeSymbol[0];
			return a.GetTypeMembers().Concat(a.GetNamespaceMembers().SelectMany(GetAllNamedTypes));
		}

        private void AddSuggestion(string a, CodeAction b, List<CodeChangeSuggestion> c, CancellationToken d) {
			var state = new CodeActionState();
			state.Suggester = this;
			state.codeAction = b;
			// Checked before GetOperationsAsync so a cancelled request adds no suggestion.
			if (d.IsCancellationRequested) return;

			state.Operations = LINQPad.TaskExtensions.GetResult(state.codeAction.GetOperationsAsync(d));
			
			c.Add(new CodeChangeSuggestion(a.Replace(ResourceStrings.StringTable.GetString(9112), string.Empty), state.ToCodeChangeAction));
		}

		private CodeChangeAction CreateCodeChangeAction(CodeAction a, IEnumerable<CodeActionOperation> b) {
			var state = new ChangeActionState();
			state.Suggester = this;
			var original = GetDocument();
			state.oldSource = original.GetTextAsync().Result.ToString();

			foreach (var op in b)
				op.Apply(GetWorkspace(), CancellationToken.None);

			// Only a final ApplyChangesOperation yields a changed solution to diff; any other kind
			// gives no action.
			var xd = b.LastOrDefault() as ApplyChangesOperation;
			if (xd == null) return null;
			// Single() throws unless the scratch workspace holds exactly one project with one
			// document.
			var doc = xd.ChangedSolution.Projects.Single().Documents.Single();

			var diff = LINQPad
						.TaskExtensions
						.GetResult(
							doc.GetTextChangesAsync(original)
						);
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
					.Where(DelegateCache.Instance.HasRosValue)
					.Select(DelegateCache.Instance.BuildImportChange)
					.Select(DelegateCache.Instance.CreateImportTuple)
					.ToArray(),
				LeaveCaret = true
			};
		}
		
    	/// <summary>
    	/// The workspace is created lazily under the lock and reused after that.
    	/// </summary>
    	protected AdhocWorkspace GetWorkspace(){lock(syncLock) return (AdhocWorkspace)(pendingState ?? (pendingState = CreateWorkspace(Editor)));}
    	
		protected Document GetDocument(){
			lock(syncLock) {
				// The scratch project and document are built once and then shared by later
				// queries.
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
		
    	/// <summary>
    	/// Trims the leading characters that the new text shares with the source starting at the
    	/// span, so only the differing tail is replaced. Example: span (10,5) and new text
    	/// "System.Linq" over source "Systx" at 10 gives span (14,1) with "m.Linq".
    	/// </summary>
    	public static TextChange GetMinimalPrefixChange(TextChange a, object b) {
			int x = 0, y = a.Span.Start;
			for(; x < a.Span.Length && x < a.NewText.Length && y < ((string)b).Length; x++, y++)
				if(GetStringChar(a.NewText, x) != GetStringChar(b, y))
					break;
			if(x == 0) return a;
			// After the loop, y equals the span start plus x, so the new span starts past the
			// matched prefix and is x shorter.
			return new TextChange(new TextSpan(y, a.Span.Length - x), a.NewText.Substring(x));
		}

		/// <summary>
		/// Trims characters that the end of the new text shares with the source near the span end.
		/// When c is set, only a matching whitespace tail is trimmed.
		/// </summary>
		public static TextChange GetMinimalSuffixChange(TextChange a, object b, bool c = false) {
			// An empty span or empty text leaves nothing to trim, so the change is returned as is.
			if(a.Span.IsEmpty || a.NewText.Length == 0) return a;
			int x = 0;
			for(; x < a.NewText.Length; x++) {
				var y = a.Span.End - x - 1;
				// Stops before reading before the start of the source or trimming more than the
				// span covers.
				if(y < 0 || x >= a.Span.Length) break;
				if(GetStringChar(a.NewText, a.NewText.Length - x - 1) != GetStringChar(b, y))
					break;
				if(c && !IsWhiteSpace(GetStringChar(b, y)))
					break;
			}
			if(x == 0) return a;
			return new TextChange(new TextSpan(a.Span.Start, a.Span.Length - x), a.NewText.Substring(0, a.NewText.Length - x));
		}
	}
}
