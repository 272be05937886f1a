/*
 * Shows a centred status message in a fixed tool window during start-up, and SetMessage changes
 * the text and repaints at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LINQPad;
using Microsoft.Win32;
using System.Linq.Expressions;

namespace Splash
{
	class SplashForm : Form
	{
		Label messageLabel;
		
		[System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "ShowWindow")]
		extern static bool ShowWindow (IntPtr hWnd, int nCmdShow);	
		
		internal void ShowWithoutActivation()
		{
		   ShowWindow(Handle, 4);
		   Update();
		}
		
		internal string GetMessage()
		{
			return messageLabel.Text;
		}

		internal void SetMessage (string message)
		{
			messageLabel.Text = message;
			// Update repaints synchronously, so the new text appears even while the calling thread
			// is busy and not pumping messages.
			Update();
		}

		internal SplashForm (string message)
		{
			messageLabel = new Label();
			ControlBox = false;
			Text = "LINQPad 8";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			messageLabel.AutoSize = false;
			messageLabel.TextAlign = ContentAlignment.MiddleCenter;
			messageLabel.Dock = DockStyle.Fill;
			messageLabel.Text = message;
			Controls.Add (messageLabel);
			
			StartPosition = FormStartPosition.CenterScreen;
			// Size scales with the font: a 15-pixel font height gives a 600 by 60 client area.
			var h = messageLabel.Font.Height * 4;
			var w = messageLabel.Font.Height * 40;
			ClientSize = new Size (w, h);
		}
		
		protected override void OnLoad (EventArgs e)
		{
			base.OnLoad (e);
		}
	}
}
