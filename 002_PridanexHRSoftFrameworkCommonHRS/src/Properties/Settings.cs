namespace Pridanex.HRSoft.Framework.Common.HRSoftControl.Properties
{
    /// <summary>
    /// Application settings of this assembly (applicationSettings section of the program's configuration): the FTP
    /// update servers PridanexFtpService tries, external first.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ftp://203.0.113.10/")]
        public string FtpServerExternalAddress
        {
            get { return ((string)(this["FtpServerExternalAddress"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ftp://192.168.69.56/")]
        public string FtpServerInternalAddress
        {
            get { return ((string)(this["FtpServerInternalAddress"])); }
        }
    }
}
