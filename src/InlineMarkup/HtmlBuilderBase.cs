/*
 * Builds small inline HTML node trees for display. The static helpers wrap content in styled
 * elements and return null when all content is empty, so their results can go straight into
 * fragments, which drop nulls. Styling goes through CreateElement, which leaves out the style when
 * Windows high-contrast mode is on. The text helpers split plain text around regex matches to make
 * links, break long text into lines, and join nodes with optional separators through Intersperse.
 * All display strings come from GetString by numeric id. The last region flattens XML
 * documentation markup into plain text.
 */
using Hyperlinq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace InlineMarkup
{
	internal abstract class HtmlBuilderBase
	{
		#region Fields

		protected internal readonly int level;

		/// <summary>
		/// Static initializers run in textual order, so this regex exists before the fields below
		/// and any method that uses it. Those blocks are built only once, so the high-contrast
		/// check inside them reflects the setting at the class's first use.
		/// </summary>
		static Regex _urlRegex = new Regex(GetString(47302));

		protected static object EmptyImage = H.img(i => i.src(""));

		protected static object ItemBlock = BuildElementOrNull(Header((HNode)GetString(47430)));

		protected static object DetailBlock = BuildElementOrNull(Header((HNode)GetString(47456)));

		protected static object FooterBlock = H.i(ListItem((HNode)GetString(47510)));

		protected static object HeaderBlock = H.i(ListItem((HNode)GetString(47536)));

		protected static object TitleBlock = H.i(ListItem((HNode)GetString(47572)));

		protected static object NoteBlock = H.i(ListItem((HNode)GetString(47598)));

		public static object PageTemplate = H.br() + CreateElement(GetString(47622),
			(HNode)GetString(47640),
			BuildElementOrNull((HNode)GetString(47656)),
			(HNode)GetString(47666),
			H.a(a => a.href(GetString(53246)), GetString(47736)));
		#endregion

		#region Constructor

		protected HtmlBuilderBase(int level)
		{
			this.level = level;
		}
		#endregion

		internal static string GetString(int id)
		{
			return ResourceStrings.StringTable.GetString(id);
		}

		/// <summary>
		/// Only HText nodes are split and rebuilt; every other node passes through unchanged, in
		/// its original order.
		/// </summary>
		protected static HFragment LinkifyNodes(IEnumerable<HNode> nodes, object regex, Func<Match, HNode> matchFunc)
		{
			if (nodes == null) return null;
			return new HFragment(nodes.SelectMany(n => n is HText ? SplitByRegex(((HText)n).Text, regex, matchFunc) : new HNode[] { n }));
		}

		protected static HFragment LinkifyUrls(IEnumerable<HNode> nodes)
		{
			return LinkifyNodes(nodes, _urlRegex, m => H.a(a => a.href(m.Value), m.Value));
		}

		protected static IEnumerable<HNode> SplitUrls(object text)
		{
			return SplitByRegex(text, _urlRegex, m => H.a(a => a.href(m.Value), m.Value));
		}

		/// <summary>
		/// The input text may not be null, since Matches needs a string. With no match, the whole
		/// text comes back as one HText. Otherwise, the text between matches is emitted only when
		/// it is non-empty. For "ab X cd" with a match on "X", the result is "ab ", matchFunc(X), "
		/// cd".
		/// </summary>
		protected static IEnumerable<HNode> SplitByRegex(object text, object pattern, Func<Match, HNode> matchFunc)
		{
			string input = (string)text;
			Regex regex = (Regex)pattern;
			var matches = regex.Matches(input);

			if (matches.Count == 0)
			{
				yield return new HText(input);
				yield break;
			}

			int position = 0;
			foreach (Match match in matches)
			{
				string before = input.Substring(position, match.Index - position);
				if (before.Length > 0)
					yield return new HText(before);

				yield return matchFunc(match);
				position = match.Index + match.Length;
			}

			// The tail after the last match is emitted only if one remains, so text that ends in a
			// match gives no trailing empty node.
			var lastMatch = matches[matches.Count - 1];

			if (lastMatch.Index + lastMatch.Length < input.Length)
				yield return new HText(input.Substring(lastMatch.Index + lastMatch.Length));
		}

		/// <summary>
		/// Checks recursively, so a params array holding only nulls or empty strings counts as
		/// empty. An empty array also counts as empty, because All is true on no items. A non-empty
		/// string is enumerated as chars, which are never empty, so it counts as non-empty.
		/// </summary>
		protected static bool IsEmptyContent(object content)
		{
			if (content == null || "".Equals(content)) return true;
			if (content is IEnumerable) return ((IEnumerable)content).OfType<object>().All(IsEmptyContent);
			return false;
		}

		protected static HElement BuildElementOrNull(params HNode[] content)
		{
			return IsEmptyContent(content) ? null : H.b(content);
		}

		protected static HElement BuildPlainOrNull(params HNode[] content)
		{
			return IsEmptyContent(content) ? null : H.i(content);
		}

		protected static HElement SpanWithStyle(object style, params HNode[] content)
		{
			string css = (string)style;
			if (IsEmptyContent(content)) return null;

			// Appends the terminator string only if the style does not already end with it, so
			// concatenated styles are not doubled.
			return H.span(s => s.style(css + (css.EndsWith(GetString(52220)) ? "" : GetString(52220))), content);
		}

		protected static HElement CreateElement(object style, params HNode[] content)
		{
			// In high-contrast mode this returns an unstyled span even when the content is empty,
			// unlike the null from SpanWithStyle.
			if (SystemInformation.HighContrast)
				return H.span(content);

			return SpanWithStyle(GetString(46986) + (string)style, content);
		}

		protected static HElement ListItem(params HNode[] content)
		{
			return CreateElement(GetString(47002), content);
		}

		protected static HElement Strong(params HNode[] content)
		{
			return CreateElement(GetString(47014), content);
		}

		protected static HElement Paragraph(params HNode[] content)
		{
			return CreateElement(GetString(47028), content);
		}

		protected static HElement Section(params HNode[] content)
		{
			return CreateElement(GetString(47040), content);
		}

		protected static HElement Header(params HNode[] content)
		{
			return CreateElement(GetString(47050), content);
		}

		protected static HElement Footer(params HNode[] content)
		{
			return CreateElement(GetString(47066), content);
		}

		protected static HElement WrapInParagraph(object text)
		{
			return Paragraph((HNode)(string)text);
		}

		protected static HElement BuildPageLinks(int count)
		{
			if (count <= 1) return null;

			// Shows count - 1 and adds the extra suffix only above two. For example, a count of 3
			// shows 2 with the suffix, a count of 2 shows 1 without it, and a count of 1 or less
			// gives null.
			return H.i(ListItem((HNode)string.Concat(new object[] { GetString(47086), count - 1, GetString(47094), count > 2 ? GetString(47116) : "" })));
		}

		protected static HFragment WrapText(object text, int lineWidth = 130)
		{
			if (string.IsNullOrWhiteSpace((string)text))
				return null;

			return CreateFragment(H.br(), WrapLines(text, lineWidth));
		}

		/// <summary>
		/// Returns null if the text is shorter than the width. Otherwise it scans back from width -
		/// 20 down to index 51 for a space. With the default 130 it checks indexes 110 to 51, and
		/// if none holds a space, the caller keeps the line whole even though it is over the limit.
		/// </summary>
		protected static int? FindBreakIndex(object text, int width)
		{
			string s = (string)text;
			if (s.Length < width) return default(int?);

			for (int i = width - 20; i > 50; i--)
				if (s[i] == ' ')
					return i;

			return default(int?);
		}

		static IEnumerable<HNode> WrapLines(object text, int limit)
		{
			string s = (string)text;

			// Short single-line text skips splitting, and it is returned untrimmed.
			if (s.Length <= limit && !s.Contains('\n'))
			{
				yield return (HNode)s;
				yield break;
			}

			// Whitespace-only lines are dropped. Each break point's space is consumed by the
			// Substring after it, so the next piece starts just past that space.
			foreach (string line in s.Split(GetString(6554).ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
			{
				if (line.Trim().Length == 0) continue;

				string remaining = line.TrimEnd();
				while (remaining.Length > 0)
				{
					int? breakIndex = FindBreakIndex(remaining, limit);
					if (!breakIndex.HasValue)
					{
						yield return (HNode)remaining;
						remaining = "";
					}
					else
					{
						yield return (HNode)remaining.Substring(0, breakIndex.Value);
						remaining = remaining.Substring(breakIndex.Value + 1);
					}
				}
			}
		}

		protected static string GetTextContent(object node)
		{
			if (node is HText) return ((HText)node).Text;

			var sb = "";
			foreach (var n in ((HNode)node).Children) sb += GetTextContent(n);
			return sb;
		}

		protected static int CountTextLength(object node)
		{
			if (node is HText) return ((HText)node).Text.Length;

			var sum = 0;
			foreach (var n in ((HNode)node).Children) sum += CountTextLength(n);
			return sum;
		}

		protected static HFragment CreateFragment(object separator, IEnumerable<HNode> nodes)
		{
			return new HFragment(Intersperse((HNode)separator, nodes));
		}

		protected static HFragment FragmentWithSeparator(object separator, params HNode[] content)
		{
			return new HFragment(Intersperse((HNode)separator, content));
		}

		protected static HFragment FragmentFromNodes(IEnumerable<HNode> nodes)
		{
			return new HFragment(Intersperse(null, nodes));
		}

		protected static HFragment FragmentFromParams(params HNode[] content)
		{
			return new HFragment(Intersperse(null, content));
		}

		/// <summary>
		/// A separator is never used when the elements are already an HFragment. Nulls, values
		/// equal to the empty string and empty HText nodes are skipped before separators are
		/// placed, so no separator is ever doubled or left dangling.
		/// </summary>
		static IEnumerable<HNode> Intersperse(HNode separator, IEnumerable<HNode> elements)
		{
			if (elements is HFragment)
				separator = null;

			bool first = true;
			foreach (var element in elements.Where(n => n != null && !"".Equals(n)))
			{
				if (element is HText && string.IsNullOrEmpty(((HText)element).Text))
					continue;

				if (!first && separator != null)
					yield return separator;

				first = false;
				yield return element;
			}
		}

		#region Markup conversion

		public static string NormalizeMarkup(object markup)
		{
			if (markup == null) return null;

			// Newlines become spaces. The loop then repeats its replacement until the search
			// string no longer occurs, since a single Replace pass can leave new occurrences
			// behind.
			var text = ((string)markup).Replace('\n', ' ')
				.Replace(GetString(17574), "")
				.Replace(GetString(47122), GetString(3180));

			while (text.Contains(GetString(47142)))
				text = text.Replace(GetString(47142), GetString(3180));

			// The text is wrapped in an outer pair so it parses as one root element.
			// XElement.Parse throws an XmlException if the result is not well-formed.
			var node = XElement.Parse(GetString(47150) + text + GetString(47166));
			return RenderXmlText(node);
		}

		public static string RenderXmlText(object nodeObject)
		{
			var root = (XContainer)nodeObject;

			// Only direct children of the root are visited, always the first remaining one. Each
			// is replaced by text or removed along with its content, so the loop ends once no
			// child elements remain.
			while (root.Elements().Any())
			{
				var n = root.Elements().First();

				if (n.Name == GetString(47184) && n.Attribute(GetString(47194)) != null)
				{
					var content = n.Attribute(GetString(47194)).Value;
					// Keeps only the last ':' segment, then its last '.' segment. For example,
					// "A:B.C" becomes "C".
					content = content.Split(new[] { ':' }).Last();
					content = content.Split(new[] { '.' }).Last();
					n.ReplaceWith(new XText(content));
				}
				else if (n.Name == GetString(47206) && n.Attribute(GetString(19266)) != null)
					n.ReplaceWith(new XText(n.Attribute(GetString(19266)).Value));
				else
					n.Remove();
			}

			// nodeObject must be an XElement here, although the loop above only needs an
			// XContainer.
			var result = ((XElement)nodeObject).Value.Trim();

			if (result.Contains('`'))
				result = result.Replace(GetString(47226), GetString(47234))
					.Replace(GetString(47242), GetString(47250))
					.Replace(GetString(47260), GetString(47268))
					.Replace(GetString(47280), GetString(47288));

			return result;
		}

		#endregion
	}
}
