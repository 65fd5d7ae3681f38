/*
 * Loads the viewer's settings lazily into one shared instance. The first read of Instance runs the
 * private constructor. It starts from the ApplicationSettings defaults and swaps in the
 * deserialized file only if the file exists and reads without error; otherwise it logs the
 * exception and keeps the defaults.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using LannoLix.Constants;
using LannoLix.Services;

namespace LannoLix.Settings
{
    /// <summary>
    /// Reads the viewer's settings once, on first use, from
    /// %ProgramData%\Pridanex GmbH\HRControl\ViewerSettings.xml.
    /// </summary>
    public class SettingsManager
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode is thread-safe, so concurrent first callers share one
        /// instance and the file is read at most once per process.
        /// </summary>
        private static readonly Lazy<SettingsManager> MySingleton = new Lazy<SettingsManager>(() => new SettingsManager());

        public static SettingsManager Instance
        {
            get
            {
                return MySingleton.Value;
            }
        }

        public ApplicationSettings ApplicationSettings { get; private set; }

        private SettingsManager()
        {
            ApplicationSettings = new ApplicationSettings();

            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                    AppConstants.ApplicationDirectory, AppConstants.FileName);
            // A missing or unreadable file keeps the defaults.
            if (!File.Exists(file))
                return;

            try
            {
                using (var stream = File.OpenRead(file))
                {
                    // The property is replaced only after Deserialize returns. XmlSerializer
                    // builds the object through its parameterless constructor, so elements absent
                    // from the XML keep the default values.
                    ApplicationSettings = (ApplicationSettings)new XmlSerializer(typeof(ApplicationSettings)).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, MethodBase.GetCurrentMethod().Name, e);
            }
        }
    }
}
