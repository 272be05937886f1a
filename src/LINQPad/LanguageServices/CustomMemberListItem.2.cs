/*
 * Builds autocompletion entries from an icon index, an obsolete flag and a plain or lazily built
 * description, then draws a line across obsolete entries' text after the base rendering.
 */
using System;
using ActiproSoftware.Products.SyntaxEditor;
using ActiproSoftware.SyntaxEditor;
using System.Drawing;
using System.Windows.Forms;
using Hyperlinq;

#pragma warning disable 109
namespace LINQPad.LanguageServices
{
	public partial class CustomMemberListItem : IntelliPromptMemberListItem
	{
		public static CustomMemberListItem Unselectable(string text)
		{
			CustomMemberListItem a = new CustomMemberListItem(text, -1, false, "");
			a.AutoCompletePreText = "";
			a.AutoCompletePostText = "";
			return a;
		}
	
		public CustomMemberListItem(string text, IconResource iconResource, bool obsolete, string description) : this(text, (int)iconResource, obsolete, description)
		{
		}
	
		/// <summary>
		/// Stores the delegate alongside a null plain description, so the description content is
		/// produced only when DescriptionFunc is called.
		/// </summary>
		public CustomMemberListItem(string text, int imageIndex, bool obsolete, Func<HNode> descriptionFunc) : this(text, imageIndex, obsolete, (string)null)
		{
			DescriptionFunc = descriptionFunc;
		}
	
		protected override void OnRender(DrawItemEventArgs e, IntelliPromptMemberListBox listBox)
		{
			base.OnRender(e, listBox);
			if (Obsolete)
			{
				int num = AutocompletionManager.DefaultFont.Height;
				int width = e.Graphics.MeasureString(Text, e.Font).ToSize().Width;
				// Integer math puts the line five ninths down the row; an 18-pixel row gives 90 /
				// 9 = 10.
				int y = e.Bounds.Height * 5 / 9;
				// Starts the default font height plus 4 pixels from the row's left edge and spans
				// the measured width of Text.
				e.Graphics.DrawLine(Pens.DarkRed, e.Bounds.X + num + 4, e.Bounds.Y + y, e.Bounds.Left + num + 4 + width, e.Bounds.Y + y);
			}
		}
	}
}
