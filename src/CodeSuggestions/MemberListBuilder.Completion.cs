/*
 * Turns Roslyn completion items into editor member-list entries and applies a chosen item to the
 * SyntaxEditor document. CreateMemberItem attaches a CompletionApplier, whose ApplyCompletion gets
 * the item's TextChange from the completion service and maps its span to an editor range. When
 * that span cannot be mapped, it falls back to ExtractUsingDirectives, which strips a leading
 * using or namespace block. After the text is replaced, the caret is moved past an opening brace
 * or newline, or to a marker. Small helper classes hold state for symbol matching, overload
 * hyperlinks, member-name lookup and change filtering.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ActiproSoftware.SyntaxEditor;
using Hyperlinq;
using LINQPad.LanguageServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Completion;
using TextChange = Microsoft.CodeAnalysis.Text.TextChange;
using TextRange = ActiproSoftware.SyntaxEditor.TextRange;

namespace CodeSuggestions
{
	abstract partial class MemberListBuilder
	{
		private sealed partial class CompletionContext
		{
			/// <summary>
			/// Each entry gets its own applier holding this context and the item, so the change is
			/// only computed when the entry is committed.
			/// </summary>
			internal CustomMemberListItem CreateMemberItem(CompletionItem ci)
			{
				var applier = new CompletionApplier();
				applier.Builder = this;
				applier.Item = ci;

				return new CustomMemberListItem(ci.DisplayText, Owner.GetKeywordIcon(ci.Tags.ToArray()), false, "")
				{
					CustomAction = applier.ApplyCompletion
				};
			}

			/// <summary>
			/// Returns null when the new text, after leading whitespace, starts with neither
			/// "using" nor "namespace", or when the built pattern does not match.
			/// </summary>
			internal TextChange? ExtractUsingDirectives(TextChange change)
			{
				var isUsing = change.NewText.TrimStart().StartsWith("using");
				var isNs = !isUsing && change.NewText.TrimStart().StartsWith("namespace");
				if (!isUsing && !isNs)
					return null;

				var m = Regex.Match(change.NewText,
					ResourceStrings.StringTable.GetString(52168)
					+ (isUsing ? ResourceStrings.StringTable.GetString(4736) : ResourceStrings.StringTable.GetString(52182))
					+ ResourceStrings.StringTable.GetString(52200)
					+ (isUsing ? ResourceStrings.StringTable.GetString(52220) : "")
					+ ResourceStrings.StringTable.GetString(52226));

				if (!m.Success)
					return null;

				var suf = Owner.GetSyntaxEditor().IntelliPrompt.MemberList.SelectedItem as CustomMemberListItem;

				// Only a match with exactly three groups copies the captures of group 2, one
				// string per capture, onto the selected member-list item.
				if (suf != null && m.Groups.Count == 3)
					suf.NamespacesToAdd = m.Groups[2].Captures.Cast<Capture>().Select(DelegateCache.Instance.GetCaptureValue).ToArray();

				// Drops everything up to the end of the matched directive and keeps the original
				// span, so only the remaining text is applied.
				change = new TextChange(change.Span, change.NewText.Substring(m.Index + m.Length));

				// The shortened change is then reduced against the current program source.
				return GetMinimalPrefixChange(change, ((UserProgram)Owner.Program).Input.Source);
			}
		}

		private sealed class CompletionApplier
		{
			public CompletionItem Item;
			public CompletionContext Builder;

			internal void ApplyCompletion(SyntaxEditor editor)
			{
				// Waits synchronously for the completion service to compute the change.
				var change = Builder.completionService.GetChangeAsync(Builder.Owner.GetDocument(), Item).Result;

				var text = change.TextChange.NewText;

				var range = Builder.Owner.SpanToTextRange(change.TextChange.Span);

				// The using/namespace extraction is tried only when the original span cannot be
				// mapped, and its span and text then replace the original ones.
				if (!range.HasValue)
				{
					var usingChange = Builder.ExtractUsingDirectives(change.TextChange);
					if (usingChange.HasValue)
					{
						range = Builder.Owner.SpanToTextRange(usingChange.Value.Span);
						text = usingChange.Value.NewText;
					}
				}

				if (!range.HasValue)
					return;

				if (text.Contains(LookupString(52244)))
				{
					// Keeps at most the first four lines, and shortens the range to start plus the
					// length of a lookup string.
					text = string.Join(LookupString(6554), text.Split('\n').Take(4));
					range = new TextRange(range.Value.StartOffset, range.Value.StartOffset + LookupString(52258).Length);
				}

				// The end is clamped to the document length; a range of 10 to 50 in a 40-character
				// document becomes 10 to 40.
				var replaceRange = new TextRange(range.Value.StartOffset,
					Math.Min(Builder.Owner.GetSyntaxEditor().Document.Length, range.Value.EndOffset));

				// Only the first character is removed, whatever the length of the matched prefix.
				if (text.StartsWith(LookupString(7438)))
					text = text.Substring(1);

				text = text
					.Replace(LookupString(52086), LookupString(6554))
					.Replace(LookupString(52094), LookupString(52104))
					.Replace(LookupString(10504), LookupString(6554));

				editor.Document.ReplaceText(default(DocumentModificationType), replaceRange, text);

				// The search starts at index 3, or at the last character for shorter text, or at 0
				// for empty text.
				var closeParenPos = text.IndexOf(Builder.Owner is BraceFreeLanguage ? '\n' : '{', Math.Max(0, Math.Min(text.Length - 1, 3)));

				// When the character is found, the caret goes to the first non-whitespace
				// character after it; otherwise it goes to a marker's position plus 3.
				var selectionFormat = closeParenPos > -1;

				if (selectionFormat)
				{
					var firstNonSpace = text
						.Skip(closeParenPos + 1)
						.Select(DelegateCache.Instance.CreateCharIndex)
						.FirstOrDefault(DelegateCache.Instance.IsNotWhiteSpace);

					// n is added after closeParenPos + 1, so with closeParenPos 4 and n 2 the
					// caret lands 7 past the range start.
					int? offsetAfterBrace = firstNonSpace?.n;

					if (offsetAfterBrace.HasValue)
						editor.Caret.Offset = range.Value.FirstOffset + offsetAfterBrace.Value + closeParenPos + 1;
				}
				else
				{
					var markerPos = text.IndexOf(LookupString(14852));
					if (markerPos > -1)
						editor.Caret.Offset = range.Value.FirstOffset + markerPos + 3;
				}
			}

			private static string LookupString(int id) => ResourceStrings.StringTable.GetString(id);
		}

		private sealed class SymbolMatcher
		{
			public ISymbol symbol;

			internal bool MatchesSymbol(CustomMemberListItem m) => m.LanguageData is ISymbol && m.LanguageData.Equals(symbol);

			/// <summary>
			/// Compares display strings, so distinct symbols that print alike still match.
			/// </summary>
			internal bool MatchesSymbolName(CustomMemberListItem m) => m.LanguageData is ISymbol && m.LanguageData.ToString() == symbol.ToString();
		}

		private sealed class OverloadNodeBuilder
		{
			public MemberListBuilder Owner;
			public ISymbol symbol;
			public int overloadCount;

			internal HNode CreateNode() => Owner.CreateHyperlink(symbol, overloadCount, false);
		}

		private sealed class MemberListState
		{
			public string member;

			internal bool MatchesMemberName(IntelliPromptMemberListItem m) => m.Text == member;
		}

		private sealed partial class FormatContext
		{
			public bool selectionFormat;
			public int originalOffset;
			public int offset;
			public int length;
			public string source;

			/// <summary>
			/// In selection format, a change starting more than two characters before
			/// originalOffset is refused; with originalOffset 10, start 8 passes and 7 fails.
			/// </summary>
			internal bool IsChangeAllowed(TextChange change) => !selectionFormat || !(change.Span.Start < originalOffset - 2);

			/// <summary>
			/// With offset 5 and length 10, changes starting below 15 pass.
			/// </summary>
			internal bool IsBeforeEnd(TextChange change) => change.Span.Start < offset + length;
		}
	}
}
