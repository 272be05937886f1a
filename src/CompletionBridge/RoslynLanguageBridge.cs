/*
 * Translates between three coordinate systems: editor offsets and line/character positions,
 * absolute offsets into the program text the compiler parses, and Roslyn spans. The program's
 * EditorLineOffsets table turns an editor line into the absolute offset where that line starts,
 * and EditorStartLine shifts compiler line numbers back onto editor lines. TryGetOffset adds a
 * range check against the parsed root to that translation, and GetSymbolNamesAt uses it to query
 * the semantic model. SpanToTextRange goes the other way: it clips a span to the root and maps it
 * through the syntax tree, then MappedSpanToTextRange turns the result into an editor range.
 */
using System.Linq;

namespace CompletionBridge {
    internal abstract partial class RoslynLanguageBridge {
        private object syncLock;
        /// <summary>
        /// Stored as object and cast on each use; GetEditor derives the SyntaxEditor from it.
        /// </summary>
        public readonly object EditorHost;
        /// <summary>
        /// Stored as object and cast to UserProgram for the line tables and to RoslynProgram for
        /// parse data, so the instance must pass both casts.
        /// </summary>
        public readonly object Program;
        /// <summary>
        /// MatchesCurrentContext runs on the first read of Value, not when the bridge is
        /// constructed.
        /// </summary>
        public readonly System.Lazy<bool> IsEnabled;
        internal static object PrimaryResource;
        private static readonly object NameParts;
        private object pendingState;
        private object documentCache;

        protected abstract Microsoft.CodeAnalysis.Completion.CompletionProvider OverrideCompletionProvider {
            get;
        }

        protected abstract Microsoft.CodeAnalysis.Completion.CompletionService CreateCompletionService(params Microsoft.CodeAnalysis.Completion.CompletionProvider[] completionProviders);

        protected abstract Microsoft.CodeAnalysis.CodeFixes.CodeFixProvider[] GetCodeFixProviders();

        public abstract SymbolTooltips.SymbolTooltipFormatter GetDescriptionBuilder(int level);

        protected abstract Microsoft.CodeAnalysis.ISymbol[] GetSymbols();

        public abstract Microsoft.CodeAnalysis.ISymbol[] GetSymbolsAt(int offset);

        public abstract Microsoft.CodeAnalysis.ISymbol GetContainingSymbol();

        protected abstract Microsoft.CodeAnalysis.SyntaxNode GetSyntaxNode();

        public abstract System.Collections.Generic.KeyValuePair<string, System.Func<Hyperlinq.HNode>>[] GetLinkHandlers();

        public abstract bool ShowParams();

        protected abstract bool IsWordChar(char c);

        protected abstract bool IsCompletionTrigger(int offset);

        protected abstract string GetNodeName(Microsoft.CodeAnalysis.SyntaxNode node);

