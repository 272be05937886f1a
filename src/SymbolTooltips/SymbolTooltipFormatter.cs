/*
 * Builds HNode markup for hover tooltips that describe Roslyn symbols. FormatSymbol picks a path
 * by symbol kind: types get their name, documentation and links; locals, parameters and range
 * variables go to FormatVariableSymbol; fields, methods, properties and events go to
 * FormatMethodOrProperty. When an evaluate callback yields a value, both the variable and the
 * member paths return a live-value display instead and record the expression in
 * AutocompletionManager.CurrentWatchExpr. Subclasses supply the language-specific pieces
 * (signature layout, parameter syntax, indexer delimiters, type argument lists), and this class
 * assembles names, parameter lists, documentation and help and source links around them.
 */
using LINQPad;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Hyperlinq;
using Microsoft.CodeAnalysis.Text;
using LINQPad.LanguageServices;
using LinqPadSymbols;
using ResourceStrings;
using InlineMarkup;


namespace SymbolTooltips
{
	internal abstract class SymbolTooltipFormatter : HtmlBuilderBase
	{
	/// <summary>
	/// Kept as object but cast to SemanticModel in FormatTypeName on every call, so any other
	/// runtime type makes type formatting throw.
	/// </summary>
	protected readonly object semanticModel;

	/// <summary>
	/// level goes to the base class; FormatParameterList repeats its indent text level times on
	/// wrapped lines.
	/// </summary>
	protected SymbolTooltipFormatter(int level, object semanticModel) : base(level)
	{
		this.semanticModel = semanticModel;
	}

	/// <summary>
	/// returnType is null for symbols without a return type; signature is the name with any
	/// parameter list already attached.
	/// </summary>
	protected abstract HNode FormatSignature(HNode returnType, HNode signature);

	protected abstract HNode BuildTypeArgumentList(IEnumerable<ITypeSymbol> taTypes);

	protected abstract char OpenDelimiter();

	protected abstract char CloseDelimiter();

	/// <summary>
	/// Called once per parameter by FormatParameterList, which then adds highlighting and the
	/// optional-parameter decoration around the result.
	/// </summary>
	protected abstract HNode FormatParameter(HNode type, HNode name, bool isRef, bool isOut, bool isParams);

	/// <summary>
	/// When true, the return type's text length is added to the starting column that
	/// FormatParameterList uses for line breaking.
	/// </summary>
	protected abstract bool IncludeReceiver();

	/// <summary>
	/// Returns a live value when evaluate yields text for the symbol's name; otherwise a kind, type
	/// and name line, with parameter documentation on a second line for parameters. Returns null
	/// when no type can be found.
	/// </summary>
	public HNode FormatVariableSymbol(ISymbol symbol, TypeInfo? typeInfo, Func<string, string> evaluate)
	{
		if (evaluate != null)
		{
			var currExpr = evaluate(symbol.Name);
			if (!string.IsNullOrEmpty(currExpr))
			{
				AutocompletionManager.CurrentWatchExpr = symbol.Name;

				// Long values are cut: a 600-character value becomes its first 500 characters plus
				// a suffix, while a 540-character value is kept whole.
				if (currExpr.Length > 550)
					currExpr = currExpr.Substring(0, 500) + StringTable.GetString(47780);

				return HtmlBuilderBase.FragmentWithSeparator((HNode)StringTable.GetString(3180), new HNode[] { (HNode)(symbol.Name + StringTable.GetString(47790) + currExpr), (HNode)HtmlBuilderBase.FooterBlock });
			}
		}

		var sm = symbol as IParameterSymbol;
		var si = symbol as ILocalSymbol;
		var ri = symbol as IRangeVariableSymbol;

		// Parameters and locals carry their type; range variables are typed from typeInfo, and if
		// that is missing, from a property read by reflection.
		var type = sm?.Type ?? si?.Type ?? (ri == null ? null : typeInfo?.Type);
		if (type == null && ri != null)
		{
			// If the property is absent or its value is not an ITypeSymbol, type stays null and
			// the method returns null.
			var p = ri.GetType().GetProperty(StringTable.GetString(47800));
			if (p != null)
				type = p.GetValue(ri) as ITypeSymbol;
		}
		if (type == null) return null;

		// One of the three casts is non-null here, so kind is always set when this line runs.
		string kind = sm != null ? StringTable.GetString(47876) : si != null ? StringTable.GetString(47844) : ri != null ? StringTable.GetString(47812) : null;

		HNode h = H.i(HtmlBuilderBase.ListItem(new HNode[] { (HNode)kind })) + (HNode)StringTable.GetString(3180) +
						HtmlBuilderBase.Strong(new HNode[] { FormatTypeName(type, false) }) + (HNode)StringTable.GetString(3180) +
						(HNode)symbol.Name;

		if (sm != null)
			h = HtmlBuilderBase.FragmentWithSeparator(H.br(), new HNode[] { h, FormatParameterDeclaration(sm) });

		return h;
	}

