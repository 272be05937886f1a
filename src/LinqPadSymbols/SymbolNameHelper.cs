using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;

namespace LinqPadSymbols
{
	/// <summary>Names, kinds and documentation of Roslyn symbols, as the member list and tooltips show them.</summary>
	public static class SymbolNameHelper
	{
		/// <summary>The symbol's namespace name, or the default for the global namespace or none.</summary>
		public static string GetContainingName (ISymbol symbol, string defaultName)
		{
			var ns = symbol?.ContainingNamespace;
			return ns == null || ns.IsGlobalNamespace ? defaultName : ns.ToDisplayString();
		}

		public static bool IsObsolete (ISymbol symbol) =>
			symbol.GetAttributes().Any (a => a.AttributeClass?.Name == nameof (System.ObsoleteAttribute) && a.AttributeClass.ContainingNamespace?.ToDisplayString() == "System");

		public static IEnumerable<ITypeSymbol> GetTypeArguments (ISymbol symbol) =>
			symbol is IMethodSymbol m ? m.TypeArguments : Enumerable.Empty<ITypeSymbol>();

		/// <summary>What the member gives: a method's return type (none for a Sub), a property's, field's or event's type.</summary>
		public static ITypeSymbol GetReturnType (ISymbol symbol) =>
			symbol is IMethodSymbol m ? (m.ReturnsVoid ? null : m.ReturnType)
			: symbol is IPropertySymbol p ? p.Type
			: symbol is IFieldSymbol f ? f.Type
			: (symbol as IEventSymbol)?.Type;

		public static bool IsErrorType (ITypeSymbol type) => type.TypeKind == TypeKind.Error;

		public static bool IsNullable (ITypeSymbol type) => type.OriginalDefinition.SpecialType == SpecialType.System_Nullable_T;

		public static ITypeSymbol GetNullableUnderlyingType (ITypeSymbol type) => ((INamedTypeSymbol)type).TypeArguments[0];

		public static bool IsConstructor (ISymbol symbol) => symbol is IMethodSymbol m && (m.MethodKind == MethodKind.Constructor || m.MethodKind == MethodKind.StaticConstructor);

		/// <summary>The symbol's XML documentation, found through its reference's documentation provider; null when it has none.</summary>
		public static SymbolDocumentation GetDocumentation (ISymbol symbol, CultureInfo culture, bool expandIncludes, CancellationToken cancelToken)
		{
			string xml = symbol.GetDocumentationCommentXml (culture, expandIncludes, cancelToken);
			if (string.IsNullOrWhiteSpace (xml)) return null;
			try { return new SymbolDocumentation (XElement.Parse (xml)); }
			catch (System.Xml.XmlException) { return null; }
		}
	}

	/// <summary>One member's documentation element: its summary and parameter texts as markup.</summary>
	public class SymbolDocumentation
	{
		readonly XElement member;
		internal SymbolDocumentation (XElement member) { this.member = member; }

		static string InnerXml (XElement e) => e == null ? null : string.Concat (e.Nodes().Select (n => n.ToString()));

		public string Summary () => InnerXml (member.Element ("summary"));

		public string GetParameter (string name) => InnerXml (member.Elements ("param").FirstOrDefault (p => (string)p.Attribute ("name") == name));
	}

	/// <summary>Member list icon indexes.</summary>
	public static class MatchHelper
	{
		/// <summary>The icon index of a symbol kind with an access: four access icons a kind, extension methods apart.</summary>
		public static int ComputeRank (string kind, string access, bool isExtension)
		{
			if (isExtension) return 40;
			string[] kinds = { ResourceStrings.StringTable.GetString (7450), ResourceStrings.StringTable.GetString (9006), "Method", "Property", "Field", "Event", ResourceStrings.StringTable.GetString (8992), "Parameter", "Namespace" };
			string[] accesses = { "Public", ResourceStrings.StringTable.GetString (9032), "Protected", "Private" };
			int k = System.Array.IndexOf (kinds, kind), a = System.Array.IndexOf (accesses, access);
			return (k < 0 ? kinds.Length : k) * 4 + (a < 0 ? 0 : a);
		}
	}
}
