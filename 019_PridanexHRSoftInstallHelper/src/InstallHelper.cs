/*
 * Installer class that the installation framework finds and runs, which, on commit, records a
 * release note, rewrites selected values in an existing XML settings file, deletes an old log
 * configuration file and then opens folder permissions for ordinary users. The constructor wires
 * the install events to private handlers, and only the Committing handler does real work; it runs
 * inside base.Commit, so the settings and file steps finish before GrantFullAccess is called.
 * Settings are read and written through XmlSerializer round trips of the Settings type, and each
 * step catches its own errors and reports them in a message box instead of failing the
 * installation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Pridanex.HRSoft.Framework.Common.Common.Others.Settings;

namespace Pridanex.HRSoft.InstallHelper
{
    /// <summary>
    /// The RunInstaller attribute lets installer tools and setup custom actions find and
    /// instantiate this class; the event subscriptions in the constructor are what link the install
    /// phases to the static handlers below.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class InstallHelper : Installer
    {
        /// <summary>
        /// Container created by InitializeComponent and released in Dispose; no components are
        /// added to it in this class.
        /// </summary>
        private System.ComponentModel.IContainer components;
        public InstallHelper()
        {
            InitializeComponent();

            // Only the Committing handler has a body; the BeforeInstall, AfterInstall and
            // BeforeUninstall handlers are empty, so those phases do nothing beyond the base
            // Installer behaviour.
            BeforeInstall += InstallerBeforeInstall;
            AfterInstall += InstallerAfterInstall;
            Committing += InstallerCommitting;
            BeforeUninstall += InstallerUninstall;
        }

        /// <summary>
        /// Win32 INI file reader; it copies at most size-1 characters into retVal and returns
        /// Default when the key is not found.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
        static extern int GetPrivateProfileString(string section, string key, string Default, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        static extern long WritePrivateProfileString(string section, string key, string value, string filePath);


        /// <summary>
        /// Assembly simple name, used as the default INI section whenever a caller passes no
        /// section.
        /// </summary>
        static readonly string Exe = Assembly.GetExecutingAssembly().GetName().Name;
        static readonly string Path = string.Empty;
        /// <summary>
        /// Writes value under key in the given section, or the section named after the assembly;
        /// the Win32 call deletes the key when value is null and the whole section when key is
        /// null, which DeleteKey and DeleteSection rely on.
        /// </summary>
        static void Write(string key, string value, string section = null)
        {
            WritePrivateProfileString(section ?? Exe, key, value, Path);
        }
        /// <summary>
        /// Reads into a 255-character buffer, so longer values come back cut short; a missing key
        /// yields the empty default string.
        /// </summary>
        static string Read(string key, string section = null)
        {
            var retVal = new StringBuilder(255);
            GetPrivateProfileString(section ?? Exe, key, string.Empty, retVal, 255, Path);
            return retVal.ToString();
        }
        /// <summary>
        /// Passing a null value to Write removes the key rather than storing an empty string.
        /// </summary>
        public static void DeleteKey(string key, string section = null)
        {
            Write(key, null, section ?? Exe);
        }
        /// <summary>
        /// Passing a null key to Write removes every key in the section together with the section
        /// itself.
        /// </summary>
        public static void DeleteSection(string section = null)
        {
            Write(null, null, section ?? Exe);
        }
        /// <summary>
        /// Because the read default is empty, a key that exists but holds an empty value is
        /// reported as absent.
        /// </summary>
        public static bool KeyExists(string key, string section = null)
        {
            return Read(key, section).Length > 0;
        }
        /// <summary>
        /// InstallHelpers custom Commit method
        /// - calls GrantFullAccess() method
        /// </summary>
        /// <param name="savedState"></param>
        [System.Security.Permissions.SecurityPermissionAttribute(
             System.Security.Permissions.SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            // base.Commit raises the Committing event, so InstallerCommitting (release info,
            // settings adaptation, file removal) has already run when GrantFullAccess starts.
            base.Commit(savedState);
            // Permissions are granted last, after the folder contents have been written, so the
            // release note and settings file created above sit in a tree that ordinary users can
            // then modify.
            GrantFullAccess();
        }
        /// <summary>
        /// InstallHelpers custom Install method
        /// - calls base.Install-Method
        /// </summary>
        /// <param name="stateSaver"></param>
        [System.Security.Permissions.SecurityPermissionAttribute(
             System.Security.Permissions.SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }
        /// <summary>
        /// InstallHelpers Rollback method
        /// - calls base.Rollback-Method
        /// </summary>
        /// <param name="savedState"></param>
        [System.Security.Permissions.SecurityPermissionAttribute(
         System.Security.Permissions.SecurityAction.Demand)]
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
        }
        /// <summary>
        /// InstallHelpers Uninstall Method
        /// - calls base.Uninstall-Method
        /// </summary>
        /// <param name="savedState"></param>
        [System.Security.Permissions.SecurityPermissionAttribute(
         System.Security.Permissions.SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
        }

        /// <summary>
        /// Deletes the log configuration XML from the LogReport folder under CommonApplicationData,
        /// doing nothing when the folder or file is absent.
        /// </summary>
        private static void RemoveUnusedFiles()
        {
            DirectoryInfo hrsDirCommonAppData = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            string pridanexDir = hrsDirCommonAppData.FullName + "/Pridanex GmbH/LogReport/";
            DirectoryInfo destinationFolder = new DirectoryInfo(pridanexDir);
            // Returning early when the folder is missing means a first-time installation skips
            // this step without raising an error.
            if (!destinationFolder.Exists)
            {
                return;
            }
            // A failed delete, such as a locked file or denied access, is shown in a message box
            // and does not stop the commit.
            string fileName = destinationFolder.FullName + "/LogConfigs.xml";
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.ToString()); }
        }

        /// <summary>
        /// Loads the existing settings file, forces a fixed set of motion, force sensor, white
        /// balance and exposure values, clears the Tele and WideAngle entries under
        /// VisionBox.Common, and saves the result back to the same path.
        /// </summary>
        private static void AdaptExistingSettingParameter()
        {
            DirectoryInfo hrsDirCommonAppData = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            string pridanexDir = hrsDirCommonAppData.FullName + "/Pridanex GmbH/HRSoft 2/";
            DirectoryInfo destinationFolder = new DirectoryInfo(pridanexDir);
            if (!destinationFolder.Exists)
            {
                return;
            }
            // Only an existing settings file is adapted; a fresh installation without one is left
            // untouched.
            string fileName = destinationFolder.FullName + "/PridanexSetting.xml";
            try
            {
                if (File.Exists(fileName))
                {
                    // GetSettings throws on unreadable or malformed XML; that exception lands in
                    // the catch below, so the file is not saved in that case.
                    Settings settings = GetSettings(fileName);
                    // Every block is guarded with null-conditional checks, so a settings file that
                    // lacks a section simply skips that adjustment while the others still apply.
                    if (settings?.MotionControl?.Common?.Parameters != null)
                    {
                        if (settings.MotionControl.Common.Parameters.HeatingHeadMotorPolepairs != 200)
                        {
                            settings.MotionControl.Common.Parameters.HeatingHeadMotorPolepairs = 200;
                        }
                    }

                    // Setting Tele and WideAngle to null removes those elements from the saved
                    // XML, given the usual XmlSerializer handling of null references.
                    if (settings?.ImageProcessing?.VisionBox?.Common != null)
                    {
                        if (settings.ImageProcessing.VisionBox.Common.Tele != null)
                        {
                            settings.ImageProcessing.VisionBox.Common.Tele = null;
                        }

                        if (settings.ImageProcessing.VisionBox.Common.WideAngle != null)
                        {
                            settings.ImageProcessing.VisionBox.Common.WideAngle = null;
                        }
                    }

                    // Integer values are compared for exact equality and overwritten only when
                    // they differ, so a file that already matches is written back with the same
                    // values.
                    if (settings?.SystemBoard?.Common?.ForceSensor != null)
                    {
                        if (settings.SystemBoard.Common.ForceSensor.Hard != 2000)
                        {
                            settings.SystemBoard.Common.ForceSensor.Hard = 2000;
                        }
                    }

                    // The Comparator and LiveMode white balance blocks apply the same pair of
                    // values, Green 120 and Red 250, to two separate settings paths.
                    if (settings?.ImageProcessing?.VisionBox?.Comparator?.Common?.WhiteBalance != null)
                    {
                        if (settings.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Green != 120)
                        {
                            settings.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Green = 120;
                        }

                        if (settings.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Red != 250)
                        {
                            settings.ImageProcessing.VisionBox.Comparator.Common.WhiteBalance.Red = 250;
                        }
                    }

                    if (settings?.ImageProcessing?.VisionBox?.LiveMode?.Common?.WhiteBalance != null)
                    {
                        if (settings.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Green != 120)
                        {
                            settings.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Green = 120;
                        }

                        if (settings.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Red != 250)
                        {
                            settings.ImageProcessing.VisionBox.LiveMode.Common.WhiteBalance.Red = 250;
                        }
                    }

                    if (settings?.ImageProcessing?.VisionBox?.Comparator?.Tele != null)
                    {
                        // Floating-point exposures are compared with a tolerance of 0.005; for
                        // example, a stored 0.043 differs from 0.04 by 0.003 and is kept, while
                        // 0.05 differs by 0.01 and is reset to 0.04.
                        if (Math.Abs(settings.ImageProcessing.VisionBox.Comparator.Tele.Exposure - 0.04) > 0.005)
                        {
                            settings.ImageProcessing.VisionBox.Comparator.Tele.Exposure = 0.04;
                        }
                    }

                    if (settings?.ImageProcessing?.VisionBox?.Comparator?.WideAngle != null)
                    {
                        if (Math.Abs(settings.ImageProcessing.VisionBox.Comparator.WideAngle.Exposure - 0.02) > 0.005)
                        {
                            settings.ImageProcessing.VisionBox.Comparator.WideAngle.Exposure = 0.02;
                        }
                    }

                    if (settings?.ImageProcessing?.VisionBox?.LiveMode?.Tele != null)
                    {
                        if (Math.Abs(settings.ImageProcessing.VisionBox.LiveMode.Tele.Exposure - 0.04) > 0.005)
                        {
                            settings.ImageProcessing.VisionBox.LiveMode.Tele.Exposure = 0.04;
                        }
                    }

                    if (settings?.ImageProcessing?.VisionBox?.LiveMode?.WideAngle != null)
                    {
                        if (Math.Abs(settings.ImageProcessing.VisionBox.LiveMode.WideAngle.Exposure - 0.02) > 0.005)
                        {
                            settings.ImageProcessing.VisionBox.LiveMode.WideAngle.Exposure = 0.02;
                        }
                    }

                    // SaveSetting is called even when nothing changed, so the file is always
                    // rewritten in the serializer's format whenever it could be read.
                    SaveSetting(fileName, settings);
                }
            }
            catch (Exception) { MessageBox.Show("Adapting existing setting parameter failed"); }
        }

        /// <summary>
        /// Writes a one-line text file recording the release and today's date into the application
        /// data folder, but only when that folder already exists.
        /// </summary>
        private static void CreateReleaseInfo()
        {
            string pridanexDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PRIDANEX GmbH\\HRSoft 2";
            string fileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PRIDANEX GmbH\\HRSoft 2\\ReleaseInfo";

            if (string.IsNullOrEmpty(pridanexDir))
            {
                return;
            }
            if (!Directory.Exists(pridanexDir))
            {
                return;
            }
            try
            {
                // File.Create replaces any earlier release file, so only the most recent
                // installation is recorded.
                using (FileStream fs = File.Create(fileName))
                {
                    // GetBytes returns only the encoded text; the byte order mark setting of the
                    // encoding is not written by this call.
                    byte[] releaseString = (new UTF8Encoding(true)).GetBytes("Release 1.1.8.3 was installed: " + DateTime.Today);
                    fs.Write(releaseString, 0, releaseString.Length);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("CreateReleaseInfo failed");
            }
        }

        /// <summary>
        /// Loads the file into an XmlDocument and deserializes its outer XML as Settings; a root
        /// element that does not match the Settings type makes Deserialize throw.
        /// </summary>
        private static Settings GetSettings(string filePath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);
            Settings setting;
            using (var stringReader = new StringReader(doc.OuterXml))
            {
                // FromTypes returns one serializer per requested type, so index 0 is the
                // serializer for Settings.
                var serializer = XmlSerializer.FromTypes(new[] { typeof(Settings) })[0];
                using (XmlReader reader = new XmlTextReader(stringReader))
                {
                    setting = (Settings)serializer.Deserialize(reader);
                    reader.Close();
                }
                stringReader.Close();
            }

            return setting;
        }

        /// <summary>
        /// Adds an allow rule giving the identity full control over the folder, inherited by its
        /// files and subfolders; a null, empty or missing path is ignored.
        /// </summary>
        private static void GrantFullAccessToFolder(string sFolder, SecurityIdentifier securityIdentifier)
        {
            if (string.IsNullOrEmpty(sFolder))
            {
                return;
            }
            if (!Directory.Exists(sFolder))
            {
                return;
            }
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(sFolder);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();
                // ObjectInherit with ContainerInherit and PropagationFlags.None makes the rule
                // apply to the folder itself, its files and all nested folders.
                FileSystemAccessRule accessRule = new FileSystemAccessRule(
                    securityIdentifier,
                    FileSystemRights.FullControl,
                    InheritanceFlags.ObjectInherit |
                    InheritanceFlags.ContainerInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow);
                // SetAccessRule replaces existing allow rules for this identity instead of adding
                // a second entry, so repeated installs do not pile up duplicate rules.
                dSecurity.SetAccessRule(accessRule);
                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception ex) { MessageBox.Show(ex.ToString()); }
        }

        /// <summary>
        /// AfterInstall, BeforeInstall and BeforeUninstall handlers are subscribed but empty.
        /// </summary>
        private static void InstallerAfterInstall(object sender, InstallEventArgs e)
        {
        }
        private static void InstallerBeforeInstall(object sender, InstallEventArgs e)
        {
        }

        /// <summary>
        /// Serializes settings into memory, reloads the bytes as an XmlDocument and saves that
        /// document to filePath; a null settings object writes nothing.
        /// </summary>
        private static void SaveSetting(string filePath, Settings settings)
        {
            try
            {
                if (settings == null)
                {
                    return;
                }

                XmlDocument doc = new XmlDocument();
                XmlSerializer serializer = XmlSerializer.FromTypes(new[] { typeof(Settings) })[0];

                // Only ConfigurationException is swallowed here; serialization or file errors
                // propagate to the caller, where AdaptExistingSettingParameter reports them.
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    serializer.Serialize(memoryStream, settings);
                    // The stream must be rewound after Serialize, otherwise doc.Load would start
                    // reading at the end and find no XML.
                    memoryStream.Position = 0;
                    doc.Load(memoryStream);
                    doc.Save(filePath);
                    memoryStream.Flush();
                    memoryStream.Close();
                }
            }
            catch (System.Configuration.ConfigurationException)
            {
            }
        }
        /// <summary>
        /// Gives the built-in Users and Power Users groups full control over the vendor folder
        /// under CommonApplicationData and over C:\temp, creating C:\temp first if it is missing.
        /// </summary>
        private static void GrantFullAccess()
        {
            try
            {
                string pridanexDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PRIDANEX GmbH";
                // Well-known SIDs are used rather than group names, so the grant does not depend
                // on the language of the Windows installation.
                SecurityIdentifier userIdentifier = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                SecurityIdentifier powerUserIdentifier = new SecurityIdentifier(WellKnownSidType.BuiltinPowerUsersSid, null);
                GrantFullAccessToFolder(pridanexDir, userIdentifier);
                GrantFullAccessToFolder(pridanexDir, powerUserIdentifier);
                // C:\temp is created before the grant because GrantFullAccessToFolder silently
                // skips folders that do not exist.
                DirectoryInfo dInfoTemp = new DirectoryInfo(@"C:\temp");
                if (!dInfoTemp.Exists)
                {
                    System.IO.Directory.CreateDirectory(@"C:\temp");
                }
                GrantFullAccessToFolder(@"C:\temp", userIdentifier);
                GrantFullAccessToFolder(@"C:\temp", powerUserIdentifier);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        /// <summary>
        /// The order matters only in that all three steps run before GrantFullAccess; each one
        /// handles its own errors, so a failure in one does not stop the others.
        /// </summary>
        private static void InstallerCommitting(object sender, InstallEventArgs e)
        {
            CreateReleaseInfo();
            AdaptExistingSettingParameter();
            RemoveUnusedFiles();
        }

        private static void InstallerUninstall(object sender, InstallEventArgs e)
        {
        }

        #region Component Designer generated code
        /// <summary>
        /// Releases the designer container when disposing explicitly, then lets the base Installer
        /// dispose its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
