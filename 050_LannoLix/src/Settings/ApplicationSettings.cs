namespace LannoLix.Settings
{
    /// <summary>
    /// The viewer's settings as stored in ViewerSettings.xml. Without a file the values match the
    /// image server's own defaults.
    /// </summary>
    public class ApplicationSettings
    {
        /// <summary>
        /// Bytes; bounds every WCF quota and buffer (10 MiB).
        /// </summary>
        public int WcfBufferSize { get; set; }

        /// <summary>
        /// Hours of reliable-session inactivity.
        /// </summary>
        public int WcfSessionTimeout { get; set; }

        public ApplicationSettings()
        {
            WcfBufferSize = 10485760;
            WcfSessionTimeout = 2;
        }
    }
}
