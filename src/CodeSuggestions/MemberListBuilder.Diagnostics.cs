/*
 * Both methods find where the next compiler diagnostic after the caret begins, as an editor
 * offset, or return null. Each computes diagnostics off the calling thread under a 500 ms timeout
 * linked to the caller's token. It converts the caret to an offset with TryToOffset and scans the
 * diagnostics in order of start position. The first method only accepts diagnostics whose IDs are
 * fixable or ignored and that yield suggestions; the second accepts any.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Threading;

using LINQPad;
using System.Linq.Expressions;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using ActiproSoftware.SyntaxEditor;
using Microsoft.CodeAnalysis;

namespace CodeSuggestions
{
	internal abstract partial class MemberListBuilder
	{
		public async Task<int?> GetNextFixableDiagnosticOffsetAsync(CancellationToken cancelToken)
		{
			using var timeoutSource = new CancellationTokenSource(500);
			using var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancelToken, timeoutSource.Token);
			var withTimeout = linkedSource.Token;
			var diags = await System.Threading.Tasks.Task.Run(() => ParseData().Compilation.GetDiagnostics(withTimeout)).CAF();

			// Only the caller's token is checked here, so the timeout alone never produces this
			// null.
			if (cancelToken.IsCancellationRequested)
				return null;

			var caretNow = TryToOffset(GetSyntaxEditor().Caret.Offset);
			if (caretNow == null)
				return null;

			// Merges the IDs fixable by any code-fix provider with IgnoredDiagnosticIds, so either
			// kind qualifies.
			var fixIds = new HashSet<string>(GetCodeFixProviders().SelectMany(c => c.FixableDiagnosticIds).Concat(IgnoredDiagnosticIds));

			foreach (var diag in diags.OrderBy(d => d.Location.SourceSpan.Start))
			{
				if (cancelToken.IsCancellationRequested)
					return null;

				int start = diag.Location.SourceSpan.Start;

				// The start must be strictly after the caret, so repeated calls advance: with the
				// caret at 40, a diagnostic at 40 is skipped and one at 55 is tried.
				if (start <= caretNow || !fixIds.Contains(diag.Id))
					continue;

				// Suggestions are requested for this single diagnostic under the caller's token,
				// without the timeout.
				var suggestions = await GetSuggestionsAsync(LinqExtensions.Coalesce<Diagnostic>(diag, Array.Empty<Diagnostic>()).ToImmutableArray(), start, cancelToken).CAF();

				if (suggestions != null)
				{
					var txtRange = SpanToTextRange(diag.Location.SourceSpan);
					// An unmappable span ends the search with null instead of trying later
					// diagnostics.
					if (txtRange == null)
						return null;

					return txtRange.Value.StartOffset;
				}
			}
			return null;
		}

		public async Task<int?> GetNextDiagnosticOffsetAsync(CancellationToken cancelToken)
		{
			using var timeoutSource = new CancellationTokenSource(500);
			using var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancelToken, timeoutSource.Token);
			var withTimeout = linkedSource.Token;
			var diags = await System.Threading.Tasks.Task.Run(() => ParseData().Compilation.GetDiagnostics(withTimeout)).CAF();
			if (cancelToken.IsCancellationRequested)
				return null;

			int? roslynOffset = TryToOffset(GetSyntaxEditor().Caret.Offset);

			if (roslynOffset == null)
				return null;

			// Any diagnostic qualifies here. FirstOrDefault on the nullable range gives null when
			// none starts past the caret.
			var diagnosticCandidate =
				(from diag in diags.OrderBy(d => d.Location.SourceSpan.Start)
				 where diag.Location.SourceSpan.Start > roslynOffset
				 select SpanToTextRange(diag.Location.SourceSpan)).FirstOrDefault();

			if (diagnosticCandidate != null)
				return diagnosticCandidate.Value.StartOffset;

			return null;
		}
	}
}
