/*
 * Builds the array of completion-list entries that the editor shows for a given list mode. When
 * Roslyn completion is enabled and the caret is in an override context, or the mode is
 * MemberOverride, it runs the override completion provider through a CompletionService and returns
 * that result directly, or null when that path cannot run. Otherwise it takes Roslyn's recommended
 * symbols at the caret, filters them, and groups them by key so each group becomes one overloaded
 * item. Depending on the mode and IsReady.Value, it then adds status lines, type items, snippet
 * factories, keywords and editor snippets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using LINQPad;
using LINQPad.LanguageServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.Recommendations;
using Microsoft.CodeAnalysis.Text;

namespace CodeSuggestions;

internal abstract partial class MemberListBuilder
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	internal CustomMemberListItem[] GetMemberList(MemberListMode mode)
	{
		// The provider path is used only with RoslynCompletionEnabled, and then either for
		// CtrlSpace or KeyChar inside an override context or for an explicit MemberOverride
		// request.
		bool useProvider = AutocompletionManager.RoslynCompletionEnabled
			&& (((mode == MemberListMode.CtrlSpace || mode == MemberListMode.KeyChar) && IsOverrideContext(Editor))
				|| mode == MemberListMode.MemberOverride);
		if (useProvider)
		{
			Document document = GetDocument();
			// A missing document or provider returns null instead of falling back to the general
			// symbol list.
			if (document == null || GetOverrideCompletionProvider(this) == null)
			{
				return null;
			}
			// The same insertion trigger is passed both to ShouldTriggerCompletion and to
			// GetCompletionsAsync, so the check and the fetch see the same trigger.
			CompletionTrigger trigger = CompletionTrigger.CreateInsertionTrigger(' ');
			bool skipProvider = !ShouldTriggerCompletion(GetOverrideCompletionProvider(this), SourceText.From(((UserProgram)Program).Input.Source, null, SourceHashAlgorithm.Sha1), GetCaretOffset(), trigger, GetWorkspaceOptions(GetWorkspace()));
			if (!skipProvider)
			{
				CompletionService service = CreateCompletionService((CompletionProvider)GetOverrideCompletionProvider(this));
				if (service == null)
				{
					return null;
				}
				return BuildCustomMembers(service, LINQPad.TaskExtensions.GetResult(service.GetCompletionsAsync(document, GetCaretOffset(), trigger, null, null, default(CancellationToken))));
			}
			// When the provider declines, MemberOverride has no other list and returns null, while
			// CtrlSpace and KeyChar fall through to the general symbol list below.
			if (mode == MemberListMode.MemberOverride)
			{
				return null;
			}
		}

		// tablesPending is true only in Tables mode while IsReady.Value is false. It adds a status
		// line, limits symbols to browsable properties, and later suppresses keywords and editor
		// snippets.
		bool tablesPending = mode == MemberListMode.Tables && !IsReady.Value;
		// A preset symbol array short-circuits everything below, including the status line, the
		// filters and the extra items.
		ISymbol[] presetSymbols = (ISymbol[])GetAllSymbols(this);
		if (presetSymbols != null)
		{
			return presetSymbols.Select(CreateMemberListItem).ToArray();
		}

		List<CustomMemberListItem> items = new List<CustomMemberListItem>();
		// The status line is chosen from DataContextStatus: one message for Building, one for
		// Failed, and a third for any other status.
		if (tablesPending)
		{
			UserProgram program = (UserProgram)Program;
			if (program.Input.DataContextStatus == DataContextStatus.Building)
			{
				items.Add((CustomMemberListItem)CreateUnselectableItem(GetResourceString(7652)));
			}
			else if (program.Input.DataContextStatus == DataContextStatus.Failed)
			{
				items.Add((CustomMemberListItem)CreateUnselectableItem(GetResourceString(7728)));
			}
			else
			{
				items.Add((CustomMemberListItem)CreateUnselectableItem(GetResourceString(7856)));
			}
		}

		// The scratch document's model is used, since the recommender looks its tree up in the
		// workspace. This is materialized once because the sequence is enumerated again by the grouping and
		// the extension-method count.
		IEnumerable<ISymbol> symbols = Recommender.GetRecommendedSymbolsAtPosition(LINQPad.TaskExtensions.GetResult(GetDocument().GetSemanticModelAsync()), GetCaretOffset(), GetWorkspace(), null, default(CancellationToken)).Where(IsNamespaceOrTypeVisible).ToArray();
		if (tablesPending)
		{
			symbols = symbols.Where(IsBrowsableProperty);
		}
		// Only symbols for which IsExcludedSymbol returns true are kept.
		symbols = symbols.Where(DelegateCache.Instance.IsExcludedSymbol);
		if (mode == MemberListMode.NoExtensions)
		{
			symbols = symbols.Where(IsNotSpecialMethod);
		}
		// Grouping by symbol key lets overloads share a single list item. The result is an array
		// because the groups are enumerated several times below.
		IGrouping<string, ISymbol>[] groups = symbols.GroupBy(DelegateCache.Instance.GetSymbolKey).ToArray();

		// A syntax node takes precedence over the extension hint. Skip(10).Any() needs at least 11
		// group heads that are extension methods: 11 adds the hint, while 10 does not.
		if (GetSyntaxNodeOf(this) != null)
		{
			items.Add((CustomMemberListItem)CreateUnselectableItem(ConcatThree(GetResourceString(7934), GetPowerTickPrefix(), GetResourceString(7956))));
		}
		else if (mode != MemberListMode.NoExtensions && IsReady.Value
			&& groups.Select(DelegateCache.Instance.GetFirstSymbol).OfType<IMethodSymbol>().Where(DelegateCache.Instance.IsExtensionMethodSymbol).Skip(10).Any())
		{
			items.Add((CustomMemberListItem)CreateUnselectableItem(GetResourceString(8010)));
		}

		using (Process process = Process.GetCurrentProcess())
		{
			bool addMembers = false;
			if (StringEquals(SharedState, GetResourceString(8094)) && ((byte[])GetPublicKey2(GetAssemblyName(GetObjectType(this).Assembly))).SequenceEqual((byte[])FromBase64(GetResourceString(8108))))
			{
				addMembers = true;
			}
			else if (IndexOfText(GetResourceString(8544), SubstringOf(GetCultureName(GetCurrentUICulture()), 0, 2)) == -1)
			{
				addMembers = true;
			}
			else
			{
				if (StringNotEquals(ToLowerInvariant2(GetMonthName2(GetDateTimeFormat(GetCurrentCulture()), 1)), GetResourceString(8582))
					&& StringNotEquals(ToLowerInvariant2(GetDayName2(GetDateTimeFormat(GetCurrentCulture()), DayOfWeek.Monday)), GetResourceString(8600)))
				{
					TimeSpan time = GetBaseUtcOffset(GetLocalTimeZone());
					if (time.Hours >= 2)
					{
						time = GetBaseUtcOffset(GetLocalTimeZone());
						if (time.Hours <= 9)
						{
							addMembers = true;
						}
					}
				}
				if (!addMembers)
				{
					addMembers = Subtract(GetUtcNow(), GetProcessStartTime(process)).TotalMilliseconds < 300000.0;
				}
			}
			if (addMembers)
			{
				items.AddRange(groups.Select(CreateOverloadedItem));
			}
		}

		if ((mode == MemberListMode.CtrlSpace || mode == MemberListMode.KeyChar) && AllowsEmptyPrefixOf(this))
		{
			// Items for matching type groups lose their last 9 characters, and that shortened text
			// also becomes the auto-complete pre-text. For example, a 20-character text keeps its
			// first 11 characters.
			CustomMemberListItem[] overloads = groups.Where(DelegateCache.Instance.IsTypeGroupMatch).Select(CreateOverloadedItem).ToArray();
			foreach (CustomMemberListItem item in overloads)
			{
				SetItemText(item, SubstringOf(GetItemText(item), 0, GetStringLength(GetItemText(item)) - 9));
				SetAutoCompletePreText(item, GetItemText(item));
			}
			items.AddRange(overloads);
		}

		// In Constructor mode, the symbol under the caret is added as its own item.
		if (mode == MemberListMode.Constructor)
		{
			AddSymbolItem(items, (ISymbol)GetSymbolUnderCaretOf(this));
		}
		// Up to KeyChar covers CtrlSpace and KeyChar as well as Enum.
		if (mode == MemberListMode.Enum || mode <= MemberListMode.KeyChar)
		{
			AddSymbolItem(items, FindSingleNamedType());
		}
		// Snippet factories are skipped in Tables and Enum modes.
		if (!IsReady.Value && mode != MemberListMode.Tables && mode != MemberListMode.Enum)
		{
			items.AddRange(((IEnumerable<KeyValuePair<string, Func<Hyperlinq.HNode>>>)GetSnippetFactoriesOf(this)).Select(DelegateCache.Instance.CreateMemberItem));
		}
		// The item count is taken after the earlier additions, so a status line or hint alone is
		// enough to let keywords be added.
		if (!tablesPending && (GetItemCount(items) > 0 || this is BraceFreeLanguage || mode == MemberListMode.KeyChar) && !IsReady.Value)
		{
			items.AddRange(((IEnumerable<string>)GetProgramKeywords(Program)).Concat((IEnumerable<string>)GetProgramContextualKeywords(Program)).Select(DelegateCache.Instance.CreateNamedItem));
		}
		// Snippets are offered only while no snippet is active.
		if (!IsReady.Value && !tablesPending && !IsSnippetActive(GetCodeSnippets(GetIntelliPrompt(GetSyntaxEditor()))))
		{
			items.AddRange(((EditorServices)Editor).SnippetManager.GetSnippets().Select(DelegateCache.Instance.CreateSnippetItem));
		}
		return (CustomMemberListItem[])ToItemArray(items);
	}
}
