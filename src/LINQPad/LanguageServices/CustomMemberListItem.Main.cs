using System;
using ActiproSoftware.SyntaxEditor;
using Hyperlinq;

namespace LINQPad.LanguageServices
{
	/// <summary>
	/// A member list entry with an icon, an obsolete flag, a plain or lazily built description, the
	/// symbol or completion item behind it, and what choosing it does.
	/// </summary>
	public partial class CustomMemberListItem
	{
		public readonly bool Obsolete;
		public readonly string Description;
		public Func<HNode> DescriptionFunc;
		/// <summary>The Roslyn symbol or completion item the entry stands for.</summary>
		public object LanguageData;
		/// <summary>Set on entries added because the context suggests them.</summary>
		public bool AutoSuggestedItem;
		/// <summary>Run instead of a plain insertion when the entry is chosen.</summary>
		public Action<SyntaxEditor> CustomAction;
		public string[] NamespacesToAdd;
		public CodeSnippet CodeSnippet;

		public string DisplayText => Text;

		public CustomMemberListItem (string text, int imageIndex, bool obsolete, string description) : base (text, imageIndex)
		{
			Obsolete = obsolete;
			Description = description;
		}

		/// <summary>The custom action when there is one; a snippet's text with its first field selected; else the text.</summary>
		protected internal override void Insert (SyntaxEditor editor, TextRange range)
		{
			if (CustomAction != null)
			{
				CustomAction (editor);
				return;
			}
			if (CodeSnippet == null)
			{
				base.Insert (editor, range);
				return;
			}
			editor.Document.ReplaceText (DocumentModificationType.Typing, range, CodeSnippet.Text);
			editor.IntelliPrompt.CodeSnippets.ActiveCodeSnippet = CodeSnippet;
			int field = CodeSnippet.Declarations.Count == 0 ? -1 : CodeSnippet.Text.IndexOf (CodeSnippet.Declarations[0], StringComparison.Ordinal);
			if (field < 0) editor.Caret.Offset = range.FirstOffset + CodeSnippet.Text.Length;
			else editor.SelectedView.Selection.SelectRange (range.FirstOffset + field, CodeSnippet.Declarations[0].Length);
		}
	}
}
