/*
 * Finds the editor offset of the first diagnostic after the caret whose ID is fixable or in
 * NameParts and that yields suggestions. Diagnostics are gathered on a worker thread under a 500
 * ms limit, then scanned in source order, so the first match ends the search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
#nullable enable

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.Text;

using ActiproSoftware.SyntaxEditor;

using LINQPad;
using LINQPad.LanguageServices;

#pragma warning disable IDE1006
namespace RoslynServices;

internal abstract partial class CodeServices
{
	public async Task<int?> ResolveCaretOffsetAsync (CancellationToken cancelToken)
	{
		// This token cancels when the caller cancels or 500 ms pass, whichever comes first.
		using var timeoutSource = new CancellationTokenSource (500);
		using var linkedSource = CancellationTokenSource.CreateLinkedTokenSource (cancelToken, timeoutSource.Token);
		var withTimeout = linkedSource.Token;

		var diags = await Task.Run (() => GetParseData().Compilation.GetDiagnostics (withTimeout)).CAF();
		if (cancelToken.IsCancellationRequested) return null;

		int? caretOffset = TryGetOffset (GetEditor().Caret.Offset);

		if (caretOffset == null) return null;

		var interestingIDs = new HashSet<string> (GetCodeFixProviders()
			.SelectMany (fp => fp.FixableDiagnosticIds)
			.Concat (NameParts));

		// Ascending start order makes the first qualifying diagnostic the nearest one strictly
		// after the caret.
		foreach (var diag in diags.OrderBy (d => d.Location.SourceSpan.Start))
		{
			if (cancelToken.IsCancellationRequested) return null;

			var span = diag.Location.SourceSpan;
			if (span.Start > caretOffset && interestingIDs.Contains (diag.Id))
			{
				var suggestions = await GetDiagnosticSuggestionsAsync (
					LinqExtensions.Coalesce (diag, new Diagnostic[0]).ToImmutableArray(),
					span.Start,
					cancelToken).CAF();

				if (suggestions != null)
				{
					var range = SpanToTextRange (diag.Location.SourceSpan);

					if (range.HasValue)
					{
						return range.Value.StartOffset;
					}

					// The search stops at the first diagnostic with suggestions, even when its
					// span cannot be mapped to a range.
					return null;
				}
			}
		}

		return null;
	}
}
