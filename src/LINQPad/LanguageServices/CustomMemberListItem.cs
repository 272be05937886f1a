/*
 * Extends the editor's member-list item with a factory for items using image index -1 and empty
 * auto-complete texts, plus constructors taking an icon resource or a lazy description, and
 * strikes a dark red line through obsolete entries after normal rendering.
 */
using ActiproSoftware.SyntaxEditor;
using Hyperlinq;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LINQPad.LanguageServices
{
	public partial class CustomMemberListItem : IntelliPromptMemberListItem
	{
		public static CustomMemberListItem Unselectable(string text)
		{
			return new CustomMemberListItem(text, -1, false, "") { AutoCompletePreText = "", AutoCompletePostText = "" };
		}

		public CustomMemberListItem(string text, ActiproSoftware.Products.SyntaxEditor.IconResource iconResource, bool obsolete, string description) : this(text, (int)iconResource, obsolete, description) { }
		/// <summary>
		/// Passes a null description on and keeps the function, so the description is built only
		/// when read.
		/// </summary>
		public CustomMemberListItem(string text, int imageIndex, bool obsolete, Func<HNode> descriptionFunc) : this(text, imageIndex, obsolete, (string)null) => DescriptionFunc = descriptionFunc;

		protected override void OnRender(DrawItemEventArgs e, IntelliPromptMemberListBox listBox)
		{
			base.OnRender(e, listBox);

			if (!Obsolete) return;

			// The line starts at the default font's height plus 4 pixels from the item's left
			// edge.
			int txtOffset = AutocompletionManager.DefaultFont.Height;
			SizeF textSize = e.Graphics.MeasureString(Text, e.Font);
			Size infoBoxSize = textSize.ToSize();
			int infoWidth = infoBoxSize.Width;
			Rectangle b = e.Bounds;
			// Integer arithmetic: an 18-pixel row gives 18 * 5 / 9 = 10.
			int obsoleteOffset = b.Height * 5 / 9;

			e.Graphics.DrawLine(Pens.DarkRed, b.X + txtOffset + 4, b.Y + obsoleteOffset, b.Left + txtOffset + 4 + infoWidth, b.Y + obsoleteOffset);
		}
	}
}
