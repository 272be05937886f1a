using System;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using Hyperlinq;

namespace LINQPad.LanguageServices
{
	public partial class CustomMemberListItem : IntelliPromptMemberListItem
	{
		/// <summary>
		/// Builds an entry that cannot be picked: image index -1 gives no icon, and empty pre/post
		/// text means choosing it inserts nothing.
		/// </summary>
		public static CustomMemberListItem Unselectable(string text) => new CustomMemberListItem (text, -1, false, "") { AutoCompletePreText = "", AutoCompletePostText = "" };

		public CustomMemberListItem (string text, ActiproSoftware.Products.SyntaxEditor.IconResource iconResource, bool obsolete, string description) : this (text, (int)iconResource, obsolete, description) { }
		/// <summary>
		/// Passes a null description so the rich text is produced by descriptionFunc only when
		/// needed.
		/// </summary>
		public CustomMemberListItem (string text, int imageIndex, bool obsolete, Func<HNode> descriptionFunc) : this (text, imageIndex, obsolete, (string)null) => DescriptionFunc = descriptionFunc;

		protected override void OnRender (DrawItemEventArgs e, IntelliPromptMemberListBox listBox)
		{
			base.OnRender (e, listBox);

			if (Obsolete)
			{
				var iconWidth = AutocompletionManager.DefaultFont.Height;
				var size = e.Graphics.MeasureString (Text, e.Font).ToSize ();

				// Puts the strike line just below mid-height: a 18-pixel row gives 18*5/9 = 10.
				var indexPlus = e.Bounds.Height * 5 / 9;
				
				// Skips the icon plus 4 pixels of padding so the line covers only the measured
				// text.
				e.Graphics.DrawLine (Pens.DarkRed, e.Bounds.X + iconWidth + 4, e.Bounds.Y + indexPlus, e.Bounds.Left + iconWidth + 4 + size.Width, e.Bounds.Y + indexPlus);
			}
		}
	}
}