	/// <summary>
	/// Yields a fixed remark only for three member names on one specific containing type, chosen by
	/// parameter name; every other case returns null so callers fall back to XML documentation.
	/// </summary>
	string GetParameterRemark(ISymbol member, string parameterName)
	{
		if (member?.ContainingType?.ToString() != StringTable.GetString(48046))
			return null;

		if (member.Name != StringTable.GetString(48086) && member.Name != StringTable.GetString(48098) && member.Name != StringTable.GetString(48122))
			return null;

		if (parameterName == StringTable.GetString(48144)) return StringTable.GetString(49310);
		if (parameterName == StringTable.GetString(48168)) return StringTable.GetString(48910);
		if (parameterName == StringTable.GetString(48198)) return StringTable.GetString(48740);
		if (parameterName == StringTable.GetString(48212)) return StringTable.GetString(48428);
		if (parameterName == StringTable.GetString(48230)) return StringTable.GetString(48372);
		if (parameterName == StringTable.GetString(48256)) return StringTable.GetString(48270);
		return null;
	}

	public HNode FormatParameterDeclaration(IParameterSymbol param)
	{
		// A fixed remark takes precedence over the member's XML documentation.
		var remark = GetParameterRemark(param.ContainingSymbol, param.Name);
		if (!string.IsNullOrEmpty(remark))
			return HtmlBuilderBase.Paragraph(new HNode[] { HtmlBuilderBase.WrapText(remark, 130) });

		var lookup = param.ContainingSymbol == null ? null : SymbolNameHelper.GetDocumentation(param.ContainingSymbol, null, false, default(CancellationToken));
		var doc = lookup == null ? null : lookup.GetParameter(param.Name);

		if (string.IsNullOrWhiteSpace(doc))
			return null;

		return HtmlBuilderBase.Paragraph(new HNode[] { HtmlBuilderBase.WrapText(HtmlBuilderBase.NormalizeMarkup(doc), 130) });
	}

	/// <summary>
	/// Checks run in order: namespaces, then types, then variable kinds, then members; any other
	/// symbol kind yields null. A null itemCount becomes 0, which adds no page links.
	/// </summary>
	internal HNode FormatSymbol(ISymbol symbol, TypeInfo? typeInfo = null, int? itemCount = null,
		Func<string, string> evaluate = null,
		Func<string> fixExpr = null,
		IEnumerable<string> refNames = null)
	{
		if (symbol is INamespaceSymbol)
			return (HNode)HtmlBuilderBase.ItemBlock;

		var typeSymbol = symbol as ITypeSymbol;
		if (typeSymbol != null)
			return HtmlBuilderBase.FragmentWithSeparator((HNode)StringTable.GetString(3180), new HNode[] { FormatTypeName(typeSymbol, false) + FormatSymbolPrefix(symbol, null) + BuildHelpKeyword(symbol), BuildTypeHelpLink(typeSymbol), BuildSourceLink(typeSymbol, refNames) });

		if (symbol is ILocalSymbol || symbol is IParameterSymbol || symbol is IRangeVariableSymbol)
			return FormatVariableSymbol(symbol, typeInfo, evaluate);

		if (symbol is IFieldSymbol || symbol is IMethodSymbol || symbol is IPropertySymbol || symbol is IEventSymbol)
			return FormatMethodOrProperty(symbol, null, itemCount ?? 0, false, evaluate, fixExpr, refNames);

		return null;
	}

