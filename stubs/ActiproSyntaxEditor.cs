// Stand-in for the ActiproSoftware SyntaxEditor control (a commercial editor that no registry serves):
// a small working Windows Forms text editor with the members this project calls: a document with
// real text, lines, offsets and positions, a caret, key events, a selection, and an IntelliPrompt
// member list popup that shows items, raises their rendering and inserts the chosen one. The popup
// leaves the keyboard with the editor: the editor's key handlers see every key first.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ActiproSoftware.Products.SyntaxEditor
{
	/// <summary>
	/// Keeps the text in a Document whose line breaks are '\n'; each edit converts "\r\n" to '\n',
	/// drops the cached line list (rebuilt on the next Lines read) and raises TextChanged.
	/// SyntaxEditor copies that text into an inner multiline TextBox and back again, and the shared
	/// syncing flag stops each side's change handler from echoing the copy back to the other. Caret
	/// offset and selection length are read from the TextBox once its handle exists and from stored
	/// fields before that. A key press goes first to KeyTyped, where Cancel suppresses it, then to
	/// EditorKeyDown, and only if still unhandled to the visible member list. The member list
	/// records the pre-text range in Show, and every TextBox edit calls OnTyped, which reselects
	/// the first prefix match or closes the list when the caret moves before the range. Complete
	/// closes the list and then replaces the text from the range start through the caret with the
	/// chosen item.
	/// </summary>
	public enum IconResource
	{
		PublicMethod = 0, InternalMethod = 1, PublicProperty = 2, InternalProperty = 3, PublicField = 4, InternalField = 5,
		snippetMethod = 50
	}
}

namespace ActiproSoftware.SyntaxEditor
{
	public enum DocumentModificationType { Custom, Typing }
	public enum LineTerminator { Newline, CarriageReturnNewline }

	public struct DocumentPosition
	{
		public readonly int Line, Character;
		public DocumentPosition (int line, int character) { Line = line; Character = character; }
	}

	public struct TextRange : IEquatable<TextRange>
	{
		public readonly int StartOffset, EndOffset;
		public TextRange (int startOffset, int endOffset) { StartOffset = startOffset; EndOffset = endOffset; }
		public int FirstOffset => Math.Min (StartOffset, EndOffset);
		public int Length => Math.Abs (EndOffset - StartOffset);
		public bool Equals (TextRange o) => o.StartOffset == StartOffset && o.EndOffset == EndOffset;
		public override bool Equals (object o) => o is TextRange r && Equals (r);
		public override int GetHashCode () => StartOffset * 397 ^ EndOffset;
		public static bool operator == (TextRange a, TextRange b) => a.Equals (b);
		public static bool operator != (TextRange a, TextRange b) => !a.Equals (b);
		public override string ToString () => $"[{StartOffset},{EndOffset})";
	}

	public class DocumentModificationEventArgs : EventArgs
	{
		public readonly DocumentModificationType Type;
		public readonly int Offset;
		public DocumentModificationEventArgs (DocumentModificationType type, int offset) { Type = type; Offset = offset; }
	}

	public class DocumentLine
	{
		readonly Document document;
		public readonly int StartOffset, EndOffset;
		internal DocumentLine (Document document, int start, int end) { this.document = document; StartOffset = start; EndOffset = end; }
		public int Length => EndOffset - StartOffset;
		public string Text => document.Text.Substring (StartOffset, Length);
	}

	public class DocumentLineCollection : IEnumerable<DocumentLine>
	{
		readonly List<DocumentLine> lines = new List<DocumentLine>();
		internal DocumentLineCollection (Document document)
		{
			string text = document.Text;
			int start = 0;
			for (int i = 0; i < text.Length; i++)
				if (text[i] == '\n') { lines.Add (new DocumentLine (document, start, i)); start = i + 1; }
			lines.Add (new DocumentLine (document, start, text.Length));
		}
		public int Count => lines.Count;
		public DocumentLine this[int index] => lines[index];
		public IEnumerator<DocumentLine> GetEnumerator () => lines.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator();
	}

	/// <summary>The text model: line breaks are held as '\n'.</summary>
	public class Document
	{
		string text = "";
		DocumentLineCollection lines;
		public event EventHandler<DocumentModificationEventArgs> TextChanged;

		public string Text
		{
			get => text;
			set => Replace (0, text.Length, value ?? "", DocumentModificationType.Custom);
		}
		public int Length => text.Length;
		public char this[int offset] => text[offset];
		public char get_Characters (int offset) => this[offset];
		public DocumentLineCollection Lines => lines ?? (lines = new DocumentLineCollection (this));

