/*
 * Collects quick-fix suggestions for the error diagnostics under a cursor offset. Errors are
 * grouped by identical source span, and each group gets one CodeFixContext whose registration
 * callback appends to one shared suggestion list. Every provider is awaited in turn for each
 * group. The result is anchored to the token at the offset, or is null when nothing applies or the
 * request is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using LINQPad;
using LINQPad.LanguageServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;

namespace RoslynServices
{
	abstract partial class RoslynLanguageBridge
	{
		async Task<CodeChangeSuggestions> GetSuggestionsAsync2 (ImmutableArray<Diagnostic> diagnostics, int roslynOffset, CancellationToken cancelToken)
		{
			// Suggestions are computed only when the host reports program mode.
			if (!((EditorServices)EditorHost).ExternalHost.ProgramMode())   return null;
			// An offset past the end of the parsed root cannot fall inside any token, so it
			// returns early.
			if (roslynOffset > Program.RawParseData.Root.Span.End) return null;

			// Only errors whose span contains the offset qualify; for example, an error spanning
			// 10 to 15 qualifies for offset 12 but not for offset 20, and warnings never qualify.
			var diags = diagnostics.Where (d => d.Severity == DiagnosticSeverity.Error &&
											   d.Location.SourceSpan.Contains (roslynOffset)).ToArray();

			if (!diags.Any()) return null;

			var suggestions = new List<CodeChangeSuggestion>();
			var ticker      = Stopwatch.StartNew();

			// Group diagnostics by spans here and spawn a CodeFixContext for each set.

			var errorsBySpans = diags.GroupBy (d => d.Location.SourceSpan);

			foreach (var errors in errorsBySpans)
			{
				if (cancelToken.IsCancellationRequested)
					return null;

				// The callback runs for each action a provider registers, so every group and
				// provider feeds the same list.
				var fixContext = new CodeFixContext (GetDocument(), errors.First().Location.SourceSpan, errors.ToImmutableArray(),
													(codeAction, diag) => 
													{
														// The nested-actions property is read by reflection,
														// including non-public members. When it yields
														// actions, each nested action is added under a
														// combined title such as "Parent - Child", and the
														// parent itself is not added.
														var prop = codeAction.GetType().GetProperty ("NestedCodeActions", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

														if (prop != null)
														{
															var grouped = prop.GetValue (codeAction, null) as IEnumerable<CodeAction>;

															if (grouped != null && grouped.Any())
															{
																foreach (var grouped2 in grouped)
																	AddCodeActionSuggestion (codeAction.Title + " - " + grouped2.Title, grouped2, suggestions, cancelToken);

																return;
															}
														}

														AddCodeActionSuggestion (codeAction.Title, codeAction, suggestions, cancelToken);
													}, cancelToken);

				var fixers = GetCodeFixProviders();

				foreach (var codeFix in fixers)
				{
					// Cancellation is checked after each provider, so a cancelled request returns
					// null rather than a partial list.
					await codeFix.RegisterCodeFixesAsync (fixContext).CAF();

					if (cancelToken.IsCancellationRequested)
						return null;
				}
			}
			
			ticker.Stop();

			if (suggestions.Count == 0) return null;

			var rootNode       = Program.RawParseData.Root;
			var startTok       = rootNode.FindToken (roslynOffset);
			
			// A token with empty value text gives no usable range, so the collected suggestions
			// are discarded.
			if (String.IsNullOrEmpty (startTok.ValueText))   return null;
			
			var span           = SpanToTextRange (startTok.Span);
			
			if (!span.HasValue) return null;

			int offset = span.Value.FirstOffset;
			int length = span.Value.Length;
			
			return new CodeChangeSuggestions (offset, length, suggestions.ToArray());
		}
	}
}
