/*
 * Starts a Visual Basic editor window behind a splash form, using a document type that can hold
 * back text-change notifications. Main shows and paints the splash, then builds the editor with a
 * CustomDocument and a starter module. It creates the language services and asks them to parse,
 * then runs the window and closes the splash once the window is shown.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Microsoft.CodeAnalysis;
using Microsoft.Win32;
using Process = System.Diagnostics.Process;

namespace LINQPad
{
	public class CustomDocument : ActiproSoftware.SyntaxEditor.Document
	{
		ActiproSoftware.SyntaxEditor.DocumentModificationEventArgs m_queuedEvt;
		
		/// <summary>
		/// While true, change notifications are not raised. Turning it off raises the last change
		/// recorded since suppression began, and turning it on drops any recorded change.
		/// </summary>
		bool m_suppressChanges;
		public bool SuppressChanges
		{
			get {return m_suppressChanges;}
			set 
			{ 
				if (value != m_suppressChanges)
				{
					m_suppressChanges = value;
					if (value)
						m_queuedEvt = null;
					else
					{
						if (m_queuedEvt != null)
							base.OnTextChanged (m_queuedEvt);
					}
				}
			}
		}
	
		protected override void OnTextChanged (ActiproSoftware.SyntaxEditor.DocumentModificationEventArgs e)
		{
			if (!SuppressChanges) base.OnTextChanged (e);
			m_queuedEvt = e;
		}
	}

}

namespace LINQPad
{
	static class Program
	{
		/// <summary>Shows the splash while the Visual Basic services load, then the editor window.</summary>
		[System.STAThread]
		static void Main ()
		{
			Application.EnableVisualStyles();
			var splash = new Splash.SplashForm ("Loading Visual Basic language services...");
			splash.Show();
			// Update paints the splash now, since no message loop runs until Application.Run.
			splash.Update();

			var editor = new ActiproSoftware.SyntaxEditor.SyntaxEditor { Dock = DockStyle.Fill, Document = new CustomDocument() };
			editor.Document.Text = "Module Program\n    Sub Main()\n        \n    End Sub\nEnd Module\n";
			var services = new MemberListing.VBEditorServices (new LanguageServices.EditorContext (editor));
			splash.SetMessage ("Parsing...");
			services.ParsedLanguage();

			var window = new Form { Text = "Visual Basic", Width = 900, Height = 600 };
			window.Controls.Add (editor);
			window.Shown += (sender, e) => splash.Close();
			Application.Run (window);
		}
	}
}
