/*
 * Holds small state objects, each carrying fields its creator must set first (mostly the owning
 * MemberListBuilder plus a symbol, node or offset), and exposes instance methods shaped as
 * predicates and projections over tokens, symbols and editor text ranges. The rename and reference
 * helpers chain the same way: pair a token with its resolved symbol, keep pairs whose symbol
 * matches, map the token span to an editor range, then turn that range into a TextChange carrying
 * the new name. FormatContext checks the characters after an edit, and DiagnosticsFetcher pulls
 * compilation diagnostics under a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Microsoft.CodeAnalysis;

namespace CodeSuggestions
{
	internal abstract partial class MemberListBuilder
	{
		private sealed partial class FormatContext
		{
			/// <summary>
			/// Returns false only when the new text equals the first resource string, at least two
			/// characters of source follow the span end, and those two characters equal the second
			/// resource string; every other case returns true.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool ShouldAdjustSpan(Microsoft.CodeAnalysis.Text.TextChange change)
			{
				if (IsNotEqual(change.NewText, GetString(3180)))
					return true;
				Microsoft.CodeAnalysis.Text.TextSpan a = change.Span;
				if (a.End > GetLength(source) - GetOffsetPadding())
					return true;
				// Guards the Substring calls below, which would throw if fewer than two characters
				// remain; e.g. with source length 10 and span end 9, 10 < 11 returns true before
				// any substring is taken.
				if (GetLength(source) < a.End + 2)
					return true;
				if (!IsNotEqual(GetSubstring(source, a.End, 2), GetString(52104)))
					return false;
				// Reached only when the two characters differ from the second resource string, so
				// the result is true unless they equal the third.
				return IsNotEqual(GetSubstring(source, a.End, 2), GetString(52280));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetString(int a)
			{
				return ResourceStrings.StringTable.GetString(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsNotEqual(object a, object b)
			{
				return ((string)a != (string)b);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetLength(object a)
			{
				return ((string)a).Length;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetOffsetPadding()
			{
				// Subtracted from the source length above, so a larger value makes more span ends
				// count as too close to the end.
				return Platform.ConfigValues.b0LTrSvOsM();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetSubstring(object a, int b, int c)
			{
				return ((string)a).Substring(b, c);
			}
		}

		/// <summary>
		/// Binds a node to its owner so the owner's GetNodeName can be called with no arguments;
		/// both fields must be set before use.
		/// </summary>
		private sealed class NodeContext
		{
			public MemberListBuilder owner;

			public Microsoft.CodeAnalysis.SyntaxNode node;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal string GetNodeName()
			{
				return (string)InvokeNodeName(owner, node);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object InvokeNodeName(object a, object b)
			{
				return ((MemberListBuilder)a).GetNodeName((Microsoft.CodeAnalysis.SyntaxNode)b);
			}
		}

		/// <summary>
		/// Carries the target symbol for a reference search; owner and symbol must be set before
		/// any method runs.
		/// </summary>
		private sealed class FindReferencesState
		{
			public MemberListBuilder owner;

			public Microsoft.CodeAnalysis.ISymbol symbol;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.ISymbol> PairTokenWithSymbol(Microsoft.CodeAnalysis.SyntaxToken t)
			{
				return new TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.ISymbol>(t, owner.ResolveSymbolForToken(t, false, false));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool MatchesSymbol(TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.ISymbol> a)
			{
				// Compares with ==, which for the ISymbol interface is a reference comparison, not
				// a call to Equals.
				return a.s == symbol;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal TokenRangeEntry<TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.ISymbol>, System.Nullable<ActiproSoftware.SyntaxEditor.TextRange>> ToTextRangePair(TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.ISymbol> a)
			{
				// The range is nullable because SpanToTextRange may yield no range, and later
				// steps must allow for that.
				return new TokenRangeEntry<TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.ISymbol>, System.Nullable<ActiproSoftware.SyntaxEditor.TextRange>>(a, owner.SpanToTextRange(a.t.Span));
			}
		}

		private sealed class EndOffsetFilter
		{
			public int offset;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool EndsBeforeOffset(ActiproSoftware.SyntaxEditor.TextRange r)
			{
				// Leaves a one-character gap: with offset 20, a range ending at 18 passes and one
				// ending at 19 does not.
				return r.EndOffset < offset - 1;
			}
		}

		private sealed class NextOccurrenceState
		{
			public int offset;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool StartsAfterOffset(ActiproSoftware.SyntaxEditor.TextRange r)
			{
				// Mirrors EndOffsetFilter with the same gap: with offset 20, a start of 22 passes
				// and 21 does not.
				return r.StartOffset > offset + 1;
			}
		}

		/// <summary>
		/// Holds one rename request; definition is the editor range of the declaration being
		/// renamed, and newName replaces every matched token.
		/// </summary>
		private sealed class RenameEdit
		{
			public MemberListBuilder owner;

			public Microsoft.CodeAnalysis.ISymbol symbol;

			public string newName;

			public ActiproSoftware.SyntaxEditor.TextRange definition;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool IsSymbolNameMatch(Microsoft.CodeAnalysis.SyntaxToken t)
			{
				// Compares the owner's text for the token with the symbol name using ordinal,
				// case-sensitive string equality.
				return StringEquals(GetTokenReference(owner, t), GetSymbolName(symbol));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.ISymbol> PairTokenWithSymbol(Microsoft.CodeAnalysis.SyntaxToken t)
			{
				return new TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.ISymbol>(t, owner.ResolveSymbolForToken(t, false, false));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool MatchesSymbol(TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.ISymbol> a)
			{
				return a.s == symbol;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal EditorRangeEntry<TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.ISymbol>, System.Nullable<ActiproSoftware.SyntaxEditor.TextRange>> ToTextRangePair(TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.ISymbol> a)
			{
				return new EditorRangeEntry<TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.ISymbol>, System.Nullable<ActiproSoftware.SyntaxEditor.TextRange>>(a, owner.SpanToTextRange(a.t.Span));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal Microsoft.CodeAnalysis.Text.TextChange CreateTextChange(EditorRangeEntry<TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.ISymbol>, System.Nullable<ActiproSoftware.SyntaxEditor.TextRange>> a)
			{
				// Reads editor.Value without checking, so callers must first drop entries whose
				// range is null, or Value throws InvalidOperationException.
				return new Microsoft.CodeAnalysis.Text.TextChange(new Microsoft.CodeAnalysis.Text.TextSpan(a.editor.Value.StartOffset, a.editor.Value.Length), newName);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool IsSymbolReferenceMatch(Microsoft.CodeAnalysis.SyntaxToken t)
			{
				return StringEquals(GetTokenReference(owner, t), GetSymbolName(symbol));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.IMethodSymbol> PairTokenWithMethod(Microsoft.CodeAnalysis.SyntaxToken t)
			{
				// The as cast yields null for tokens that resolve to no symbol or to a non-method
				// symbol; IsMethodOfSymbol filters these out.
				return new TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.IMethodSymbol>(t, owner.ResolveSymbolForToken(t, false, true) as Microsoft.CodeAnalysis.IMethodSymbol);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool IsMethodOfSymbol(TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.IMethodSymbol> a)
			{
				// Keeps constructors, static constructors and destructors declared directly in the
				// renamed symbol, since their names must change along with it.
				return a.s != null && a.s.ContainingSymbol == symbol
					&& (a.s.MethodKind == MethodKind.Constructor || a.s.MethodKind == MethodKind.StaticConstructor || a.s.MethodKind == MethodKind.Destructor);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal EditorRangeEntry<TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.IMethodSymbol>, System.Nullable<ActiproSoftware.SyntaxEditor.TextRange>> ToMethodRangePair(TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.IMethodSymbol> a)
			{
				return new EditorRangeEntry<TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.IMethodSymbol>, System.Nullable<ActiproSoftware.SyntaxEditor.TextRange>>(a, owner.SpanToTextRange(a.t.Span));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool HasChangedRange(EditorRangeEntry<TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.IMethodSymbol>, System.Nullable<ActiproSoftware.SyntaxEditor.TextRange>> a)
			{
				// Drops null ranges and the definition's own range, which keeps the definition out
				// of this set of edits.
				return a.editor.HasValue && a.editor.Value != definition;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal Microsoft.CodeAnalysis.Text.TextChange CreateMethodTextChange(EditorRangeEntry<TokenSymbolPair<Microsoft.CodeAnalysis.SyntaxToken, Microsoft.CodeAnalysis.IMethodSymbol>, System.Nullable<ActiproSoftware.SyntaxEditor.TextRange>> a)
			{
				return new Microsoft.CodeAnalysis.Text.TextChange(new Microsoft.CodeAnalysis.Text.TextSpan(a.editor.Value.StartOffset, a.editor.Value.Length), newName);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetTokenReference(object a, Microsoft.CodeAnalysis.SyntaxToken b)
			{
				return ((MemberListBuilder)a).GetTokenText(b);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetSymbolName(object a)
			{
				return ((Microsoft.CodeAnalysis.ISymbol)a).Name;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool StringEquals(object a, object b)
			{
				// Uses string ==, so two nulls compare equal and a null never equals a non-null
				// name.
				return ((string)a == (string)b);
			}
		}

		private sealed class DiagnosticsFetcher
		{
			public MemberListBuilder owner;

			public CancellationToken withTimeout;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal System.Collections.Immutable.ImmutableArray<Microsoft.CodeAnalysis.Diagnostic> GetDiagnostics()
			{
				// The token is passed to Roslyn's GetDiagnostics, so a canceled token ends the
				// call with OperationCanceledException instead of a partial result.
				return owner.ParseData().Compilation.GetDiagnostics(withTimeout);
			}
		}
	}
}
