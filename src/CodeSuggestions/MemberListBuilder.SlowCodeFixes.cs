/*
 * Gathers code fixes for the diagnostics touching the cursor and returns them as suggestions over
 * the token at that position. GetSuggestionsSlow filters and groups the diagnostics, runs every
 * code fix provider against a CodeFixContext per group, and its callback turns each registered
 * action into a suggestion through New. The token's span is then mapped to an editor range.
 * Cancellation, an out-of-range offset, no nearby diagnostics, no fixes or an unmappable token all
 * yield null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LINQPad;
using LINQPad.LanguageServices;
using static LINQPad.LanguageServices.RoslynProgram;
using ActiproSoftware.SyntaxEditor;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.CodeFixes;
using System.Diagnostics;
using Microsoft.CodeAnalysis.Options;
using Microsoft.CodeAnalysis.Simplification;
using System.Collections.Immutable;
using Microsoft.CodeAnalysis.Text;

namespace CodeSuggestions
{
	internal abstract partial class MemberListBuilder
	{
		public async Task<CodeChangeSuggestions> GetSuggestionsSlow (ImmutableArray<Diagnostic> diagnostics, int roslynOffset, CancellationToken cancelToken)
		{
			if (!((EditorServices) Editor).ExternalHost.ProgramMode())
				return null;

			if (roslynOffset > ((RoslynProgram) Program).RawParseData.Root.Span.End)
				return null;

			// Filter to only those within 1 char of the cursor.
			var relevantDiags = diagnostics.Where (d => d.Location.SourceSpan.Start != d.Location.SourceSpan.End && (d.Location.SourceSpan.Start - roslynOffset <= 1 && roslynOffset - d.Location.SourceSpan.End <= 1)).ToArray();

			if (!relevantDiags.Any())
				return null;

			var suggestions = new List<CodeChangeSuggestion>();
			
			var sw = Stopwatch.StartNew();

			// Diagnostics sharing one span reach the providers together in a single context.
			foreach (var g in relevantDiags.GroupBy (d => d.Location.SourceSpan))
			{
				if (cancelToken.IsCancellationRequested)
					return null;

				// The callback waits on GetOperationsAsync, so each suggestion holds its
				// operations before the user picks it.
				var cfc = new CodeFixContext (GetDocument(), g.First().Location.SourceSpan, g.ToImmutableArray(), (ca,ods) => suggestions.Add (New (ca, ca.GetOperationsAsync (cancelToken).Result)), cancelToken);
				var codeFixProviders = GetCodeFixProviders();

				foreach (var cfp in codeFixProviders)
				{
					await cfp.RegisterCodeFixesAsync (cfc).CAF();
					if (cancelToken.IsCancellationRequested)
						return null;
				}
			}

			sw.Stop();

			if (suggestions.Count == 0)
				return null;

			var root = ((RoslynProgram) Program).RawParseData.Root;

			// The returned range covers the token under the cursor rather than the diagnostic
			// span; a token with empty value text gives null even when fixes were found.
			var token = root.FindToken (roslynOffset, findInsideTrivia: false);
			if (string.IsNullOrEmpty (token.ValueText))
				return null;
			
			var sr = SpanToTextRange (token.Span);
			if (!sr.HasValue)
				return null;

			var offset = sr.Value.FirstOffset;
			var length = sr.Value.Length;

			return new CodeChangeSuggestions (offset, length, suggestions.ToArray());
		}

		/// <summary>
		/// CreateCodeChangeAction runs only when the suggestion's factory is invoked; the action's
		/// title labels it.
		/// </summary>
		CodeChangeSuggestion New (CodeAction codeAction, ImmutableArray<CodeActionOperation> ops)
		{
			return new CodeChangeSuggestion (() => CreateCodeChangeAction (codeAction, ops), codeAction.Title);
		}
	}
}