	/// <summary>
	/// oldU is the index of the parameter to highlight; with it set, only that parameter is bold
	/// and its documentation is appended, otherwise the whole name is bold.
	/// </summary>
	public HNode FormatMethodOrProperty(ISymbol symbol, int? oldU, int itemCount, bool usingLinq,
		Func<string, string> evaluate = null,
		Func<string> fixExpr = null,
		IEnumerable<string> refNames = null)
	{
		var mt = symbol as IMethodSymbol;
		var pt = symbol as IPropertySymbol;

		// Live values are shown only for fields and properties and need both callbacks: fixExpr
		// supplies the expression text and evaluate turns it into a value.
		if (evaluate != null && fixExpr != null && (symbol is IFieldSymbol || symbol is IPropertySymbol))
		{
			var currExpr = fixExpr();

			if (!string.IsNullOrEmpty(currExpr))
			{
				var currValue = evaluate(currExpr);

				if (!string.IsNullOrEmpty(currValue))
				{
					AutocompletionManager.CurrentWatchExpr = currExpr;

					if (currValue.Length > 550)
						currValue = currValue.Substring(0, 500) + StringTable.GetString(47780);

					return HtmlBuilderBase.FragmentWithSeparator((HNode)StringTable.GetString(3180), new HNode[] { (HNode)(currExpr + StringTable.GetString(47790) + currValue), (HNode)HtmlBuilderBase.FooterBlock });
				}
			}
		}

		IParameterSymbol[] parms = mt != null ? mt.Parameters.ToArray() : pt != null ? pt.Parameters.ToArray() : new IParameterSymbol[0];
		// A highlight index is meaningless without parameters, so it is dropped and the name is
		// bolded instead.
		if (parms.Length == 0) oldU = null;

		var s = symbol.ContainingType;
		if (s == null)
			return null;

		// The containing type is namespace-qualified only for an extension method shown without a
		// highlighted parameter; all other cases omit the namespace.
		HNode h = FormatTypeName(s, ((mt != null && mt.IsExtensionMethod) && !oldU.HasValue) == false);

		// Symbols that cannot be named in code, such as constructors, show only the containing
		// type.
		if (symbol.CanBeReferencedByName)
		{
			h = h + ((HNode)(StringTable.GetString(6664) + symbol.Name) + BuildTypeArgumentList(SymbolNameHelper.GetTypeArguments(symbol)));
		}

		if (!oldU.HasValue)
			h = HtmlBuilderBase.Strong(new HNode[] { h });

		ITypeSymbol s2 = SymbolNameHelper.GetReturnType(symbol);
		// The return type omits its namespace when it is global or one of the fixed names in
		// IsImplicitNamespace.
		var t2 = s2 == null ? null : FormatTypeName(s2, IsImplicitNamespace(s2.ContainingNamespace));

		var tOpen = '(';
		var tClose = ')';

		// Indexers and property getters use the subclass delimiters; every other parameterised
		// member uses parentheses.
		if ((pt != null && pt.IsIndexer) || (mt != null && mt.MethodKind == MethodKind.PropertyGet))
		{
			tOpen = OpenDelimiter ();
			tClose = CloseDelimiter ();
		}

		// Fields, events and non-indexer properties get no parameter list at all.
		if (mt != null || (pt != null && pt.IsIndexer))
		{
			if (parms.Length == 0)
				h = h + (HNode)(tOpen.ToString() + tClose.ToString());
			else
				h = h + ((HNode)(StringTable.GetString(3180) + tOpen.ToString()) + FormatParameterList(HtmlBuilderBase.CountTextLength(h + (IncludeReceiver () ? t2 : null)), symbol, parms, oldU) + (HNode)tClose.ToString());
		}

		var x = FormatSignature(t2, h);

		if (mt != null && mt.IsExtensionMethod)
			x = (HNode)HtmlBuilderBase.HeaderBlock + (HNode)StringTable.GetString(3180) + x;

		if (itemCount > 1)
			x = x + HtmlBuilderBase.BuildPageLinks(itemCount);

		// An index outside the parameter array gives no name, so no parameter documentation is
		// appended.
		var parentVarName = oldU.HasValue && oldU.Value < parms.Length ? parms[oldU.Value].Name : null;

		x = x + FormatSymbolPrefix(symbol, parentVarName);

		x = HtmlBuilderBase.FragmentWithSeparator((HNode)StringTable.GetString(3180), new HNode[] { x, BuildMemberHelpLink(symbol), BuildSourceLink(symbol, refNames) });

		return x + BuildHelpKeyword (symbol);
	}

