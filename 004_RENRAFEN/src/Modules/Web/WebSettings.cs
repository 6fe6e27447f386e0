/*
 * Keeps the web sync settings as one serialized SettingContainer under the central setting key
 * WebSettings. The constructor reads and parses that string, and the four properties read and
 * write keys in the container. Changes reach the store only through Save, except for Reset, which
 * writes to the store directly.
 */
using RENRAFEN.Modules.Settings.Central;
using RALDAVEL.Library.Modules.Web;

namespace RENRAFEN.Modules.Web
{
    public class WebSettings
    {
        public const string DefaultServiceUri = "https://service.example/timeweb/web";

        public const string SettingIndex = "WebSettings";
        CentralSettings CentralSettings;
        public SettingContainer container;

        public void Reset()
        {
            // Writes null to the stored entry immediately, without calling Save, and replaces the
            // in-memory container with an empty one.
            CentralSettings[SettingIndex] = null;
            container = new SettingContainer();
        }

        public WebSettings()
        {
            CentralSettings = new CentralSettings();

            string settings = CentralSettings[SettingIndex];

            // A blank stored string gives an empty container and is never parsed.
            if (string.IsNullOrWhiteSpace(settings))
            {
                container = new SettingContainer();
            }
            else
            {
                container = SettingContainer.FromString(settings);
            }

            // The default URL is placed only in the container and is stored only when Save runs.
            if (string.IsNullOrWhiteSpace(ServiceUrl))
                ServiceUrl = DefaultServiceUri;
        }

        /// <summary>
        /// Returns false if serializing or storing throws, instead of letting the exception escape.
        /// </summary>
        public bool Save()
        {
            try
            {
                CentralSettings[SettingIndex] = container.ToString();
            }
            catch
            {
                return false;
            }

            return true;
        }

        public string ServiceUrl
        {
            get
            {
                return container["ServiceUrl"];
            }
            set
            {
                container["ServiceUrl"] = value;
            }
        }

        public string Base
        {
            get
            {
                return container["Base"];
            }
            set
            {
                container["Base"] = value;
            }
        }

        public string FirstUser
        {
            get
            {
                return container["FirstUser"];
            }
            set
            {
                container["FirstUser"] = value;
            }
        }

        public string Password
        {
            get
            {
                return container["Password"];
            }
            set
            {
                container["Password"] = value;
            }
        }
    }
}
