/*
 * Collects small one-purpose helpers for the member-list builder. A shared cache object has
 * instance methods that serve as selectors and predicates over symbols, diagnostics, text changes,
 * regex captures and namespace suggestions. Static wrappers take object arguments, cast each one
 * to the Roslyn, editor or string type it expects, and forward a single call. Completion code
 * passes DelegateCache.Instance methods to Select and FirstOrDefault when it places the caret
 * after an applied completion, and to Select when it reads namespace captures. The workspace
 * wrappers cover creating a scratch workspace, adding a project and a document, and opening that
 * document.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Threading;

using LINQPad;
using LINQPad.LanguageServices;

using ActiproSoftware.SyntaxEditor;
using SyntaxH = ActiproSoftware.Products.SyntaxEditor;


using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.Diagnostics;
using TextChange = Microsoft.CodeAnalysis.Text.TextChange;



using Hyperlinq;

namespace CodeSuggestions
{
	#region MemberListBuilder
	abstract partial class MemberListBuilder
	{
		/// <summary>
		/// Holds the callbacks used by the member-list LINQ queries as static delegate fields, with
		/// instance methods as the targets. Each field stays null until it is assigned, so it must
		/// be set before any query that uses it runs.
		/// </summary>
		[Serializable]
		sealed class DelegateCache
		{
			/// <summary>
			/// The single shared instance. The class holds no instance state, so callers use this
			/// one object as the target of method groups such as
			/// DelegateCache.Instance.CreateCharIndex.
			/// </summary>
			public static readonly DelegateCache Instance = new DelegateCache();
			/// <summary>
			/// Each field's delegate type matches one instance method below: SymbolNameSelector
			/// fits GetSymbolName, CharIndexFactory fits CreateCharIndex, and CaptureTextSelector
			/// fits GetCaptureValue.
			/// </summary>
			public static Func<ISymbol, string> SymbolNameSelector;
			public static Func<ISymbol, bool> SymbolPredicate;
			public static Func<ISymbol, string> SymbolKeySelector;
			/// <summary>
			/// Pairs with a GroupBy over symbols: SymbolKeySelector supplies the key and this
			/// selector keeps the first symbol of each group.
			/// </summary>
			public static Func<IGrouping<string, ISymbol>, ISymbol> FirstSymbolSelector;
			public static Func<IMethodSymbol, bool> MethodSymbolPredicate;
			public static Func<IGrouping<string, ISymbol>, bool> SymbolGroupPredicate;
			/// <summary>
			/// The (char, int) shape fits the indexed overload of Select, so each character carries
			/// its position in the sequence it came from.
			/// </summary>
			public static Func<char, int, CharIndex<char, int>> CharIndexFactory;
			public static Func<CharIndex<char, int>, bool> CharIndexPredicate;
			public static Func<Capture, string> CaptureTextSelector;
			public static Func<INamedTypeSymbol, bool> NamedTypePredicate;
			public static Func<char, bool> CharPredicate;
			public static Func<TextChange, TextChange> ChangeNormalizer;
			public static Func<Location, bool> LocationPredicate;
			public static Func<SyntaxToken, bool> TokenPredicate;
			/// <summary>
			/// RangeTokenPredicate must filter before RangeTokenSelector runs, because the selector
			/// reads editorRange.Value and throws on an entry whose range is null.
			/// </summary>
			public static Func<TokenRangeEntry<TokenSymbolPair<SyntaxToken, ISymbol>, TextRange?>, bool> RangeTokenPredicate;
			public static Func<TokenRangeEntry<TokenSymbolPair<SyntaxToken, ISymbol>, TextRange?>, TextRange> RangeTokenSelector;
			public static Func<TextRange, int> RangeStartSelector;
			public static Func<TextRange, int> RangeEndSelector;
			public static Func<EditorRangeEntry<TokenSymbolPair<SyntaxToken, ISymbol>, TextRange?>, bool> EditorRangePredicate;
			public static Func<Microsoft.CodeAnalysis.CodeFixes.CodeFixProvider, IEnumerable<string>> FixableIdsSelector;
			public static Func<Diagnostic, int> DiagnosticStartSelector;
			public static Func<Diagnostic, int> DiagnosticEndSelector;
			public static Func<Diagnostic, int> DiagnosticLineSelector;
			public static Func<NamespaceSuggestion, string> NamespaceNameSelector;
			public static Func<NamespaceSuggestion, string> NamespaceKeySelector;
			public static Func<NamespaceSuggestion, string> NamespaceLabelSelector;
			public static Func<NamespaceSuggestion, string> NamespaceTextSelector;
			public static Func<Diagnostic, TextSpan> DiagnosticSpanSelector;
			/// <summary>
			/// ImportMatchPredicate should run before ImportNameSelector, so that names are read
			/// only from successful matches rather than from an empty group.
			/// </summary>
			public static Func<ImportMatch<TextChange, Match>, bool> ImportMatchPredicate;
			public static Func<ImportMatch<TextChange, Match>, string> ImportNameSelector;
			/// <summary>
			/// These three delegates form one chain. The filter keeps changes that have a mapped
			/// range, the creator builds the cleaned replacement text, and the tuple selector turns
			/// each edit into start, length and text.
			/// </summary>
			public static Func<MappedChange<ChangePair<TextChange, TextChange>, TextRange?>, bool> ReplacementFilter;
			public static Func<MappedChange<ChangePair<TextChange, TextChange>, TextRange?>, ReplacementEdit<MappedChange<ChangePair<TextChange, TextChange>, TextRange?>, string>> ReplacementCreator;
			public static Func<ReplacementEdit<MappedChange<ChangePair<TextChange, TextChange>, TextRange?>, string>, Tuple<int, int, string>> ReplacementTupleSelector;
			/// <summary>
			/// NoInlining keeps every helper below as a separate call frame instead of merging it
			/// into the caller.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal string GetSymbolName( ISymbol s) => ( string)ReadSymbolName(s);
			/// <summary>
			/// True when either comparison differs: the symbol's Name against one looked-up string,
			/// or its display string against another. Both are ordinal string inequality tests.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal bool IsExcludedSymbol( ISymbol s) => IsNotEqual(ReadSymbolName(s), GetLiteral(50794)) || IsNotEqual(s.ToString(), GetLiteral(51842));
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal string GetSymbolKey( ISymbol s) => ( string)ReadSymbolName(s);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal ISymbol GetFirstSymbol( IGrouping<string, ISymbol> g) => g.First();
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal bool IsExtensionMethodSymbol( IMethodSymbol m) => IsExtensionMethod( m);
			/// <summary>
			/// Only the group's first symbol is tested. GroupBy never yields an empty group, so
			/// First cannot throw here. The key must be longer than nine characters and also end
			/// with the looked-up suffix.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal bool IsTypeGroupMatch( IGrouping<string, ISymbol> g) => g.First() is ITypeSymbol && g.Key.Length > 9 && g.Key.EndsWith(ResourceStrings.StringTable.GetString( 51910));
			/// <summary>
			/// The item gets image index -1, and the pair's node factory is passed instead of a
			/// node that is already built.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal CustomMemberListItem CreateMemberItem( KeyValuePair<string, Func<HNode>> p) => new CustomMemberListItem(p.Key, -1, false, p.Value);
			/// <summary>
			/// Every plain name gets the same icon index and the same looked-up description string.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal CustomMemberListItem CreateNamedItem( string w) => new CustomMemberListItem(w, 51, false, (string)GetLiteral( 51932));
			/// <summary>
			/// The item text is the snippet's shortcut, and the snippet itself is attached through
			/// CodeSnippet, so the item keeps a link back to it.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal CustomMemberListItem CreateSnippetItem( CodeSnippet s) => new CustomMemberListItem((string)GetSnippetShortcut( s), SyntaxH::IconResource.snippetMethod, false, (string)GetLiteral( 51950)){ CodeSnippet = s};
			/// <summary>
			/// Used with Select after Skip(closeParenPos + 1), so n counts from the character after
			/// the brace. For example, with text "{\n  x" and closeParenPos 0, 'x' gets n = 3 and
			/// the caret lands at range start + 3 + 0 + 1 = 4, which is the index of 'x'.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal CharIndex<char, int> CreateCharIndex( char c, int n) => new CharIndex<char, int>(c, n);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal bool IsNotWhiteSpace( CharIndex<char, int> x) => !char.IsWhiteSpace(x.c);
			/// <summary>
			/// Group 2 of the directive match can hold several captures, and each capture becomes
			/// one namespace string. A directive that lists two namespaces therefore yields two
			/// entries.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal string GetCaptureValue( Capture c) => (string)GetCaptureText( c);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal bool IsNamedType( INamedTypeSymbol i) => AreEqual(i.ToString(), GetLiteral( 52022));
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal bool IsBlankChar( char c) => CheckWhiteSpace( c);
			/// <summary>
			/// The span is kept as it is and only the new text changes. This is the same string
			/// substitution that ApplyCompletion performs in its third Replace.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal TextChange CreateNormalizedChange( TextChange change) => new Microsoft.CodeAnalysis.Text.TextChange(new TextSpan(change.Span.Start, change.Span.Length), (string)ReplaceText(change.NewText, GetLiteral( 10504), GetLiteral( 6554)));
			/// <summary>
			/// Both tests must hold: the location's Kind is SourceFile and it reports IsInSource.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal bool IsSourceLocation( Location l) => GetLocationKind(l) == LocationKind.SourceFile && IsInSourceLocation( l);
			/// <summary>
			/// Keeps tokens whose text differs from the looked-up string.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal bool HasTokenText( SyntaxToken t) => IsNotEqual(t.Text, GetLiteral( 6664));
			/// <summary>
			/// Like HasEditorRange, it tests the nullable member for null, so entries without an
			/// editor are dropped.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal bool HasEditorRange( TokenRangeEntry<TokenSymbolPair<SyntaxToken, ISymbol>, TextRange?> a) => a.editorRange != null;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal TextRange GetEditorRange( TokenRangeEntry<TokenSymbolPair<SyntaxToken, ISymbol>, TextRange?> a) => a.editorRange.Value;
			/// <summary>
			/// GetRangeStart and GetRangeStartOffset return the same value, so either one fits
			/// RangeStartSelector.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal int GetRangeStart( TextRange o) => o.StartOffset;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal int GetRangeStartOffset( TextRange o) => o.StartOffset;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal bool HasEditRange( EditorRangeEntry<TokenSymbolPair<SyntaxToken, ISymbol>, TextRange?> a) => a.editor != null;
			/// <summary>
			/// Returns each provider's fixable diagnostic ids as a sequence, a shape suited to
			/// flattening with SelectMany.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal IEnumerable<string> GetFixableIds( Microsoft.CodeAnalysis.CodeFixes.CodeFixProvider p) => p.FixableDiagnosticIds;
			/// <summary>
			/// These three methods all return the diagnostic's source span start, so any of them
			/// fits DiagnosticStartSelector.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal int GetDiagnosticStart( Diagnostic d) => d.Location.SourceSpan.Start;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal int GetDiagnosticStartOffset( Diagnostic diag) => diag.Location.SourceSpan.Start;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal int GetDiagnosticSpanStart( Diagnostic d) => d.Location.SourceSpan.Start;
			/// <summary>
			/// All four namespace accessors return Namespace unchanged, and any of them fits the
			/// key, label or text selectors.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal string GetNamespaceName( NamespaceSuggestion s) => s.Namespace;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal string GetSuggestionNamespace( NamespaceSuggestion s) => s.Namespace;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal string GetSuggestionNamespaceText( NamespaceSuggestion s) => s.Namespace;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal string GetNamespaceLabel( NamespaceSuggestion s) => s.Namespace;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal TextSpan GetDiagnosticSpan( Diagnostic d) => d.Location.SourceSpan;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal bool IsImportMatched( ImportMatch<TextChange, Match> a) => a.import.Success;
			/// <summary>
			/// Reads capture group 1. On a failed match this yields an empty string, so callers
			/// should filter with IsImportMatched first.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal string GetImportName( ImportMatch<TextChange, Match> a) => a.import.Groups[1].Value;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal bool HasReplacementRange( MappedChange<ChangePair<TextChange, TextChange>, TextRange?> a) => a.ros != null;
			/// <summary>
			/// Drops one leading character when the text starts with a looked-up string, then
			/// applies two string substitutions. These steps match the first two Replace calls in
			/// ApplyCompletion, without the third.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal ReplacementEdit<MappedChange<ChangePair<TextChange, TextChange>, TextRange?>, string> CreateReplacement( MappedChange<ChangePair<TextChange, TextChange>, TextRange?> a) => new ReplacementEdit<MappedChange<ChangePair<TextChange, TextChange>, TextRange?>, string>(a, (a.GetPair().change.NewText.StartsWith(ResourceStrings.StringTable.GetString( 7438)) ? a.GetPair().change.NewText.Substring(1) : a.GetPair().change.NewText).Replace(ResourceStrings.StringTable.GetString( 52086), ResourceStrings.StringTable.GetString( 6554)).Replace(ResourceStrings.StringTable.GetString( 52094), ResourceStrings.StringTable.GetString( 52104)));
			/// <summary>
			/// Start and length come from the mapped range, whose Value throws when it is null, so
			/// HasReplacementRange must filter first. Text that starts with the looked-up prefix
			/// loses its first eight characters.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal System.Tuple<int, int, string> CreateReplacementTuple( ReplacementEdit<MappedChange<ChangePair<TextChange, TextChange>, TextRange?>, string> a) => Tuple.Create<int, int, string>(a.GetEntry().ros.Value.StartOffset, a.GetEntry().ros.Value.Length, a.newText.StartsWith(ResourceStrings.StringTable.GetString( 52112)) ? a.newText.Substring(8) : a.newText);
			/// <summary>
			/// The object-typed wrappers from here down cast their argument directly, so passing
			/// the wrong type throws InvalidCastException rather than returning a default.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object ReadSymbolName( object a) => ((ISymbol)a).Name;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object GetLiteral( int a) { return ResourceStrings.StringTable.GetString(a); }
			/// <summary>
			/// A null argument passes the string cast unchanged, and the string operators compare
			/// by value, so two nulls count as equal here and in AreEqual.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static bool IsNotEqual( object a, object b) { return (string)a != (string)b; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static bool IsExtensionMethod( object a) => ((IMethodSymbol)a).IsExtensionMethod;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object GetSnippetShortcut( object a) => ((CodeSnippet)a).Shortcut;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object GetCaptureText( object a) => ((Capture)a).Value;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static bool AreEqual( object a, object b) { return (string)a == (string)b; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static bool CheckWhiteSpace( char a) { return char.IsWhiteSpace(a); }
			/// <summary>
			/// Replaces every occurrence of b with c. A null or empty b throws, as string.Replace
			/// requires.
			/// </summary>
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object ReplaceText( object a, object b, object c) => ((string)a).Replace((string)b, (string)c);
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static LocationKind GetLocationKind( object a) => ((Location)a).Kind;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static bool IsInSourceLocation( object a) => ((Location)a).IsInSource;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static object GetDiagnosticLocation( object a) => ((Diagnostic)a).Location;
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			internal static TextSpan GetLocationSpan( object a) => ((Location)a).SourceSpan;
		}
		/// <summary>
		/// Delays building a symbol's hyperlink node until the node is requested, so a long list
		/// does not build every tooltip up front.
		/// </summary>
		sealed class SymbolNodeBuilder
		{
			/// <summary>
			/// Both fields must be set before BuildNode runs, because a null Owner throws when the
			/// node is built. The overload count is fixed at 1, while OverloadNodeBuilder passes a
			/// real count.
			/// </summary>
			public ISymbol Symbol;
			public MemberListBuilder Owner;
			internal HNode BuildNode() => Owner.CreateHyperlink(Symbol, 1, false);
		}
		sealed partial class CompletionContext
		{
			/// <summary>
			/// CreateMemberItem and CompletionApplier use Owner to reach the editor, the document
			/// and the program. ApplyCompletion calls GetChangeAsync on completionService, so both
			/// fields must be set before any item is applied.
			/// </summary>
			public MemberListBuilder Owner;
			public CompletionService completionService;
		}
		/// <summary>
		/// Reads one character through the document's Characters accessor. An offset outside the
		/// document is not checked here.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static char GetCharAt( object a, int b) => ((ActiproSoftware.SyntaxEditor.Document)a).get_Characters(b);
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static bool IsLetterOrDigit( char a) { return char.IsLetterOrDigit(a); }
		/// <summary>
		/// The bool is Roslyn's findInsideTrivia flag. FindToken throws ArgumentOutOfRangeException
		/// when the position is outside the node's full span.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static SyntaxToken FindToken( object a, int b, bool c) => ((Microsoft.CodeAnalysis.SyntaxNode)a).FindToken(b, c);
		/// <summary>
		/// Calls the ModelExtensions helper as a static method, so any syntax node type works
		/// through the object parameters.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static SymbolInfo GetSymbolInfo( object a, object b, CancellationToken c) { return Microsoft.CodeAnalysis.ModelExtensions.GetSymbolInfo((SemanticModel)a, (SyntaxNode)b, c); }
		/// <summary>
		/// Returns null when the node declares no symbol, so callers must allow for a null result.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object GetDeclaredSymbol( object a, object b, CancellationToken c) { return Microsoft.CodeAnalysis.ModelExtensions.GetDeclaredSymbol((SemanticModel)a, (SyntaxNode)b, c); }
		/// <summary>
		/// For an extension method called in reduced form, this is the original static definition.
		/// Otherwise it is null.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object GetReducedFrom( object a) => ((IMethodSymbol)a).ReducedFrom;
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object GetImportKeyword( object a) => ((LINQPad.LanguageServices.RoslynProgram)a).ImportKeyword;
		/// <summary>
		/// Keeps only the part after the last directory separator. A null path comes back null.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object GetFileName( object a) { return System.IO.Path.GetFileName((string)a); }
		/// <summary>
		/// string.Concat treats null parts as empty strings, so a null argument does not throw.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object ConcatStrings( object a, object b, object c, object d) { return string.Concat((string)a, (string)b, (string)c, (string)d); }

		/// <summary>
		/// A new scratch workspace from the editor host.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object CreateWorkspace( object a) {
			return ((EditorHosting.EditorHostBase)a).CreateWorkspace();
		}

		/// <summary>
		/// Must only be called by the thread that holds the lock on this object, otherwise Monitor
		/// throws SynchronizationLockException.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void ExitMonitor( object a) => Monitor.Exit(a);

		/// <summary>
		/// The string becomes the new id's debug name. Each call creates a distinct id, even for
		/// equal names.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object CreateProjectId( object a) { return ProjectId.CreateNewId((string)a); }

		/// <summary>
		/// Gives a fresh stamp for the project information built before AddProject.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static VersionStamp CreateVersionStamp() { return VersionStamp.Create(); }
		/// <summary>
		/// The cast requires an AdhocWorkspace, and the ProjectInfo must be fully built before this
		/// call.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object AddProject( object a, object b) => ((Microsoft.CodeAnalysis.AdhocWorkspace)a).AddProject((ProjectInfo)b);
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object GetProjectId( object a) => ((Microsoft.CodeAnalysis.Project)a).Id;
		/// <summary>
		/// The document is added to the project with the given id, using the name and source text
		/// supplied. The returned document's Id then feeds OpenDocument.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object AddDocument( object a, object b, object c, object d) => ((Microsoft.CodeAnalysis.AdhocWorkspace)a).AddDocument((ProjectId)b, (string)c, (SourceText)d);
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object GetDocumentId( object a) => ((Microsoft.CodeAnalysis.TextDocument)a).Id;
		/// <summary>
		/// Opening the document makes the workspace treat it as open in an editor, which services
		/// such as completion expect.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void OpenDocument( object a, object b, bool c) => ((Microsoft.CodeAnalysis.Workspace)a).OpenDocument((DocumentId)b, c);

		/// <summary>
		/// Indexes the string directly, so an index outside 0 to length-1 throws
		/// IndexOutOfRangeException.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static char GetStringChar( object a, int b) => ((string)a)[b];

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static bool IsWhiteSpace( char a) { return char.IsWhiteSpace(a); }

		/// <summary>
		/// Every character in the array acts as a separator, and adjacent separators produce empty
		/// entries.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object SplitByChars( object a, object b) { return ((string)a).Split((char[])b); }

		/// <summary>
		/// The cast requires a MemberListBuilder. The offset is passed to IsMatchAt unchanged.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static bool TestMatchAt( object a, int b) => ((MemberListBuilder)a).IsMatchAt( b);
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static int GetKindValue( object a) => GetSymbolSortOrder( a);
	}
	#endregion
}
