/*
 * Holds a Roslyn check for the compiler's async marking and a syntax walker that builds bracketed
 * HNode groups. BracketNodeBuilder gives HNodeWalker square-bracket delimiters and wraps combined
 * nodes in a group labelled "[]".
 */
using Hyperlinq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace RoslynExtensions
{
	static class SymbolExtensions
	{
		internal static bool HasAttribute (this ISymbol symbol)
		{
			// True when any attribute is AsyncStateMachineAttribute from
			// System.Runtime.CompilerServices, which the C# compiler puts on async methods. Both
			// the name and the namespace must match.
			return symbol.GetAttributes().Any (a => a.AttributeClass.Name == "AsyncStateMachineAttribute" && a.AttributeClass.ContainingNamespace?.ToString() == "System.Runtime.CompilerServices");
		}
	}
}

namespace SyntaxWalkers
{
	class BracketNodeBuilder : HNodeWalker
	{
		protected override char GetOpenDelimiter()
			=>'['
			;

		protected override char GetCloseDelimiter()
			=>']'
			;

		protected override bool IsBracketed()
			=>true
			;

		public BracketNodeBuilder (int position, SemanticModel semanticModel)
			: base (position, semanticModel)
		{ }

		protected override HNode CombineNodes (HNode left, HNode right)
		{
			return HNodeFactory.Group ((HNode)"[]", new HNode[] { left, right });
		}

		protected override HNode CombineWithFlags (HNode left, HNode right, bool withDoublePlus, bool withPlusStar, bool withPlus)
		{
			// Operators appear in the fixed order ++, +*, + before the two operands, with null in
			// each unset flag's slot.
			return HNodeFactory.Group ((HNode)"[]", new HNode[] { withDoublePlus ? HNodeFactory.Operator("++") : null, withPlusStar ? HNodeFactory.Operator("+*") : null, withPlus ? HNodeFactory.Operator("+") : null, left, right });
		}
	}
}
