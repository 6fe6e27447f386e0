using System.Windows.Forms;
using DALVALIA.Licensing;

namespace telriNoAppLauncher
{
	/// <summary>
	/// Classes of this namespace run the application based on the passed parameters
	/// </summary>
	public class Operations
	{
		#region  Private constants

		/// <summary>
		/// The receiving side must match this text exactly to open the quick-recording window.
		/// </summary>
		private const string Token = "RequireLaunchQuickRecordWindow";

		#endregion

		/// <summary>
		/// Settings live under CurrentUser with the salt of telriNo's QuickRecordWindow, which stores them.
		/// </summary>
		static RegistryStorage RegStorage = new RegistryStorage(RegistryStorage.RegistryTarget.User, "SOFTWARE\\DALVALIA\\telriNo\\ServerConfig", "YOUR_REGISTRY_SALT");

		/// <summary>
		/// Pipe, through which remote commands can be passed
		/// </summary>
		private static string Pipename
		{
			get
			{
				return RegStorage["Pipename"];
			}
			set
			{
				RegStorage["Pipename"] = value;
			}
		}

		/// <summary>
		/// ID of the process, this application was started from
		/// </summary>
		public static string ProcessId
		{
			get
			{
				return RegStorage["ProcessId"];
			}
			set
			{
				RegStorage["ProcessId"] = value;
			}
		}

		/// <summary>
		/// Chooses, wether the application should run within telriNo
		/// </summary>
		public static bool RunWithTelriNo
		{
			get
			{
				// Missing or blank reads as false; any other non-boolean text makes bool.Parse
				// throw.
				return !string.IsNullOrWhiteSpace(RegStorage["RunWithTelriNo"]) && bool.Parse(RegStorage["RunWithTelriNo"]);
			}
			set
			{
				// Stored as "True" or "False", which bool.Parse reads back.
				RegStorage["RunWithTelriNo"] = value.ToString();
			}
		}

		#region  Public functions

		/// <summary>
		/// Requests the parent process to open the QuickRecord window
		/// </summary>
		public static void RequestStartQuickRecordMenu()
		{
			// Only a local pipe is used; the name comes from the registry value the main program
			// stores.
			JB.Modules.Networking.NamedPipeClient namedPipeClient = new JB.Modules.Networking.NamedPipeClient(Pipename, "localhost");
			namedPipeClient.SendData(Token);
			namedPipeClient.Disconnect();
		}

		#endregion
	}
}
