/*
 * Forwards editor, document, caret, Roslyn syntax and symbol, completion, culture, time, process
 * and string operations through small static methods, most of which take `object` and cast it to
 * the concrete type before touching one member. A wrong argument type therefore fails with
 * `InvalidCastException` at the cast, and a null usually fails at the member access. The static
 * constructor runs once, before the type is first used: it initializes services, then reads two
 * entries from the resource string table into `SharedState` and `IgnoredDiagnosticIds`. Two
 * instance helpers, `IsMatchAtCaret` and `CreateMemberListItem`, combine these forwarders with
 * members declared elsewhere in the class. `NoInlining` on each member stops the JIT from folding
 * the call into its caller, so every forwarder stays a real call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using ActiproSoftware.SyntaxEditor;
using Hyperlinq;
using LINQPad.LanguageServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.Options;
using Microsoft.CodeAnalysis.Text;
using Document = ActiproSoftware.SyntaxEditor.Document;

namespace CodeSuggestions
{
    abstract partial class MemberListBuilder
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static MemberListBuilder()
		{
            // Runs first, so whatever the bootstrap sets up is in place before the resource-table
            // lookups that follow.
            InitializeServices();
            SharedState = GetResourceString(8094);
            // The cast requires `SplitByChars` to return a `string[]` at runtime. Otherwise the
            // static constructor throws, and later uses of the type fail with
            // `TypeInitializationException`.
            IgnoredDiagnosticIds = (string[])SplitByChars(GetResourceString(9186), Array.Empty<char>());
        }
        
        /// <summary>
        /// Calls the parameterless `GetCaretOffset` overload with this builder, not the overload
        /// below that reads a `Caret` object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool IsMatchAtCaret() => TestMatchAt(this, GetCaretOffset());

        [MethodImpl(MethodImplOptions.NoInlining)]
        CustomMemberListItem CreateMemberListItem(ISymbol symbol)
		{
            // The builder carries the owner and symbol so that `BuildNode` can later work from
            // them without arguments.
            SymbolNodeBuilder builder = new SymbolNodeBuilder();
            builder.Owner = this;
            builder.Symbol = symbol;
            // Passes the `BuildNode` method group, not its result, so the item keeps the builder
            // alive and the node is built only when the item invokes the delegate; the display
            // text is the symbol's plain `Name`.
            return new CustomMemberListItem((string)GetSymbolName(builder.Symbol),
                GetKindValue(builder.Symbol), false, builder.BuildNode);
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetEditor(object ex) => ((EditorServices)ex).Editor;

        /// <summary>
        /// Returns a constant, but because inlining is blocked, callers branch on a call result
        /// rather than a literal the JIT could fold.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysTrue() => true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysFalse() => false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetRawParseData(object ex) => ((RoslynProgram)ex).RawParseData;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCaret(object ex) => ((SyntaxEditor)ex).Caret;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DocumentPosition GetDocumentPosition(object ex) => ((Caret)ex).DocumentPosition;

        /// <summary>
        /// `FullSpan` includes leading and trailing trivia; for `  foo // c` it covers the spaces
        /// and the comment, while `Span` covers only `foo`.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static TextSpan GetFullSpan(object ex) => ((SyntaxNode)ex).FullSpan;

        /// <summary>
        /// For equal inputs either value is returned; for `MinOf(7, 3)` the result is 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int MinOf(int a, int b)
		{
            return Math.Min(a, b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDocument(object ex) => ((SyntaxEditor)ex).Document;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetLines(object ex) => ((Document)ex).Lines;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetLineCount(object ex) => ((DocumentLineCollection)ex).Count;

        /// <summary>
        /// Valid indexes run from 0 to `GetLineCount` minus one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetLine(object ex, int index) => ((DocumentLineCollection)ex)[index];

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetStartOffset(object ex) => ((DocumentLine)ex).StartOffset;

        /// <summary>
        /// `Span` excludes trivia, unlike `GetFullSpan` above.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static TextSpan GetSpan(object ex) => ((SyntaxNode)ex).Span;

        /// <summary>
        /// Converts a zero-based character offset into the document's line-and-character position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DocumentPosition OffsetToPosition(object ex, int offset) => ((Document)ex).OffsetToPosition(offset);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeServices()
		{
            RuntimeBootstrap.BootstrapHelper.Initialize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsOverrideContext(object ex) => ((EditorHosting.EditorHostBase)ex).IsPrimaFacieOverrideContext();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetOverrideCompletionProvider(object ex) => ((MemberListBuilder)ex).OverrideCompletionProvider;

        /// <summary>
        /// Builds a trigger of the insertion kind that carries the typed character, for use with
        /// `ShouldTriggerCompletion` below.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static CompletionTrigger CreateInsertionTrigger(char insertedChar) => CompletionTrigger.CreateInsertionTrigger(insertedChar);

        /// <summary>
        /// Wraps a plain string as Roslyn `SourceText`, with the given encoding and checksum
        /// algorithm recorded on it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateSourceText(object text, object encoding, SourceHashAlgorithm checksumAlgorithm) => SourceText.From((string)text,
            (Encoding)encoding, checksumAlgorithm);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetWorkspaceOptions(object ex) => ((Workspace)ex).Options;

        /// <summary>
        /// Asks a Roslyn completion provider whether typing at `caretPosition` should open
        /// completion, given the text, the trigger and the workspace options from
        /// `GetWorkspaceOptions`.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ShouldTriggerCompletion(object ex, object text, int caretPosition, CompletionTrigger trigger, object options) => ((CompletionProvider)ex).ShouldTriggerCompletion(
                (SourceText)text, caretPosition, trigger, (OptionSet)options);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAllSymbols(object ex) => ((MemberListBuilder)ex).GetSymbols();

        /// <summary>
        /// Looks entries up by integer index and returns them as `object`, so callers cast the
        /// result, as the static constructor does.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetResourceString(int ex) => ResourceStrings.StringTable.GetString(ex);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateUnselectableItem(object ex) => CustomMemberListItem.Unselectable((string)ex);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSyntaxNodeOf(object ex) => ((MemberListBuilder)ex).GetCurrentNode();

        /// <summary>
        /// `string.Concat` treats a null argument as empty, so `ConcatThree("a", null, "c")` yields
        /// `"ac"`.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatThree(object a, object b, object c)
        {
            return string.Concat((string)a, (string)b, (string)c);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCurrentProcess() => Process.GetCurrentProcess();

        /// <summary>
        /// The string `==` operator compares ordinally by value, and two nulls compare equal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool StringEquals(object a, object b) => (string)a == (string)b;

        /// <summary>
        /// Throws `NullReferenceException` for a null argument, since `GetType` is an instance
        /// call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Type GetObjectType(object ex) => ex.GetType();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAssemblyName(object ex) => ((Assembly)ex).GetName();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetPublicKey2(object ex) => ((AssemblyName)ex).GetPublicKey();

        /// <summary>
        /// Throws `FormatException` when the input is not valid Base64 and `ArgumentNullException`
        /// when it is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FromBase64(object s) => Convert.FromBase64String((string)s);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCurrentUICulture() => CultureInfo.CurrentUICulture;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCultureName(object ex) => ((CultureInfo)ex).Name;

        /// <summary>
        /// Throws `ArgumentOutOfRangeException` unless `startIndex + length` stays within the
        /// string; for `"abcdef", 2, 3` it returns `"cde"`.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object SubstringOf(object ex, int startIndex, int length) => ((string)ex).Substring(startIndex, length);

        /// <summary>
        /// Culture-sensitive search that returns -1 when the value is not found and 0 for an empty
        /// value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int IndexOfText(object ex, object value) => ((string)ex).IndexOf((string)value);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCurrentCulture() => CultureInfo.CurrentCulture;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDateTimeFormat(object ex) => ((CultureInfo)ex).DateTimeFormat;

        /// <summary>
        /// Month is 1 to 13; month 13 gives an empty string in twelve-month calendars.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMonthName2(object ex, int month) => ((DateTimeFormatInfo)ex).GetMonthName(month);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ToLowerInvariant2(object ex) => ((string)ex).ToLowerInvariant();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool StringNotEquals(object a, object b) => (string)a != (string)b;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDayName2(object ex, DayOfWeek day) => ((DateTimeFormatInfo)ex).GetDayName(day);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetLocalTimeZone() => TimeZoneInfo.Local;

        /// <summary>
        /// `BaseUtcOffset` excludes daylight saving, so it stays the same all year.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static TimeSpan GetBaseUtcOffset(object ex) => ((TimeZoneInfo)ex).BaseUtcOffset;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DateTime GetUtcNow() => DateTime.UtcNow;

        /// <summary>
        /// `Process.StartTime` is reported in local time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DateTime GetProcessStartTime(object ex) => ((Process)ex).StartTime;

        /// <summary>
        /// `DateTime` subtraction works on raw ticks and does not convert between `Kind` values;
        /// 10:00 minus 09:30 gives 00:30 whatever each operand's `Kind`.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static TimeSpan Subtract(DateTime a, DateTime b) => a - b;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object ex) => ((IDisposable)ex).Dispose();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AllowsEmptyPrefixOf(object ex) => ((MemberListBuilder)ex).AllowsEmptyPrefix();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetItemText(object ex) => ((IntelliPromptMemberListItem)ex).Text;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetStringLength(object ex) => ((string)ex).Length;

        /// <summary>
        /// Changes the text the list shows for the item.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetItemText(object ex, object value) => ((IntelliPromptMemberListItem)ex).Text = (string)value;

        /// <summary>
        /// Sets the text placed before the item's text when it is auto-completed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAutoCompletePreText(object ex, object value) => ((IntelliPromptMemberListItem)ex).AutoCompletePreText = (string)value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSymbolUnderCaretOf(object ex) => ((MemberListBuilder)ex).GetSymbolUnderCaret();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSnippetFactoriesOf(object ex) => ((MemberListBuilder)ex).GetSnippetFactories();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetItemCount(object ex) => ((List<CustomMemberListItem>)ex).Count;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetProgramKeywords(object ex) => ((UserProgram)ex).GetKeywords();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetProgramContextualKeywords(object ex) => ((UserProgram)ex).GetContextualKeywords();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetIntelliPrompt(object ex) => ((SyntaxEditor)ex).IntelliPrompt;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCodeSnippets(object ex) => ((IntelliPrompt)ex).CodeSnippets;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsSnippetActive(object ex) => ((IntelliPromptCodeSnippets)ex).IsActive;

        /// <summary>
        /// `ToArray` returns a new array, so later changes to the list do not show in it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ToItemArray(object ex) => ((List<CustomMemberListItem>)ex).ToArray();

        /// <summary>
        /// For example, `"en"` for en-US; the invariant culture gives `"iv"`.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetTwoLetterIsoLanguageName(object ex) => ((CultureInfo)ex).TwoLetterISOLanguageName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDescriptionBuilderOf(object ex, int n) => ((MemberListBuilder)ex).GetDescriptionBuilder(n);

        /// <summary>
        /// Uses the `+` operator defined on `HNode` to join two nodes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CombineNodes(object a, object b) => (HNode)a + (HNode)b;

        /// <summary>
        /// True both for the static extension declaration and for its reduced, instance-style form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsExtensionMethod(object ex) => ((IMethodSymbol)ex).IsExtensionMethod;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetContainingNamespace(object ex) => ((ISymbol)ex).ContainingNamespace;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetContainingType(object ex) => ((ISymbol)ex).ContainingType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSymbolName(object ex) => ((ISymbol)ex).Name;

        /// <summary>
        /// For a reduced extension method this is the type it is invoked on; otherwise it is the
        /// containing type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetReceiverType(object ex) => ((IMethodSymbol)ex).ReceiverType;

        /// <summary>
        /// Returns `SpecialType.None` for any type without a built-in special meaning.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static SpecialType GetSpecialType(object ex) => ((ITypeSymbol)ex).SpecialType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetPropertyType(object ex) => ((IPropertySymbol)ex).Type;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSymbolsAtOf(object ex, int offset) => ((MemberListBuilder)ex).GetSymbolsAt(offset);

        /// <summary>
        /// Null when the named type is not an enum.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetEnumUnderlyingType(object ex) => ((INamedTypeSymbol)ex).EnumUnderlyingType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetLocalType(object ex) => ((ILocalSymbol)ex).Type;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFieldType(object ex) => ((IFieldSymbol)ex).Type;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetParameterType(object ex) => ((IParameterSymbol)ex).Type;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMemberList(object ex) => ((IntelliPrompt)ex).MemberList;

        /// <summary>
        /// Null when no item is selected.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSelectedItem(object ex) => ((IntelliPromptMemberList)ex).SelectedItem;

        /// <summary>
        /// Returns -1 when the character is absent. With `SubstringFrom`: for
        /// `"System.Collections.List"` the last `'.'` is at 18, and `SubstringFrom(s, 19)` gives
        /// `"List"`.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int LastIndexOfChar(object ex, char c) => ((string)ex).LastIndexOf(c);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object SubstringFrom(object ex, int startIndex) => ((string)ex).Substring(startIndex);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSyntaxTree(object ex) => ((SyntaxNode)ex).SyntaxTree;

        /// <summary>
        /// Honors `#line` directives, so the returned path and zero-based lines can differ from the
        /// physical file position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static FileLinePositionSpan GetMappedLineSpan(object ex, TextSpan span, CancellationToken cancelToken) => ((SyntaxTree)ex).GetMappedLineSpan(
                span, cancelToken);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetLineText(object ex) => ((DocumentLine)ex).Text;

        /// <summary>
        /// An empty or null char array makes `TrimStart` remove leading white space instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object TrimStartChars(object ex, object chars) => ((string)ex).TrimStart((char[])chars);

        /// <summary>
        /// `StartsWith(string)` compares using the current culture.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool StartsWithText(object ex, object value) => ((string)ex).StartsWith((string)value);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object a, object b)
        {
            return string.Concat((string)a, (string)b); 
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetCaretOffset(object ex) => ((Caret)ex).Offset;

        /// <summary>
        /// Returns the editor's success flag for the insertion at `offset`, a zero-based character
        /// offset, with `type` recorded as the kind of change.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool InsertText(object ex, DocumentModificationType type, int offset, object text) => ((Document)ex).InsertText(type, offset,
                (string)text);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ShowMemberList(object ex, MemberListMode requestMode) => ((EditorServices)ex).ShowMemberList(requestMode);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsMemberListVisible(object ex) => ((IntelliPromptMemberList)ex).Visible;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMemberListCount(object ex) => ((IntelliPromptMemberList)ex).Count;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMemberListItem(object ex, int index) => ((IntelliPromptMemberList)ex)[index];

        /// <summary>
        /// The value must be an `IntelliPromptMemberListItem` or the cast throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetSelectedItem(object ex, object value) => ((IntelliPromptMemberList)ex).SelectedItem = (IntelliPromptMemberListItem)value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static SymbolKind GetSymbolKind(object ex) => ((ISymbol)ex).Kind;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static TypeKind GetTypeKind(object ex) => ((ITypeSymbol)ex).TypeKind;

        /// <summary>
        /// Gives the accessibility as written on the declaration, not the effective accessibility
        /// after containing types are considered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Accessibility GetAccessibility(object ex) => ((ISymbol)ex).DeclaredAccessibility;

        /// <summary>
        /// Reads the document text inside the given range.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDocumentSubstring(object ex, TextRange range) => ((Document)ex).GetSubstring(range);

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetLength(object ex) => ((Document)ex).Length;

    }
}
