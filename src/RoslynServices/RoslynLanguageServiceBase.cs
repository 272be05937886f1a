/*
 * Shrinks a Roslyn text change before it is applied by dropping trailing characters of its new
 * text that already match the document, and builds member-list entries whose description link is
 * produced on demand. Nearly every other member is a static one-line bridge: it takes an object,
 * casts it to a concrete SyntaxEditor, Roslyn, LINQPad or framework type, and returns one property
 * or call result. Callers therefore pass loosely typed values through them. A cast to the wrong
 * type throws InvalidCastException, and member access through a null argument throws
 * NullReferenceException. The static constructor runs the startup initializer before it reads its
 * two resource-backed fields, so that order must stay.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Hyperlinq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.Options;
using Microsoft.CodeAnalysis.Text;

namespace RoslynServices
{
	internal abstract partial class RoslynLanguageServiceBase
	{
		/// <summary>
		/// Returns the change unchanged when its span or its new text is empty. Otherwise it counts
		/// how many trailing characters of the new text equal document characters read backwards
		/// from the span's last character. It then removes that many characters from the new text
		/// and shortens the span by that count. With whitespaceOnly set, counting also stops
		/// at the first matched character that IsWhitespaceChar rejects, so only whitespace overlap
		/// is trimmed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TextChange ComputeMinimalChange(TextChange change, object text, bool whitespaceOnly = false)
		{
			TextSpan textSpan = change.Span;
			// An empty span has nothing to overlap, and an empty new text has no trailing
			// characters to compare.
			if (textSpan.IsEmpty || GetLength(change.NewText) == 0)
			{
				return change;
			}

			// trimmed counts matched characters from the end and never exceeds the new text
			// length, because the loop condition stops it there; the final Substring length
			// therefore stays at zero or above.
			int trimmed = 0;
			while (trimmed < GetLength(change.NewText))
			{
				// change is a struct parameter that is never reassigned, so this re-read yields
				// the same span on every pass.
				textSpan = change.Span;
				// position moves left one offset per match: with span End 7 it reads offset 6,
				// then 5, then 4.
				int position = textSpan.End - trimmed - 1;
				// Stops before reading a negative offset and once trimmed reaches the span length.
				if (position < 0 || trimmed >= textSpan.Length)
				{
					break;
				}
				// Pairs the new text's last unmatched character with the document character at
				// position; for new text "xyz" with trimmed 1, 'y' is compared with the character
				// at End minus 2.
				if (GetCharAt(change.NewText, GetLength(change.NewText) - trimmed - 1) != GetCharAt(text, position))
				{
					break;
				}
				// Reached only after the characters match, so a mismatch ends the loop the same
				// way whether or not whitespaceOnly is set.
				if (whitespaceOnly && !IsWhitespaceChar(GetCharAt(text, position)))
				{
					break;
				}
				trimmed++;
			}

			// No overlap was found, so the original change is returned instead of being rebuilt.
			if (trimmed == 0)
			{
				return change;
			}

			// Worked example: span Start 4, Length 3, new text "xyz". If the document has 'z' at 6
			// and 'y' at 5 but not 'x' at 4, trimmed is 2, and the result has span Start 4, Length
			// 3 - 2 = 1 and new text "x". The start offset never moves.
			textSpan = change.Span;
			int start = textSpan.Start;
			return new TextChange(new TextSpan(start, textSpan.Length - trimmed), (string)SubstringOf(change.NewText, 0, GetLength(change.NewText) - trimmed));
		}

		/// <summary>
		/// Calls the startup initializer first; PrimaryResource and NameParts are loaded from the
		/// resource table only after it returns, and both are static, shared by every instance.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static RoslynLanguageServiceBase()
		{
			RunDeferredInit();
			PrimaryResource = GetResource(8094);
			// NameParts holds whatever SplitByChars returns for resource 9186 with an empty
			// separator array.
			NameParts = SplitByChars(GetResource(9186), new char[0]);
		}

		/// <summary>
		/// Passes this instance and the caret offset to IsMatchAt and returns its answer unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool MatchesCurrentContext()
		{
			return IsMatchAt(this, GetCaretOffset());
		}

		/// <summary>
		/// The context keeps the owning service and the symbol, so the link node is built only when
		/// CreateLink is invoked, not when the item is created. The item's text is the symbol's
		/// Name and its key comes from GetKeyOf.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private LINQPad.LanguageServices.CustomMemberListItem CreateMemberItem(ISymbol symbol)
		{
			MemberItemContext context = new MemberItemContext();
			context.Owner = this;
			context.Symbol = symbol;
			return new LINQPad.LanguageServices.CustomMemberListItem((string)GetSymbolName(context.Symbol), GetKeyOf(context.Symbol), false, new Func<HNode>(context.CreateLink));
		}

		/// <summary>
		/// Returns the editor as object so it can feed the other casting helpers such as GetCaret,
		/// GetDocument and GetIntelliPrompt.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetEditor(object A_0)
		{
			return ((LINQPad.LanguageServices.EditorServices)A_0).Editor;
		}

		/// <summary>
		/// Constant results that read no state and have no side effects.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AlwaysTrue()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AlwaysFalse()
		{
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetRawParseData(object A_0)
		{
			return ((LINQPad.LanguageServices.RoslynProgram)A_0).RawParseData;
		}

		/// <summary>
		/// GetCaret's result is what GetDocumentPosition expects, giving the caret's
		/// line-and-character position in two steps.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetCaret(object A_0)
		{
			return ((ActiproSoftware.SyntaxEditor.SyntaxEditor)A_0).Caret;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static ActiproSoftware.SyntaxEditor.DocumentPosition GetDocumentPosition(object A_0)
		{
			return ((ActiproSoftware.SyntaxEditor.Caret)A_0).DocumentPosition;
		}

		/// <summary>
		/// FullSpan includes the node's leading and trailing trivia, such as whitespace and
		/// comments; GetSpan below covers only the node's own tokens.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static TextSpan GetFullSpan(object A_0)
		{
			return ((SyntaxNode)A_0).FullSpan;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int MinOf(int A_0, int A_1)
		{
			return System.Math.Min(A_0, A_1);
		}

		/// <summary>
		/// Starts the Document, Lines, then GetLineCount or GetLineAt chain; each helper's result
		/// is the input type the next one casts to.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDocument(object A_0)
		{
			return ((ActiproSoftware.SyntaxEditor.SyntaxEditor)A_0).Document;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetLines(object A_0)
		{
			return ((ActiproSoftware.SyntaxEditor.Document)A_0).Lines;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetLineCount(object A_0)
		{
			return ((ActiproSoftware.SyntaxEditor.DocumentLineCollection)A_0).Count;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetLineAt(object A_0, int index)
		{
			return ((ActiproSoftware.SyntaxEditor.DocumentLineCollection)A_0)[index];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetStartOffset(object A_0)
		{
			return ((ActiproSoftware.SyntaxEditor.DocumentLine)A_0).StartOffset;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static TextSpan GetSpan(object A_0)
		{
			return ((SyntaxNode)A_0).Span;
		}

		/// <summary>
		/// Converts a flat character offset into the document's line-and-character position.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static ActiproSoftware.SyntaxEditor.DocumentPosition ToDocumentPosition(object A_0, int A_1)
		{
			return ((ActiproSoftware.SyntaxEditor.Document)A_0).OffsetToPosition(A_1);
		}

		/// <summary>
		/// The static constructor calls this before any resource lookup.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RunDeferredInit()
		{
			Bootstrap.Startup.EnsureInitialized();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsOverrideContext(object A_0)
		{
			return ((EditorHosting.EditorHostBase)A_0).IsPrimaFacieOverrideContext();
		}

		/// <summary>
		/// Reads OverrideCompletionProvider from a service instance passed in as object.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetCompletionProvider(object A_0)
		{
			return ((RoslynLanguageServiceBase)A_0).OverrideCompletionProvider;
		}

		/// <summary>
		/// Builds a trigger recording that the given character was typed, the kind ShouldTrigger
		/// hands to a completion provider.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static CompletionTrigger CreateInsertionTrigger(char A_0)
		{
			return CompletionTrigger.CreateInsertionTrigger(A_0);
		}

		/// <summary>
		/// Wraps a string as Roslyn SourceText with the given encoding and checksum algorithm.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CreateSourceText(object A_0, object A_1, SourceHashAlgorithm A_2)
		{
			return SourceText.From((string)A_0, (System.Text.Encoding)A_1, A_2);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetWorkspaceOptions(object A_0)
		{
			return ((Workspace)A_0).Options;
		}

		/// <summary>
		/// Arguments in order are provider, source text, position, trigger and options; their types
		/// match what CreateSourceText, CreateInsertionTrigger and GetWorkspaceOptions return.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool ShouldTrigger(object A_0, object A_1, int A_2, CompletionTrigger A_3, object A_4)
		{
			return ((CompletionProvider)A_0).ShouldTriggerCompletion((SourceText)A_1, A_2, A_3, (OptionSet)A_4);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object InvokeGetSymbols(object A_0)
		{
			return ((RoslynLanguageServiceBase)A_0).GetSymbols();
		}

		/// <summary>
		/// Looks up an entry of the shared string table by number; the static constructor uses it
		/// for both of its fields.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetResource(int A_0)
		{
			return ResourceStrings.StringTable.GetString(A_0);
		}

		/// <summary>
		/// Wraps the text in a member-list entry through CustomMemberListItem.Unselectable.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object MakeUnselectable(object A_0)
		{
			return LINQPad.LanguageServices.CustomMemberListItem.Unselectable((string)A_0);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object InvokeGetSyntaxNode(object A_0)
		{
			return ((RoslynLanguageServiceBase)A_0).GetSyntaxNode();
		}

		/// <summary>
		/// string.Concat treats a null part as empty, so ConcatStrings(null, "a", "b") returns
		/// "ab".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatStrings(object A_0, object A_1, object A_2)
		{
			return string.Concat((string)A_0, (string)A_1, (string)A_2);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CurrentProcess()
		{
			return System.Diagnostics.Process.GetCurrentProcess();
		}

		/// <summary>
		/// The string == operator compares by value, ordinally, and is true when both arguments are
		/// null; AreStringsDifferent is its exact negation.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AreStringsEqual(object A_0, object A_1)
		{
			return (string)A_0 == (string)A_1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Type GetObjectType(object A_0)
		{
			return A_0.GetType();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetAssemblyName(object A_0)
		{
			return ((System.Reflection.Assembly)A_0).GetName();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetPublicKeyBytes(object A_0)
		{
			return ((System.Reflection.AssemblyName)A_0).GetPublicKey();
		}

		/// <summary>
		/// FromBase64String throws FormatException on text that is not valid Base64.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ParseBase64(object A_0)
		{
			return System.Convert.FromBase64String((string)A_0);
		}

		/// <summary>
		/// CurrentUICulture and CurrentCulture are both per thread and can differ: the first
		/// selects resource language, the second governs formatting.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetUICulture()
		{
			return System.Globalization.CultureInfo.CurrentUICulture;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetCultureName(object A_0)
		{
			return ((System.Globalization.CultureInfo)A_0).Name;
		}

		/// <summary>
		/// Substring throws ArgumentOutOfRangeException when start plus length passes the end;
		/// ComputeMinimalChange always asks for a prefix no longer than the string.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object SubstringOf(object A_0, int A_1, int A_2)
		{
			return ((string)A_0).Substring(A_1, A_2);
		}

		/// <summary>
		/// IndexOf(string) compares under the current culture, returns 0 for an empty search string
		/// and returns -1 when nothing is found.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int IndexOfString(object A_0, object A_1)
		{
			return ((string)A_0).IndexOf((string)A_1);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetCurrentCulture()
		{
			return System.Globalization.CultureInfo.CurrentCulture;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDateTimeFormat(object A_0)
		{
			return ((System.Globalization.CultureInfo)A_0).DateTimeFormat;
		}

		/// <summary>
		/// Valid month numbers run from 1 to 13, where 13 is empty in twelve-month calendars; other
		/// values throw ArgumentOutOfRangeException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetMonthName(object A_0, int A_1)
		{
			return ((System.Globalization.DateTimeFormatInfo)A_0).GetMonthName(A_1);
		}

		/// <summary>
		/// Uses invariant casing rules, so the result does not depend on the user's locale.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ToLowerCase(object A_0)
		{
			return ((string)A_0).ToLowerInvariant();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AreStringsDifferent(object A_0, object A_1)
		{
			return (string)A_0 != (string)A_1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDayName2(object A_0, DayOfWeek A_1)
		{
			return ((System.Globalization.DateTimeFormatInfo)A_0).GetDayName(A_1);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetLocalTimeZone()
		{
			return TimeZoneInfo.Local;
		}

		/// <summary>
		/// BaseUtcOffset is the zone's standard offset and excludes any daylight saving adjustment.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static TimeSpan GetBaseUtcOffset(object A_0)
		{
			return ((TimeZoneInfo)A_0).BaseUtcOffset;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static DateTime GetUtcNow()
		{
			return System.DateTime.UtcNow;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static DateTime GetProcessStartTime(object A_0)
		{
			return ((System.Diagnostics.Process)A_0).StartTime;
		}

		/// <summary>
		/// Returns the first argument minus the second, so the TimeSpan is negative when the first
		/// time is earlier.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static TimeSpan SubtractTimes(DateTime A_0, DateTime A_1)
		{
			return A_0 - A_1;
		}

		/// <summary>
		/// Throws InvalidCastException for an object that does not implement IDisposable.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DisposeObject(object A_0)
		{
			((IDisposable)A_0).Dispose();
		}

		/// <summary>
		/// Returns the service's IsCompletionSuppressed result despite the generic name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool CheckFlag(object A_0)
		{
			return ((RoslynLanguageServiceBase)A_0).IsCompletionSuppressed();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetItemText(object A_0)
		{
			return ((ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem)A_0).Text;
		}

		/// <summary>
		/// ComputeMinimalChange reads every new-text length through this, so a null string throws
		/// here.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetLength(object A_0)
		{
			return ((string)A_0).Length;
		}

		/// <summary>
		/// Text is what the list shows; AutoCompletePreText is set separately by the next helper.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetItemText(object A_0, object A_1)
		{
			((ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem)A_0).Text = (string)A_1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetAutoCompletePreText(object A_0, object A_1)
		{
			((ActiproSoftware.SyntaxEditor.IntelliPromptMemberListItem)A_0).AutoCompletePreText = (string)A_1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object InvokeGetPrimarySymbol(object A_0)
		{
			return ((RoslynLanguageServiceBase)A_0).GetContainingSymbol();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object InvokeGetLinkHandlers(object A_0)
		{
			return ((RoslynLanguageServiceBase)A_0).GetLinkHandlers();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetListCount(object A_0)
		{
			return ((List<LINQPad.LanguageServices.CustomMemberListItem>)A_0).Count;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetUserKeywords(object A_0)
		{
			return ((LINQPad.LanguageServices.UserProgram)A_0).GetKeywords();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetUserContextualKeywords(object A_0)
		{
			return ((LINQPad.LanguageServices.UserProgram)A_0).GetContextualKeywords();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetIntelliPrompt(object A_0)
		{
			return ((ActiproSoftware.SyntaxEditor.SyntaxEditor)A_0).IntelliPrompt;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetCodeSnippets(object A_0)
		{
			return ((ActiproSoftware.SyntaxEditor.IntelliPrompt)A_0).CodeSnippets;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsSnippetActive(object A_0)
		{
			return ((ActiproSoftware.SyntaxEditor.IntelliPromptCodeSnippets)A_0).IsActive;
		}

		/// <summary>
		/// ToArray copies the list, so later changes to the list do not reach the returned array.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ToItemArray(object A_0)
		{
			return ((List<LINQPad.LanguageServices.CustomMemberListItem>)A_0).ToArray();
		}

		/// <summary>
		/// Gives the culture's two-letter ISO 639-1 language code.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetTwoLetterLanguageName(object A_0)
		{
			return ((System.Globalization.CultureInfo)A_0).TwoLetterISOLanguageName;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object InvokeGetSymbolItem(object A_0, int A_1)
		{
			return ((RoslynLanguageServiceBase)A_0).GetDescriptionBuilder(A_1);
		}

		/// <summary>
		/// Joins two nodes with Hyperlinq's + operator on HNode.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatNodes(object A_0, object A_1)
		{
			return (HNode)A_0 + (HNode)A_1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsExtensionMethod(object A_0)
		{
			return ((IMethodSymbol)A_0).IsExtensionMethod;
		}

		/// <summary>
		/// ContainingNamespace and ContainingType return null where no enclosing namespace or type
		/// exists; a type not nested in another has a null ContainingType.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetContainingNamespace(object A_0)
		{
			return ((ISymbol)A_0).ContainingNamespace;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetContainingType(object A_0)
		{
			return ((ISymbol)A_0).ContainingType;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSymbolName(object A_0)
		{
			return ((ISymbol)A_0).Name;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetReceiverType(object A_0)
		{
			return ((IMethodSymbol)A_0).ReceiverType;
		}

		/// <summary>
		/// SpecialType is None for any type without a built-in meaning such as int or string.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static SpecialType GetSpecialType(object A_0)
		{
			return ((ITypeSymbol)A_0).SpecialType;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetPropertyType(object A_0)
		{
			return ((IPropertySymbol)A_0).Type;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object InvokeGetSymbolsFor(object A_0, int A_1)
		{
			return ((RoslynLanguageServiceBase)A_0).GetSymbolsAt(A_1);
		}

		/// <summary>
		/// EnumUnderlyingType is null unless the symbol is an enum.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetEnumUnderlyingType(object A_0)
		{
			return ((INamedTypeSymbol)A_0).EnumUnderlyingType;
		}

		/// <summary>
		/// GetLocalType, GetFieldType and GetParameterType each read Type from a different symbol
		/// kind, so the caller must pick the helper matching the symbol's kind.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetLocalType(object A_0)
		{
			return ((ILocalSymbol)A_0).Type;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetFieldType(object A_0)
		{
			return ((IFieldSymbol)A_0).Type;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetParameterType(object A_0)
		{
			return ((IParameterSymbol)A_0).Type;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetMemberList(object A_0)
		{
			return ((ActiproSoftware.SyntaxEditor.IntelliPrompt)A_0).MemberList;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSelectedItem(object A_0)
		{
			return ((ActiproSoftware.SyntaxEditor.IntelliPromptMemberList)A_0).SelectedItem;
		}

		/// <summary>
		/// Returns -1 when the character is absent; SubstringFrom accepts indexes from 0 to the
		/// string length, where the length yields an empty string.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int LastIndexOfChar(object A_0, char A_1)
		{
			return ((string)A_0).LastIndexOf(A_1);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object SubstringFrom(object A_0, int A_1)
		{
			return ((string)A_0).Substring(A_1);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSyntaxTree(object A_0)
		{
			return ((SyntaxNode)A_0).SyntaxTree;
		}

		/// <summary>
		/// GetMappedLineSpan applies #line directives, so the reported file and line can differ
		/// from the tree's own.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static FileLinePositionSpan GetMappedLineSpan(object A_0, TextSpan A_1, System.Threading.CancellationToken A_2)
		{
			return ((SyntaxTree)A_0).GetMappedLineSpan(A_1, A_2);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetLineText(object A_0)
		{
			return ((ActiproSoftware.SyntaxEditor.DocumentLine)A_0).Text;
		}

		/// <summary>
		/// TrimStart given a null or empty array trims leading whitespace instead.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object TrimStartChars(object A_0, object A_1)
		{
			return ((string)A_0).TrimStart((char[])A_1);
		}

		/// <summary>
		/// StartsWith(string) compares under the current culture, not ordinally.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool StartsWithText(object A_0, object A_1)
		{
			return ((string)A_0).StartsWith((string)A_1);
		}
	}
}
