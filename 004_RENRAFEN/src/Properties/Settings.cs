namespace RENRAFEN.Properties
{
    /// <summary>
    /// The program's settings (Visual Studio shape). The connection string is user-scoped, so the program can set and
    /// save it (user.config); its default comes from TelriNo_Business.exe.config.
    /// </summary>
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string tr4lConnectionString
        {
            get { return ((string)(this["tr4lConnectionString"])); }
            set { this["tr4lConnectionString"] = value; }
        }
    }
}