		public string GetText (LineTerminator terminator) => terminator == LineTerminator.Newline ? text : text.Replace ("\n", "\r\n");
		public string GetSubstring (TextRange range) => text.Substring (range.FirstOffset, Math.Min (range.Length, text.Length - range.FirstOffset));

		public DocumentPosition OffsetToPosition (int offset)
		{
			offset = Math.Max (0, Math.Min (offset, text.Length));
			int line = 0;
			while (line < Lines.Count - 1 && Lines[line + 1].StartOffset <= offset) line++;
			return new DocumentPosition (line, offset - Lines[line].StartOffset);
		}

		public int PositionToOffset (DocumentPosition position)
		{
			if (position.Line < 0) return -1;
			if (position.Line >= Lines.Count) return text.Length;
			var line = Lines[position.Line];
			return line.StartOffset + Math.Min (position.Character, line.Length);
		}

		public bool InsertText (DocumentModificationType type, int offset, string value)
		{
			Replace (offset, 0, value, type);
			return true;
		}

		public bool ReplaceText (DocumentModificationType type, TextRange range, string value)
		{
			int start = Math.Min (range.FirstOffset, text.Length);
			Replace (start, Math.Min (range.Length, text.Length - start), value, type);
			return true;
		}

		void Replace (int offset, int length, string value, DocumentModificationType type)
		{
			text = text.Substring (0, offset) + value.Replace ("\r\n", "\n") + text.Substring (offset + length);
			lines = null;
			OnTextChanged (new DocumentModificationEventArgs (type, offset));
		}

		protected virtual void OnTextChanged (DocumentModificationEventArgs e) => TextChanged?.Invoke (this, e);
	}

	public class Caret
	{
		readonly SyntaxEditor editor;
		int offset;
		internal Caret (SyntaxEditor editor) { this.editor = editor; }
		public int Offset
		{
			get => editor.ReadCaret (ref offset);
			set { offset = Math.Max (0, Math.Min (value, editor.Document.Length)); editor.WriteCaret (offset); }
		}
		public DocumentPosition DocumentPosition => editor.Document.OffsetToPosition (Offset);
	}

	public class Selection
	{
		readonly SyntaxEditor editor;
		internal Selection (SyntaxEditor editor) { this.editor = editor; }
		public int Length => editor.SelectionLength;
		/// <summary>Selects the range, the caret at its start.</summary>
		public void SelectRange (int startOffset, int length) => editor.Select (startOffset, length);
	}

	public class EditorView
	{
		public readonly Selection Selection;
		internal EditorView (SyntaxEditor editor) { Selection = new Selection (editor); }
	}

	public class KeyTypedEventArgs : EventArgs
	{
		public readonly Keys KeyData;
		public bool Cancel;
		public KeyTypedEventArgs (Keys keyData) { KeyData = keyData; }
	}

	public class SpanIndicator
	{
		public virtual bool HasFontChange => true;
	}

	public class CodeSnippetDeclarationCollection : List<string> { }

	public class CodeSnippet
	{
		public string Shortcut, Title, Text;
		public readonly CodeSnippetDeclarationCollection Declarations = new CodeSnippetDeclarationCollection();
	}

	public class IntelliPromptCodeSnippets
	{
		public CodeSnippet ActiveCodeSnippet;
		public bool IsActive => ActiveCodeSnippet != null;
	}

	public class IntelliPromptMemberListItem
	{
		public string Text, AutoCompletePreText, AutoCompletePostText;
		public int ImageIndex;
		public IntelliPromptMemberListItem (string text, int imageIndex) { Text = text; ImageIndex = imageIndex; }

		/// <summary>Draws the item's text; the list box raises this for each row it paints.</summary>
		protected virtual void OnRender (DrawItemEventArgs e, IntelliPromptMemberListBox listBox)
		{
			e.DrawBackground();
			int iconWidth = e.Font.Height;
			TextRenderer.DrawText (e.Graphics, Text, e.Font, new Point (e.Bounds.X + iconWidth + 4, e.Bounds.Y), e.ForeColor);
		}

		internal void Render (DrawItemEventArgs e, IntelliPromptMemberListBox listBox) => OnRender (e, listBox);

		/// <summary>Inserts the item over the range of the identifier being typed.</summary>
		protected internal virtual void Insert (SyntaxEditor editor, TextRange range)
		{
			string text = (AutoCompletePreText ?? Text) + (AutoCompletePostText ?? "");
			editor.Document.ReplaceText (DocumentModificationType.Typing, range, text);
			editor.Caret.Offset = range.FirstOffset + text.Length;
		}
	}