        protected abstract string[] GetImportedNamespaces();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public ActiproSoftware.SyntaxEditor.SyntaxEditor GetEditor() {
               return (ActiproSoftware.SyntaxEditor.SyntaxEditor)GetEditor(EditorHost);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public LINQPad.LanguageServices.RoslynProgram.RoslynParseData GetParseData() {
               // The cast throws InvalidCastException if the raw parse data has another type.
               return (LINQPad.LanguageServices.RoslynProgram.RoslynParseData)GetRawParseData(Program);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public Microsoft.CodeAnalysis.SemanticModel GetSemanticModel() {
               // Takes the parse data again on every call and keeps no copy.
               return GetParseData().SemanticModel;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public int GetCaretOffset() {
               int offset;
               offset = ((LINQPad.LanguageServices.UserProgram)Program).Input.EditorLineOffsets[MinOf(GetDocumentPosition(GetCaret(GetEditor())).Line, ((LINQPad.LanguageServices.UserProgram)Program).Input.EditorLineOffsets.Length - 1)] + GetDocumentPosition(GetCaret(GetEditor())).Character;
               // Compares against the end of the root's full span, which includes trailing trivia,
               // whereas TryGetOffset checks against the end of Span.
               return MinOf(offset, GetFullSpan(((LINQPad.LanguageServices.RoslynProgram.RoslynParseData)GetRawParseData(Program)).Root).End);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public bool IsCaretWithinRoot() {
               // The && chain stops before any offset lookup when the line table is empty or there
               // is no parse data. It then checks where the last editor line starts, or 0 for an
               // empty document, and not the caret itself, and fails if that offset lies past the
               // root span's end.
               return ((LINQPad.LanguageServices.UserProgram)Program).Input.EditorLineOffsets.Length != 0 && GetRawParseData(Program) != null && !(ToAbsoluteOffset(GetLineCount(GetLines(GetDocument(GetEditor()))) == 0 ? 0 : GetStartOffset(GetLineAt(GetLines(GetDocument(GetEditor())), GetLineCount(GetLines(GetDocument(GetEditor()))) - 1))) > GetSpan(((LINQPad.LanguageServices.RoslynProgram.RoslynParseData)GetRawParseData(Program)).Root).End);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int ToAbsoluteOffset(int editorOffset) {
               // Converts the flat editor offset to a line and column so the line can index the
               // offset table.
               ActiproSoftware.SyntaxEditor.DocumentPosition position = ToDocumentPosition(GetDocument(GetEditor()), editorOffset);
               // The line index goes to MinOf together with the table's last index, and the column
               // is added to that line's start offset.
               return ((LINQPad.LanguageServices.UserProgram)Program).Input.EditorLineOffsets[MinOf(position.Line, ((LINQPad.LanguageServices.UserProgram)Program).Input.EditorLineOffsets.Length - 1)] + position.Character;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.Nullable<int> TryGetOffset(int editorOffset) {
               int offset;
               offset = ToAbsoluteOffset(editorOffset);
               // The test is inclusive at the end, so an offset equal to the root's end, such as
               // the very end of the text, is still accepted.
               if (offset < 0 || offset > ((LINQPad.LanguageServices.RoslynProgram)Program).RawParseData.Root.Span.End)
                       return default(System.Nullable<int>);
               else
                       return new System.Nullable<int>(offset);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.Nullable<ActiproSoftware.SyntaxEditor.TextRange> ToTextRange(int start, int length) {
               return SpanToTextRange(new Microsoft.CodeAnalysis.Text.TextSpan(start, length));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.Nullable<ActiproSoftware.SyntaxEditor.TextRange> SpanToTextRange(Microsoft.CodeAnalysis.Text.TextSpan span) {
               // A span running past the root is shortened to end there; for example, with the
               // root ending at 100, start 90 and length 20 becomes length 10.
               if (span.End > ((LINQPad.LanguageServices.RoslynProgram)Program).RawParseData.Root.Span.End)
                       span = new Microsoft.CodeAnalysis.Text.TextSpan(span.Start, ((LINQPad.LanguageServices.RoslynProgram)Program).RawParseData.Root.Span.End - span.Start);
               // GetMappedLineSpan applies any #line directives, so the lines it returns are the
               // mapped ones, which the next method rebases onto the editor.
               return MappedSpanToTextRange(((LINQPad.LanguageServices.RoslynProgram)Program).RawParseData.SyntaxTree.GetMappedLineSpan(span, default(System.Threading.CancellationToken)));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public System.Nullable<ActiproSoftware.SyntaxEditor.TextRange> MappedSpanToTextRange(Microsoft.CodeAnalysis.FileLinePositionSpan mappedSpan) {
               int startLine;
               startLine = mappedSpan.Span.Start.Line - ((LINQPad.LanguageServices.UserProgram)Program).Input.EditorStartLine;
               int startOffset;
               ActiproSoftware.SyntaxEditor.DocumentPosition endPosition;
               int endOffset;
               // A start line before the editor's first line or past its last line has no editor
               // range, so the result is null.
               if (startLine < 0 || !(startLine < GetEditor().Document.Lines.Count))
                       return default(System.Nullable<ActiproSoftware.SyntaxEditor.TextRange>);
               else {
 startOffset = GetEditor().Document.PositionToOffset(new ActiproSoftware.SyntaxEditor.DocumentPosition(startLine, mappedSpan.Span.Start.Character));
 // A negative offset from PositionToOffset is raised to 0 so the range never starts before the
 // document.
 if (startOffset < 0)
 	startOffset = 0;
 endPosition = new ActiproSoftware.SyntaxEditor.DocumentPosition(mappedSpan.Span.End.Line - ((LINQPad.LanguageServices.UserProgram)Program).Input.EditorStartLine, mappedSpan.Span.End.Character);
 // An end past the last line, or past the end of the last line's text, is not converted; the range
 // instead runs to Document.Length.
 if (endPosition.Line >= GetEditor().Document.Lines.Count || endPosition.Line == GetEditor().Document.Lines.Count - 1 && endPosition.Character > GetEditor().Document.Lines[GetEditor().Document.Lines.Count - 1].Length)
 	return new System.Nullable<ActiproSoftware.SyntaxEditor.TextRange>(new ActiproSoftware.SyntaxEditor.TextRange(startOffset, GetEditor().Document.Length));
 else {
 	endOffset = GetEditor().Document.PositionToOffset(endPosition);
 	return new System.Nullable<ActiproSoftware.SyntaxEditor.TextRange>(new ActiproSoftware.SyntaxEditor.TextRange(startOffset, endOffset));
 }
               }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string[] GetSymbolNamesAt(int editorOffset) {
               System.Nullable<int> offset = TryGetOffset(editorOffset);
               if (!offset.HasValue)
                       return new string[0];
               // Returns an empty array when the position can't be mapped. The name delegate is
               // created once and kept in a static field, and Distinct keeps only one copy of each
               // name that appears more than once.
               return GetSemanticModel().LookupSymbols(offset.Value).Select(DelegateCache.SymbolNameFunc ?? (DelegateCache.SymbolNameFunc = new System.Func<Microsoft.CodeAnalysis.ISymbol, string>(DelegateCache.Instance.GetSymbolName))).Distinct().ToArray();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected RoslynLanguageBridge(EditorHosting.EditorHostBase editorHost, LINQPad.LanguageServices.RoslynProgram program) {
               // RunDeferredInit runs before any field of this instance is set.
               RunDeferredInit();
               syncLock = new object();
               // The instance is registered before EditorHost and Program are assigned, so
               // anything that reaches it during registration sees both as null.
               RegisterInstance(this);
               EditorHost = editorHost;
               Program = program;
               IsEnabled = new System.Lazy<bool>(MatchesCurrentContext);
        }
    }
}
