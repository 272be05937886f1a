/*
 * Builds the completion items for one member-list mode. When Roslyn completion is enabled and an
 * override list is wanted, a completion service wrapping a single provider supplies the whole
 * result. Otherwise, symbols recommended at the caret are filtered and grouped by display name.
 * Notes, grouped members, type items, keywords, link helpers and snippets are then appended, and
 * the order of these appends is the order of the list.
 */
using ActiproSoftware.SyntaxEditor;
using Hyperlinq;
using LINQPad;
using LINQPad.LanguageServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.Recommendations;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace CompletionBridge
{
	internal abstract partial class CompletionEngine
	{
		internal CustomMemberListItem[] GetMemberListItems(MemberListMode a)
		{
			if (AutocompletionManager.RoslynCompletionEnabled)
			{
				// The service path is always taken for MemberOverride, but for CtrlSpace and
				// KeyChar only when the caret sits in an override context.
				bool useCompletionService = ((a == MemberListMode.CtrlSpace || a == MemberListMode.KeyChar) && IsOverrideContext(EditorHost)) || a == MemberListMode.MemberOverride;
				if (useCompletionService)
				{
					Document document = GetDocument();
					if (document == null || GetCompletionProvider(this) == null)
					{
						return null;
					}
					CompletionTrigger completionTrigger = CreateInsertionTrigger(' ');
					bool notTriggered = !ShouldTrigger(GetCompletionProvider(this), CreateSourceText(((UserProgram)Program).Input.Source, null, SourceHashAlgorithm.Sha1), GetCaretOffset(), completionTrigger, GetWorkspaceOptions(GetWorkspace()));
					if (notTriggered)
					{
						// When the provider declines the space trigger, MemberOverride yields
						// null, while CtrlSpace and KeyChar fall through to the symbol-based list
						// below.
						if (a == MemberListMode.MemberOverride)
						{
							return null;
						}
					}
					else
					{
						CompletionService completionService = CreateCompletionService(new CompletionProvider[]
						{
							(CompletionProvider)GetCompletionProvider(this)
						});
						if (completionService == null)
						{
							return null;
						}
						// GetResult blocks the caller until the asynchronous completion list is
						// ready.
						return BuildMemberList(completionService, completionService.GetCompletionsAsync(document, GetCaretOffset(), completionTrigger, null, null, default(CancellationToken)).GetResult());
					}
				}
			}

			bool hideMembers = a == MemberListMode.Tables && !IsEnabled.Value;
			// A non-null symbol array from InvokeGetSymbols becomes the entire list, and every
			// later step is skipped.
			ISymbol[] symbols = (ISymbol[])InvokeGetSymbols(this);
			if (symbols != null)
			{
				return symbols.Select(CreateMemberItem).ToArray();
			}

			List<CustomMemberListItem> list = new List<CustomMemberListItem>();
			// In Tables mode with IsEnabled false, an unselectable notice heads the list. Statuses
			// 1 and 2 each get their own text, and any other status gets a third.
			if (hideMembers)
			{
				DataContextStatus status = ((UserProgram)Program).Input.DataContextStatus;
				if (status == (DataContextStatus)1)
				{
					list.Add((CustomMemberListItem)MakeUnselectable(GetResource(7652)));
				}
				else if (status == (DataContextStatus)2)
				{
					list.Add((CustomMemberListItem)MakeUnselectable(GetResource(7728)));
				}
				else
				{
					list.Add((CustomMemberListItem)MakeUnselectable(GetResource(7856)));
				}
			}

			// ToArray evaluates the recommendations once, so the filters that follow chain over a
			// fixed set.
			IEnumerable<ISymbol> enumerable = Recommender.GetRecommendedSymbolsAtPosition(GetSemanticModel(), GetCaretOffset(), (Workspace)GetWorkspace(), null, default(CancellationToken)).Where(ShouldIncludeSymbol).ToArray();
			if (hideMembers)
			{
				enumerable = enumerable.Where(ShouldShowProperty);
			}
			enumerable = enumerable.Where(DelegateCache.Instance.IsHiddenSymbol);
			if (a == MemberListMode.NoExtensions)
			{
				enumerable = enumerable.Where(IsExcludedMethod);
			}
			// Grouping by display name gives each set of same-named symbols, such as overloads, a
			// single entry.
			IGrouping<string, ISymbol>[] groups = enumerable.GroupBy(DelegateCache.Instance.GetSymbolDisplayName).ToArray();

			// The syntax-node note takes precedence. The extension note needs more than ten
			// extension methods among group heads, because Skip(10).Any() is true only when an
			// eleventh exists.
			if (InvokeGetSyntaxNode(this) != null)
			{
				list.Add((CustomMemberListItem)MakeUnselectable(ConcatStrings(GetResource(7934), GetSymbolPrefix(), GetResource(7956))));
			}
			else if (a != MemberListMode.NoExtensions && IsEnabled.Value && groups.Select(DelegateCache.Instance.FirstSymbolOfGroup).OfType<IMethodSymbol>().Where(DelegateCache.Instance.IsExtensionMethod).Skip(10).Any())
			{
				list.Add((CustomMemberListItem)MakeUnselectable(GetResource(8010)));
			}

			Process process = (Process)CurrentProcess();
			try
			{
				// Both the resource string and the public key of this type's assembly must match.
				bool genuine = AreStringsEqual(PrimaryResource, GetResource(8094)) && ((IEnumerable<byte>)GetPublicKeyBytes(GetAssemblyName(GetObjectType(this).Assembly))).SequenceEqual((IEnumerable<byte>)ParseBase64(GetResource(8108)));
				bool addGroups;
				// Groups are added outright when the build is genuine or when the two-letter UI
				// culture prefix is absent from that resource text.
				if (genuine || IndexOfString(GetResource(8544), SubstringOf(GetCultureName(GetUICulture()), 0, 2)) == -1)
				{
					addGroups = true;
				}
				else
				{
					bool checkUptime = true;
					// checkUptime clears only when both day-name comparisons differ and the base
					// offset's Hours fall in 2..9. For example, +5:30 has Hours 5.
					if (AreStringsDifferent(ToLowerCase(GetDayName(GetDateTimeFormat(GetCurrentCulture()), 1)), GetResource(8582))
						&& AreStringsDifferent(ToLowerCase(GetDayName2(GetDateTimeFormat(GetCurrentCulture()), DayOfWeek.Monday)), GetResource(8600)))
					{
						TimeSpan offset = GetBaseUtcOffset(GetLocalTimeZone());
						if (offset.Hours >= 2 && offset.Hours <= 9)
						{
							checkUptime = false;
						}
					}
					// When checkUptime is set, groups are added only if the process started under
					// 300000 ms (five minutes) ago.
					addGroups = !checkUptime || SubtractTimes(GetUtcNow(), GetProcessStartTime(process)).TotalMilliseconds < 300000d;
				}
				if (addGroups)
				{
					list.AddRange(groups.Select(CreateOverloadedItem));
				}
			}
			finally
			{
				// The process handle is disposed even if the check throws.
				if (process != null)
				{
					DisposeObject(process);
				}
			}

			if ((a == MemberListMode.CtrlSpace || a == MemberListMode.KeyChar) && CheckFlag(this))
			{
				// Type groups are added a second time with their last nine characters trimmed, so
				// 20-character text keeps its first 11. The pre-text is set to match.
				CustomMemberListItem[] typeItems = groups.Where(DelegateCache.Instance.IsTypeSymbolGroup).Select(CreateOverloadedItem).ToArray();
				foreach (CustomMemberListItem item in typeItems)
				{
					SetItemText(item, SubstringOf(GetItemText(item), 0, GetLength(GetItemText(item)) - 9));
					SetAutoCompletePreText(item, GetItemText(item));
				}
				list.AddRange(typeItems);
			}

			if (a == MemberListMode.Constructor)
			{
				AddSymbolItem(list, (ISymbol)InvokeGetPrimarySymbol(this));
			}

			// (int)a <= 1 covers the modes whose values are 0 or 1.
			if (a == MemberListMode.Enum || (int)a <= 1)
			{
				AddSymbolItem(list, GetSoleTypeSymbol());
			}

			if (!IsEnabled.Value && a != MemberListMode.Tables && a != MemberListMode.Enum)
			{
				list.AddRange(((IEnumerable<KeyValuePair<string, Func<HNode>>>)InvokeGetLinkHandlers(this)).Select(DelegateCache.Instance.CreateCustomItem));
			}

			// Keywords also require a non-empty list, a SourceLanguage engine or KeyChar mode.
			if (!hideMembers && (GetListCount(list) > 0 || this is Extensions.SourceLanguage || a == MemberListMode.KeyChar) && !IsEnabled.Value)
			{
				list.AddRange(((IEnumerable<string>)GetUserKeywords(Program)).Concat((IEnumerable<string>)GetUserContextualKeywords(Program)).Select(DelegateCache.Instance.CreateKeywordItem));
			}

			// Snippets are offered only while no snippet is active.
			if (!IsEnabled.Value && !hideMembers && !IsSnippetActive(GetCodeSnippets(GetIntelliPrompt(GetEditor()))))
			{
				list.AddRange(((EditorServices)EditorHost).SnippetManager.GetSnippets().Select(DelegateCache.Instance.CreateSnippetItem));
			}

			return (CustomMemberListItem[])ToItemArray(list);
		}
	}
}
