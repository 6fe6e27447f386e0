/*
 * Runs a web synchronization. It loads the stored web settings and passes the database connection
 * string and the service credentials to a SyncController. It then runs four transfers in order and
 * combines their outcomes into one WebResultArgs, together with the controller's errors and
 * warnings.
 */
using System.Collections.Generic;
using System.Windows;
using RENRAFEN.Modules.Settings.Central;

namespace RENRAFEN.Modules.Web
{
    public class WebController
    {
        /// <summary>
        /// Each call builds a new WebSettings, which reads the stored values again.
        /// </summary>
        public static WebSettings LoadSettings()
        {
            return new WebSettings();    
        }
       
        public static WebResultArgs Synchronize()
        {
            WebSettings settings = WebController.LoadSettings();

            if (string.IsNullOrWhiteSpace(settings.ServiceUrl))
            {
                settings.ServiceUrl = "https://service.example/timeweb/web";
                settings.Save();
            }

            RALDAVEL.Library.Modules.TimeWebSync.SyncController controller = new RALDAVEL.Library.Modules.TimeWebSync.SyncController(
                RENRAFEN.Properties.Settings.Default.tr4lConnectionString,
                settings.ServiceUrl,
                settings.FirstUser,
                settings.Password,
                settings.Base);

            System.Collections.Generic.List<bool?> results = new System.Collections.Generic.List<bool?>();
            // All four transfers run even if an earlier one returns false, and each returns true,
            // false or null.
            results.Add(controller.TransferUsers());
            results.Add(controller.TransferClients());
            results.Add(controller.TransferProjects());
            results.Add(controller.TransferTimeRecords());

            // False outranks null, and null outranks true: {true, null, false, true} gives false,
            // while {true, null, true, true} gives null.
            bool? result = true;

            foreach (bool? r in results)
                if (r == null) result = null;

            foreach (bool? r in results)
                if (r == false) result = false;

            return new WebResultArgs(result, controller.Errors, controller.Warnings);
        }
    }

    public class WebResultArgs
    {
        public bool? Result { get; internal set; }

        public System.Collections.Generic.List<string> Errors { get; internal set; }

        public System.Collections.Generic.List<string> Warnings { get; internal set; }

        /// <summary>
        /// Stores the combined outcome and keeps the error and warning lists as the references
        /// passed in.
        /// </summary>
        public WebResultArgs(bool? result, System.Collections.Generic.List<string> errors, System.Collections.Generic.List<string> warnings)
        {
            Result = result;
            Errors = errors;
            Warnings = warnings;
        }
    }
}
