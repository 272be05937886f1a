/*
 * Finds a code-change suggestion for an editor offset. It collects the compilation's diagnostics
 * under a 200 ms limit, maps the offset to the compilation's coordinates and asks
 * GetSuggestionsAsync for a suggestion there. If none is found and the whole line was requested,
 * it retries at other errors on the same line, nearest first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ActiproSoftware.SyntaxEditor;
using LINQPad;
using LINQPad.LanguageServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace CodeSuggestions
{
	internal abstract partial class MemberListBuilder
	{
		internal async Task<CodeChangeSuggestions> GetCodeChangeSuggestions(int offset, bool includeWholeLine, CancellationToken cancelToken)
		{
			// The timeout bounds only diagnostic collection; later calls use the caller's token
			// alone.
			using var timeoutSource = new CancellationTokenSource(200);
			using var linkedSource = CancellationTokenSource.CreateLinkedTokenSource(cancelToken, timeoutSource.Token);
			var withTimeout = linkedSource.Token;

			var diagnostics = await Task.Run(() => ParseData().Compilation.GetDiagnostics(withTimeout)).CAF();

			if (cancelToken.IsCancellationRequested)
				return null;

			// TryToOffset yields null when the editor offset has no compilation counterpart; no
			// suggestion is returned then.
			int? roslynOffset = TryToOffset(offset);
			if (!roslynOffset.HasValue)
				return null;

			var suggestion = await GetSuggestionsAsync(diagnostics, roslynOffset.Value, cancelToken).CAF();

			// Returns unless nothing was found and whole-line search was requested; a cancelled
			// caller gets the current result.
			if (!(suggestion == null && includeWholeLine) || cancelToken.IsCancellationRequested)
				return suggestion;

			// Nothing at the caret: try the other errors on the same line
			var document = GetSyntaxEditor().Document;
			var line = document.Lines[document.OffsetToPosition(offset).Line];

			int? lineStartOffset = TryToOffset(line.StartOffset);
			int? lineEndOffset = TryToOffset(line.EndOffset);

			if (!lineStartOffset.HasValue || !lineEndOffset.HasValue)
				return null;

			var roslynSpan = TextSpan.FromBounds(lineStartOffset.Value, lineEndOffset.Value);

			// Errors covering the caret are excluded because the caret itself was already tried.
			var filteredDiagnostics = diagnostics
				.Where(d => d.Severity == DiagnosticSeverity.Error
					&& roslynSpan.IntersectsWith(d.Location.SourceSpan)
					&& !d.Location.SourceSpan.Contains(roslynOffset.Value))
				.ToImmutableArray();

			// Spans are ordered by their nearer end to the caret, so with the caret at 10, a span
			// from 14 to 20 (distance 4) comes before one from 0 to 3 (distance 7).
			IEnumerable<int> distinctOffsets = filteredDiagnostics
				.OrderBy(d => Math.Min(
					Math.Abs(roslynOffset.Value - d.Location.SourceSpan.Start),
					Math.Abs(roslynOffset.Value - d.Location.SourceSpan.End)))
				.Select(d => d.Location.SourceSpan.Start)
				.Distinct();

			foreach (var offsetCurrent in distinctOffsets)
			{
				// The first non-null suggestion is returned.
				suggestion = await GetSuggestionsAsync(filteredDiagnostics, offsetCurrent, cancelToken).CAF();

				if (suggestion != null || cancelToken.IsCancellationRequested)
					return suggestion;
			}

			return null;
		}
	}
}
