using System.Collections.Generic;
using System.Net;
using Hyperlinq;

namespace LINQPad.LanguageServices
{
	/// <summary>A tooltip link to a type's or member's online help.</summary>
	public class HelpNode : HNode
	{
		readonly string text;
		public string HelpMemberName, HelpSearchString;
		public HelpNode (string text) { this.text = text; }
		public override string ToHtml () => $"<a href=\"help:{WebUtility.HtmlEncode (HelpSearchString)}\" title=\"{WebUtility.HtmlEncode (HelpMemberName)}\">{WebUtility.HtmlEncode (text)}</a>";
	}

	/// <summary>A tooltip link that opens a member of a referenced assembly for reflection.</summary>
	public class ReflectionNode : HNode
	{
		readonly string text;
		public string AssemblyPath, MemberID;
		public string[] References;
		public ReflectionNode (string text) { this.text = text; }
		public override string ToHtml () => $"<a href=\"reflect:{WebUtility.HtmlEncode (AssemblyPath)}#{WebUtility.HtmlEncode (MemberID)}\">{WebUtility.HtmlEncode (text)}</a>";
	}

	/// <summary>Marks a tooltip formatter that leaves error types out of what it shows.</summary>
	public interface ProxyMarker { }

	public static class SettingsHolder
	{
		/// <summary>Help texts kept for members, keyed by containing type and member name.</summary>
		public static readonly Dictionary<string, object> KnownHelpStore = new Dictionary<string, object>();
	}
}
