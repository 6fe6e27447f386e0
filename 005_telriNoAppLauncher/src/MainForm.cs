using System;
using System.Drawing;
using System.Windows.Forms;

namespace telriNoAppLauncher
{
	/// <summary>
	/// Hidden form of the notification area: a left click on its icon opens the quick recording of
	/// telriNo; it ends with telriNo
	/// </summary>
	public class MainForm : Form
	{
		private NotifyIcon notifyIcon;

		public MainForm()
		{
			ShowInTaskbar = false;
			FormBorderStyle = FormBorderStyle.None;
			Opacity = 0;

			notifyIcon = new NotifyIcon() { Icon = SystemIcons.Application, Text = "telriNo Schnellaufzeichnung" };
			notifyIcon.MouseClick += notifyIcon_MouseClick;

			Load += MainForm_Load;
			Shown += (sender, e) => Hide();
			// Raised on the UI thread when the message loop ends; Mono's Application.Exit raises no FormClosed.
			Application.ThreadExit += (sender, e) => notifyIcon.Dispose();
		}

		void MainForm_Load(object sender, EventArgs e)
		{
			notifyIcon.Visible = true;
			// Ends the tray with telriNo, or right away if telriNo isn't running.
			Diagnostics.CloseOnTelriNoProcessExit();
		}

		void notifyIcon_MouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
				Operations.RequestStartQuickRecordMenu();
		}
	}
}