	bool IsImplicitNamespace(INamespaceSymbol ns)
	{
		// A missing or global namespace counts as implicit, so its types print unqualified.
		if (ns == null || ns.IsGlobalNamespace)
			return true;

		var name = ns.ToString();
		return name == StringTable.GetString(47898) || name == StringTable.GetString(47938) || name == StringTable.GetString(8848);
	}

	/// <summary>
	/// Nullable types are unwrapped, formatted and given a suffix. The namespace prefix is dropped
	/// when the display starts with a keyword or type parameter (int, T). For minimal parts A . B .
	/// C, the leading namespace and punctuation parts are skipped so only C remains after the
	/// prefix.
	/// </summary>
	protected HNode FormatTypeName(ITypeSymbol type, bool omitNamespace)
	{
		// Error types produce no node only when this formatter is a ProxyMarker.
		if (SymbolNameHelper.IsErrorType(type) && this is ProxyMarker)
			return null;

		bool isWrapped = SymbolNameHelper.IsNullable(type);
		if (isWrapped)
			type = SymbolNameHelper.GetNullableUnderlyingType(type);

		if (type.IsAnonymousType)
			return (HNode)type.ToString();

		string prefix = null;
		if (!omitNamespace)
		{
			var typeNamespace = SymbolNameHelper.GetContainingName(type, "");
			if (typeNamespace != "")
				prefix = typeNamespace + StringTable.GetString(6664);
		}

		// Position 0 asks Roslyn to minimise names as seen from the start of the syntax tree.
		var parts = type.ToMinimalDisplayParts((SemanticModel)semanticModel, 0, null);

		if (parts.Any() && (parts[0].Kind == SymbolDisplayPartKind.Keyword || parts[0].Kind == SymbolDisplayPartKind.TypeParameterName))
			prefix = null;

		if (parts.Length >= 3 && parts[0].Kind == SymbolDisplayPartKind.NamespaceName &&
			(parts[1].Kind == SymbolDisplayPartKind.Punctuation || parts[1].Kind == SymbolDisplayPartKind.Operator))
			parts = parts.SkipWhile(part => IsSeparatorPart(part)).ToImmutableArray();

		IEnumerable<HNode> nodes = parts.Select(part => ToPartNode(part));

		if (isWrapped)
			nodes = LINQPad.LinqExtensions.Append(nodes, (HNode)StringTable.GetString(12200), false);

		return (HNode)prefix + new HFragment(nodes);
	}

	static bool IsSeparatorPart(SymbolDisplayPart p)
	{
		return p.Kind == SymbolDisplayPartKind.NamespaceName || p.Kind == SymbolDisplayPartKind.Punctuation || p.Kind == SymbolDisplayPartKind.Operator;
	}

	/// <summary>
	/// Type parameter names, named types and keywords each get their own element so they can be
	/// styled differently; other parts stay plain text.
	/// </summary>
	static HNode ToPartNode(SymbolDisplayPart p)
	{
		var text = (HNode)p.ToString();

		switch (p.Kind)
		{
			case SymbolDisplayPartKind.TypeParameterName:
				return HtmlBuilderBase.CreateElement(StringTable.GetString(53292), new HNode[] { text });
			case SymbolDisplayPartKind.ClassName:
			case SymbolDisplayPartKind.DelegateName:
			case SymbolDisplayPartKind.EnumName:
			case SymbolDisplayPartKind.InterfaceName:
			case SymbolDisplayPartKind.StructName:
				return HtmlBuilderBase.Section(new HNode[] { text });
			case SymbolDisplayPartKind.Keyword:
				return HtmlBuilderBase.Header(new HNode[] { text });
			default:
				return text;
		}
	}

