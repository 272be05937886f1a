using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using LINQPad.LanguageServices;
using ActiproSoftware.Products.SyntaxEditor;
using LinqPadSymbols;
using Platform;

namespace CodeSuggestions
{
	internal abstract partial class MemberListBuilder
	{
		private CustomMemberListItem[] BuildCustomMembers (CompletionService completionService, CompletionList completions)
		{
			// Null instead of an empty array when there is nothing to show.
			if (completions == null || completions.Items.Length == 0)
				return null;

			// Items without a display prefix get true for the third argument; the description is
			// built lazily on demand.
			// Choosing an item applies the service's change through the context's applier.
			var context = new CompletionContext { Owner = this, completionService = completionService };
			return completions.Items.Select (item => new CustomMemberListItem (item.DisplayText, (int)GetKeywordIcon (item.Tags.ToArray ()), item.DisplayTextPrefix == null, () => MemberListItem.GetDescription (this, item))
			{
				LanguageData = item,
				CustomAction = context.CreateMemberItem (item).CustomAction
			}).ToArray ();
		}
		
		/// <summary>
		/// Selects the next or previous item in the member list.
		/// </summary>
		/// <returns>The 0-based index of the item to select; otherwise, null.</returns>
		/// <param name="textLength">The length of the text entered in the member list.</param>
		/// <param name="selectedIndex">The 0-based index of the currently selected item.</param>
		public virtual int? FindNextPreviousMethod (int selectedIndex, int textLength)
		{
			return null;
		}
		
		/// <summary>
		/// Gets an image resource from a list of supported item tags.
		/// </summary>
		/// <returns>The icon resource to use for the completion item.</returns>
		/// <param name="tags">The list of tags to compare.</param>
		private IconResource GetKeywordIcon (string[] tags)
		{
			// Method is checked before Property and Field; untagged items fall back to the public
			// method icon.
			if (tags.Contains ("Method"))
				return tags.Contains ("Internal") ? IconResource.InternalMethod : IconResource.PublicMethod;
			if (tags.Contains ("Property"))
				return tags.Contains ("Internal") ? IconResource.InternalProperty : IconResource.PublicProperty;
			if (tags.Contains ("Field"))
				return tags.Contains ("Internal") ? IconResource.InternalField : IconResource.PublicField;

			return IconResource.PublicMethod;
		}
		
		private void AddSymbolItem (IList<CustomMemberListItem> items, ISymbol symbol)
		{
			// Null and error-type symbols produce no entry.
			if (symbol == null || symbol.Kind == SymbolKind.ErrorType)
				return;
			
			var namedSymbol = symbol as INamedTypeSymbol;

			if (namedSymbol != null && namedSymbol.IsGenericType)
			{
				// The lookup runs one character before the caret, so the position is inside the
				// identifier being typed rather than after it.
				var ns = GetSemanticModel ().LookupNamespacesAndTypes (GetCaretOffset () - 1, null, symbol.Name);
				var excludeNamespaces = !ns.Any ();
				var generatedPath = SymbolNameHelper.GetContainingName (symbol, "");

				// An empty generated name gets no separator, so no prefix is stripped for symbols
				// in the global namespace.
				if (generatedPath != "")
					generatedPath += ConfigValues.GetNamespaceSeparators ()[0].ToString ();

				var nsPath = symbol.ToString ();
				
				// Drops the generated namespace prefix only when the name resolves at the caret;
				// for example "A.B.List<T>" with prefix "A.B." becomes "List<T>". When the lookup
				// finds nothing, the full name is kept.
				if (!excludeNamespaces && generatedPath != "" && nsPath.StartsWith (generatedPath))
					nsPath = nsPath.Substring (generatedPath.Length);

				var constraintPair = new CustomMemberListItem (nsPath, GetSymbolSortOrder (symbol), false, "")
				{
					LanguageData = symbol,
					AutoSuggestedItem = true
				};

				items.Add (constraintPair);
			}
			else
			{
				// Reuses an entry matched first by display text, then by symbol name, so a symbol
				// already listed is only flagged as auto-suggested and never added twice.
				var memberPair = items.FirstOrDefault (item => item.DisplayText == symbol.Name) ??
				                 items.FirstOrDefault (item => item.LanguageData != null && ((ISymbol) item.LanguageData).Name == symbol.Name);

				if (memberPair == null)
				{
					var ns = GetSemanticModel ().LookupNamespacesAndTypes (GetCaretOffset () - 1, null, symbol.Name);
					var excludeNamespaces = !ns.Any ();

					// A symbol that resolves by name at the caret is not added here, so no
					// duplicate entry appears beside one the completion service already lists.
					if (excludeNamespaces)
					{
						memberPair = new CustomMemberListItem (symbol.ToString (), GetSymbolSortOrder (symbol), false, "")
						{
							LanguageData = symbol
						};
					
						items.Add (memberPair);
					}
				}
				
				if (memberPair != null)
					memberPair.AutoSuggestedItem = true;
			}
		}
		
		/// <summary>
		/// A method that can be overriden by derived classes to create the list item for a group of overloads.
		/// </summary>
		protected virtual CustomMemberListItem CreateOverloadedItem (IEnumerable<ISymbol> symbols)
		{
			// Assumes a non-empty group; First throws on empty input. Name, sort order and
			// description come from the first overload.
			var firstSymbol = symbols.First ();
			var overloadCount = symbols.Count ();
			var allObsolete = symbols.All (SymbolNameHelper.IsObsolete);

			return new CustomMemberListItem (firstSymbol.Name, GetSymbolSortOrder (firstSymbol), allObsolete, () => CreateHyperlink (firstSymbol, overloadCount))
			{
				LanguageData = firstSymbol
			};
		}
		
		private bool IsNamespaceOrTypeVisible (ISymbol symbol)
		{
			var namespaceSymbol = symbol as INamespaceSymbol;

			// Only namespaces and types are filtered; every other symbol kind counts as visible.
			if (namespaceSymbol != null && !IsNamespaceIncluded (namespaceSymbol))
				return false;

			var typeSymbol = symbol as ITypeSymbol;

			if (typeSymbol != null && !IsTypeIncluded (typeSymbol))
				return false;

			return true;
		}
	}
}
