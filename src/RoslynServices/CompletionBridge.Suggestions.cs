/*
 * Returns a code-change suggestion for an editor offset, or null. Diagnostics are collected once
 * on a worker thread and reused for every attempt. GetDiagnosticSuggestionsAsync tries two
 * suggestion sources in turn at a given Roslyn offset.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ActiproSoftware.SyntaxEditor;
using LINQPad;
using LINQPad.LanguageServices;
using Microsoft.CodeAnalysis;

namespace RoslynServices
{
	abstract partial class CompletionBridge
	{
		public async Task<CodeChangeSuggestions> GetSuggestionsAsync (int offset, bool includeWholeLine, CancellationToken cancelToken)
		{
			// The 200 ms limit only bounds diagnostic collection, because later checks test only
			// the caller's token, so a timeout alone never makes this method return null.
			using var timeoutSource = new CancellationTokenSource ( 200 );
			using var linkedSource = CancellationTokenSource.CreateLinkedTokenSource ( cancelToken, timeoutSource.Token );
			var withTimeout = linkedSource.Token;
			var diagnostics = await Task.Run ( () => GetDiagnostics ( withTimeout ) ).CAF();

			if ( cancelToken.IsCancellationRequested ) 
				return null;
		
			var roslynOffset = TryGetOffset ( offset );
			if ( roslynOffset == null )
				return null;

			var result = await GetDiagnosticSuggestionsAsync ( diagnostics, roslynOffset.Value, cancelToken ).CAF();

			if ( result == null && includeWholeLine && ! cancelToken.IsCancellationRequested )
			{
				var line = GetEditor().Document.Lines [ GetEditor().Document.OffsetToPosition ( offset ).Line ];

				var roslynSpanStart = TryGetOffset ( line.StartOffset );
				var roslynSpanEnd = TryGetOffset ( line.EndOffset );

				if ( roslynSpanStart == null || roslynSpanEnd == null )
					return null;

				var roslynSpan = Microsoft.CodeAnalysis.Text.TextSpan.FromBounds ( roslynSpanStart.Value, roslynSpanEnd.Value );

				var diagsOnLine = diagnostics.Where ( e => e.Location.SourceSpan.IntersectsWith ( roslynSpan ) ).ToImmutableArray();
				var diagOffsets = diagsOnLine.OrderBy ( e => Math.Abs ( e.Location.SourceSpan.Start - roslynOffset.Value ) ).Select ( e => e.Location.SourceSpan.Start ).Distinct();
				using ( var iter = diagOffsets.GetEnumerator() )
				{
					while ( iter.MoveNext() )
					{
						// Passes only the diagnostics intersecting the line, not the full set.
						result = await GetDiagnosticSuggestionsAsync ( diagsOnLine, iter.Current, cancelToken ).CAF();
						if ( result != null || cancelToken.IsCancellationRequested ) break;
					}
				}
			}

			return result;
		}

		async Task<CodeChangeSuggestions> GetDiagnosticSuggestionsAsync ( ImmutableArray<Diagnostic> diagnostics, int roslynOffset, CancellationToken cancelToken )
		{
			// The second source is asked only when the first returns null and the caller has not
			// cancelled.
			var result = await GetSuggestionsAsync ( diagnostics, roslynOffset, cancelToken ).CAF();

			if ( cancelToken.IsCancellationRequested )
				return null;

			if ( result != null )
				return result;

			return await GetSuggestionsAsync2 ( diagnostics, roslynOffset, cancelToken ).CAF();
		}
	}
}
