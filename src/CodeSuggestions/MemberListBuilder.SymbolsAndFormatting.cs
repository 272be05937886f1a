/*
 * Supports a code-suggestion builder inside the editor. It filters types and namespaces for member
 * lists and looks up symbols near the caret. It also reformats a span with Roslyn and builds
 * symbol descriptions and sort ranks. PopulateMemberList rewrites the text at the caret, opens the
 * member list in CtrlSpace mode and then reselects the entry after the member that was selected
 * before. FormatTextChanges reparses the editor text, widens the requested span to whole lines and
 * filters Roslyn's changes through a FormatContext. CreateSymbolNode resolves a symbol through the
 * semantic model, and GetSymbolSortOrder turns a symbol's kind and accessibility into a rank
 * through MatchHelper.
 */
using ActiproSoftware.SyntaxEditor;
using Hyperlinq;
using LINQPad;
using LINQPad.LanguageServices;
using LinqPadSymbols;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CSharp.RuntimeBinder;
using Platform;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using static Platform.ConfigValues;
using static LinqPadSymbols.SymbolNameHelper;

namespace CodeSuggestions
{
    abstract partial class MemberListBuilder
    {
        /// <summary>
        /// The base builder returns false; derived builders can override this to return true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool AllowsEmptyPrefix() { return false; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsTypeIncluded(ITypeSymbol type) {
            // A type is dropped when both its name and the value from GetSymbolName match
            // fixed strings, or when its name is in the editor's excluded namespace set.
            string name = SymbolNameHelper.GetContainingName(type, "");
            if (StringEquals(name, GetResourceString(4630)) && StringEquals(GetSymbolName(type), GetResourceString(8962))) {
                return false;
            }
            return !LINQPad.LanguageServices.EditorServices.ExcludedNamespaces.Contains(name);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsNamespaceIncluded(INamespaceSymbol namespaceSymbol) {
            // The namespace is checked by its ToString form against the same excluded set that
            // IsTypeIncluded checks with a containing name.
            return !(LINQPad.LanguageServices.EditorServices.ExcludedNamespaces.Contains(namespaceSymbol.ToString()));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ISymbol FindSingleNamedType() {
            // Looks at the symbols one character before the caret and keeps only named types.
            var namedTypes = ((System.Collections.IEnumerable)GetSymbolsAtOf(this, GetCaretOffset() - 1)).OfType<INamedTypeSymbol>().ToArray();
            // Returns a type only when exactly one named type was found and GetEnumUnderlyingType
            // gives it a non-null value; zero or several matches give null.
            return namedTypes.Length == 1 && GetEnumUnderlyingType(namedTypes[0]) != null ? namedTypes[0] : null;
        }
        // Get the type of a local, field, property or parameter.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ITypeSymbol GetSymbolType(object symbol)
        {
            if (symbol is ILocalSymbol) {
                return (ITypeSymbol)GetLocalType((ILocalSymbol)symbol);
            }
            if (symbol is IFieldSymbol) {
                return (ITypeSymbol)GetFieldType((IFieldSymbol)symbol);
            }
            if (symbol is IPropertySymbol) {
                return (ITypeSymbol)GetPropertyType((IPropertySymbol)symbol);
            }
            if (symbol is IParameterSymbol) {
                return (ITypeSymbol)GetParameterType((IParameterSymbol)symbol);
            }
            // Any other kind of symbol, or null input, falls through to here.
            return null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void PopulateMemberList()
        {
            // The state captures the text of the item selected before the list is rebuilt, so
            // MatchesMemberName can find that item again later.
            var state = new MemberListState();
            state.member = (string)GetItemText(GetSelectedItem(GetMemberList(GetIntelliPrompt(GetSyntaxEditor()))));
            var node = (SyntaxNode)GetSyntaxNodeOf(this);
            if (node == null)
            {
                return;
            }
            string nodeText = node.ToString();
            if (!nodeText.Contains('.'))
            {
                return;
            }
            // For node text "a.b.Foo" the qualifier is "a.b" and memberName is "Foo".
            string qualifier = (string)SubstringOf(nodeText, 0, LastIndexOfChar(nodeText, '.'));
            string memberName = (string)SubstringFrom(nodeText, LastIndexOfChar(nodeText, '.') + 1);
            // If the expression already ends in the selected member, nothing needs to be inserted.
            if (StringEquals(memberName, state.member))
            {
                return;
            }
            string template = (string)GetResourceString(8986);
            FileLinePositionSpan span = GetMappedLineSpan(GetSyntaxTree(node), GetSpan(node), default(CancellationToken));
            var program = (UserProgram)Program;
            // The node must lie on a single line at or below the editor's start line, because that
            // line is turned into an editor line index by subtracting EditorStartLine.
            if (span.StartLinePosition.Line < program.Input.EditorStartLine || span.EndLinePosition.Line != span.StartLinePosition.Line)
            {
                return;
            }
            object lines = GetLines(GetDocument(GetSyntaxEditor()));
            string lineText = (string)GetLineText(GetLine(lines, span.StartLinePosition.Line - program.Input.EditorStartLine));
            // When the line begins with the node text, the line's leading blank characters are
            // copied into the template so the inserted text keeps the same indentation.
            if (StartsWithText(TrimStartChars(lineText, Array.Empty<char>()), nodeText))
            {
                string indent = new string(lineText.TakeWhile(DelegateCache.CharPredicate ?? (DelegateCache.CharPredicate = new Func<char, bool>(DelegateCache.Instance.IsBlankChar))).ToArray());
                template = (string)ConcatThree(template, GetResourceString(6554), indent);
            }
            else
            {
                template = (string)ConcatStrings(template, GetResourceString(3180));
            }
            // The replacement is the template, then the qualifier, then a fixed resource string,
            // and it is inserted at the caret.
            string replacement = (string)ConcatThree(template, qualifier, GetResourceString(6664));
            InsertText(GetDocument(GetSyntaxEditor()), default(DocumentModificationType), GetCaretOffset(GetCaret(GetSyntaxEditor())), replacement);
            ShowMemberList(Editor, LINQPad.LanguageServices.MemberListMode.CtrlSpace);

            var memberList = GetMemberList(GetIntelliPrompt(GetSyntaxEditor()));
            // If the list did not appear, there is nothing to reselect.
            if (!IsMemberListVisible(memberList))
            {
                return;
            }
            // FindIndex returns -1 when the previously selected member is not in the new list.
            int index = Array.FindIndex(((System.Collections.IEnumerable)memberList).Cast<IntelliPromptMemberListItem>().ToArray(), new Predicate<IntelliPromptMemberListItem>(state.MatchesMemberName));
            if (index <= -1)
            {
                return;
            }
            // Moves to the entry after the old member unless the old member is the last one.
            if (index < GetMemberListCount(memberList) - 1)
            {
                index++;
            }
            // Selecting an entry up to three rows further first makes the list scroll past the
            // target. For example, with 10 items and the old member at 4, the index becomes 5, row
            // 8 is selected and then row 5.
            int scrollIndex = MinOf(index + 3, GetMemberListCount(memberList) - 1);
            SetSelectedItem(memberList, GetMemberListItem(memberList, scrollIndex));
            SetSelectedItem(memberList, GetMemberListItem(memberList, index));
        }

        /// <summary>
        /// Get the source text range of the symbol at the given offset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TextRange? GetSymbolTextRange(int offset)
        {
            var symbol = ResolveSymbolAt(offset, true, true);
            if (symbol == null) return null;
            // The delegate is built once and cached in DelegateCache.
            var p = DelegateCache.LocationPredicate ?? (DelegateCache.LocationPredicate = new Func<Location, bool>(DelegateCache.Instance.IsSourceLocation));
            // A symbol with no location that passes IsSourceLocation gives no range.
            var loc = symbol.Locations.FirstOrDefault(p);
            if (loc == null) return null;
            return MappedSpanToTextRange(loc.GetMappedLineSpan());
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<TextChange> FormatTextChanges(int offset, int length)
        {
            var fr = new FormatContext();
            fr.offset = offset;
            fr.length = length;
            // Selection formatting applies only when the editor has a non-empty selection and the
            // requested length is not zero.
            fr.selectionFormat = GetSyntaxEditor().SelectedView.Selection.Length > 0 && fr.length > 0;
            // The requested offset is kept so the FormatContext filters can compare changes
            // against it after the span is widened.
            fr.originalOffset = fr.offset;
            fr.source = GetSyntaxEditor().Document.GetText(default(LineTerminator));

            // The current editor text is reparsed so the formatter works on exactly what the
            // document holds.
            var tree = ((RoslynProgram)Program).CreateSyntaxTree(fr.source, true, CancellationToken.None);
            var root = tree.GetRoot(default(CancellationToken));

            var workspace = GetWorkspace();
            var options = workspace.Options;

            // With no length, the node just before the caret is formatted; offset - 1 is clamped
            // at 0.
            if (fr.length == 0)
            {
                var containingNode = root.FindNode(new TextSpan(Math.Max(0, fr.offset - 1), 0), false, false);
                if (containingNode == null) return new TextChange[0];

                fr.offset = containingNode.Span.Start;
                fr.length = containingNode.Span.Length;

                // Unless the parent is a compilation unit, the start moves back to one character
                // before the parent's start. For a node at 50 with length 10 and a parent starting
                // at 40, the length becomes 20 and the offset 39.
                if (containingNode.Parent != null && !(containingNode.Parent is Microsoft.CodeAnalysis.CSharp.Syntax.CompilationUnitSyntax) && !(containingNode.Parent is Microsoft.CodeAnalysis.VisualBasic.Syntax.CompilationUnitSyntax))
                {
                    fr.length += fr.offset - containingNode.Parent.Span.Start;
                    fr.offset = Math.Max(0, containingNode.Parent.Span.Start - 1);
                }
            }

            // A negative offset produces no changes.
            if (fr.offset < 0) return new TextChange[0];

            var offsetPosition = GetSyntaxEditor().Document.OffsetToPosition(fr.offset);
            var scriptOffset = ConfigValues.xnET0eUvur()[3] - ConfigValues.T9CTL9ZL5U()[4];
            var preLinePosition = offsetPosition.Line == 0 ? new DocumentPosition(0, 0) : new DocumentPosition(offsetPosition.Line + scriptOffset, 0);
            // diff is the distance back to that line start. The start moves back by diff and the
            // length grows by diff so the end stays put, for example offset 120 with the line
            // start at 100 gives offset 100 and a length 20 larger.
            var diff = fr.offset - GetSyntaxEditor().Document.PositionToOffset(preLinePosition);
            fr.length += diff;
            fr.offset -= diff;

            var formatSpan = new TextSpan(fr.offset, fr.length);

            var prev = Formatter.GetFormattedTextChanges(root, formatSpan, workspace, options, default(CancellationToken));
            // The three predicates run in order and each surviving change is normalized; because
            // LINQ defers work, this happens only when the caller enumerates the result.
            return prev.Where(fr.IsChangeAllowed).Where(fr.IsBeforeEnd).Where(fr.ShouldAdjustSpan).Select(DelegateCache.ChangeNormalizer ?? (DelegateCache.ChangeNormalizer = new Func<TextChange, TextChange>(DelegateCache.Instance.CreateNormalizedChange)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Hyperlinq.HNode CreateSymbolNode(int position, Func<string, string> evaluate = null)
        {
            // The context carries the owner and the resolved node that the GetNodeName callback
            // uses.
            var context = new NodeContext();
            context.owner = this;
            if (position < 0) return null;

            // This uses the program's existing parse data rather than reparsing the editor text.
            var syntaxRoot = ((RoslynProgram)Program).RawParseData.Root;
            var offset = TryToOffset(position);
            if (!offset.HasValue) return null;
            // When several nodes share the span, the innermost one is chosen.
            context.node = syntaxRoot.FindNode(new TextSpan(offset.Value, 0), false, true);
            if (context.node == null) return null;

            // An argument list is replaced with its parent so the invocation itself gets resolved.
            if (context.node is Microsoft.CodeAnalysis.CSharp.Syntax.ArgumentListSyntax || context.node is Microsoft.CodeAnalysis.VisualBasic.Syntax.ArgumentListSyntax)
                context.node = context.node.Parent;
            var info = GetSemanticModel().GetSymbolInfo(context.node);
            // Falls back from the bound symbol to the first candidate, such as after failed
            // overload resolution, and then to the declared symbol for a declaration.
            var symbol = info.Symbol ?? info.CandidateSymbols.FirstOrDefault() ?? GetSemanticModel().GetDeclaredSymbol(context.node);
            if (symbol == null) return null;

            TypeInfo typeInfo = default(TypeInfo);
            // Type information is fetched only for range variables; every other symbol passes a
            // default TypeInfo.
            if (symbol is IRangeVariableSymbol) typeInfo = GetSemanticModel().GetTypeInfo(context.node);
            return GetDescriptionBuilder(5).FormatSymbol(symbol, typeInfo, null, evaluate, context.GetNodeName, ((UserProgram)Program).Input.References);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetSymbolSortOrder(object symbol)
        {
            string kind;
            var symbolKind = GetSymbolKind(symbol);
            // Named and array types share one label, and range variables and locals share another;
            // every other kind uses its enum name.
            if (symbolKind == SymbolKind.NamedType || symbolKind == SymbolKind.ArrayType)
                kind = (string)GetResourceString(7450);
            else if (symbolKind == SymbolKind.RangeVariable || symbolKind == SymbolKind.Local)
                kind = (string)GetResourceString(8992);
            else
                kind = symbolKind.ToString();

            var namedType = symbol as INamedTypeSymbol;
            // Enums get their own label, which replaces the type label.
            if (namedType != null && GetTypeKind(namedType) == TypeKind.Enum)
                kind = (string)GetResourceString(9006);

            var accessibility = GetAccessibility(symbol);
            // Internal, protected-and-internal and protected-or-internal all share one label;
            // other accessibilities use their enum name.
            var access = accessibility == Accessibility.Internal || accessibility == Accessibility.ProtectedAndInternal || accessibility == Accessibility.ProtectedOrInternal
                ? (string)GetResourceString(9032)
                : accessibility.ToString();

            // The rank also depends on whether the symbol is an extension method.
            return MatchHelper.ComputeRank(kind, access, symbol is IMethodSymbol && IsExtensionMethod((IMethodSymbol)symbol));
        }
    }
}
