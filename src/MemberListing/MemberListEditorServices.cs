/*
 * Adds keyboard-driven member lists, parameter info and tab handling to an editor, and finds the
 * identifier around the caret. Key handlers map shortcuts to ShowMemberList modes or ShowParams,
 * skipping them inside strings or trivia. Other keys pass through the shortcut, bracket and tab
 * handlers before reaching the base class. Subclasses supply the list items, and GetPreTextRange
 * reads the document through reflection and caches its result until InvalidateParseData.
 */
using ActiproSoftware.SyntaxEditor;
using LINQPad.LanguageServices;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace MemberListing
{
	abstract class MemberListEditorServices : EditorServices
    {
		TextRange? cachedPreTextRange;
		
		protected abstract CustomMemberListItem[] GetMemberListItems (MemberListMode mode);
		protected abstract bool ShowParams();

		protected MemberListEditorServices (EditorContext context) : base(context) {}
	
		public override void InvalidateParseData()
		{
			cachedPreTextRange = null;
			base.InvalidateParseData();
		}

		public override void OnKeyTyped (ActiproSoftware.SyntaxEditor.KeyTypedEventArgs e)
		{
			if (e.KeyData == (Keys.Space | Keys.Control))
			{
				// The key is cancelled before the lexical check, so Ctrl+Space is consumed even
				// when no list opens.
				e.Cancel = true;
				if (LexInfo.InStringOrTrivia) return;
				ShowMemberList (MemberListMode.CtrlSpace);			
			}
			else if (e.KeyData == (Keys.Space | Keys.Shift | Keys.Control))
			{
				e.Cancel = true;
				// Unlike the other shortcuts, parameter info is blocked only in trivia, so it also
				// works inside strings.
				if (LexInfo.InTrivia)
					return;
					
				ShowParams();
			}
			else if (e.KeyData == (Keys.H | Keys.Control) && IntelliPrompt.MemberList.Visible)
			{
				e.Cancel = true;
				if (LexInfo.InStringOrTrivia) return;
				ShowMemberList (MemberListMode.NoExtensions);
			}
		}

		public override void OnKeyDown (KeyEventArgs e)
		{
			if (e.KeyData == (Keys.T | Keys.Control))
			{
				e.Handled = true;
				if (LexInfo.InStringOrTrivia) return;
				ShowMemberList (MemberListMode.Tables);
			}
			else
			{
				KeyboardShortcuts.HandleOutKey (e);
				
				if (e.Handled) return;
				
				MemberListPresenter.HandleBracketKey (e);
				
				if (e.Handled) return;
				
				if (e.KeyData == Keys.Tab)
				{
					// Returning here skips base.OnKeyDown for a Tab typed inside a string or
					// trivia.
					if (LexInfo.InStringOrTrivia) return;
					if (TabBehavior.TryHandleTab())
						e.Handled = true;
					else if (Editor.IntelliPrompt.CodeSnippets.IsActive && Editor.IntelliPrompt.CodeSnippets.ActiveCodeSnippet != null 
						&& Editor.IntelliPrompt.CodeSnippets.ActiveCodeSnippet.Declarations.Count < 2)
					{
						e.Handled = true; 
						SendKeys.Send("{Tab}");
					}
				}
				
				base.OnKeyDown (e);
			}
		}

		public override void ShowMemberList(MemberListMode mode)
		{
			var mli = GetMemberListItems (mode);
			if (mli != null)
				MemberListPresenter.Show (mli, mode == MemberListMode.CtrlSpace);
		}

		public override TextRange? GetPreTextRange()
		{
			if (cachedPreTextRange != null) return cachedPreTextRange;
      
      		int textRangeOffset = CaretOffset - 1; // Start at the character behind the caret
			if (textRangeOffset < 0) return null;

			var docProp = Editor.GetType().GetProperty(EditorProperties.EditorPropertyNames.GetDocumentPropertyName());
			var docObj = docProp.GetValue (Editor);
			// Single throws unless exactly one indexed property exists, and that indexer is then
			// read for one character per offset.
			var indexer = docObj.GetType().GetProperties().Single (p => p.GetIndexParameters().Any());
			
			char ch;
			if (!IsIdentifierChar (ch = (char)indexer.GetValue (docObj, new[] {(object)textRangeOffset}))) return null;
		
			int startTextRangeOffset = textRangeOffset;
			int count = 0;
			// Walks left while the previous character belongs to an identifier, giving up with
			// null after about a thousand steps. With "foo.ba|", the start stops at 4, just after
			// the dot.
			while (startTextRangeOffset > 0 && IsIdentifierChar (ch = (char)indexer.GetValue (docObj, new[] {(object)(startTextRangeOffset - 1)})))
			{
				startTextRangeOffset--;
				if (count++ > 1000) return null;
			}
			
			int endTextRangeOffset = textRangeOffset;
			count = 0;
			// Walks right from the same character, stopping at the document's end, so the end is
			// exclusive. With "ab|", the end is 2 and the range is [0, 2).
			while (endTextRangeOffset < Editor.Document.Length && IsIdentifierChar (ch =(char)indexer.GetValue (docObj, new[] {(object)endTextRangeOffset})))
			{
				endTextRangeOffset++;
				if (count++ > 1000) return null;
			}    

			return cachedPreTextRange = new TextRange(startTextRangeOffset, endTextRangeOffset);
		}

		protected static bool IsIdentifierChar (char c) 
		{
			return Char.IsLetter (c) || Char.IsNumber (c) || c == '_';
		}
	}
}
