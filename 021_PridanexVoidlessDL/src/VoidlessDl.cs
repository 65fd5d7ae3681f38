using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Pridanex.Base;
using Pridanex.Utils;
using EvdeNo.Common.FromBase;
using System.Security.Principal;
using System.Security.AccessControl;

namespace Pridanex.Voidless.DL
{
    public class VoidlessDl : IVoidlessDl
    {
        internal string _commonAppPath;

        public VoidlessDl()
        {
            _commonAppPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            StartCommandsFileName = _commonAppPath + @"\PRIDANEX GmbH\Voidless\Commands\StartVoidless";
            InitCommandsFileName = _commonAppPath + @"\PRIDANEX GmbH\Voidless\Commands\InitVoidless";
            RecipeCommandsFileName = _commonAppPath + @"\PRIDANEX GmbH\Voidless\Recipes\";
            CrossTableCommandsFileName = _commonAppPath + @"\PRIDANEX GmbH\Voidless\CrossLinkTable\";
        }

        public string CrossTableCommandsFileName { get; set; }

        public PridanexXmlParameter PridanexXmlCrossTableParameter { get; set; }

        public PridanexXmlParameter PridanexXmlInitParameter { get; set; }

        public PridanexXmlParameter PridanexXmlRecipeParameter { get; set; }

        public PridanexXmlParameter PridanexXmlStartParameter { get; set; }

        public string InitCommandsFileName { get; set; }

        public string RecipeCommandsFileName { get; set; }

        public string StartCommandsFileName { get; set; }

        //get all cross table commands
        public virtual Dictionary<string, string> XmlCrossTableCommands
        {
            get
            {
                string[] sectionNames = PridanexXmlCrossTableParameter.GetSectionNames();
                var allSectionsAndNames = new Dictionary<string, string>();
                if (sectionNames != null)
                    foreach (string t in sectionNames)
                        allSectionsAndNames.Add(t, t);
                return allSectionsAndNames;
            }
        }

        //get all init commands
        public virtual Dictionary<string, string> XmlInitCommands
        {
            get
            {
                string[] sectionNames = PridanexXmlInitParameter.GetSectionNames();
                var allSectionsAndNames = new Dictionary<string, string>();
                if (sectionNames != null)
                    foreach (string t in sectionNames)
                        allSectionsAndNames.Add(t, t);
                return allSectionsAndNames;
            }
        }

        //get all recipe commands
        public virtual Dictionary<string, string> XmlRecipeCommands
        {
            get
            {
                string[] sectionNames = PridanexXmlRecipeParameter.GetSectionNames();
                var allSectionsAndNames = new Dictionary<string, string>();
                if (sectionNames != null)
                    foreach (string t in sectionNames)
                        allSectionsAndNames.Add(t, t);
                return allSectionsAndNames;
            }
        }

        //get all start commands
        public virtual Dictionary<string, string> XmlStartCommands
        {
            get
            {
                string[] sectionNames = PridanexXmlStartParameter.GetSectionNames();
                var allSectionsAndNames = new Dictionary<string, string>();
                if (sectionNames != null)
                    foreach (string t in sectionNames)
                        allSectionsAndNames.Add(t, t);
                return allSectionsAndNames;
            }
        }

