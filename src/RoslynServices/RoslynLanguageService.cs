/*
 * Finds the symbol under a document offset and builds caret features from it. ResolveSymbolAt
 * moves the offset onto an identifier character, maps it, and resolves the token there to a
 * symbol. GetSymbolLocationRange takes that symbol's first in-source location. FindReferenceRanges
 * scans every non-empty token in the parsed root for tokens that resolve to the same symbol.
 * Stepping through references, reading the declared text and building rename edits all reuse these
 * results, while ComputeSymbolRank scores a symbol on its own from its kind, visibility and
 * extension-method status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using LINQPad.LanguageServices;
using LINQPad;
using ActiproSoftware.SyntaxEditor;

namespace RoslynServices
{
	abstract partial class RoslynLanguageService
	{
		/// <summary>
		/// Named and array types share one kind label, as do range variables and locals, and enums
		/// replace either with their own label. The three internal-related accessibilities fold
		/// into one visibility label, and every other kind or accessibility uses its enum name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static int ComputeSymbolRank(object a)
		{
		  string b;

		  var d = GetSymbolKind(a);
		  if(d == SymbolKind.NamedType || d == SymbolKind.ArrayType)
			b = (string)GetResource(7450);
		  else if(d == SymbolKind.RangeVariable || d == SymbolKind.Local)
			b = (string)GetResource(8992);
		  else
			b = d.ToString();

		  var l = a as INamedTypeSymbol;
		  var e = l != null && GetTypeKind(l) == TypeKind.Enum;
		  if(e)
			b = (string)GetResource(9006);

		  var f = GetAccessibility(a);
		  var c = f == Accessibility.Internal || f == Accessibility.ProtectedAndInternal || f == Accessibility.ProtectedOrInternal
			? (string)GetResource(9032)
			: f.ToString();

		  return SymbolNameMatcher.ComputeRank(b, c, a is IMethodSymbol && IsExtensionMethod((IMethodSymbol)a));
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TextRange? GetSymbolLocationRange(int a)
		{
		  var b = ResolveSymbolAt(a, true, true);
		  if(b==null) return null;
		  
		  var c = b.Locations.FirstOrDefault(d => d.IsInSource);
		  
		  if(c==null) return null;
		  
		  return MappedSpanToTextRange(c.GetMappedLineSpan());
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerable<TextRange> FindReferenceRanges(int a)
		{
		  var b = ResolveSymbolAt(a, true, true);
		  // Returns no ranges for unnamed symbols and for two fixed container and name pairs read
		  // from the string table.
		  if(b==null || b.Name=="" || LinqPadSymbols.SymbolNameHelper.GetContainingName(b, "")=="" && b.Name==ResourceStrings.StringTable.GetString(9052)
			|| LinqPadSymbols.SymbolNameHelper.GetContainingName(b, "")==ResourceStrings.StringTable.GetString(9064) && b.Name==ResourceStrings.StringTable.GetString(9080))
			return Enumerable.Empty<TextRange>();

		  // The query is lazy, so each enumeration rescans and resolves every token in the tree.
		  var c = ((RoslynProgram)Program).RawParseData.Root.DescendantTokens()
			.Where(d => !string.IsNullOrEmpty(d.Text))
			.Select(d => new{ d, h = FindReferencedSymbol(d, true, false) })
			.Where(e => e.h != null && e.h.Equals(b))
			.Select(f => new{ f, i = MappedSpanToTextRange(f.d.GetLocation().GetMappedLineSpan()) }).Where(j => j.i != null)
			.Select(k => k.i.Value);
			
		  var l = GetSymbolLocationRange(a);
		  if(l != null)
		  {
			// The declaration range comes before the scanned references whenever the symbol has a
			// source location.
			c = c.Prepend(l.Value, false);
		  }
		  
		  return c;
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TextRange? FindPreviousReference(int a, int b)
		{
		  var c = FindReferenceRanges(a).OrderByDescending(d => d.StartOffset).ToArray();
		  
		  // Taking the b-th item after the filter steps b references back. With references at 10,
		  // 40 and 70, a caret at 75 and b of 2, the order is 70, 40, 10, so Skip(1) gives 40.
		  // When nothing qualifies, the fallback is the last element of the descending array,
		  // which is the smallest start.
		  var e = c.Where(f => f.EndOffset < a).Skip(b-1).Take(1).ToArray();
		  
		  return e.Length==0 ? (c.Any() ? (TextRange?)c.LastOrDefault() : null) : e[0];
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public TextRange? FindNextReference(int a, int b)
		{
		  var c = FindReferenceRanges(a).OrderBy(d => d.StartOffset).ToArray();
		  
		  // With references at 10, 40 and 70, an offset of 5 and b of 1, this gives 10. At an
		  // offset of 80 nothing qualifies, so the last ascending element, 70, is returned.
		  var e = c.Where(f => f.StartOffset > a).Skip(b-1).Take(1).ToArray();
		  
		  return e.Length==0 ? (c.Any() ? (TextRange?)c.LastOrDefault() : null) : e[0];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetSymbolText(int a)
		{
		  TextRange? b;
		  // The result is null when the symbol has no in-source location.
		  var c = !(b = GetSymbolLocationRange(a)).HasValue;
		  var d = c ? null : (string)GetDocumentSubstring(GetDocument(GetEditor()), b.Value);
		  return d;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerable<TextChange> CreateRenameChanges(int a, string b)
		{
		  var c = ResolveSymbolAt(a, true, true);
		  if(c==null) return null;

		  // Constructor tokens bind to the constructor symbol rather than to the type, so a type
		  // rename needs the second pass below.
		  var d = c.Kind==SymbolKind.NamedType;
		  // A symbol with no in-source location, such as a library's, has nothing to rename.
		  var r = GetSymbolLocationRange(a);
		  if(r==null) return null;
		  var e = r.Value;
		  
		  var f = ((RoslynProgram)Program).RawParseData.Root.DescendantTokens()
			.Where(t => !string.IsNullOrEmpty(t.Text))
			.Select(t => new{ t, rs = FindReferencedSymbol(t, true, false) })
			.Where(n => n.rs != null && n.rs.Equals(c))
			.Select(n => new{ n, si = MappedSpanToTextRange(n.t.GetLocation().GetMappedLineSpan()) }).Where(o => o.si != null)
			.Select(o => new TextChange(new TextSpan(o.si.Value.StartOffset, o.n.t.Text.Length), b));
		
		  // This pass skips the token at the declaration's start so the leading declaration edit
		  // is not duplicated.
		  var g = (d ? ((RoslynProgram)Program).RawParseData.Root.DescendantTokens() : new SyntaxToken[0])
			.Where(t => t.Text == c.Name)
			.Select(t => new{ t, rs = FindReferencedSymbol(t, true, true) as IMethodSymbol })
			.Where(n => n.rs != null && n.rs.MethodKind == MethodKind.Constructor && c.Equals(n.rs.ContainingType))
			.Select(n => new{ n, si = MappedSpanToTextRange(n.t.GetLocation().GetMappedLineSpan()) }).Where(o => o.si != null && o.si.Value.StartOffset != e.StartOffset)
			.Select(o => new TextChange(new TextSpan(o.si.Value.StartOffset, o.n.t.Text.Length), b));

		  // Each edit covers the token's text length, starting at its mapped offset.
		  return f.Concat(g).Prepend(new TextChange(new TextSpan(e.StartOffset, e.Length), b), false);
		}
		
		/// <summary>
		/// Virtual, so that derived services can override the raw token text.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public virtual string GetTokenText(SyntaxToken a) => a.Text;

		/// <summary>
		/// An offset past the end clamps to the last character. A non-identifier character steps
		/// back one, so in "foo(" a caret on '(' at 3 resolves "foo" at 2. An empty document gives
		/// -1 and returns null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		ISymbol ResolveSymbolAt(int a, bool b, bool c)
		{
		  if(a < 0) return null;

		  if(a >= GetDocumentLength(GetDocument(GetEditor())))
			a = GetDocumentLength(GetDocument(GetEditor())) - 1;
		  else if(a > 0 && !IsLetterOrDigit(GetDocumentChar(GetDocument(GetEditor()), a)) && GetDocumentChar(GetDocument(GetEditor()), a) != '_')
			a--;

		  if(a < 0) return null;

		  var d = TryGetOffset(a);
		  if(!d.HasValue) return null;

		  return FindReferencedSymbol(FindToken(((RoslynProgram.RoslynParseData)GetRawParseData(Program)).Root, d.Value, false), b, c);
		}
	}
}
