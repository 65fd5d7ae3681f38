/*
 * SettingsManager is a process-wide singleton that decides which directory configuration files are
 * read from. On creation it takes the directory of the executable's configuration file, or of the
 * entry assembly, as the default, and registers each of its subdirectories as a named settings
 * set. Load can replace that map from settingsSet elements and pick the current set from a
 * defaultSettingsSet element. Setting CurrentSettingsName switches the current directory and
 * raises an event, and GetCfgDocument resolves relative file names against that directory.
 */
using DorviTro.Core.Parameters;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Configuration;
using DorviTro.Core.ExtensionMethods;

namespace DorviTro.Core.Utils
{
    public class Settings : IConfigurable, IStorable
    {
        #region Implementation Of IConfigurable

        public void Load(XmlNode node)
        {
        }

        #endregion


        #region Implementation Of IStorable

        public void Load(CfgNode node)
        {
        }

        public void Save(CfgNode node)
        {
        }

        #endregion
    }

    public class SettingsCollection : Dictionary<string, ParameterCollection>
    {
    }

    public class SettingsManager : IConfigurable
    {
        #region Constants

        private const string settingsTagName = "settingsSet";
        private const string settingsNameAttr = "name";
        private const string settingsDirAttr = "path";
        private const string defaultSettingsTagName = "defaultSettingsSet";

        #endregion

        #region Constructors

        private SettingsManager()
        {
            // ConfigurationUserLevel.None opens the application's own configuration, whose file
            // sits next to the executable.
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            if (config != null)
            {
                defaultSettingsDirectory = Path.GetDirectoryName(config.FilePath);
            }
            else
            {
                defaultSettingsDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            }

            // Each subdirectory becomes a set named after its folder, e.g. a folder Night gives
            // the set Night.
            foreach (string dir in Directory.GetDirectories(defaultSettingsDirectory))
            {
                settingsDirectories[Path.GetFileName(dir)] = Path.GetFullPath(dir);
            }

            // The manager starts on the default directory with an empty name, since
            // currentSettingsName begins empty.
            currentSettingsDirectory = defaultSettingsDirectory;
        }

        #endregion


        #region Implementation Of IConfigurable
        
        public void Load(XmlNode node)
        {
            XmlNodeList nodeList = node.ChildNodes;
            bool directoryMapsExist = false;
            foreach(XmlNode currentNode in nodeList)
            {
                XmlElement childNode = currentNode as XmlElement;
                if (childNode != null)
                {
                    if (childNode.Name.Equals(settingsTagName))
                    {
                        XmlAttribute nameAttr = childNode.Attributes[settingsNameAttr];
                        XmlAttribute dirAttr = childNode.Attributes[settingsDirAttr];

                        if (nameAttr != null && dirAttr != null)
                        {
                            string directoryPath = dirAttr.Value;
                            if (!string.IsNullOrEmpty(directoryPath))
                            {
                                // The map found on disk is dropped only when the first usable
                                // settingsSet element appears; without any, the discovered
                                // subdirectories stay.
                                if (!directoryMapsExist)
                                {
                                    settingsDirectories.Clear();
                                    directoryMapsExist = true;
                                }
                                // Relative paths are taken from the default directory, not the
                                // current one, and are not checked to exist here.
                                if (!Path.IsPathRooted(directoryPath))
                                {
                                    directoryPath = Path.Combine(defaultSettingsDirectory, directoryPath);
                                }
                                settingsDirectories[nameAttr.Value] = directoryPath;
                            }
                        }
                    }
                }
            }

            // The XPath matches a defaultSettingsSet child that has a name attribute, so an
            // element without one is ignored and only an empty name resets the current set to the
            // default.
            XmlElement defaultSettingsNode = node.SelectSingleNode("{0}[@{1}]".FormatInvariant(defaultSettingsTagName, settingsNameAttr)) as XmlElement;
            if (defaultSettingsNode != null)
            {
                XmlAttribute currentNameAttr = defaultSettingsNode.Attributes[settingsNameAttr];
                if (currentNameAttr != null && !string.IsNullOrEmpty(currentNameAttr.Value))
                {
                    CurrentSettingsName = currentNameAttr.Value;
                    return;
                }
                CurrentSettingsName = string.Empty;
            }
        }

        #endregion

        public static SettingsManager Instance
        {
            get { return instance; }
        }
        
        public IEnumerable<string> SettingsNames
        {
            get { return settingsDirectories.Keys; }
        }

        #region Handling Of Events

        public event EventHandler CurrentSettingsNameChanged;

        private void OnCurrentSettingsNameChanged()
        {
            // An empty name is logged as default.
            Core.Diagnostics.Trace.WriteInfo("SettingsSet is changed to {0}".FormatInvariant(!string.IsNullOrEmpty(currentSettingsName) ? currentSettingsName : "default"));
            if (CurrentSettingsNameChanged != null)
            {
                CurrentSettingsNameChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// Returns or sets current settings.
        /// </summary>
        public string CurrentSettingsName
        {
            get { return currentSettingsName; }
            set
            {
                // value must not be null, since Equals is called on it; assigning the current name
                // again does nothing and raises no event.
                if (!value.Equals(currentSettingsName))
                {
                    currentSettingsName = value;
                    // An unknown name, or a set whose directory is missing, falls back to the
                    // default directory but keeps the name, so CurrentSettingsName may not match
                    // the directory in use.
                    if (string.IsNullOrEmpty(currentSettingsName) || !settingsDirectories.ContainsKey(currentSettingsName))
                    {
                        currentSettingsDirectory = defaultSettingsDirectory;
                    }
                    else
                    {
                        currentSettingsDirectory = settingsDirectories[CurrentSettingsName];
                        if (!Directory.Exists(currentSettingsDirectory))
                        {
                            currentSettingsDirectory = defaultSettingsDirectory;
                        }
                    }
                    OnCurrentSettingsNameChanged();
                }
            }
        }

        /// <summary>
        /// Returns path of dir of current settings.
        /// </summary>
        public string CurrentSettingsDirectory
        {
            get { return currentSettingsDirectory; }
        }

        /// <summary>
        /// Opens specified cfg-document for current settings.
        /// If current settings does not exist it opens default cfg-document.
        /// </summary>
        /// <param name="name">Name of cfg-document.</param>
        public CfgDocument GetCfgDocument(string name)
        {
            // Rooted names are used as given; others resolve under the current set's directory, so
            // view.cfg with the discovered set Night becomes Night/view.cfg under the default
            // directory.
            string filePath = Path.IsPathRooted(name) ? name : Path.Combine(CurrentSettingsDirectory, name);
            return new CfgDocument(filePath);
        }

        public CfgDocument GetCfgDocument(IStorable item, string name)
        {
            string filePath = Path.IsPathRooted(name) ? name : Path.Combine(CurrentSettingsDirectory, name);
            return new CfgDocument(item, filePath);
        }

        /// <summary>
        /// Created by the static initializer on first use of the type, so the constructor's
        /// directory scan runs once and an exception there surfaces as a
        /// TypeInitializationException.
        /// </summary>
        private static SettingsManager instance = new SettingsManager();
        private string currentSettingsDirectory;
        private readonly string defaultSettingsDirectory;
        /// <summary>
        /// Maps set names to directory paths; keys compare case-sensitively with the default
        /// comparer.
        /// </summary>
        private Dictionary<string, string> settingsDirectories = new Dictionary<string, string>();
        private string currentSettingsName = string.Empty;
    }
}