        public List<string> GetAllRecipes()
        {
            var fileList = new List<string>();
            try
            {
                XMLUtils._sFilePath = RecipeCommandsFileName;
                var dir = new DirectoryInfo(XMLUtils._sFilePath);
                FileInfo[] files = dir.GetFiles();
                fileList.AddRange(files.Select(file => file.Name));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
            return fileList;
        }

        public bool DeleteRecipeData(ref Commands recipeData)
        {
            string recipeDirName = RecipeCommandsFileName + @"\" + recipeData._name;
            string sInitialPath = _commonAppPath + @"\PRIDANEX GmbH\Voidless\Recipes";
            var everyone = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            var administrators = new SecurityIdentifier(WellKnownSidType.BuiltinPowerUsersSid, null);

            GrantFullAccessToFolder(sInitialPath, everyone);
            GrantFullAccessToFolder(sInitialPath, administrators);

            if (File.Exists(recipeDirName))
            {
                File.Delete(recipeDirName);
                if (!File.Exists(recipeDirName))
                    return true;
            }
            return false;
        }

        // Load Cross Link Table from XML-File
        public bool LoadCrossLinkTableCommands(ref CrossLinks fileData, string crossLinkTableName)
        {
            bool returnValue = false;

            if (!File.Exists(CrossTableCommandsFileName + crossLinkTableName))
            {
                XMLUtils._sFilePath = CrossTableCommandsFileName;
                XMLUtils.CreateXml(crossLinkTableName);
            }

            PridanexXmlCrossTableParameter = new PridanexXmlParameter(CrossTableCommandsFileName + crossLinkTableName) {RootName = crossLinkTableName};

            CrossLinks crossLinkTableCommands = fileData;
            if (crossLinkTableCommands != null)
            {
                returnValue = true;
                crossLinkTableCommands._listOfCrossLinks.Clear();

                string[] pathParts = PridanexXmlCrossTableParameter.Name.Split('\\');
                crossLinkTableCommands._name = pathParts[pathParts.Length - 1];

                foreach (KeyValuePair<string, string> section in XmlCrossTableCommands)
                {
                    try
                    {
                        var scl = new SingleCrossLink
                            {
                                _name = section.Key,
                                _guid = PridanexXmlCrossTableParameter.GetValue(section.Key, "Guid") as string,
                                _profileName =
                                    PridanexXmlCrossTableParameter.GetValue(section.Key, "ProfileName") as string,
                                _profileBoard =
                                    PridanexXmlCrossTableParameter.GetValue(section.Key, "ProfileBoard") as string,
                                _profileComponent =
                                    PridanexXmlCrossTableParameter.GetValue(section.Key, "ProfileComponent") as string,
                            };

                        crossLinkTableCommands._listOfCrossLinks.Add(scl);
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.ToString());
                    }
                }
            }
            return returnValue;
        }

        // Load INIT Commands from XML-File (INIT-Commands)
        public bool LoadInitCommands(ref Commands fileData)
        {
            bool returnValue = false;
            PridanexXmlInitParameter = new PridanexXmlParameter(InitCommandsFileName);

            Commands initCommands = fileData;
            if (initCommands != null)
            {
                initCommands._listOfCommands.Clear();

                string[] pathParts = PridanexXmlInitParameter.Name.Split('\\');
                initCommands._name = pathParts[pathParts.Length - 1];

                Dictionary<string, string> allSectionsAndNames = XmlInitCommands;

                if (allSectionsAndNames != null)
                    foreach (KeyValuePair<string, string> section in allSectionsAndNames)
                    {
                        try
                        {
                            var sp = new SingleParameter
                            {
                                _name = section.Key,
                                _command = PridanexXmlInitParameter.GetValue(section.Key, "Command") as string,
                                _explanation = PridanexXmlInitParameter.GetValue(section.Key, "Explanation") as string,
                                _example = PridanexXmlInitParameter.GetValue(section.Key, "Example") as string,
                                _value = PridanexXmlInitParameter.GetValue(section.Key, "Value") as string,
                                _defaultvalue = PridanexXmlInitParameter.GetValue(section.Key, "DefaultValue") as string,
                                _unit = PridanexXmlInitParameter.GetValue(section.Key, "Unit") as string,
                                _options = PridanexXmlInitParameter.GetValue(section.Key, "Options") as string,
                                _lowerLimits = PridanexXmlInitParameter.GetValue(section.Key, "LowerLimits") as string,
                                _upperLimits = PridanexXmlInitParameter.GetValue(section.Key, "UpperLimits") as string,
                            };

                            initCommands._listOfCommands.Add(sp);
                            returnValue = true;
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.ToString());
                        }
                    }
            }
            return returnValue;
        }

