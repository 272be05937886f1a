/*
 * Translates positions between the SyntaxEditor document on screen and the Roslyn syntax tree of
 * the program being edited, and builds symbol lookups on that translation. Going from editor to
 * tree, an editor offset becomes a line and character, and that line is moved by the program's
 * EditorLineOffsets table. Going back, the tree's mapped line span is moved by EditorStartLine.
 * Language-specific completion, symbols and code fixes come from the abstract members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.SyntaxEditor;
using LINQPad.LanguageServices;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CodeFixes;
using Microsoft.CodeAnalysis.Completion;
using Microsoft.CodeAnalysis.Text;

namespace CodeSuggestions
{
	internal abstract partial class MemberListBuilder
	{
		private object syncLock = new object();

		public readonly object Editor;
		public readonly object Program;
		public readonly Lazy<bool> IsReady;

		internal static object SharedState;
		private static readonly string[] IgnoredDiagnosticIds;
		private object scratchWorkspace;
		private object document;

		protected abstract CompletionProvider OverrideCompletionProvider { get; }
		protected abstract CompletionService CreateCompletionService(params CompletionProvider[] completionProviders);
		protected abstract CodeFixProvider[] GetCodeFixProviders();
		public abstract SymbolTooltips.SymbolTooltipFormatter GetDescriptionBuilder(int level);
		protected abstract ISymbol[] GetSymbols();
		public abstract ISymbol[] GetSymbolsAt(int position);
		public abstract ISymbol GetSymbolUnderCaret();
		protected abstract SyntaxNode GetCurrentNode();
		public abstract KeyValuePair<string, Func<Hyperlinq.HNode>>[] GetSnippetFactories();
		public abstract bool ShowParams();
		protected abstract bool IsWordChar(char c);
		protected abstract bool IsMatchAt(int position);
		protected abstract string GetNodeName(SyntaxNode node);
		protected abstract string[] GetImportedNamespaces();

		public SyntaxEditor GetSyntaxEditor()
		{
			return (SyntaxEditor)GetEditor(this.Editor);
		}

		public RoslynProgram.RoslynParseData ParseData()
		{
			return (RoslynProgram.RoslynParseData)GetRawParseData(this.Program);
		}

		public SemanticModel GetSemanticModel()
		{
			return this.ParseData().SemanticModel;
		}

		public int GetCaretOffset()
		{
			// Clamped to the end of the root's full span, so a caret after the parsed text still
			// gives a valid tree position.
			int p = GetAbsolutePosition(this.GetSyntaxEditor().Caret.Offset);
			return Math.Min(p, this.ParseData().Root.FullSpan.End);
		}

		public bool IsCaretWithinRoot()
		{
			// GetAbsolutePosition indexes EditorLineOffsets at Length - 1, so an empty table must
			// be caught here first.
			if (((UserProgram)this.Program).Input.EditorLineOffsets.Length == 0)
				return false;

			if (ParseData() == null)
				return false;

			var lines = this.GetSyntaxEditor().Document.Lines;
			// An editor with no lines is treated as ending at offset 0.
			int lastOffset = lines.Count == 0 ? 0 : lines[lines.Count - 1].EndOffset;
			return !(GetAbsolutePosition(lastOffset) > this.ParseData().Root.FullSpan.End);
		}

		int GetAbsolutePosition(int offset)
		{
			DocumentPosition loc = this.GetSyntaxEditor().Document.OffsetToPosition(offset);
			return ((UserProgram)this.Program).Input.EditorLineOffsets[Math.Min(loc.Line,
			                                                                     ((UserProgram)this.Program).Input.EditorLineOffsets.Length -
			                                                                     1)] + loc.Character;
		}

		public int? TryToOffset(int offset)
		{
			int p = GetAbsolutePosition(offset);
			// Gives null when the position is outside 0 to the end of the root span; trailing
			// trivia after the span counts as outside.
			if (p < 0 || p > ((RoslynProgram)this.Program).RawParseData.Root.Span.End)
				return null;
			return p;
		}

		public TextRange? ToTextRange(int start, int length)
		{
			return SpanToTextRange(new TextSpan(start, length));
		}

		public TextRange? SpanToTextRange(TextSpan span)
		{
			var rawParseData = ((RoslynProgram)this.Program).RawParseData;
			// Cuts the span so it ends at the root span's end; for example, if the root ends at
			// 100, start 90 with length 20 becomes length 10.
			if (span.End > rawParseData.Root.Span.End)
				span = new TextSpan(span.Start, rawParseData.Root.Span.End - span.Start);

			return MappedSpanToTextRange(rawParseData.SyntaxTree.GetMappedLineSpan(span));
		}

		public TextRange? MappedSpanToTextRange(FileLinePositionSpan position)
		{
			// The mapped line is counted from the top of the program, so EditorStartLine is
			// subtracted to get the editor line.
			int line = position.Span.Start.Line - ((UserProgram)this.Program).Input.EditorStartLine;
			if (line < 0 || line >= this.GetSyntaxEditor().Document.Lines.Count)
				return null;
			int start = this.GetSyntaxEditor().Document.PositionToOffset(new DocumentPosition(line, position.Span.Start.Character));
			if (start < 0)
				start = 0;
			DocumentPosition p = new DocumentPosition(position.Span.End.Line - ((UserProgram)this.Program).Input.EditorStartLine, position.Span.End.Character);
			// If the end falls beyond the last line, or past the end of the last line, the range
			// is stretched to the document's length.
			if (p.Line >= this.GetSyntaxEditor().Document.Lines.Count ||
				(p.Line == this.GetSyntaxEditor().Document.Lines.Count - 1 && p.Character > this.GetSyntaxEditor().Document.Lines[this.GetSyntaxEditor().Document.Lines.Count - 1].Length))
			{
				return new TextRange(start, this.GetSyntaxEditor().Document.Length);
			}
			int end = this.GetSyntaxEditor().Document.PositionToOffset(p);
			return new TextRange(start, end);
		}

		public string[] GetCompletionNames(int position)
		{
			var offset = this.TryToOffset(position);
			if (offset == null) return new string[0];
			// Overloads and symbols that share a name from different scopes give one name each.
			return this.GetSemanticModel().LookupSymbols(offset.Value).Select(s => s.Name).Distinct().ToArray();
		}

		protected MemberListBuilder(EditorHosting.EditorHostBase editor, RoslynProgram program)
		{
			this.Editor = editor;
			this.Program = program;

			// IsMatchAtCaret runs the first time Value is read, and its result is kept.
			this.IsReady = new Lazy<bool>(IsMatchAtCaret);
		}
	}
}
