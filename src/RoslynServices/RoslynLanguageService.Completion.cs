/*
 * Turns a compiler completion item into an editor list entry and, when that entry is chosen,
 * applies it. The chosen entry asks the completion service for its text change, maps the change
 * onto an editor range, and strips a leading comment of namespaces to import if the range cannot
 * be mapped. It then rewrites line breaks and other fragments, replaces the text and moves the
 * caret into the inserted body. Small context classes carry a symbol into link-building and
 * list-matching callbacks.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ActiproSoftware.SyntaxEditor;
using Hyperlinq;
using LINQPad.LanguageServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Completion;

namespace RoslynServices
{
	internal abstract partial class RoslynLanguageService
	{
		/// <summary>
		/// These two markers open and delimit a comment at the start of a change's new text that
		/// lists namespaces to import.
		/// </summary>
		const string NewNamespacesMarker = "👍";
		const string NewNamespaceMarker = "☺";

		private sealed class MemberItemContext
		{
			public ISymbol Symbol;
			public RoslynLanguageService Owner;

			internal HNode CreateLink () => Owner.BuildSymbolLink (Symbol, 1, false);
		}

		private sealed class MemberListBuilder
		{
			public RoslynLanguageService Owner;
			public CompletionService completionService;

			internal CustomMemberListItem CreateMemberListItem (CompletionItem ci)
			{
				// Each entry gets its own applier holding the item, so the text change is only
				// computed when that entry is chosen.
				var applier = new CompletionApplier { Item = ci, Owner = this };

				return new CustomMemberListItem (ci.DisplayText, Owner.GetMemberIcon (ci.Tags.ToArray()), false, "")
				{
					CustomAction = applier.ApplyCompletion
				};
			}

			internal Microsoft.CodeAnalysis.Text.TextChange? ExtractNamespaceImports (Microsoft.CodeAnalysis.Text.TextChange change)
			{
				var withDot = change.NewText.TrimStart().StartsWith ("/*" + NewNamespacesMarker);

				// The pattern with both markers has three groups, so namespaces are recorded only
				// for that form; the single-marker form yields two groups and records none.
				if (withDot || change.NewText.TrimStart().StartsWith ("/*" + NewNamespaceMarker))
				{
					var m = Regex.Match (change.NewText, @"\/\*" +
						(withDot ? NewNamespacesMarker : NewNamespaceMarker) +
						@"(.*?)" +
						(withDot ? NewNamespaceMarker + @"(.*?)" + NewNamespacesMarker : "") + @"\*/");

					if (!m.Success) return null;

					var item = Owner.GetEditor().IntelliPrompt.MemberList.SelectedItem as CustomMemberListItem;

					if (item != null && m.Groups.Count == 3)
						item.NamespacesToAdd = m.Groups[2].Captures.Cast<Capture>().Select (c => c.Value).ToArray();

					// Everything up to the end of the matched comment is cut from the front of the new
					// text and the span is kept.
					change = new Microsoft.CodeAnalysis.Text.TextChange (change.Span, change.NewText.Substring (m.Index + m.Length));

					return AdjustTextChange (change, ((UserProgram) Owner.Program).Input.Source);
				}

				return null;
			}
		}

		private sealed class CompletionApplier
		{
			public CompletionItem Item;
			public MemberListBuilder Owner;

			internal void ApplyCompletion (SyntaxEditor editor)
			{
				var change = Owner.completionService.GetChangeAsync (Owner.Owner.GetDocument(), Item, null, default (CancellationToken)).Result;

				var newText = change.TextChange.NewText;
				var span = Owner.Owner.SpanToTextRange (change.TextChange.Span);

				// A span that cannot be mapped may be one that carries the namespace comment, so
				// the stripped change is tried instead; if neither maps, nothing is inserted.
				if (!span.HasValue)
				{
					var namespaceChange = Owner.ExtractNamespaceImports (change.TextChange);

					if (namespaceChange.HasValue)
					{
						span = Owner.Owner.SpanToTextRange (namespaceChange.Value.Span);
						newText = namespaceChange.Value.NewText;
					}
				}

				if (!span.HasValue) return;

				if (newText.Contains ("서비스"))
				{
					newText = string.Join ("\n", newText.Split ('\n').Take (4));
					span = new TextRange (span.Value.StartOffset, span.Value.StartOffset + ResourceStrings.StringTable.GetString (52258).Length);
				}

				// The end is clamped to the document length so the replaced range never runs past
				// the end of the text.
				var replaceRange = new TextRange (span.Value.StartOffset,
					Math.Min (Owner.Owner.GetEditor().Document.Length, span.Value.EndOffset));

				if (newText.StartsWith (ResourceStrings.StringTable.GetString (7438)))
					newText = newText.Substring (1);

				newText = newText
					.Replace (ResourceStrings.StringTable.GetString (52086), "\n")
					.Replace (ResourceStrings.StringTable.GetString (52094), ResourceStrings.StringTable.GetString (52104))
					.Replace (ResourceStrings.StringTable.GetString (10504), "\n");

				editor.Document.ReplaceText (DocumentModificationType.Custom, replaceRange, newText);

				// The search starts at index 3, or at the last character for shorter text, or at 0
				// for empty text. For "void M()\n{\n\tb" the brace is at 9, the first non-blank
				// after it is 2 further, so the caret lands at start + 12.
				var idx = newText.IndexOf (Owner.Owner is Extensions.ExtensionMemberScope ? '\n' : '{', Math.Max (0, Math.Min (newText.Length - 1, 3)));

				if (idx > -1)
				{
					var offsetAfter = newText.Skip (idx + 1).Select ((c, i) => new { Char = c, Index = i }).FirstOrDefault (a => !char.IsWhiteSpace (a.Char));

					if (offsetAfter != null)
						editor.Caret.Offset = span.Value.FirstOffset + offsetAfter.Index + idx + 1;
				}
				else
				{
					// Without a brace or newline, the caret goes three characters past the marker
					// entry, if that entry is present.
					var markerIdx = newText.IndexOf (ResourceStrings.StringTable.GetString (14852));

					if (markerIdx > -1)
						editor.Caret.Offset = span.Value.FirstOffset + markerIdx + 3;
				}
			}
		}

		private sealed class SymbolItemContext
		{
			public ISymbol symbol;

			internal bool MatchesSymbol (CustomMemberListItem m) => m.LanguageData is ISymbol && m.LanguageData.Equals (symbol);

			/// <summary>
			/// Comparing display text lets different symbols with the same name match, unlike the
			/// equality check above.
			/// </summary>
			internal bool MatchesSymbolName (CustomMemberListItem m) => m.LanguageData is ISymbol && m.LanguageData.ToString() == symbol.ToString();
		}

		private sealed class OverloadItemContext
		{
			public RoslynLanguageService Owner;
			public ISymbol symbol;
			public int overloadCount;

			internal HNode CreateLink () => Owner.BuildSymbolLink (symbol, overloadCount, false);
		}

		private sealed partial class MemberListState
		{
			public string member;
		}
	}
}