        // Load recipe Commands from XML-File (PridanexCommands)
        public bool LoadRecipeCommands(ref Commands fileData, string recipeName)
        {
            bool returnValue = false;
            string path = RecipeCommandsFileName + recipeName;

            PridanexXmlRecipeParameter = new PridanexXmlParameter(path);

            Commands pridanexCommands = fileData;
            if (pridanexCommands != null)
            {
                pridanexCommands._listOfCommands.Clear();

                string[] pathParts = PridanexXmlRecipeParameter.Name.Split('\\');
                pridanexCommands._name = pathParts[pathParts.Length - 1];

                Dictionary<string, string> allSectionsAndNames = XmlRecipeCommands;

                if (allSectionsAndNames != null)
                    foreach (KeyValuePair<string, string> section in allSectionsAndNames)
                    {
                        try
                        {
                            var sp = new SingleParameter
                            {
                                _name = section.Key,
                                _command = PridanexXmlRecipeParameter.GetValue(section.Key, "Command") as string,
                                _explanation = PridanexXmlRecipeParameter.GetValue(section.Key, "Explanation") as string,
                                _example = PridanexXmlRecipeParameter.GetValue(section.Key, "Example") as string,
                                _value = PridanexXmlRecipeParameter.GetValue(section.Key, "Value") as string,
                                _defaultvalue = PridanexXmlRecipeParameter.GetValue(section.Key, "DefaultValue") as string,
                                _unit = PridanexXmlRecipeParameter.GetValue(section.Key, "Unit") as string,
                                _options = PridanexXmlRecipeParameter.GetValue(section.Key, "Options") as string,
                                _upperLimits = PridanexXmlRecipeParameter.GetValue(section.Key, "UpperLimits") as string,
                                _lowerLimits = PridanexXmlRecipeParameter.GetValue(section.Key, "LowerLimits") as string,
                            };

                            pridanexCommands._listOfCommands.Add(sp);
                            returnValue = true;
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.ToString());
                            returnValue = false;
                        }
                    }
            }
            return returnValue;
        }

        // Load start Commands from XML-File (StartCommands)
        public bool LoadStartCommands(ref Commands fileData)
        {
            bool returnValue = false;
            PridanexXmlStartParameter = new PridanexXmlParameter(StartCommandsFileName);

            Commands startCommands = fileData;
            if (startCommands != null)
            {
                startCommands._listOfCommands.Clear();

                string[] pathParts = PridanexXmlStartParameter.Name.Split('\\');
                startCommands._name = pathParts[pathParts.Length - 1];

                Dictionary<string, string> allSectionsAndNames = XmlStartCommands;
                foreach (KeyValuePair<string, string> section in allSectionsAndNames)
                {
                    try
                    {
                        var sp = new SingleParameter
                        {
                            _name = section.Key,
                            _command = PridanexXmlStartParameter.GetValue(section.Key, "Command") as string,
                            _explanation = PridanexXmlStartParameter.GetValue(section.Key, "Explanation") as string,
                            _example = PridanexXmlStartParameter.GetValue(section.Key, "Example") as string,
                            _value = PridanexXmlStartParameter.GetValue(section.Key, "Value") as string,
                            _defaultvalue = PridanexXmlStartParameter.GetValue(section.Key, "DefaultValue") as string,
                            _unit = PridanexXmlStartParameter.GetValue(section.Key, "Unit") as string,
                            _options = PridanexXmlStartParameter.GetValue(section.Key, "Options") as string,
                            _lowerLimits = PridanexXmlStartParameter.GetValue(section.Key, "LowerLimits") as string,
                            _upperLimits = PridanexXmlStartParameter.GetValue(section.Key, "UpperLimits") as string,
                        };

                        startCommands._listOfCommands.Add(sp);
                        returnValue = true;
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.ToString());
                    }
                }
            }
            return returnValue;
        }

        // Save cross link commands to XML-File
        public bool SaveCrossLinkTable(ref CrossLinks crossLinkTableCommands, string crossLinkTableName)
        {
            if (crossLinkTableName != null)
            {
                String.Compare(crossLinkTableCommands._name, crossLinkTableName, StringComparison.Ordinal);
            }

            if (!File.Exists(CrossTableCommandsFileName + crossLinkTableName))
            {
                XMLUtils._sFilePath = CrossTableCommandsFileName;
                XMLUtils.CreateXml(crossLinkTableName);
            }

            PridanexXmlCrossTableParameter =
                new PridanexXmlParameter(CrossTableCommandsFileName + crossLinkTableName) {RootName = crossLinkTableName};

            // Delete all section in Profile
            foreach (string section in PridanexXmlCrossTableParameter.GetSectionNames())
            {
                PridanexXmlCrossTableParameter.RemoveSection(section);
            }

            foreach (SingleCrossLink parameter in crossLinkTableCommands._listOfCrossLinks)
            {
                PridanexXmlCrossTableParameter.SetValue(parameter._name, "Guid", parameter._guid);
                PridanexXmlCrossTableParameter.SetValue(parameter._name, "ProfileName", parameter._profileName);
                PridanexXmlCrossTableParameter.SetValue(parameter._name, "ProfileBoard", parameter._profileBoard);
                PridanexXmlCrossTableParameter.SetValue(parameter._name, "ProfileComponent", parameter._profileComponent);
            }

            return true;
        }

        // Save recipe commands to XML-File (PridanexCommands)
        public bool SaveRecipeData(ref Commands recipeCommands, string recipeName)
        {
            if (recipeName != null)
            {
                if (String.Compare(recipeCommands._name, recipeName, StringComparison.Ordinal) == 0)
                {
                    if (
                        String.Compare(
                            MessageBox.Show("File allready exists. Do you want to overwrite?", "Save?",
                                            MessageBoxButtons.OKCancel).ToString(),
                            "Cancel", StringComparison.Ordinal) == 0)
                        return false;
                }
            }

            if (!File.Exists(RecipeCommandsFileName + recipeName))
            {
                XMLUtils._sFilePath = RecipeCommandsFileName;
                XMLUtils.CreateXml(recipeName);
            }

            PridanexXmlRecipeParameter = new PridanexXmlParameter(RecipeCommandsFileName + recipeName);

            // Delete all section in Profile
            foreach (string section in PridanexXmlRecipeParameter.GetSectionNames() ?? new string[0])
            {
                PridanexXmlRecipeParameter.RemoveSection(section);
            }

            foreach (SingleParameter parameter in recipeCommands._listOfCommands)
            {
                PridanexXmlRecipeParameter.SetValue(parameter._name, "Command", parameter._command);
                PridanexXmlRecipeParameter.SetValue(parameter._name, "DefaultValue", parameter._defaultvalue);
                PridanexXmlRecipeParameter.SetValue(parameter._name, "Value", parameter._value);
                PridanexXmlRecipeParameter.SetValue(parameter._name, "Explanation", parameter._explanation);
                PridanexXmlRecipeParameter.SetValue(parameter._name, "Example", parameter._example);
                PridanexXmlRecipeParameter.SetValue(parameter._name, "Unit", parameter._unit);
                PridanexXmlRecipeParameter.SetValue(parameter._name, "Options", parameter._options);
                PridanexXmlRecipeParameter.SetValue(parameter._name, "LowerLimits", parameter._lowerLimits);
                PridanexXmlRecipeParameter.SetValue(parameter._name, "UpperLimits", parameter._upperLimits);
            }

            return true;
        }

        public bool AddDefaultRecipeParameter(ref Commands recipeCommands)
        {
            var defaultParameter = new SingleParameter
                {
                    _name = "Command",
                    _explanation = "Explanation",
                    _example = "Example",
                    _value = "Value",
                    _defaultvalue = "DefaultValue",
                    _unit = "Unit",
                    _options = "Options",
                    _upperLimits = "UpperLimits",
                    _lowerLimits = "LowerLimits"
                };


            recipeCommands?._listOfCommands?.Add(defaultParameter);
            return true;
        }

        public int AddDefaultCrossLinkTableParameter(ref CrossLinks crossLinkParameter)
        {
            var defaultCrossLink = new SingleCrossLink
                {
                    _guid = "",
                    _profileBoard = "",
                    _profileComponent = "",
                    _profileName = "",
                    _name = ""
                };

            crossLinkParameter?._listOfCrossLinks?.Add(defaultCrossLink);
            return crossLinkParameter._listOfCrossLinks.Count - 1;
        }

        private static void GrantFullAccessToFolder(string folder, SecurityIdentifier securityIdentifier)
        {
            if (string.IsNullOrEmpty(folder)) // Validate arguments
                return;
            if (!Directory.Exists(folder)) // Validate arguments
                return;

            try
            {
                var dInfo = new DirectoryInfo(folder);
                DirectorySecurity dSecurity = dInfo.GetAccessControl();

                var everyoneFileSystemAccessRule = new FileSystemAccessRule(securityIdentifier,
                                                                            FileSystemRights.FullControl,
                                                                            InheritanceFlags.ObjectInherit |
                                                                            InheritanceFlags.ContainerInherit,
                                                                            PropagationFlags.None,
                                                                            AccessControlType.Allow);

                dSecurity.SetAccessRule(everyoneFileSystemAccessRule);
                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
    }
}
