/*
 * Each helper here takes and returns plain object, casts it to the real Actipro editor, Roslyn or
 * string type, and makes one call, so callers can pass editor and compiler objects around untyped.
 * The nested DelegateCache pairs static Func fields with instance methods that name and filter
 * symbols and characters, sort diagnostics by source start and reshape code-fix text changes. The
 * reshaping runs in order: HasReplacementRange, then CreateReplacement, then
 * CreateReplacementTuple, giving (start, length, text) edits for the editor. DelegateCache's
 * static constructor runs the startup call before its single shared Instance is built.
 */
using LINQPad.LanguageServices;
using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.Products.SyntaxEditor;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using System.Text.RegularExpressions;
using Microsoft.CodeAnalysis.CodeFixes;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System;
using Hyperlinq;

namespace RoslynServices {
    internal abstract partial class CompletionEngine {
        /// <summary>
        /// NoInlining keeps every wrapper in this file as its own call frame. string.Concat treats
        /// a null argument as empty, so ConcatStrings("ab", null) returns "ab".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object a, object b) {
            // A non-string argument throws InvalidCastException here. A null casts to a null
            // string without error.
            return string.Concat((string)a, (string)b);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetCaretOffset(object a) => ((Caret)a).Offset;

		/// <summary>
		/// Returns the bool that InsertText reports. The document is changed only through this
		/// call.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool InsertDocumentText(object a, DocumentModificationType b, int c, object d) => ((ActiproSoftware.SyntaxEditor.Document)a).InsertText(b, c, (string)d);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ShowMemberList(object a, MemberListMode requestMode) => ((EditorServices)a).ShowMemberList(requestMode);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsMemberListVisible(object a) => ((IntelliPromptMemberList)a).Visible;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetMemberListCount(object a) => ((IntelliPromptMemberList)a).Count;

		/// <summary>
		/// The index must lie in 0 to GetMemberListCount minus one for the same list.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetMemberListItem(object a, int b) => ((IntelliPromptMemberList)a)[b];

		/// <summary>
		/// A null item casts without error and is passed to SelectedItem as null. Any other type
		/// throws before the list is touched.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetSelectedMemberItem(object a, object b) => ((IntelliPromptMemberList)a).SelectedItem = (IntelliPromptMemberListItem)b;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static SymbolKind GetSymbolKind(object a) => ((ISymbol)a).Kind;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static TypeKind GetTypeKind(object a) => ((ITypeSymbol)a).TypeKind;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Accessibility GetAccessibility(object a) => ((ISymbol)a).DeclaredAccessibility;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDocumentSubstring(object a, TextRange b) => ((ActiproSoftware.SyntaxEditor.Document)a).GetSubstring(b);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetDocumentLength(object a) => ((ActiproSoftware.SyntaxEditor.Document)a).Length;

		/// <summary>
		/// Reads one character through the document's Characters accessor, using the same offsets
		/// as GetCaretOffset and GetDocumentLength.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static char GetDocumentChar(object a, int b) => ((ActiproSoftware.SyntaxEditor.Document)a).get_Characters(b);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsLetterOrDigit(char a) {
			return char.IsLetterOrDigit(a);
		}

