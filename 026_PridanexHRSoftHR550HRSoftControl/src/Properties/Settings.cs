/*
 * Each property reads its value through the ApplicationSettingsBase indexer under the property's
 * own name, and the attribute default applies when the configuration file gives no value.
 */
namespace Pridanex.HRSoft.HR550.HRSoftControl.Properties
{
    /// <summary>
    /// Application settings of this assembly (applicationSettings section of the program's configuration): the
    /// addresses of the system board (TCP) and of the motion controller (UDP), and the local UDP port the motion
    /// controller answers to.
    /// </summary>
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a wrapper whose indexer access is synchronised between threads, and
        /// Default always returns this one instance.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Application-scoped settings have no setter, so an address changes only through an edit
        /// of the configuration file.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("169.254.10.50")]
        public string SystemBoardAddress
        {
            get { return ((string)(this["SystemBoardAddress"])); }
        }

        /// <summary>
        /// The cast to int works because the settings system converts the stored text to the
        /// property's type before returning it.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4660")]
        public int SystemBoardPort
        {
            get { return ((int)(this["SystemBoardPort"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("169.254.10.10")]
        public string MotionControlAddress
        {
            get { return ((string)(this["MotionControlAddress"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4711")]
        public int MotionControlPort
        {
            get { return ((int)(this["MotionControlPort"])); }
        }

        /// <summary>
        /// The default is 4711, the same as MotionControlPort, so the program sends to and listens
        /// on one port number unless the configuration sets them apart.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4711")]
        public int MotionControlLocalPort
        {
            get { return ((int)(this["MotionControlLocalPort"])); }
        }
    }
}
