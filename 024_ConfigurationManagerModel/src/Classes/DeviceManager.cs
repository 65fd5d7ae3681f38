/*
 * Loads device configurations from an XML file with XmlSerializer and returns the device list, and
 * can also write a sample file of the same shape. WriteConfig2File builds two device entries and
 * serializes them, so its output can be read back by GetDeviceConfigs. The two methods share no
 * state; each call opens and disposes its own stream.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ConfigurationManagerModel.Interfaces;

namespace ConfigurationManagerModel.Classes
{
    public class DeviceManager :IDeviceManager
    {
        //Load Xml Config
        #region IDeviceManager Members

        public List<DeviceConfig> GetDeviceConfigs(string configFilePath)
        {
            DeviceConfigurations devices;
            // FileMode.Open needs an existing file and throws FileNotFoundException otherwise; the
            // using block disposes the stream even when deserialization throws.
            using (var fs = new FileStream(configFilePath, FileMode.Open))
            {
                var reader = new XmlTextReader(fs);
                // Prohibiting DTDs makes any document that declares one fail to deserialize, and
                // the null resolver keeps the reader from fetching external resources the XML
                // refers to.
                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.XmlResolver = null;
                var serializer = new XmlSerializer(typeof(DeviceConfigurations));
                devices = (DeviceConfigurations)serializer.Deserialize(reader);
                fs.Flush();
                fs.Close();
            }
            return devices.DeviceConfigurationList;
        }
        #endregion
        #region For Test
        //For Test Xml create
        public void WriteConfig2File(string path)
        {
            // Sample data: two devices whose three directory entries have identical descriptions
            // and paths, so the devices differ only in their names.
            var configs = new DeviceConfigurations{
            DeviceConfigurationList = new List<DeviceConfig>{
                new DeviceConfig{
                    DeviceName="HR600",
                    InfoDirList=new List<Diretory>{new Diretory{
                        DirInformation=@"C:\ProgramData\PRIDANEX GmbH\HRControl\Logs",
                        Description="Log Files:"
                    },
                      new Diretory{
                        DirInformation=@"C:\ProgramData\PRIDANEX GmbH\HRControl",
                        Description="Parameter Files:"
                    }
                                        ,
                      new Diretory{
                        DirInformation=@"C:\ProgramData\PRIDANEX GmbH\HRControl\PositioningResults",
                        Description="Positioning Results:"
                    }}  
                },
                new DeviceConfig{
                     DeviceName="HR550",
                     InfoDirList=new List<Diretory>{new Diretory{
                        DirInformation=@"C:\ProgramData\PRIDANEX GmbH\HRControl\Logs",
                        Description="Log Files:"
                    },
                      new Diretory{
                        DirInformation=@"C:\ProgramData\PRIDANEX GmbH\HRControl",
                        Description="Parameter Files:"
                    }
                                        ,
                      new Diretory{
                        DirInformation=@"C:\ProgramData\PRIDANEX GmbH\HRControl\PositioningResults",
                        Description="Positioning Results:"
                    }}  
                }
            }
        };
            // StreamWriter creates the file or overwrites an existing one as UTF-8; the XML root
            // element is named DeviceConfigurations after the serialized type, matching what
            // GetDeviceConfigs expects.
            using (var writer = new StreamWriter(path))
            {
                var textWriter = new XmlSerializer(typeof(DeviceConfigurations));
                textWriter.Serialize(writer, configs);
                writer.Flush();
                writer.Close();
            }
        }        
        #endregion
    }
}