		/// <summary>
		/// FindToken takes a position and a flag that says whether tokens inside trivia are also
		/// searched.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static SyntaxToken FindToken(object a, int b, bool c) => ((SyntaxNode)a).FindToken(b, c);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static SymbolInfo GetSymbolInfo(object a, object b, CancellationToken c) {
			// The cancellation token goes to Roslyn, so a cancelled request throws
			// OperationCanceledException instead of returning.
			return ((SemanticModel)a).GetSymbolInfo((SyntaxNode)b, c);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDeclaredSymbol(object a, object b, CancellationToken c) {
			// Returns null when the node declares no symbol, and callers must allow for that.
			return ((SemanticModel)a).GetDeclaredSymbol((SyntaxNode)b, c);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetReducedFrom(object a) => ((IMethodSymbol)a).ReducedFrom;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetImportKeyword(object a) => ((RoslynProgram)a).ImportKeyword;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetFileName(object a) {
			return Path.GetFileName((string)a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatFourStrings(object a, object b, object c, object d) {
			return string.Concat((string)a, (string)b, (string)c, (string)d);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CreateWorkspace(object a) => ((EditorHosting.EditorHostBase)a).CreateWorkspace();

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ReleaseMonitor(object a) {
			// The calling thread must already hold the lock on this same object. Otherwise
			// Monitor.Exit throws SynchronizationLockException.
			Monitor.Exit(a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CreateProjectId(object a) {
			// Every call makes a new, distinct ProjectId. The string is only a debug name, so the
			// same name twice still yields two projects.
			return ProjectId.CreateNewId((string)a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static VersionStamp CreateVersionStamp() {
			// Each call gives a fresh VersionStamp, to be used when a project is described before
			// AddProject.
			return VersionStamp.Create();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object AddProject(object a, object b) => ((AdhocWorkspace)a).AddProject((ProjectInfo)b);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetProjectId(object a) => ((Project)a).Id;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object AddDocument(object a, object b, object c, object d) => ((AdhocWorkspace)a).AddDocument((ProjectId)b, (string)c, (SourceText)d);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetTextDocumentId(object a) => ((TextDocument)a).Id;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void OpenDocument(object a, object b, bool c) => ((Workspace)a).OpenDocument((DocumentId)b, c);

		/// <summary>
		/// An index outside the string throws IndexOutOfRangeException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static char GetCharAt(object a, int b) => ((string)a)[b];

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsWhitespaceChar(char a) {
			return char.IsWhiteSpace(a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object SplitByChars(object a, object b) => ((string)a).Split((char[])b);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsMatchAt(object a, int b) => ((CompletionEngine)a).IsCompletionTrigger(b);

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetKeyOf(object a) {
			// Passes the object straight to ComputeSymbolRank and returns its int unchanged, so a
			// LINQ key selector can use it.
			return ComputeSymbolRank(a);
		}

		[Serializable]
		private sealed partial class DelegateCache {
			/// <summary>
			/// Built once in the static constructor, after InitializeStatics has run.
			/// </summary>
			public static readonly DelegateCache Instance;
			/// <summary>
			/// Nothing here assigns these fields, so each starts null. Each field's signature
			/// matches one instance method below.
			/// </summary>
			public static Func<ISymbol, string> SymbolNameFunc;
			public static Func<ISymbol, bool> SymbolFilter;
			public static Func<ISymbol, string> SymbolDisplayNameFunc;
			public static Func<IGrouping<string, ISymbol>, ISymbol> GroupFirstSymbolFunc;
			public static Func<IMethodSymbol, bool> MethodSymbolFilter;
			public static Func<IGrouping<string, ISymbol>, bool> SymbolGroupFilter;
			public static Func<char, int, CharIndexPair<char, int>> CharIndexPairFactory;
			public static Func<CharIndexPair<char, int>, bool> CharIndexPairFilter;
			public static Func<Capture, string> CaptureToText;
			public static Func<INamedTypeSymbol, bool> NamedTypeFilter;
			public static Func<char, bool> CharFilter;
			public static Func<TextChange, TextChange> TextChangeMapper;
			public static Func<Location, bool> LocationFilter;
			public static Func<SyntaxToken, bool> TokenFilter;
			public static Func<EditorRangeMatch<TokenSymbolPair<SyntaxToken, ISymbol>, TextRange?>, bool> EditorRangeFilter;
			public static Func<EditorRangeMatch<TokenSymbolPair<SyntaxToken, ISymbol>, TextRange?>, TextRange> EditorRangeSelector;
			public static Func<TextRange, int> RangeStartSelector;
			public static Func<TextRange, int> RangeOffsetSelector;
			public static Func<EditorValueMatch<TokenSymbolPair<SyntaxToken, ISymbol>, TextRange?>, bool> EditorValueFilter;
			public static Func<CodeFixProvider, IEnumerable<string>> FixableDiagnosticIdsSelector;
			public static Func<Diagnostic, int> DiagnosticStartFilter;
			public static Func<Diagnostic, int> DiagnosticStartSelector;
			public static Func<Diagnostic, int> DiagnosticStartKeySelector;
			public static Func<NamespaceSuggestion, string> NamespaceNameSelector;
			public static Func<NamespaceSuggestion, string> NamespaceKeySelector;
			public static Func<NamespaceSuggestion, string> NamespaceDisplaySelector;
			public static Func<NamespaceSuggestion, string> NamespacePathSelector;
			public static Func<Diagnostic, TextSpan> DiagnosticSpanSelector;
			public static Func<ChangeMatch<TextChange, Match>, bool> ImportMatchFilter;
			public static Func<ChangeMatch<TextChange, Match>, string> ImportNameSelector;
			public static Func<MappedChange<ChangePair<TextChange, TextChange>, TextRange?>, bool> ReplacementFilter;
			public static Func<MappedChange<ChangePair<TextChange, TextChange>, TextRange?>, ReplacementEdit<MappedChange<ChangePair<TextChange, TextChange>, TextRange?>, string>> ReplacementCreator;
			public static Func<ReplacementEdit<MappedChange<ChangePair<TextChange, TextChange>, TextRange?>, string>, Tuple<int, int, string>> ReplacementTupleSelector;

			[MethodImpl(MethodImplOptions.NoInlining)]
			static DelegateCache() {
				InitializeStatics();
				Instance = new DelegateCache();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public DelegateCache() {
				InitializeStatics();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal string GetSymbolName(ISymbol s) => (string)GetSymbolNameObject(s);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool IsHiddenSymbol(ISymbol s) => IsNotEqualStrings(GetSymbolNameObject(s), GetLookupString(50794)) || IsNotEqualStrings(s.ToString(), GetLookupString(51842));

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal string GetSymbolDisplayName(ISymbol s) => (string)GetSymbolNameObject(s);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal ISymbol FirstSymbolOfGroup(IGrouping<string, ISymbol> g) => g.First();

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool IsExtensionMethod(IMethodSymbol m) => IsExtensionMethod((object)m);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool IsTypeSymbolGroup(IGrouping<string, ISymbol> g) => g.First() is ITypeSymbol && g.Key.Length > 9 && g.Key.EndsWith(ResourceStrings.StringTable.GetString(51910));

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal CustomMemberListItem CreateCustomItem(KeyValuePair<string, Func<HNode>> p) => new CustomMemberListItem(p.Key, -1, false, p.Value);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal CustomMemberListItem CreateKeywordItem(string w) => new CustomMemberListItem(w, 51, false, (string)GetLookupString(51932));

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal CustomMemberListItem CreateSnippetItem(CodeSnippet s) => new CustomMemberListItem((string)GetSnippetShortcut(s), IconResource.CodeSnippet, false, (string)GetLookupString(51950)) { CodeSnippet = s };

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal CharIndexPair<char, int> CreateCharIndexPair(char c, int n) => new CharIndexPair<char, int>(c, n);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool IsNonWhitespaceChar(CharIndexPair<char, int> x) => !char.IsWhiteSpace(x.c);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal string GetCaptureText(Capture c) => (string)GetCaptureValue(c);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool IsNamedTypeMatch(INamedTypeSymbol i) => StringEquals(i.ToString(), GetLookupString(52022));

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool IsWhitespaceCharacter(char c) => IsWhiteSpace(c);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal TextChange CopyTextChange(TextChange change) => new TextChange(new TextSpan(change.Span.Start, change.Span.Length), (string)ReplaceString(change.NewText, GetLookupString(10504), GetLookupString(6554)));

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool IsSourceLocation(Location l) => GetLocationKind(l) == LocationKind.SourceFile && IsInSource(l);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool IsEmptyToken(SyntaxToken t) => IsNotEqualStrings(t.Text, GetLookupString(6664));

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool HasEditorRange(EditorRangeMatch<TokenSymbolPair<SyntaxToken, ISymbol>, TextRange?> a) => a.editorRange.HasValue;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal TextRange GetEditorRange(EditorRangeMatch<TokenSymbolPair<SyntaxToken, ISymbol>, TextRange?> a) => a.editorRange.Value;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal int GetRangeStartOffset(TextRange o) => o.StartOffset;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal int GetRangeStart(TextRange o) => o.StartOffset;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool HasEditorValue(EditorValueMatch<TokenSymbolPair<SyntaxToken, ISymbol>, TextRange?> a) => a.editor.HasValue;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal IEnumerable<string> GetFixableDiagnosticIds(CodeFixProvider p) => p.FixableDiagnosticIds;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal int GetDiagnosticStart(Diagnostic d) => GetSourceSpan(GetDiagnosticLocation(d)).Start;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal int GetDiagnosticStartOffset(Diagnostic diag) => GetSourceSpan(GetDiagnosticLocation(diag)).Start;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal int GetDiagnosticStartPosition(Diagnostic d) => GetSourceSpan(GetDiagnosticLocation(d)).Start;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal string GetSuggestionNamespace(NamespaceSuggestion s) => s.Namespace;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal string GetSuggestionNamespaceKey(NamespaceSuggestion s) => s.Namespace;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal string GetSuggestionNamespaceName(NamespaceSuggestion s) => s.Namespace;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal string GetSuggestionNamespacePath(NamespaceSuggestion s) => s.Namespace;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal TextSpan GetDiagnosticSpan(Diagnostic d) => GetSourceSpan(GetDiagnosticLocation(d));

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool IsImportMatch(ChangeMatch<TextChange, Match> a) => a.import.Success;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal string GetImportName(ChangeMatch<TextChange, Match> a) => a.import.Groups[1].Value;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal bool HasReplacementRange(MappedChange<ChangePair<TextChange, TextChange>, TextRange?> a) => a.ros.HasValue;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal ReplacementEdit<MappedChange<ChangePair<TextChange, TextChange>, TextRange?>, string> CreateReplacement(MappedChange<ChangePair<TextChange, TextChange>, TextRange?> a) =>
				new ReplacementEdit<MappedChange<ChangePair<TextChange, TextChange>, TextRange?>, string>(a,
					(a.GetPair().change.NewText.StartsWith(ResourceStrings.StringTable.GetString(7438)) ? a.GetPair().change.NewText.Substring(1) : a.GetPair().change.NewText)
						.Replace(ResourceStrings.StringTable.GetString(52086), ResourceStrings.StringTable.GetString(6554))
						.Replace(ResourceStrings.StringTable.GetString(52094), ResourceStrings.StringTable.GetString(52104)));

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal Tuple<int, int, string> CreateReplacementTuple(ReplacementEdit<MappedChange<ChangePair<TextChange, TextChange>, TextRange?>, string> a) =>
				Tuple.Create(a.GetEntry().ros.Value.StartOffset, a.GetEntry().ros.Value.Length, a.newText.StartsWith(ResourceStrings.StringTable.GetString(52112)) ? a.newText.Substring(8) : a.newText);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeStatics() {
				Bootstrap.Startup.EnsureInitialized();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool AlwaysTrue() => true;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool AlwaysFalse() => false;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetSymbolNameObject(object a) => ((ISymbol)a).Name;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetLookupString(int a) {
				return ResourceStrings.StringTable.GetString(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsNotEqualStrings(object a, object b) {
				return (string)a != (string)b;
			}
		}
    }
}