	public class IntelliPromptMemberListBox : ListBox
	{
		internal IntelliPromptMemberListBox ()
		{
			DrawMode = DrawMode.OwnerDrawFixed;
			IntegralHeight = false;
		}

		protected override void OnDrawItem (DrawItemEventArgs e)
		{
			if (e.Index >= 0 && e.Index < Items.Count)
				((IntelliPromptMemberListItem)Items[e.Index]).Render (e, this);
		}
	}

	public class IntelliPromptMemberList : IEnumerable<IntelliPromptMemberListItem>
	{
		readonly SyntaxEditor editor;
		readonly List<IntelliPromptMemberListItem> items = new List<IntelliPromptMemberListItem>();
		IntelliPromptMemberListBox listBox;
		TextRange range;
		IntelliPromptMemberListItem selectedItem;

		internal IntelliPromptMemberList (SyntaxEditor editor) { this.editor = editor; }

		public bool Visible { get; private set; }
		public int Count => items.Count;
		public IntelliPromptMemberListItem this[int index] => items[index];

		public IntelliPromptMemberListItem SelectedItem
		{
			get => listBox != null && listBox.SelectedIndex >= 0 ? items[listBox.SelectedIndex] : selectedItem;
			set { selectedItem = value; if (listBox != null) listBox.SelectedIndex = items.IndexOf (value); }
		}

		public void Clear () { items.Clear(); selectedItem = null; }
		public void AddRange (IEnumerable<IntelliPromptMemberListItem> newItems) => items.AddRange (newItems);

		/// <summary>Shows the list for the given range of pre-text, selecting the first match.</summary>
		public void Show (TextRange preTextRange)
		{
			range = preTextRange;
			Visible = true;
			if (editor.IsHandleCreated)
			{
				if (listBox == null)
				{
					listBox = new IntelliPromptMemberListBox { Width = 320, Height = 200, Font = editor.Font };
					listBox.DoubleClick += (s, e) => Complete();
					// The list never keeps the keyboard: a click gives it back to the editor.
					listBox.GotFocus += (s, e) => editor.FocusText();
					editor.Controls.Add (listBox);
				}
				listBox.Items.Clear();
				listBox.Items.AddRange (items.ToArray());
				var caret = editor.GetCaretPoint();
				listBox.Location = new Point (Math.Min (caret.X, Math.Max (0, editor.Width - listBox.Width)), caret.Y);
				listBox.Visible = true;
				listBox.BringToFront();
			}
			SelectMatch (editor.Document.GetSubstring (range));
		}

		void SelectMatch (string pre) =>
			SelectedItem = items.FirstOrDefault (i => i.Text.StartsWith (pre, StringComparison.OrdinalIgnoreCase)) ?? items.FirstOrDefault();

		/// <summary>After typing, selects the first item that starts with the word before the caret; closes when the caret leaves the range's start.</summary>
		internal void OnTyped ()
		{
			int caret = editor.Caret.Offset;
			if (caret < range.FirstOffset) Abort();
			else SelectMatch (editor.Document.Text.Substring (range.FirstOffset, caret - range.FirstOffset));
		}

		/// <summary>A key that the editor's handlers left: Up, Down, PageUp and PageDown move the selection, Tab commits.</summary>
		internal bool HandleKey (Keys key)
		{
			if (key == Keys.Tab) { Complete(); return true; }
			int page = listBox == null ? 10 : Math.Max (1, listBox.ClientSize.Height / listBox.ItemHeight - 1);
			int step = key == Keys.Up ? -1 : key == Keys.Down ? 1 : key == Keys.PageUp ? -page : key == Keys.PageDown ? page : 0;
			if (step == 0 || items.Count == 0) return false;
			SelectedItem = items[Math.Max (0, Math.Min (items.Count - 1, items.IndexOf (SelectedItem) + step))];
			return true;
		}

		/// <summary>Inserts the selected item and closes the list.</summary>
		public void Complete ()
		{
			var item = SelectedItem;
			Abort();
			if (item != null) item.Insert (editor, new TextRange (range.FirstOffset, Math.Max (range.EndOffset, editor.Caret.Offset)));
		}

		public void Abort ()
		{
			Visible = false;
			if (listBox != null) { listBox.Visible = false; editor.FocusText(); }
		}

		public IEnumerator<IntelliPromptMemberListItem> GetEnumerator () => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator () => GetEnumerator();
	}

