/*
 * Drives the VB editor services with simulated key events on an Actipro SyntaxEditor and checks
 * the member list, snippet fields and document text that result. Open builds each editor from
 * source text with a caret marker and is also used by the engine tests. Key events go through
 * OnKeyTyped for Ctrl chords and OnKeyDown for commit, Enter and Tab keys.
 */
using System.Linq;
using ActiproSoftware.SyntaxEditor;
using LINQPad;
using LINQPad.LanguageServices;
using MemberListing;
using System.Windows.Forms;
using Xunit;

public class EditorTests
{
	/// <summary>
	/// Only the first occurrence of the marker is removed and its offset becomes the caret; text
	/// without a marker is used unchanged and the caret is left where the editor puts it. For "
	/// s.|" the caret lands just after the dot. The text is set before the services are built, and
	/// the caret is placed after.
	/// </summary>
	internal static VBEditorServices Open (string text, string caretMarker = "|")
	{
		var editor = new SyntaxEditor { Document = new CustomDocument() };
		int caret = text.IndexOf (caretMarker);
		editor.Document.Text = caret < 0 ? text : text.Remove (caret, caretMarker.Length);
		var services = new VBEditorServices (new EditorContext (editor));
		if (caret >= 0) editor.Caret.Offset = caret;
		return services;
	}

	[Fact]
	public void CtrlSpaceAfterDotListsMembersAndInsertsChosen ()
	{
		var services = Open ("Module M\n    Sub Main()\n        Dim s As String = \"abc\"\n        s.|\n    End Sub\nEnd Module\n");
		// Ctrl+Space after "s." must open the list of String members.
		services.OnKeyTyped (new KeyTypedEventArgs (Keys.Control | Keys.Space));
		var list = services.Editor.IntelliPrompt.MemberList;
		Assert.True (list.Visible);
		var names = list.Select (i => i.Text).ToArray();
		Assert.Contains ("Length", names);
		Assert.Contains ("Substring", names);
		list.SelectedItem = list.First (i => i.Text == "Length");
		// Shift+9, which types an opening parenthesis on a US layout, commits the chosen item and
		// closes the list.
		services.OnKeyDown (new KeyEventArgs (Keys.D9 | Keys.Shift));
		Assert.False (list.Visible);
		Assert.Contains ("s.Length", services.Editor.Document.Text);
	}

	[Fact]
	public void CtrlHWhileListShowsDropsExtensionMethods ()
	{
		var services = Open ("Imports System.Linq\nModule M\n    Sub Main()\n        Dim n = New Integer() {1, 2}\n        n.|\n    End Sub\nEnd Module\n");
		var list = services.Editor.IntelliPrompt.MemberList;
		// With no list open, Ctrl+H leaves it hidden.
		services.OnKeyTyped (new KeyTypedEventArgs (Keys.Control | Keys.H));
		Assert.False (list.Visible);
		services.OnKeyTyped (new KeyTypedEventArgs (Keys.Control | Keys.Space));
		Assert.Contains ("Aggregate", list.Select (i => i.Text));
		// With the list open, Ctrl+H keeps it open but rebuilds it without extension methods such
		// as Aggregate, while instance members such as Length remain.
		services.OnKeyTyped (new KeyTypedEventArgs (Keys.Control | Keys.H));
		Assert.True (list.Visible);
		Assert.DoesNotContain ("Aggregate", list.Select (i => i.Text));
		Assert.Contains ("Length", list.Select (i => i.Text));
	}

	[Fact]
	public void SnippetSelectsFirstFieldAndTabSelectsNext ()
	{
		var services = Open ("Module M\n    Sub Main()\n        |\n    End Sub\nEnd Module\n");
		var editor = services.Editor;
		services.OnKeyTyped (new KeyTypedEventArgs (Keys.Control | Keys.Space));
		editor.IntelliPrompt.MemberList.SelectedItem = editor.IntelliPrompt.MemberList.First (i => ((CustomMemberListItem)i).CodeSnippet?.Shortcut == "ForEach");
		services.OnKeyDown (new KeyEventArgs (Keys.Enter));
		// Reads from the caret over the selection length, so it relies on the selection starting
		// at the caret.
		string Selected () => editor.Document.Text.Substring (editor.Caret.Offset, editor.SelectedView.Selection.Length);
		Assert.Equal ("item", Selected());
		services.OnKeyDown (new KeyEventArgs (Keys.Tab));
		Assert.Equal ("collection", Selected());
		// A Tab past the last field ends the snippet session and leaves nothing selected.
		services.OnKeyDown (new KeyEventArgs (Keys.Tab));
		Assert.False (editor.IntelliPrompt.CodeSnippets.IsActive);
		Assert.Equal (0, editor.SelectedView.Selection.Length);
	}

	[Fact]
	public void CtrlSpaceAfterWordThatEndsTextListsMembers ()
	{
		// The caret is the last offset of the text, so no character follows the partial word.
		var services = Open ("Module M\n    Sub Main()\n    End Sub\nEnd Module\ns.Tr|");
		services.OnKeyTyped (new KeyTypedEventArgs (Keys.Control | Keys.Space));
		Assert.True (services.Editor.IntelliPrompt.MemberList.Visible);
	}
}
