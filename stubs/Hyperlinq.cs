// Stand-in for the Hyperlinq HTML node library (not served by any registry): HNode, HText, HElement,
// HFragment and the H factory that the tooltips use, rendering to HTML text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Hyperlinq
{
	public abstract class HNode
	{
		public virtual IEnumerable<HNode> Children => Enumerable.Empty<HNode>();
		public abstract string ToHtml ();
		public override string ToString () => ToHtml();

		public static explicit operator HNode (string text) => text == null ? null : new HText (text);

		/// <summary>Joins two nodes; a null side gives the other.</summary>
		public static HNode operator + (HNode a, HNode b) => a == null ? b : b == null ? a : new HFragment (new[] { a, b });

		internal static IEnumerable<HNode> ToNodes (object[] content) =>
			(content ?? new object[0]).Where (c => c != null).SelectMany (c => c is HNode n ? new[] { n } : c is string s ? new HNode[] { new HText (s) } : c is IEnumerable<HNode> e ? e.Where (x => x != null) : new HNode[] { new HText (c.ToString()) });
	}

	public class HText : HNode
	{
		public readonly string Text;
		public HText (string text) { Text = text ?? ""; }
		public override string ToHtml () => WebUtility.HtmlEncode (Text);
	}

	public class HFragment : HNode
	{
		readonly HNode[] nodes;
		public HFragment (IEnumerable<HNode> nodes) { this.nodes = nodes.Where (n => n != null).ToArray(); }
		public override IEnumerable<HNode> Children => nodes;
		public override string ToHtml () => string.Concat (nodes.Select (n => n.ToHtml()));
	}

	public class HAttributes
	{
		internal readonly List<KeyValuePair<string, string>> Items = new List<KeyValuePair<string, string>>();
		HAttributes Set (string name, string value) { Items.Add (new KeyValuePair<string, string> (name, value)); return this; }
		public HAttributes src (string value) => Set ("src", value);
		public HAttributes href (string value) => Set ("href", value);
		public HAttributes style (string value) => Set ("style", value);
	}

	public class HElement : HNode
	{
		public readonly string Name;
		readonly HAttributes attributes = new HAttributes();
		readonly HNode[] children;

		public HElement (string name, Action<HAttributes> attributes, params object[] content)
		{
			Name = name;
			attributes?.Invoke (this.attributes);
			children = ToNodes (content).ToArray();
		}

		public override IEnumerable<HNode> Children => children;

		public override string ToHtml ()
		{
			string attrs = string.Concat (attributes.Items.Select (a => $" {a.Key}=\"{WebUtility.HtmlEncode (a.Value)}\""));
			return children.Length == 0 && (Name == "br" || Name == "img")
				? $"<{Name}{attrs}/>"
				: $"<{Name}{attrs}>{string.Concat (children.Select (c => c.ToHtml()))}</{Name}>";
		}
	}

	public static class H
	{
		public static HElement b (params object[] content) => new HElement ("b", null, content);
		public static HElement i (params object[] content) => new HElement ("i", null, content);
		public static HElement span (params object[] content) => new HElement ("span", null, content);
		public static HElement span (Action<HAttributes> attributes, params object[] content) => new HElement ("span", attributes, content);
		public static HElement br () => new HElement ("br", null);
		public static HElement img (Action<HAttributes> attributes) => new HElement ("img", attributes);
		public static HElement a (Action<HAttributes> attributes, params object[] content) => new HElement ("a", attributes, content);
	}
}