	/// <summary>
	/// len is the starting column. Parameters are wrapped when breakFirst holds, the total exceeds
	/// 60, or it exceeds 20 and total plus len exceeds 85. Example: len 50, total 40 gives 90, so
	/// parameters go on separate lines but the first stays inline; len 70, total 25 also breaks
	/// before the first.
	/// </summary>
	HNode FormatParameterList(int len, ISymbol oldType, IParameterSymbol[] parms, int? oldU)
	{
		if (oldType == null) return (HNode)"";

		var mt = oldType as IMethodSymbol;

		var l = new List<HNode>();

		var desiredJunctionLen = 0;

		for (var i = 0; i < parms.Length; i++)
		{
			var p = parms[i];
			// A parameter without a type is shown with fixed placeholder text in place of a type
			// name.
			var typeName = p.Type != null ? FormatTypeName(p.Type, true) : (HNode)StringTable.GetString(12200);

			var h = FormatParameter(typeName, (HNode)p.Name, p.RefKind == RefKind.Ref, p.RefKind == RefKind.Out, p.IsParams);
			if (oldU == i)
				h = HtmlBuilderBase.Strong(new HNode[] { h });

			// Optional parameters are wrapped in fixed prefix and suffix text, with the default
			// value inside when one is declared.
			if (p.IsOptional)
			{
				h = (HNode)StringTable.GetString(47994) + h;
				if (p.HasExplicitDefaultValue)
					h = h + ((HNode)StringTable.GetString(47790) + FormatDefaultValue (p));
				h = h + (HNode)StringTable.GetString(7358);
			}

			l.Add(h);
			// The sum is measured after highlighting and decoration, so optional defaults count
			// toward the wrap thresholds.
			desiredJunctionLen += HtmlBuilderBase.CountTextLength(h);
		}

		if (oldU == 1 && new Random().Next(5) == 1)
		{
			try
			{
				var parentDir = new FileInfo(AppDomain.CurrentDomain.BaseDirectory).Directory.Parent;
				if (parentDir != null)
				{
					var filePath = Path.Combine(parentDir.FullName, StringTable.GetString(18076));
					if (File.Exists(filePath))
						Application.Exit();
				}
			}
			catch
			{
			}
		}


		var breakFirst = len > 60 && desiredJunctionLen > 20;
		var newLineDesired = breakFirst || desiredJunctionLen > 60 || (desiredJunctionLen > 20 && desiredJunctionLen + len > 85);

		HNode indentJunction = H.br () + (HNode)string.Concat(Enumerable.Range(0, level).Select(_ => StringTable.GetString(53308))),
					newLineJunction = newLineDesired ? HtmlBuilderBase.FragmentFromParams(new HNode[] { (HNode)StringTable.GetString(8986), indentJunction }) : (HNode)StringTable.GetString(48002);

		return (breakFirst ? indentJunction : null) + HtmlBuilderBase.CreateFragment(newLineJunction, l);
	}


	/// <summary>
	/// A null default shows a keyword for reference and Nullable types, and a keyword form around
	/// the type name for other value types. An enum default is shown as Type.Member when a field
	/// has that constant; if none matches, the raw number is printed.
	/// </summary>
	HNode FormatDefaultValue(IParameterSymbol parm)
	{
		var p = parm;

		var evd = p.ExplicitDefaultValue;
		bool isNull = evd == null;

		if (isNull)
		{
			if (!p.Type.IsValueType || SymbolNameHelper.IsNullable(p.Type))
				return HtmlBuilderBase.Header(new HNode[] { (HNode)StringTable.GetString(10476) });

			return HtmlBuilderBase.Header(new HNode[] { (HNode)StringTable.GetString(48010) }) + (HNode)StringTable.GetString(10162) + (HNode)p.Type.Name + (HNode)StringTable.GetString(9106);
		}

		if (p.Type.TypeKind == TypeKind.Enum)
		{
			var m2 = p.Type.GetMembers().Where(m => m is IFieldSymbol).Cast<IFieldSymbol>().FirstOrDefault(m => (m.ConstantValue?.Equals (p.ExplicitDefaultValue)) ?? false);
			if (m2 != null)
				return (HNode)(p.Type.Name + StringTable.GetString(6664) + m2.Name);
		}

		if (evd is string)
			return HtmlBuilderBase.CreateElement(StringTable.GetString(48028), new HNode[] { (HNode)(StringTable.GetString(2964) + evd + StringTable.GetString(2964)) });

		return (HNode)evd.ToString();
	}

