/*
 * Turns Roslyn diagnostics, code actions and completion items into editor suggestions.
 * GetSuggestionsAsync drives CodeChangeStateMachine through an AsyncTaskMethodBuilder and returns
 * the builder's task. CodeActionState keeps a code action with its fetched operations and defers
 * CreateCodeChangeAction until the suggestion is chosen. ChangeActionState supplies the per-change
 * steps that sort a diff into added imports and editor text replacements. The small generic
 * classes are immutable holders that carry paired values between query steps.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ActiproSoftware.SyntaxEditor;
using Hyperlinq;
using LINQPad.LanguageServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeActions;
using Microsoft.CodeAnalysis.Completion;
using TextChange = Microsoft.CodeAnalysis.Text.TextChange;

namespace CodeSuggestions
{
	internal abstract partial class MemberListBuilder
	{
		/// <summary>
		/// The quick fixes at a Roslyn offset: namespace fixes first, then Roslyn's code fixes when
		/// there are none (CodeChangeStateMachine).
		/// </summary>
		internal Task<CodeChangeSuggestions> GetSuggestionsAsync (ImmutableArray<Diagnostic> diagnostics, int roslynOffset, CancellationToken cancelToken)
		{
			// The arguments are copied into fields because the machine reads them from there on
			// every resumption; state -1 marks a machine that is not suspended at any await.
			var stateMachine = new CodeChangeStateMachine
			{
				owner = this, diagnostics = diagnostics, roslynOffset = roslynOffset, cancelToken = cancelToken,
				builder = AsyncTaskMethodBuilder<CodeChangeSuggestions>.Create(), state = -1
			};
			// Start is given the machine by reference and runs it synchronously until it first
			// awaits an incomplete task or finishes.
			stateMachine.builder.Start (ref stateMachine);
			// The task completes when the machine sets a result or an exception on the same
			// builder.
			return stateMachine.builder.Task;
		}

		private sealed partial class CodeChangeStateMachine
		{
			public int state;
			public AsyncTaskMethodBuilder<CodeChangeSuggestions> builder;
			public MemberListBuilder owner;
			public ImmutableArray<Diagnostic> diagnostics;
			public int roslynOffset;
			public CancellationToken cancelToken;
			/// <summary>
			/// These suggestion values must outlive a suspension, so they are fields rather than
			/// locals.
			/// </summary>
			private CodeChangeSuggestions fetchedSuggestions, resultSuggestions, currentSuggestions;
			/// <summary>
			/// The awaiter is kept so that the awaited suggestions can be read after resuming.
			/// </summary>
			private ConfiguredTaskAwaitable<CodeChangeSuggestions>.ConfiguredTaskAwaiter awaiter;
		}

		/// <summary>Maps a code action's document changes back onto the editor.</summary>
		private sealed class ChangeActionState
		{
			public MemberListBuilder Suggester;
			/// <summary>
			/// This is the document text before any operation was applied; GetMinimalPrefixChange
			/// compares new text against it by offset.
			/// </summary>
			public string oldSource;

			/// <summary>A change that falls outside the editor's text, such as an added import above it.</summary>
			internal bool HasNoRange (TextChange change) => Suggester.SpanToTextRange (change.Span) == null;

			/// <summary>
			/// With Multiline, ^ matches at each line start, so an import anywhere in the new text
			/// is found. Group 1 holds the dotted name: "using System.Linq;" gives "System.Linq".
			/// </summary>
			internal ImportMatch<TextChange, Match> MatchChange (TextChange change) =>
				new ImportMatch<TextChange, Match> (change, Regex.Match (change.NewText, @"^\s*(?:Imports|using)\s+([\w.]+)", RegexOptions.Multiline));

			/// <summary>
			/// The untrimmed change is kept next to the prefix-trimmed one.
			/// </summary>
			internal ChangePair<TextChange, TextChange> PairChange (TextChange change) =>
				new ChangePair<TextChange, TextChange> (change, GetMinimalPrefixChange (change, oldSource));

			/// <summary>
			/// The range comes from the trimmed change's span and is null when that span lies
			/// outside the editor text.
			/// </summary>
			internal MappedChange<ChangePair<TextChange, TextChange>, TextRange?> RangeChange (ChangePair<TextChange, TextChange> pair) =>
				new MappedChange<ChangePair<TextChange, TextChange>, TextRange?> (pair, Suggester.SpanToTextRange (pair.change.Span));
		}

		/// <summary>A code action with its operations, turned into a CodeChangeAction when chosen.</summary>
		private sealed class CodeActionState
		{
			public MemberListBuilder Suggester;
			public CodeAction codeAction;
			public ImmutableArray<CodeActionOperation> Operations;

			/// <summary>
			/// The method matches the action factory that CodeChangeSuggestion receives, so the
			/// code action is converted only when invoked.
			/// </summary>
			internal CodeChangeAction ToCodeChangeAction () => Suggester.CreateCodeChangeAction (codeAction, Operations);
		}

		/// <summary>Descriptions of completion service items.</summary>
		private static class MemberListItem
		{
			internal static HNode GetDescription (MemberListBuilder owner, CompletionItem item)
			{
				// A null service falls through the ?. chain and yields null.
				var service = owner.CreateCompletionService (owner.OverrideCompletionProvider);
				var description = service?.GetDescriptionAsync (owner.GetDocument(), item).Result;
				// Both a missing description and empty description text give null rather than an
				// empty node.
				return string.IsNullOrEmpty (description?.Text) ? null : (HNode)description.Text;
			}
		}
	}

	// Pairs that the member list, reference and code fix queries carry from one step to the next.
	internal sealed class CharIndex<TChar, TIndex>
	{
		public readonly TChar c; public readonly TIndex n;
		public CharIndex (TChar c, TIndex n) { this.c = c; this.n = n; }
	}

	internal sealed class TokenSymbolPair<TToken, TSymbol>
	{
		public readonly TToken t; public readonly TSymbol s;
		public TokenSymbolPair (TToken t, TSymbol s) { this.t = t; this.s = s; }
	}

	internal sealed class TokenRangeEntry<TPair, TRange>
	{
		public readonly TPair pair; public readonly TRange editorRange;
		public TokenRangeEntry (TPair pair, TRange editorRange) { this.pair = pair; this.editorRange = editorRange; }
	}

	internal sealed class EditorRangeEntry<TPair, TRange>
	{
		public readonly TPair pair; public readonly TRange editor;
		public EditorRangeEntry (TPair pair, TRange editor) { this.pair = pair; this.editor = editor; }
	}

	internal sealed class ImportMatch<TChange, TMatch>
	{
		public readonly TChange change; public readonly TMatch import;
		public ImportMatch (TChange change, TMatch import) { this.change = change; this.import = import; }
	}

	internal sealed class ChangePair<TOriginal, TChange>
	{
		public readonly TOriginal original; public readonly TChange change;
		public ChangePair (TOriginal original, TChange change) { this.original = original; this.change = change; }
	}

	internal sealed class MappedChange<TPair, TRange>
	{
		/// <summary>
		/// The pair stays private and is read only through GetPair.
		/// </summary>
		readonly TPair pair; public readonly TRange ros;
		public MappedChange (TPair pair, TRange ros) { this.pair = pair; this.ros = ros; }
		public TPair GetPair () => pair;
	}

	internal sealed class ReplacementEdit<TEntry, TText>
	{
		/// <summary>
		/// The entry is read only through GetEntry, while newText is a public field.
		/// </summary>
		readonly TEntry entry; public readonly TText newText;
		public ReplacementEdit (TEntry entry, TText newText) { this.entry = entry; this.newText = newText; }
		public TEntry GetEntry () => entry;
	}
}
