using System.Linq;
using ActiproSoftware.SyntaxEditor;
using LINQPad;
using LINQPad.LanguageServices;
using MemberListing;
using Xunit;

public class EditorTests
{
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
		services.OnKeyTyped (new KeyTypedEventArgs (System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Space));
		var list = services.Editor.IntelliPrompt.MemberList;
		Assert.True (list.Visible);
		var names = list.Select (i => i.Text).ToArray();
		Assert.Contains ("Length", names);
		Assert.Contains ("Substring", names);
		list.SelectedItem = list.First (i => i.Text == "Length");
		list.Complete();
		Assert.Contains ("s.Length", services.Editor.Document.Text);
	}
}