	public class IntelliPromptParameterInfo
	{
		readonly SyntaxEditor editor;
		readonly ToolTip toolTip = new ToolTip();
		internal IntelliPromptParameterInfo (SyntaxEditor editor) { this.editor = editor; }
		public string Text { get; private set; }
		public bool Visible { get; private set; }

		/// <summary>Shows the text in a tip below the caret.</summary>
		public void Show (string text)
		{
			Text = text;
			Visible = true;
			// The markup is shown as its text: tags dropped, entities decoded.
			if (editor.IsHandleCreated) toolTip.Show (System.Net.WebUtility.HtmlDecode (System.Text.RegularExpressions.Regex.Replace (text, "<[^>]*>", "")), editor, editor.GetCaretPoint(), 8000);
		}
	}

	public class IntelliPrompt
	{
		public readonly IntelliPromptMemberList MemberList;
		public readonly IntelliPromptCodeSnippets CodeSnippets = new IntelliPromptCodeSnippets();
		public readonly IntelliPromptParameterInfo ParameterInfo;
		internal IntelliPrompt (SyntaxEditor editor) { MemberList = new IntelliPromptMemberList (editor); ParameterInfo = new IntelliPromptParameterInfo (editor); }
	}

	/// <summary>The editor control: a text box over a Document, with caret, keys and IntelliPrompt.</summary>
	public class SyntaxEditor : UserControl
	{
		readonly TextBox textBox = new TextBox { Multiline = true, AcceptsTab = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font (FontFamily.GenericMonospace, 10f) };
		Document document;
		bool syncing;
		int selectionLength;

		public readonly Caret Caret;
		public readonly IntelliPrompt IntelliPrompt;
		public readonly EditorView SelectedView;
		public event EventHandler<KeyTypedEventArgs> KeyTyped;
		public event KeyEventHandler EditorKeyDown;

		public SyntaxEditor ()
		{
			Caret = new Caret (this);
			IntelliPrompt = new IntelliPrompt (this);
			SelectedView = new EditorView (this);
			Document = new Document();
			Controls.Add (textBox);
			textBox.TextChanged += (s, e) =>
			{
				if (syncing) return;
				syncing = true;
				document.Text = textBox.Text;
				syncing = false;
				if (IntelliPrompt.MemberList.Visible) IntelliPrompt.MemberList.OnTyped();
			};
			textBox.KeyDown += OnTextKeyDown;
		}

		public Document Document
		{
			get => document;
			set
			{
				if (document != null) document.TextChanged -= OnDocumentChanged;
				document = value;
				document.TextChanged += OnDocumentChanged;
				OnDocumentChanged (this, null);
			}
		}

		void OnDocumentChanged (object sender, DocumentModificationEventArgs e)
		{
			if (syncing) return;
			syncing = true;
			int caret = textBox.SelectionStart;
			textBox.Text = document.Text;
			textBox.SelectionStart = Math.Min (caret, textBox.TextLength);
			syncing = false;
		}

		void OnTextKeyDown (object sender, KeyEventArgs e)
		{
			var typed = new KeyTypedEventArgs (e.KeyData);
			KeyTyped?.Invoke (this, typed);
			if (typed.Cancel) { e.Handled = e.SuppressKeyPress = true; return; }
			EditorKeyDown?.Invoke (this, e);
			if (!e.Handled && IntelliPrompt.MemberList.Visible) e.Handled = IntelliPrompt.MemberList.HandleKey (e.KeyData);
			if (e.Handled) e.SuppressKeyPress = true;
		}

		internal int ReadCaret (ref int stored) => textBox.IsHandleCreated ? (stored = Math.Min (textBox.SelectionStart, document.Length)) : stored;
		internal void WriteCaret (int offset) { selectionLength = 0; if (textBox.IsHandleCreated) textBox.SelectionStart = offset; textBox.SelectionLength = 0; }
		internal int SelectionLength => textBox.IsHandleCreated ? textBox.SelectionLength : selectionLength;
		internal void Select (int start, int length)
		{
			Caret.Offset = start;
			selectionLength = length;
			if (textBox.IsHandleCreated) textBox.SelectionLength = length;
		}
		internal void FocusText () => textBox.Focus();

		internal Point GetCaretPoint ()
		{
			var pos = document.OffsetToPosition (Caret.Offset);
			int h = textBox.Font.Height;
			int w = TextRenderer.MeasureText ("M", textBox.Font).Width - 4;
			return new Point (4 + pos.Character * w, (pos.Line + 1) * h + 4);
		}
	}
}
