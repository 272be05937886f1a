using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;

namespace LINQPad.LanguageServices
{
	/// <summary>The editor a set of language services works on.</summary>
	public class EditorContext
	{
		public readonly SyntaxEditor Editor;
		public EditorContext (SyntaxEditor editor) { Editor = editor; }
	}

	/// <summary>Editor-wide settings of the language services.</summary>
	public static class AutocompletionManager
	{
		/// <summary>When set, override completion goes through Roslyn's completion service.</summary>
		public static bool RoslynCompletionEnabled = true;
		public static System.Drawing.Font DefaultFont = System.Windows.Forms.Control.DefaultFont;
		public static char PowerTickCharacter = '`';
		/// <summary>The expression whose live value the last tooltip showed.</summary>
		public static string CurrentWatchExpr;
	}

	/// <summary>
	/// Language services for one editor: key handling, the member list and the parts it uses.
	/// </summary>
	public abstract class EditorServices : EditorHosting.EditorHostBase
	{
		/// <summary>Namespaces whose types and names never appear in member lists.</summary>
		public static readonly HashSet<string> ExcludedNamespaces = new HashSet<string>();

		public readonly EditorContext Context;
		public readonly LexInfo LexInfo;
		public readonly MemberListPresenter MemberListPresenter;
		public readonly TabBehavior TabBehavior;
		public readonly KeyboardShortcuts KeyboardShortcuts;
		public readonly SnippetManager SnippetManager = new SnippetManager();
		public readonly ExternalHost ExternalHost = new ExternalHost();
		public readonly EditorProperties EditorProperties = new EditorProperties();

		protected EditorServices (EditorContext context)
		{
			Context = context;
			LexInfo = new LexInfo (this);
			MemberListPresenter = new MemberListPresenter (this);
			TabBehavior = new TabBehavior (this);
			KeyboardShortcuts = new KeyboardShortcuts (this);
		}

		public SyntaxEditor Editor => Context.Editor;
		public IntelliPrompt IntelliPrompt => Editor.IntelliPrompt;
		public int CaretOffset => Editor.Caret.Offset;

		public abstract void ShowMemberList (MemberListMode mode);
		public abstract TextRange? GetPreTextRange ();
		public virtual void OnKeyTyped (KeyTypedEventArgs e) { }

		/// <summary>Escape closes the member list.</summary>
		public virtual void OnKeyDown (KeyEventArgs e)
		{
			if (e.KeyData == Keys.Escape && IntelliPrompt.MemberList.Visible)
			{
				IntelliPrompt.MemberList.Abort();
				e.Handled = true;
			}
		}

		public virtual void InvalidateParseData () { }

		/// <summary>True when the line before the caret ends with the Overrides keyword and a space.</summary>
		public override bool IsPrimaFacieOverrideContext () => Regex.IsMatch (LexInfo.LineBeforeCaret, @"\bOverrides\s+\w*$", RegexOptions.IgnoreCase);
	}

	/// <summary>Where the caret stands in the lexical sense: in a string literal or a comment.</summary>
	public class LexInfo
	{
		readonly EditorServices services;
		internal LexInfo (EditorServices services) { this.services = services; }

		internal string LineBeforeCaret
		{
			get
			{
				var doc = services.Editor.Document;
				var pos = doc.OffsetToPosition (services.CaretOffset);
				return doc.Lines[pos.Line].Text.Substring (0, pos.Character);
			}
		}

		/// <summary>Visual Basic: a quote opens or closes a string; an apostrophe outside one starts a comment.</summary>
		void Scan (out bool inString, out bool inComment)
		{
			inString = inComment = false;
			foreach (char c in LineBeforeCaret)
			{
				if (c == '"') inString = !inString;
				else if (c == '\'' && !inString) { inComment = true; return; }
			}
		}

		public bool InTrivia { get { Scan (out _, out bool comment); return comment; } }
		public bool InStringOrTrivia { get { Scan (out bool str, out bool comment); return str || comment; } }
	}

	/// <summary>Puts member list items into the editor's member list and commits it on keys.</summary>
	public class MemberListPresenter
	{
		readonly EditorServices services;
		internal MemberListPresenter (EditorServices services) { this.services = services; }

