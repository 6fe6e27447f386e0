/*
 * With /RunInNotifactionArea, runs MainForm unless another copy shares this session; otherwise
 * sends the parent a pipe request to open the QuickRecord window.
 */
using System;
using System.Windows.Forms;

namespace telriNoAppLauncher {
	static class Program {
		/// <summary>
		/// Der Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		static void Main() {
			if (JB.Modules.CommandLine.Arguments.Current.IsSet("/RunInNotifactionArea")) {
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(true);

				// A duplicate copy just exits silently.
				if (Diagnostics.IsInstanceSingleInstance) {
					Application.Run(new MainForm());
					return;
				}
			}
			else
				Operations.RequestStartQuickRecordMenu();
		}
	}
}