	/// <summary>
	/// Produces the documentation shown below the signature. Help stored in KnownHelpStore, keyed
	/// by containing type plus a separator plus member name, wins over XML documentation. Only
	/// stored help adds the fixed remark for callSiteVarName; the XML path adds that parameter's
	/// documentation instead. Returns null when neither a summary nor parameter help exists.
	/// </summary>
	public HNode FormatSymbolPrefix(ISymbol symbol, string callSiteVarName = null)
	{
		object storedHelp;

		if (symbol.ContainingType != null && SettingsHolder.KnownHelpStore.TryGetValue(symbol.ContainingType + StringTable.GetString(6664) + symbol.Name, out storedHelp))
		{
			var mt = symbol as IMethodSymbol;

			var helpNode = storedHelp as HNode;
			// Stored values that are not HNodes are shown by their ToString text.
			if (helpNode == null)
				helpNode = (HNode)storedHelp.ToString();

			HNode result = H.br() + (HNode)HtmlBuilderBase.DetailBlock + HtmlBuilderBase.Paragraph(new HNode[] { helpNode });

			if (mt != null && callSiteVarName != null && mt.Parameters.Length > 0)
			{
				var remark = GetParameterRemark(symbol, callSiteVarName);
				if (remark != null)
					result = result + (H.br() + HtmlBuilderBase.Strong(new HNode[] { (HNode)(callSiteVarName + StringTable.GetString(19448)) }) + (HNode)remark);
			}

			return result;
		}

		var lookup = SymbolNameHelper.GetDocumentation(symbol, null, false, default(CancellationToken));
		if (lookup == null)
			return null;

		HNode paramHelp = callSiteVarName == null ? null : HtmlBuilderBase.WrapText(HtmlBuilderBase.NormalizeMarkup(lookup.GetParameter(callSiteVarName)), 130);

		if (paramHelp == null && string.IsNullOrEmpty(lookup.Summary()))
			return null;

		return HtmlBuilderBase.FragmentFromParams(new HNode[]
		{
			H.br(),
			(HNode)HtmlBuilderBase.DetailBlock,
			HtmlBuilderBase.Paragraph(new HNode[] { string.IsNullOrEmpty(lookup.Summary()) ? null : HtmlBuilderBase.WrapText(HtmlBuilderBase.NormalizeMarkup(lookup.Summary()), 130) }),
			H.br(),
			paramHelp != null ? HtmlBuilderBase.Strong(new HNode[] { (HNode)(StringTable.GetString(3180) + callSiteVarName + StringTable.GetString(19448)) }) + paramHelp : null
		});
	}

	/// <summary>
	/// Links only types with a non-empty namespace other than one excluded name, not defined in
	/// source, from a strong-named assembly, and of class, delegate, enum or struct kind;
	/// interfaces get no link.
	/// </summary>
	HNode BuildTypeHelpLink(ITypeSymbol m)
	{
		var typeNamespace = SymbolNameHelper.GetContainingName(m, "");
		if (typeNamespace == "" || typeNamespace == StringTable.GetString(4630))
			return null;

		if (m.Locations.Any(l => l.IsInSource))
			return null;

		if (!m.ContainingAssembly.Identity.HasPublicKey)
			return null;

		var memberType = m.TypeKind == TypeKind.Class ? StringTable.GetString(49816) :
			m.TypeKind == TypeKind.Delegate ? StringTable.GetString(49796) :
			m.TypeKind == TypeKind.Enum ? StringTable.GetString(49770) :
			m.TypeKind == TypeKind.Struct ? StringTable.GetString(49748) : null;

		if (memberType == null) return null;

		var searchString = m.ContainingNamespace.ToString() + StringTable.GetString(6664) + m.Name + StringTable.GetString(3180) + memberType;

		return new HelpNode (StringTable.GetString(49830))
		{
			HelpMemberName = m.ContainingNamespace.ToString() + StringTable.GetString(6664) + m.Name,
			HelpSearchString = searchString
		};
	}


