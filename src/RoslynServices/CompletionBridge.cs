/*
 * Turns compiler completion results into member-list entries for the editor and supports that list
 * with helpers: an icon chosen from a completion item's tags, suggested type entries, one entry
 * per overload group with a lazily built tooltip link, a prefix chosen from the tick character or
 * culture, and filters over methods and properties. BuildMemberList maps every completion item
 * through a MemberListBuilder that holds this instance and the completion service. AddSymbolItem
 * and CreateOverloadedItem both rank entries with ComputeSymbolRank and keep the symbol in
 * LanguageData for later use.
 */
using LINQPad.LanguageServices;
using System;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using System.Collections.Immutable;
using Microsoft.CodeAnalysis.Completion;
using System.Linq;
using ActiproSoftware.Products.SyntaxEditor;
using Hyperlinq;

namespace RoslynServices
{
	internal abstract partial class CompletionBridge
	{
		/// <summary>
		/// Each kind has a base icon, and its variant is the next icon value (14/15, 18/19, 6/7);
		/// GetMemberIcon chooses among these six.
		/// </summary>
		private const IconResource FirstKindIcon = (IconResource)14;
		private const IconResource FirstKindVariantIcon = (IconResource)15;
		private const IconResource SecondKindIcon = (IconResource)18;
		private const IconResource SecondKindVariantIcon = (IconResource)19;
		private const IconResource ThirdKindIcon = (IconResource)6;
		private const IconResource ThirdKindVariantIcon = (IconResource)7;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private CustomMemberListItem[] BuildMemberList(CompletionService completionService, CompletionList completions)
		{
			// The builder carries the owner and the completion service, so CreateMemberListItem
			// can reach both while Select runs.
			var builder = new MemberListBuilder();
			builder.Owner = this;
			builder.completionService = completionService;
			CustomMemberListItem[] memberItems = null;
			ImmutableArray<CompletionItem> completionItems = default;
			// A null list or an empty Items array gives a null result, not an empty array, so
			// callers must handle null.
			if (completions != null)
			{
				completionItems = completions.Items;
				if (completionItems.Length > 0)
				{
					memberItems = completionItems.Select(builder.CreateMemberListItem).ToArray();
				}
			}
			return memberItems;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual int? FindNextPreviousMethod(int offset, int direction)
		{
			return null;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private IconResource GetMemberIcon(string[] data)
		{
			IconResource icon;
			// Tags are checked in a fixed order, so the first matching kind wins: tags holding
			// both the first and second kind strings give a first-kind icon.
			if (data.Contains((string)GetResource(8616)))
			{
				// The same tag string selects the variant in every branch; for example, tags with
				// the second kind string and that tag give SecondKindVariantIcon (19).
				if (data.Contains((string)GetResource(8632)))
				{
					icon = FirstKindVariantIcon;
				}
				else
				{
					icon = FirstKindIcon;
				}
			}
			else if (data.Contains((string)GetResource(8648)))
			{
				if (data.Contains((string)GetResource(8632)))
				{
					icon = SecondKindVariantIcon;
				}
				else
				{
					icon = SecondKindIcon;
				}
			}
			else if (data.Contains((string)GetResource(8668)))
			{
				if (data.Contains((string)GetResource(8632)))
				{
					icon = ThirdKindVariantIcon;
				}
				else
				{
					icon = ThirdKindIcon;
				}
			}
			else
			{
				// Tags that match no kind fall back to the first kind's base icon and never to its
				// variant.
				icon = FirstKindIcon;
			}

			return icon;
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void AddSymbolItem(IList<CustomMemberListItem> items, ISymbol symbol)
		{
			var context = new SymbolItemContext();
			context.symbol = symbol;
			// Null symbols and error types add nothing and leave the list unchanged.
			if (context.symbol == null || context.symbol.Kind == SymbolKind.ErrorType) return;
			
			// A generic type always gets a new entry; it is never merged with an existing one.
			if (context.symbol as INamedTypeSymbol is { IsGenericType: true }) {
				// The lookup at the offset just before the caret tells whether the name already
				// resolves there.
				var tmpLookup = GetSemanticModel().LookupNamespacesAndTypes(GetCaretOffset()-1, null, context.symbol.Name);
				var tmpNoTypes = !tmpLookup.Any();
				var nameQualifier = LinqPadSymbols.SymbolNameHelper.GetContainingName(context.symbol, "");
				// The qualifier is extended by the first element of that sequence, so the prefix
				// strip below removes the qualifier and its separator together.
				if (nameQualifier != "") nameQualifier += Platform.ConfigValues.GetNamespaceSeparators()[0].ToString();
				string dispName = context.symbol.ToString();
				// The qualifier is stripped only when the name resolves at the caret; otherwise
				// the full name is kept. For example, with a qualifier and separator of 3
				// characters and a name that starts with them, the first 3 characters are removed.
				if (!tmpNoTypes && nameQualifier != "" && dispName.StartsWith(nameQualifier))
				{
					dispName = dispName.Substring(nameQualifier.Length);
				}
				var genericItem = new CustomMemberListItem(dispName, ComputeSymbolRank(context.symbol), false, "")
				{
					LanguageData = context.symbol,
					AutoSuggestedItem = true
				};
				items.Add(genericItem);
			}
			else {
				// An existing entry is matched first by symbol and then by name, so no second
				// entry is added for that type.
				var typeItem = items.FirstOrDefault(context.MatchesSymbol);
				if (typeItem == null) typeItem = items.FirstOrDefault(context.MatchesSymbolName);

				if (typeItem == null)
				{
					var tmpLookup = GetSemanticModel().LookupNamespacesAndTypes(GetCaretOffset()-1, null, context.symbol.Name);
					var tmpNoTypes = !tmpLookup.Any();
					// Unlike the generic case, a new entry is added only when the name does not
					// resolve at the caret.
					if (tmpNoTypes) {
						typeItem = new CustomMemberListItem(context.symbol.ToString(), ComputeSymbolRank(context.symbol), false, "")
						{
							LanguageData = context.symbol
						};
						items.Add(typeItem);
					}
				}
				
				// Either the reused or the new entry is marked as suggested; if neither exists,
				// nothing changes.
				if (typeItem != null) typeItem.AutoSuggestedItem = true;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected virtual CustomMemberListItem CreateOverloadedItem(IEnumerable<ISymbol> symbols)
		{
			var context = new OverloadItemContext();
			context.Owner = this;
			// First throws on an empty sequence; the count enumerates the sequence again.
			context.symbol = symbols.First();
			context.overloadCount = symbols.Count();
			// The flag passed to the entry is true only when every overload passes the resolver's
			// predicate.
			var allObsolete = symbols.All(LinqPadSymbols.SymbolNameHelper.IsObsolete);

			// The tooltip link is built only when the delegate is called, using the first symbol
			// and the overload count.
			return new CustomMemberListItem(context.symbol.Name, ComputeSymbolRank(context.symbol), allObsolete, new Func<HNode>(context.CreateLink)) { LanguageData = context.symbol };
		}

		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool ShouldHideSymbol(ISymbol symbol)
		{
			var method = symbol as IMethodSymbol;
			bool result;
			if (method == null)
			{
				result = true;
			}
			else if (!IsExtensionMethod(method))
			{
				result = true;
			}
			else
			{
				var containingNamespace = GetContainingNamespace(method);
				var containingType = GetContainingType(method);
				// An extension method is kept, with false returned, only if its namespace, its
				// containing type's name and its receiver all pass these checks.
				if (AreStringsDifferent(containingNamespace?.ToString(), GetResource(8848)))
				{
					result = true;
				}
				else if (AreStringsDifferent(containingType != null ? GetSymbolName(containingType) : null, GetResource(8874)))
				{
					result = true;
				}
				else if (!(GetReceiverType(method) is INamedTypeSymbol receiverType))
				{
					result = true;
				}
				else
				{
					var typeArgument = receiverType.TypeArguments.FirstOrDefault();
					SpecialType? specialType = typeArgument != null ? new SpecialType?(GetSpecialType(typeArgument)) : null;
					// The result is false only when the receiver's first type argument is char; a
					// receiver with no type arguments gives true.
					result = specialType != SpecialType.System_Char;
				}
			}
			return result;
		}

	}
}
