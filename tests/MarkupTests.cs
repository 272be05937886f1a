/*
 * Checks the HtmlBuilderBase text helpers: line wrapping, XML text rendering and splitting text
 * around regex matches. Builder derives from the base only to reach its protected static helpers.
 */
using System.Linq;
using Hyperlinq;
using InlineMarkup;
using Xunit;

public class MarkupTests
{
	/// <summary>
	/// The private constructor is never called; only the static wrappers are used.
	/// </summary>
	class Builder : HtmlBuilderBase
	{
		Builder () : base (0) { }
		public static HFragment Wrap (string text) => WrapText (text);
		public static HNode[] Split (string text, string pattern) => SplitByRegex (text, new System.Text.RegularExpressions.Regex (pattern), m => new HText ("[" + m.Value + "]")).ToArray();
	}

	[Fact]
	public void WrapTextBreaksLongLinesAtSpaces ()
	{
		string text = string.Join (" ", Enumerable.Repeat ("word", 60));
		var lines = Builder.Wrap (text).Children.OfType<HText>().Select (t => t.Text).ToArray();
		Assert.True (lines.Length > 1);
		// Sixty four-letter words with spaces make 299 characters, which must split into lines of
		// at most 130.
		Assert.All (lines, l => Assert.True (l.Length <= 130));
		// Text with only spaces gives null, not an empty fragment.
		Assert.Null (Builder.Wrap ("  "));
	}

	[Fact]
	public void RenderXmlTextKeepsTextOfMarkup ()
	{
		Assert.Equal ("plain", HtmlBuilderBase.RenderXmlText (System.Xml.Linq.XElement.Parse ("<r> plain </r>")));
	}

	[Fact]
	public void SplitByRegexKeepsTextAroundMatches ()
	{
		// Text on both sides of the match is kept, spaces included, and the match is replaced by
		// the callback's node.
		Assert.Equal (new[] { "ab ", "[X]", " cd" }, Builder.Split ("ab X cd", "X").Cast<HText>().Select (t => t.Text));
	}
}