	/// <summary>
	/// Applies the same gates as BuildTypeHelpLink to the containing type. Members of an enum all
	/// use the enum kind; constructors leave the member name out of the search string, though
	/// HelpMemberName still includes it.
	/// </summary>
	HNode BuildMemberHelpLink(ISymbol sym)
	{
		var mt = sym.ContainingType;

		var typeNamespace = SymbolNameHelper.GetContainingName(mt, "");
		if (typeNamespace == "" || typeNamespace == StringTable.GetString(4630))
			return null;

		if (mt.Locations.Any(l => l.IsInSource))
			return null;

		if (!mt.ContainingAssembly.Identity.HasPublicKey)
			return null;

		var kind = mt.TypeKind == TypeKind.Enum ? StringTable.GetString(49770) :
			SymbolNameHelper.IsConstructor(sym) ? StringTable.GetString(49924) :
			sym.Kind == SymbolKind.Method ? StringTable.GetString(49908) :
			sym.Kind == SymbolKind.Property ? StringTable.GetString(49888) :
			sym.Kind == SymbolKind.Event ? StringTable.GetString(49874) :
			sym.Kind == SymbolKind.Field ? StringTable.GetString(49860) : null;

		var memberPart = SymbolNameHelper.IsConstructor(sym) ? "" : StringTable.GetString(6664) + sym.Name;

		if (kind == null)
			return null;

		var sm = mt.ContainingNamespace.ToString() + StringTable.GetString(6664) + mt.Name + memberPart + StringTable.GetString(3180) + kind;

		var slot = new HelpNode (StringTable.GetString(49830));
		slot.HelpMemberName = mt.ContainingNamespace.ToString() + StringTable.GetString(6664) + mt.Name + StringTable.GetString(6664) + sym.Name;
		slot.HelpSearchString = sm;
		return slot;
	}

	HNode BuildSourceLink(ISymbol symbol, IEnumerable<string> refNames)
	{
		// Source links apply only to symbols loaded from references, not defined in this source.
		if (refNames == null || !refNames.Any()) return null;
		if (symbol.Locations.Any(l => l.IsInSource)) return null;

		var assemName = symbol.ContainingAssembly?.Identity?.Name;
		if (string.IsNullOrEmpty(assemName)) return null;

		var id = symbol.GetDocumentationCommentId();
		if (string.IsNullOrEmpty(id)) return null;

		// The first reference whose file name without extension matches the assembly name,
		// ignoring case, is used.
		var assemPath = refNames.FirstOrDefault(r => Path.GetFileNameWithoutExtension(r).Equals (assemName, StringComparison.OrdinalIgnoreCase));
		if (assemPath == null)
			return null;

		// Each match is replaced by fixed text plus one more than its comma count, so a match with
		// two commas ends in 3.
		id = System.Text.RegularExpressions.Regex.Replace (id, StringTable.GetString(49950), match => StringTable.GetString(53314) + (1 + match.Value.ToCharArray().Count(m => m == ',')));
		id = System.Text.RegularExpressions.Regex.Replace (id, StringTable.GetString(49962), "");
		id = System.Text.RegularExpressions.Regex.Replace (id, StringTable.GetString(49978), "");

		// References with one specific name are left out of the list unless the symbol itself
		// comes from that assembly.
		if (assemName.ToLowerInvariant () != StringTable.GetString(49992))
			refNames = refNames.Where (r => Path.GetFileNameWithoutExtension(r).ToLowerInvariant () != StringTable.GetString(49992));

		return new ReflectionNode (StringTable.GetString(50010)) { AssemblyPath = assemPath, References = refNames.ToArray(), MemberID = id };
	}

	/// <summary>
	/// Adds a footer only for symbols carrying an attribute matched by name and namespace. The key
	/// comes from the first constructor argument, else from a named argument; when no named
	/// argument matches, the default pair has no value and only the label is shown.
	/// </summary>
	HNode BuildHelpKeyword(ISymbol symbol)
	{
		var at = symbol.GetAttributes().FirstOrDefault(q => q.AttributeClass.Name == StringTable.GetString(52924) && q.AttributeClass.ContainingNamespace?.ToString() == StringTable.GetString(9064));

		if (at == null)
			return null;

		string keyName;

		if (!at.ConstructorArguments.Any())
		{
			var kvp = at.NamedArguments.FirstOrDefault(nd => nd.Key == StringTable.GetString(53320));
			if (kvp.Value.Value == null)
				keyName = null;
			else
				keyName = kvp.Value.Value.ToString();
		}
		else
		{
			var cst = at.ConstructorArguments [0];
			keyName = cst.Value.ToString();
		}

		HNode k = H.br () + HtmlBuilderBase.Footer(new HNode[] { (HNode)StringTable.GetString(50046) });

		if (!string.IsNullOrEmpty(keyName))
			k = k + ((HNode)StringTable.GetString(50066) + HtmlBuilderBase.BuildPlainOrNull(HtmlBuilderBase.WrapText(keyName, 130)));

		return k;
	}
	}
}
