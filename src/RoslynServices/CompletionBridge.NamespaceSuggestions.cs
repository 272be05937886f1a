/*
 * Builds the fix list for an unresolved type name at a caret offset. It finds the syntax node at
 * the caret and checks that some diagnostic covers it. It then gathers namespace candidates on a
 * background task and merges them with resolver candidates into one deduplicated, ordered list.
 * Each candidate yields two fixes, an import and a qualified rewrite. NamespaceChangeBuilder turns
 * one candidate into a text edit, and DiagnosticSuggestionFilter tests whether a diagnostic is an
 * error touching the offset.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using LINQPad;
using LINQPad.LanguageServices;
using ActiproSoftware.SyntaxEditor;

namespace RoslynServices
{
	internal abstract partial class CompletionBridge
	{
		private async Task<CodeChangeSuggestions> GetSuggestionsAsync(ImmutableArray<Diagnostic> diagnostics, int roslynOffset, CancellationToken cancelToken)
		{
			NamespaceLookupState state = new NamespaceLookupState();
			state.roslynOffset = roslynOffset;
			state.Owner = this;
			state.cancelToken = cancelToken;

			SyntaxNode root = ((RoslynProgram.RoslynParseData)Program.RawParseData).Root;
			// An offset past the end of the tree has no node to look up, so no fixes are offered.
			if (state.roslynOffset > root.Span.End)
				return null;

			// A zero-width span, with the innermost node winning ties, picks the deepest node
			// touching the caret.
			SyntaxNode node = root.FindNode(new TextSpan(state.roslynOffset, 0), false, true);
			if (node == null)
				return null;

			state.identifier = node.ToString();
			state.isAttribute = node.Parent is AttributeSyntax || node.Parent is Microsoft.CodeAnalysis.VisualBasic.Syntax.AttributeSyntax;
			// Fixes are offered only when some diagnostic passes the state's span test.
			if (!diagnostics.Any(state.IsInsideSuggestionSpan))
				return null;

			TextRange? selectionRange = SpanToTextRange(node.Span);
			if (!selectionRange.HasValue)
				return null;

			// When the caret is inside a type argument list, the generic name is used instead. For
			// List<int>, the identifier becomes "List" and only those four characters are selected
			// for replacement.
			if (node is TypeArgumentListSyntax && node.Parent is GenericNameSyntax)
				node = node.Parent;

			GenericNameSyntax genericName = node as GenericNameSyntax;
			if (genericName != null)
			{
				state.identifier = genericName.Identifier.Text;
				selectionRange = SpanToTextRange(genericName.Identifier.Span);
			}

			state.existingUsings = new HashSet<string>(GetImportedNamespaces());
			state.suggestions = new List<NamespaceSuggestion>();
			state.caseCorrectedSuggestions = new List<NamespaceSuggestion>();
			state.comp = ((RoslynProgram.RoslynParseData)Program.RawParseData).Compilation;
			// Inside an attribute, a second form of the identifier is kept with a fixed suffix
			// appended, unless the identifier already ends with it.
			state.attributedIdentifier = !state.identifier.EndsWith(ResourceStrings.StringTable.GetString(51910)) && state.isAttribute
				? state.identifier + ResourceStrings.StringTable.GetString(51910)
				: state.identifier;
			// The Roslyn offset is mapped to an editor offset, and a failed mapping yields -1,
			// which ends the lookup.
			state.offset = ToTextRange(state.roslynOffset, 0)?.StartOffset ?? -1;
			if (state.offset == -1)
				return null;

			// Collection runs on the thread pool, and cancellation is checked after it returns so
			// that a cancelled run offers nothing.
			bool found = await LINQPad.TaskExtensions.CAF(Task.Run<bool>(state.CollectNamespaceSuggestions));
			if (state.cancelToken.IsCancellationRequested)
				return null;
			if (found)
				return null;

			NamespaceSuggestion[] candidates = TypeResolver.FindNamespaceSuggestions(state.identifier).ToArray();
			// Namespaces already found are gathered so that resolver candidates repeating them are
			// dropped.
			state.builtIn = new HashSet<string>(state.suggestions.Concat(state.caseCorrectedSuggestions)
				.Select(DelegateCache.NamespaceNameSelector ?? (DelegateCache.NamespaceNameSelector = DelegateCache.Instance.GetSuggestionNamespace)));
			IEnumerable<NamespaceSuggestion> filteredNamespaces = candidates.Where(state.IsNotBuiltIn);

			// The final order is exact matches by key, then case-corrected matches by name, then
			// resolver candidates by path, each group deduplicated.
			state.suggestions = state.suggestions.Distinct()
				.OrderBy(DelegateCache.NamespaceKeySelector ?? (DelegateCache.NamespaceKeySelector = DelegateCache.Instance.GetSuggestionNamespaceKey))
				.Concat(state.caseCorrectedSuggestions.Distinct()
					.OrderBy(DelegateCache.NamespaceDisplaySelector ?? (DelegateCache.NamespaceDisplaySelector = DelegateCache.Instance.GetSuggestionNamespaceName)))
				.Concat(filteredNamespaces.Distinct()
					.OrderBy(DelegateCache.NamespacePathSelector ?? (DelegateCache.NamespacePathSelector = DelegateCache.Instance.GetSuggestionNamespacePath)))
				.ToList();
			if (!state.suggestions.Any())
				return null;

			state.start = selectionRange.Value.FirstOffset;
			state.length = selectionRange.Value.Length;

			// Import fixes come first, then an entry with a null action, then the qualified fixes,
			// all replacing the same range.
			return new CodeChangeSuggestions(state.start, state.length,
				LinqExtensions.Append(state.suggestions.Select(state.CreateUsingSuggestion), new CodeChangeSuggestion(ResourceStrings.StringTable.GetString(18214), null), false)
					.Concat(state.suggestions.Select(state.CreateQualifiedSuggestion))
					.ToArray());
		}

		private sealed class NamespaceChangeBuilder
		{
			public int offset;

			public int length;

			public string nsPrefix;

			public string caseFixedIdentifier;

			public bool importNamespace;

			public NamespaceSuggestion ns;

			internal CodeChangeAction CreateAction()
			{
				CodeChangeAction action = new CodeChangeAction(offset, length, nsPrefix + caseFixedIdentifier);
				// The namespace is added only when importNamespace is set, while any extra
				// reference is passed on in both cases.
				action.NamespacesToAdd = importNamespace ? LinqExtensions.Coalesce(ns.Namespace) : new string[0];
				action.ReferencesToAdd = LinqExtensions.Coalesce(ns.ExtraReference);
				// The caret is left in place when the replacement has the same length as the
				// replaced text, for example six characters replaced by a six-character name.
				action.LeaveCaret = length == (nsPrefix + caseFixedIdentifier).Length;
				return action;
			}
		}

		private sealed partial class DiagnosticSuggestionFilter
		{
			public int roslynOffset;

			public CompletionBridge Owner;

			public List<CodeChangeSuggestion> suggestions;

			public CancellationToken cancelToken;

			public Action<CodeAction, ImmutableArray<Diagnostic>> ReportAction;

			/// <summary>
			/// An error counts only if its span intersects the offset, and IntersectsWith includes
			/// the end position, so a caret just after the name still matches.
			/// </summary>
			internal bool IsErrorAtOffset(Diagnostic d) => GetDiagnosticSeverity(d) == DiagnosticSeverity.Error && GetLocationSpan(GetDiagnosticLocation(d)).IntersectsWith(roslynOffset);
		}
	}
}