		/// <summary>Shows the items sorted by text over the identifier around the caret.</summary>
		public void Show (CustomMemberListItem[] items, bool ctrlSpace)
		{
			var list = services.IntelliPrompt.MemberList;
			list.Clear();
			list.AddRange (items.OrderBy (i => i.Text, StringComparer.OrdinalIgnoreCase));
			int caret = services.CaretOffset;
			list.Show (services.GetPreTextRange() ?? new TextRange (caret, caret));
		}

		/// <summary>An opening bracket or a dot typed while the list shows commits the selected item.</summary>
		public void HandleBracketKey (KeyEventArgs e)
		{
			if (services.IntelliPrompt.MemberList.Visible && (e.KeyData == (Keys.D9 | Keys.Shift) || e.KeyData == Keys.OemPeriod))
				services.IntelliPrompt.MemberList.Complete();
		}
	}

	/// <summary>Keys that leave the member list.</summary>
	public class KeyboardShortcuts
	{
		readonly EditorServices services;
		internal KeyboardShortcuts (EditorServices services) { this.services = services; }

		/// <summary>Enter commits the list while it shows.</summary>
		public void HandleOutKey (KeyEventArgs e)
		{
			if (e.KeyData == Keys.Enter && services.IntelliPrompt.MemberList.Visible)
			{
				services.IntelliPrompt.MemberList.Complete();
				e.Handled = true;
			}
		}
	}

	/// <summary>Tab inside an active snippet moves to its next field.</summary>
	public class TabBehavior
	{
		readonly EditorServices services;
		internal TabBehavior (EditorServices services) { this.services = services; }

		/// <summary>
		/// Selects the next field of the active snippet after the caret; the snippet ends when no
		/// field is left.
		/// </summary>
		public bool TryHandleTab ()
		{
			var snippets = services.IntelliPrompt.CodeSnippets;
			if (!snippets.IsActive || snippets.ActiveCodeSnippet.Declarations.Count < 2) return false;
			var doc = services.Editor.Document;
			var selection = services.Editor.SelectedView.Selection;
			int caret = services.CaretOffset;
			var next = snippets.ActiveCodeSnippet.Declarations
				.Select (d => new { Field = d, Offset = doc.Text.IndexOf (d, Math.Min (caret + 1, doc.Length), StringComparison.Ordinal) })
				.Where (f => f.Offset >= 0).OrderBy (f => f.Offset).FirstOrDefault();
			if (next == null)
			{
				snippets.ActiveCodeSnippet = null;
				// The last field stays as it is: the caret leaves it for the key.
				services.Editor.Caret.Offset = caret + selection.Length;
				return false;
			}
			selection.SelectRange (next.Offset, next.Field.Length);
			return true;
		}
	}

	/// <summary>The code snippets offered in member lists.</summary>
	public class SnippetManager
	{
		static readonly CodeSnippet[] snippets =
		{
			Snippet ("For", "For index As Integer = 0 To count\n\t\nNext", "index", "count"),
			Snippet ("ForEach", "For Each item In collection\n\t\nNext", "item", "collection"),
			Snippet ("If", "If condition Then\n\t\nEnd If", "condition"),
			Snippet ("Try", "Try\n\t\nCatch ex As Exception\n\t\nEnd Try", "ex"),
			Snippet ("Sub", "Sub Name()\n\t\nEnd Sub", "Name"),
		};

		static CodeSnippet Snippet (string shortcut, string text, params string[] fields)
		{
			var s = new CodeSnippet { Shortcut = shortcut, Title = shortcut, Text = text };
			s.Declarations.AddRange (fields);
			return s;
		}

		public CodeSnippet[] GetSnippets () => snippets;
	}

	/// <summary>The program that hosts the editor.</summary>
	public class ExternalHost
	{
		/// <summary>Set when the editor holds whole programs rather than expressions.</summary>
		public bool IsProgram = true;
		public bool ProgramMode () => IsProgram;
	}

	public class EditorProperties
	{
		public readonly EditorPropertyNames EditorPropertyNames = new EditorPropertyNames();
	}

	public class EditorPropertyNames
	{
		/// <summary>The editor's property that holds its document.</summary>
		public string GetDocumentPropertyName () => nameof (SyntaxEditor.Document);
	}
}
