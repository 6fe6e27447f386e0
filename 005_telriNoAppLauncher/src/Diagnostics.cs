using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace telriNoAppLauncher
{
	/// <summary>
	/// This class contains chooses, if the application should be executed as
	/// some form, or how it is used with other processes
	/// </summary>
	public class Diagnostics
	{
		/// <summary>
		/// Returns the telriNo process with the stored process id, or null if it cannot be found
		/// </summary>
		/// <returns></returns>
		private static Process getTelriNoProcess()
		{
			// Any failure (missing or non-numeric id, no such process) yields null, so a stale id
			// reads as "not running".
			try
			{
				return Process.GetProcessById(int.Parse(Operations.ProcessId));
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Gibt einen Wert zurück, der angibt, ob es sich um die erste Instanz der Applikation handelt
		/// -> nur das erlaubt die Ausführung
		/// </summary>
		public static bool IsInstanceSingleInstance
		{
			get { return getInstanceCount() == 1; }
		}

		/// <summary>
		/// Ermittelt die Anzahl der Instanzen der Applikation
		/// </summary>
		/// <returns></returns>
		private static int getInstanceCount()
		{
			Process currentProcess = Process.GetCurrentProcess();
			Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);
			// Starts at 1 to count the current process, which the loop skips.
			int processesCount = 1;

			foreach (Process process in processes)
			{
				// Only instances in the same session count, so each logged-on user can run one
				// tray.
				if (process.Id != currentProcess.Id && process.SessionId == currentProcess.SessionId)
					processesCount++;
			}

			return processesCount;
		}

		/// <summary>
		/// Closes the application, if the telriNo process exits or isn't running
		/// </summary>
		public static void CloseOnTelriNoProcessExit()
		{
			Process telriNoProcess = getTelriNoProcess();
			// A reused process id of an unrelated process would pass this check; HasExited only
			// covers a process that already ended.
			if (telriNoProcess == null || telriNoProcess.HasExited)
			{
				if (Operations.RunWithTelriNo)
					MessageBox.Show("telriNo wurde noch nicht gestartet.\r\n\r\nDer automatische Start des Schnellaufzeichnungs-Trays mit telriNo wurde aktiviert. Bitte starten Sie zunächst telriNo, das Tray startet dann automatisch.", "Hinweis", MessageBoxButtons.OK);
				else
				{
					if (MessageBox.Show("telriNo wurde noch nicht gestartet.\r\n\r\nMöchten Sie den automatischen Start des Schnellaufzeichnungs-Trays mit telriNo aktivieren?", "Frage", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						// Stored before exit so the setting survives even though this instance
						// closes without running.
						Operations.RunWithTelriNo = true;
						MessageBox.Show("Starten Sie bitte jetzt telriNo.");
						Application.Exit();
						return;
					}

					MessageBox.Show("Bitte starten Sie telriNo bevor Sie das Schnellaufzeichnungs-Tray starten.", "Hinweis", MessageBoxButtons.OK);
				}

				// Reached after either notice; the tray never stays open without telriNo.
				Application.Exit();
			}
			else
			{
				// Subscribe for changes to process
				telriNoProcess.EnableRaisingEvents = true;
				// Exited only fires once EnableRaisingEvents is set, which must stay before this
				// subscription.
				telriNoProcess.Exited += process_Exited;
			}
		}

		static void process_Exited(object sender, EventArgs e)
		{
			// Exited is raised on a thread-pool thread, not the UI thread.
			Application.Exit();
		}
	}
}
