/*
 * Builds quick-fix suggestions for an unresolved identifier at a Roslyn offset. GetCodeFixes finds
 * the syntax node there and checks that a relevant diagnostic applies. It gathers namespace
 * suggestions on a background task, merges them with TypeResolver results and turns them into a
 * CodeChangeSuggestions list. NamespaceImportFactory turns one suggestion into a CodeChangeAction,
 * and CodeActionCollector flattens Roslyn code actions into suggestions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using ActiproSoftware.SyntaxEditor;
using LINQPad;
using LINQPad.LanguageServices;

using CancellationToken = System.Threading.CancellationToken;
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.CodeActions;
using VBAttributeSyntax = Microsoft.CodeAnalysis.VisualBasic.Syntax.AttributeSyntax;

namespace CodeSuggestions
{
	abstract partial class MemberListBuilder
	{
		/// <summary>
		/// Returns null if the offset is past the tree's end, no node or range is found, no
		/// diagnostic is relevant, the token is cancelled, collection returns true, or no
		/// suggestion remains.
		/// </summary>
		public async Task<CodeChangeSuggestions> GetCodeFixes(ImmutableArray<Diagnostic> diagnostics, int roslynOffset, CancellationToken cancelToken)
		{
			var ctx = new NamespaceSuggestionCollector();
			ctx.roslynOffset = roslynOffset;
			ctx.provider = this;
			ctx.cancelToken = cancelToken;

			var prog = (RoslynProgram)Program;
			var root = prog.RawParseData.Root;

			if (ctx.roslynOffset > root.Span.End) return null;

			// A zero-width span at the offset, with getInnermostNodeForTie set to true, selects
			// the innermost node touching the caret.
			var node = root.FindNode(new TextSpan(ctx.roslynOffset, 0), false, true);
			if (node == null) return null;

			ctx.identifier = node.ToString();
			ctx.isAttribute = node.Parent is AttributeSyntax || node.Parent is VBAttributeSyntax;

			if (!diagnostics.Any(ctx.IsRelevantDiagnostic)) return null;

			TextRange? replacementRange = SpanToTextRange(node.Span);
			if (!replacementRange.HasValue) return null;

			// When the caret is on the type arguments of a generic name such as `List<Foo>`, the
			// node moves up to the generic name. The replacement range then narrows to the bare
			// identifier `List`, so the type arguments are kept.
			if (node is TypeArgumentListSyntax && node.Parent is GenericNameSyntax) node = node.Parent;

			var genName = node as GenericNameSyntax;
			if (genName != null)
			{
				ctx.identifier = genName.Identifier.Text;
				replacementRange = SpanToTextRange(genName.Identifier.Span);
			}

			ctx.existingUsings = new HashSet<string>(GetImportedNamespaces());

			ctx.suggestions = new List<NamespaceSuggestion>();
			ctx.caseCorrectedSuggestions = new List<NamespaceSuggestion>();
			ctx.comp = prog.RawParseData.Compilation;

			ctx.attributedIdentifier = ctx.isAttribute && !ctx.identifier.EndsWith("") ? ctx.identifier + "" : ctx.identifier;

			TextRange? offsetRange = ToTextRange(ctx.roslynOffset, 0);
			ctx.offset = offsetRange.HasValue ? offsetRange.Value.StartOffset : -1;
			if (ctx.offset == -1) return null;

			// A true result means no fix is offered, as the return below shows.
			bool valid = await Task.Run<bool>(ctx.CollectNamespaceSuggestions).CAF();

			if (ctx.cancelToken.IsCancellationRequested) return null;
			if (valid) return null;

			NamespaceSuggestion[] ns = TypeResolver.FindNamespaceSuggestions(ctx.identifier).ToArray();

			// Records namespaces already found so that the TypeResolver results filtered below do
			// not repeat them.
			ctx.builtIn = new HashSet<string>(ctx.suggestions.Concat(ctx.caseCorrectedSuggestions).Select(a => a.Namespace));

			var nss = ns.Where(ctx.IsNotBuiltIn);

			// The final order is direct suggestions, then case-corrected ones, then resolver ones.
			// Each group is de-duplicated and sorted by namespace.
			ctx.suggestions = ctx.suggestions.Distinct().OrderBy(x => x.Namespace).Concat(ctx.caseCorrectedSuggestions.Distinct().OrderBy(x => x.Namespace)).Concat(nss.Distinct().OrderBy(x => x.Namespace)).ToList();

			if (!ctx.suggestions.Any()) return null;

			ctx.start = replacementRange.Value.FirstOffset;
			ctx.length = replacementRange.Value.Length;

			// The same list is emitted twice, first through CreateExactSuggestion and then through
			// CreateSuggestion. An "Add Assembly Reference" entry with a null action separates the
			// two.
			var suggestions = new CodeChangeSuggestions(ctx.start, ctx.length,
				ctx.suggestions
				.Select(ctx.CreateExactSuggestion)
				.Append(new CodeChangeSuggestion("Add Assembly Reference", null), false)
				.Concat(
					ctx.suggestions
					.Select(ctx.CreateSuggestion)
				).ToArray());

			return suggestions;
		}

		private sealed class NamespaceImportFactory
		{
			public int offset, length;
			public string nsPrefix, caseFixedIdentifier;
			public bool importNamespace;

			public NamespaceSuggestion ns;

			internal CodeChangeAction CreateAction()
			{
				// Replaces the span at offset/length with the namespace prefix followed by the
				// case-corrected identifier.
				var result = new CodeChangeAction(offset, length, nsPrefix + caseFixedIdentifier);
				
				result.NamespacesToAdd = importNamespace ? ns.Namespace.Coalesce(Array.Empty<string>()) : new string[0];
				result.ReferencesToAdd = ns.ExtraReference.Coalesce(Array.Empty<string>());

				// For example, replacing the 6 characters "string" with "String" and no prefix
				// gives equal lengths, so the caret is left in place. With the prefix "System."
				// the text is 13 characters long, which differs from 6.
				result.LeaveCaret = length == (nsPrefix + caseFixedIdentifier).Length;
				
				return result;
			}
		}

		private sealed partial class CodeActionCollector
		{
			public int roslynOffset;
			public MemberListBuilder provider;
			public List<CodeChangeSuggestion> suggestions;
			public CancellationToken cancelToken;
			public Action<CodeAction, ImmutableArray<Diagnostic>> addAction;

			/// <summary>
			/// Only error-severity diagnostics whose span covers the offset count.
			/// </summary>
			internal bool HasErrorAtOffset(Diagnostic d) => d.Severity == DiagnosticSeverity.Error && d.Location.SourceSpan.IntersectsWith(roslynOffset);

			internal void CollectCodeActions(CodeAction codeAction, ImmutableArray<Diagnostic> diag)
			{
				// Looked up by reflection, public or non-public. If the property is absent or its
				// list is empty, the action is added as a single suggestion.
				var nestedActionProp = codeAction.GetType().GetProperty("NestedCodeActions", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
				if (nestedActionProp != null)
				{
					var nestedActions = nestedActionProp.GetValue(codeAction, null) as IEnumerable<CodeAction>;
					if (nestedActions != null && nestedActions.Any())
					{
						// Each nested action is added separately with the title "Parent - Child".
						// The parent action itself is not added.
						foreach (var ca in nestedActions) provider.AddSuggestion(codeAction.Title + " - " + ca.Title, ca, suggestions, cancelToken);
						return;
					}
				}
				provider.AddSuggestion(codeAction.Title, codeAction, suggestions, cancelToken);
			}
		}
	}
}
