/*
 * Finds the ranges of, and builds rename edits for, the C# symbol under an editor offset.
 * ResolveSymbolAt moves the offset onto an identifier character and turns it into a syntax
 * position. ResolveSymbolForToken then asks the semantic model for that token's symbol.
 * FindReferenceRanges walks every token that is not a string literal, keeps those that resolve to
 * the same symbol, and puts the definition range first. The two occurrence methods sort those
 * ranges and pick one by count. CreateRenameChanges builds TextChange edits the same way, and adds
 * constructor names when the symbol is a type.
 */
using CodeSuggestions;
using LINQPad;
using LINQPad.LanguageServices;
using LinqPadSymbols;
using ResourceStrings;
using System;
using System.Linq;
using ActiproSoftware.SyntaxEditor;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using System.Threading;
namespace CodeSuggestions {
	internal abstract partial class MemberListBuilder {
		// Returns the editor ranges of all references to the symbol at the given offset.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public System.Collections.Generic.IEnumerable<ActiproSoftware.SyntaxEditor.TextRange> FindReferenceRanges(int offset) {
			var symbol = ResolveSymbolAt(offset, true, true);
			// Unnamed symbols, and two name pairs looked up from the string table by containing
			// name, yield no ranges.
			if (symbol == null || symbol.Name == ""
				|| (SymbolNameHelper.GetContainingName(symbol, "") == "" && symbol.Name == StringTable.GetString(9052))
				|| (SymbolNameHelper.GetContainingName(symbol, "") == StringTable.GetString(9064) && symbol.Name == StringTable.GetString(9080)))
				return Enumerable.Empty<TextRange>();
			// The query is lazy and runs again on each enumeration. Tokens resolve without
			// declared symbols, which is why the definition range is added separately below.
			// Tokens whose span has no editor range are dropped.
			var tokens = ((RoslynProgram) Program).RawParseData.Root.DescendantTokens()
				.Where(t => !t.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.StringLiteralToken))
				.Select(t => new {t, s = ResolveSymbolForToken(t, false, false)})
				.Where(x => x.s != null && x.s.Equals(symbol))
				.Select(x => new {x, range = SpanToTextRange(x.t.Span)})
				.Where(y => y.range.HasValue)
				.Select(y => y.range.Value);
			var def = GetSymbolTextRange(offset);
			if (def != null)
				tokens = tokens.Prepend(def.Value, false);
			return tokens;
		}
		// Returns the reference range that ends before the given offset, counting back by occurrence.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public ActiproSoftware.SyntaxEditor.TextRange? FindPreviousOccurrence(int offset, int occurrence) {
			// Sorting by descending start makes the first range ending before the offset the
			// nearest one. For ranges starting at 10, 40 and 80 with offset 50, occurrence 1 gives
			// 40 and occurrence 2 gives 10.
			var tokens = FindReferenceRanges(offset).OrderByDescending(t => t.StartOffset).ToArray();
			var selection = tokens.Where(t => t.EndOffset < offset).Skip(occurrence - 1).Take(1).ToArray();
			// When no range qualifies, LastOrDefault on the descending array returns the range
			// with the smallest start. For example, occurrence 3 above returns 10.
			return selection.Length != 0 ? selection[0] : tokens.Any() ? tokens.LastOrDefault() : null;
		}
		// Returns the reference range that starts after the given offset, counting on by occurrence.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public ActiproSoftware.SyntaxEditor.TextRange? FindNextOccurrence(int offset, int occurrence) {
			var tokens = FindReferenceRanges(offset).OrderBy(t => t.StartOffset).ToArray();
			// For ranges starting at 10, 40 and 80 with offset 50, occurrence 1 gives 80.
			// Occurrence 2 finds nothing, so the fallback returns the range with the largest
			// start, again 80.
			var selection = tokens.Where(t => t.StartOffset > offset).Skip(occurrence - 1).Take(1).ToArray();
			return selection.Length != 0 ? selection[0] : tokens.Any() ? tokens.LastOrDefault() : null;
		}
		// Returns the document text of the symbol at the given offset.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public string GetTokenTextAt(int offset) {
			var range = GetSymbolTextRange(offset);
			// Null means no symbol range was found at the offset.
			if (range == null)
				return null;
			return (string) GetDocumentSubstring(GetDocument(GetSyntaxEditor()), range.Value);
		}
		// Creates the text changes that rename all references of the symbol at the given offset.
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public System.Collections.Generic.IEnumerable<Microsoft.CodeAnalysis.Text.TextChange> CreateRenameChanges(int offset, string newName) {
			var symbol = ResolveSymbolAt(offset, true, true);
			if (symbol == null)
				return null;
			// Only named types go on to collect constructor edits.
			var isType = symbol.Kind == Microsoft.CodeAnalysis.SymbolKind.NamedType;
			// A symbol with no range in the source, such as one from a referenced library, has
			// nothing to rename.
			var defn = GetSymbolTextRange(offset);
			if (defn == null)
				return null;
			// The cheap name comparison filters tokens before resolving each one. Resolving at
			// SpanStart accepts candidates and declared symbols, unlike FindReferenceRanges.
			var edits = ((RoslynProgram) Program).RawParseData.Root.DescendantTokens()
					.Where(t => !t.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.StringLiteralToken) && t.ValueText == symbol.Name)
					.Select(t => new {t, s = ResolveSymbolAt(t.SpanStart, true, true)})
					.Where(x => x.s != null && x.s.Equals(symbol))
					.Select(x => new {x, range = SpanToTextRange(x.t.Span)})
					.Where(y => y.range.HasValue)
					.Select(y => new Microsoft.CodeAnalysis.Text.TextChange(new Microsoft.CodeAnalysis.Text.TextSpan(y.range.Value.StartOffset, y.range.Value.Length), newName));
			// A constructor's identifier resolves to a method whose containing type is the renamed
			// type, so those names must change with the type. For a non-type symbol this sequence
			// is empty.
			var constructorEdits = (isType ? ((RoslynProgram) Program).RawParseData.Root.DescendantTokens() : Enumerable.Empty<SyntaxToken>())
					.Where(t => t.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.IdentifierToken) && t.ValueText == symbol.Name)
					.Select(t => new {t, m = ResolveSymbolAt(t.SpanStart, false, true) as IMethodSymbol})
					.Where(x => x.m != null && x.m.ContainingType.Equals(symbol))
					.Select(x => new {x, range = SpanToTextRange(x.t.Span)})
					.Where(y => y.range.HasValue)
					.Select(y => new Microsoft.CodeAnalysis.Text.TextChange(new Microsoft.CodeAnalysis.Text.TextSpan(y.range.Value.StartOffset, y.range.Value.Length), newName));
			// The definition edit comes first, followed by reference edits and then constructor
			// edits.
			return edits.Concat(constructorEdits).Prepend(new Microsoft.CodeAnalysis.Text.TextChange(new Microsoft.CodeAnalysis.Text.TextSpan(defn.Value.StartOffset, defn.Value.Length), newName), false);
		}
		/// <summary>
		/// Returns the token's raw source text; derived builders can override this.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public virtual string GetTokenText(SyntaxToken token) {
			return token.Text;
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private Microsoft.CodeAnalysis.ISymbol ResolveSymbolAt(int offset, bool acceptAnyCandidate, bool includeDeclared) {
			// A negative offset has no symbol. An offset past the end is clamped to the last
			// character.
			if (offset < 0)
				return null;
			if (offset >= GetLength(GetDocument(GetSyntaxEditor())))
				offset = GetLength(GetDocument(GetSyntaxEditor())) - 1;
			else if (offset > 0 && !IsLetterOrDigit(GetCharAt(GetDocument(GetSyntaxEditor()), offset)) && GetCharAt(GetDocument(GetSyntaxEditor()), offset) != '_')
				offset--;
			// An empty document clamps the offset to -1, which ends here.
			if (offset < 0)
				return null;
			// If the editor offset cannot be mapped to a syntax position, no symbol is returned.
			int? position = TryToOffset(offset);
			return position.HasValue ? ResolveSymbolForToken(FindToken(((RoslynProgram.RoslynParseData)GetRawParseData(Program)).Root, position.Value, false), acceptAnyCandidate, includeDeclared) : null;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private Microsoft.CodeAnalysis.ISymbol ResolveSymbolForToken(Microsoft.CodeAnalysis.SyntaxToken token, bool acceptAnyCandidate, bool includeDeclared) {
			if (token.Parent == null)
				return null;
			var node = token.Parent;
			Microsoft.CodeAnalysis.SymbolInfo info = GetSymbolInfo(GetSemanticModel(), node, default(CancellationToken));
			Microsoft.CodeAnalysis.ISymbol symbol = info.Symbol;
			// The bound symbol is preferred. A candidate replaces a missing symbol when any
			// candidate is accepted or there is exactly one; with two candidates and
			// acceptAnyCandidate false, the symbol stays null.
			if (acceptAnyCandidate || info.CandidateSymbols.Length == 1)
				symbol = symbol ?? System.Linq.ImmutableArrayExtensions.FirstOrDefault(info.CandidateSymbols);
			// The declared-symbol fallback lets a token inside a declaration resolve to what it
			// declares.
			if (includeDeclared)
				symbol = symbol ?? (Microsoft.CodeAnalysis.ISymbol)GetDeclaredSymbol(GetSemanticModel(), node, default(CancellationToken));
			var method = symbol as Microsoft.CodeAnalysis.IMethodSymbol;
			// A method symbol is replaced by GetReducedFrom's result when that is not null;
			// otherwise the symbol is kept.
			var reduced = method != null ? (Microsoft.CodeAnalysis.ISymbol)GetReducedFrom(method) : null;
			return reduced ?? symbol;
		}
	}
}
