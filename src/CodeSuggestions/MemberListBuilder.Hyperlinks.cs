using System.Linq;
using Hyperlinq;
using LINQPad.LanguageServices;
using Microsoft.CodeAnalysis;

namespace CodeSuggestions
{
	internal abstract partial class MemberListBuilder
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private string GetPowerTickPrefix()
		{
			string prefix = "";
			string language = (string)GetTwoLetterIsoLanguageName(GetCurrentCulture());
			// A tick character other than the backtick takes priority over every culture branch
			// and builds the prefix around that character.
			bool customTick = AutocompletionManager.PowerTickCharacter != '`';
			if (customTick)
			{
				prefix = (string)ConcatThree(GetResourceString(8682), AutocompletionManager.PowerTickCharacter.ToString(), GetResourceString(3180));
			}
			else if (StringEquals(language, GetResourceString(8692)) || StringEquals(language, GetResourceString(8700)))
			{
				prefix = (string)GetResourceString(8708);
			}
			else if (StringEquals(language, GetResourceString(8722)))
			{
				prefix = (string)GetResourceString(8730);
			}
			else if (StringEquals(language, GetResourceString(8744)) || StringEquals(language, GetResourceString(8752)))
			{
				prefix = (string)GetResourceString(8760);
			}
			else if (StringEquals(language, GetResourceString(8774)) || StringEquals(language, GetResourceString(8782)))
			{
				prefix = (string)GetResourceString(8790);
			}
			else if (StringEquals(language, GetResourceString(8804)))
			{
				prefix = (string)GetResourceString(8812);
			}
			else if (StringNotEquals(language, GetResourceString(8826)))
			{
				prefix = (string)GetResourceString(8834);
			}
			return prefix;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected HNode CreateHyperlink(ISymbol symbol, int overloadCount, bool appendTemplate = false)
		{
			// The link is built with no type information, from the given overload count and the
			// program's input references.
			HNode node = ((SymbolTooltips.SymbolTooltipFormatter)GetDescriptionBuilderOf(this, 0)).FormatSymbol(symbol, default(TypeInfo?), overloadCount, null, null, ((UserProgram)Program).Input.References);
			if (appendTemplate)
			{
				node = (HNode)CombineNodes(node, InlineMarkup.HtmlBuilderBase.PageTemplate);
			}
			return node;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool IsNotSpecialMethod(ISymbol symbol)
		{
			var method = symbol as IMethodSymbol;
			bool result;
			// Non-methods and non-extension methods give true; only extension methods give false.
			if (method == null)
			{
				result = true;
			}
			else
			{
				result = !IsExtensionMethod(method);
			}
			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool IsBrowsableProperty(ISymbol symbol)
		{
			var property = symbol as IPropertySymbol;
			bool result;
			// Indexers, since they have parameters, and properties of one excluded type name are
			// never shown.
			if (property == null || property.Parameters.Any() || StringEquals(GetSymbolName(GetPropertyType(property)), GetResourceString(8898)))
			{
				result = false;
			}
			else if (StringEquals(GetSymbolName(property), GetResourceString(8928)))
			{
				result = false;
			}
			else
			{
				var propertyType = (ITypeSymbol)GetPropertyType(property);
				// The remaining properties are shown only when their type implements at least one
				// interface that passes the cached match.
				result = propertyType.AllInterfaces.Any(DelegateCache.Instance.IsNamedType);
			}
			
			return result;
		}
	}
}
