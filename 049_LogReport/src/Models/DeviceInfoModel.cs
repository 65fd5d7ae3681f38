/*
 * Holds one device's entries for the report screen: its name; for each of up to three data
 * sources, a shown flag, a description and a directory; and four check flags for what goes into
 * the zip. ShellWindowViewModel.Assign fills the name and source fields from a device config.
 * InitInformationManagers and ZipAllFiles read the check flags and locations when the zip is
 * built. Every setter raises PropertyChanged through BindableBase.SetProperty, so bound controls
 * follow the values. The four item flags and IsAllChecked are linked: setting IsAllChecked to true
 * checks all four, and unchecking any one item clears IsAllChecked.
 */
using Microsoft.Practices.Prism.Mvvm;
using ConfigurationManagerModel.Classes; 
namespace LogReport.Models
{
    public class DeviceInfoModel : BindableBase
    {
       private string _deviceName;

       /// <summary>
       /// The first flag is the select-all box. The other four choose which parts
       /// InitInformationManagers and ZipAllFiles put into the zip.
       /// </summary>
       private bool _isAllChecked;
       private bool _isCheckedLogData;
       private bool _isCheckedParameterData;
       private bool _isCheckedPositioningResults;
       private bool _isCheckedSystemInformation;

       /// <summary>
       /// Whether each of the three source slots is shown. Assign turns on one, two or three of
       /// them, in order, by how many directories the device config lists; otherwise they stay
       /// false.
       /// </summary>
       private bool _logFilesVisibility;
       private bool _parameterFileVisibility;
       private bool _positionResultsVisibility;

       /// <summary>
       /// Text shown for each slot, copied from the Description of the matching config entry.
       /// </summary>
       private string _logFileDescription;
       private string _parameterFilesDescription;
       private string _positioningResultsDescription;

       /// <summary>
       /// Directory paths for the three slots, taken from the device config's entries in list
       /// order.
       /// </summary>
       private string _logFileLocation;
       private string _parameterFilesLocation;
       private string _positioningResultsLocation;


       public string LogFileLocation
       {
           get { return _logFileLocation; }
           set
           {
               if (_logFileLocation != value)
               {
                   SetProperty(ref _logFileLocation, value);
               }
           }
       }

       public string ParameterFilesLocation
       {
           get { return _parameterFilesLocation; }
           set
           { 
               if (_parameterFilesLocation != value)
               {
                   SetProperty(ref _parameterFilesLocation, value);
               }
           }
       }

       public string PositioningResultsLocation
       {
           get { return _positioningResultsLocation; }
           set
           {
               if (_positioningResultsLocation != value)
               {
                   SetProperty(ref _positioningResultsLocation, value);
               }
           }
       }


       public string LogFileDescription
       {
           get { return _logFileDescription; }
           set
           {
               if (_logFileDescription != value)
               {
                   SetProperty(ref _logFileDescription, value);
               }
           }
       }
       public string ParameterFilesDescription
       {
           get { return _parameterFilesDescription; }
           set
           {
               if (_parameterFilesDescription != value)
               {
                   SetProperty(ref _parameterFilesDescription, value);
               }
           }
       }
       public string PositioningResultsDescription
       {
           get { return _positioningResultsDescription; }
           set
           {
               if (_positioningResultsDescription != value)
               {
                   SetProperty(ref _positioningResultsDescription, value);
               }
           }
       }
       public bool LogFilesVisibility
       {
           get { return _logFilesVisibility; }
           set
           {
               if (_logFilesVisibility != value)
               {
                   SetProperty(ref _logFilesVisibility, value);
               }
           }
       }
       public bool ParameterFileVisibility
       {
           get { return _parameterFileVisibility; }
           set
           {
               if (_parameterFileVisibility != value)
               {
                   SetProperty(ref _parameterFileVisibility, value);
               }
           }
       }
       public bool PositionResultsVisibility
       {
           get { return _positionResultsVisibility; }
           set
           {
               if (_positionResultsVisibility != value)
               {
                   SetProperty(ref _positionResultsVisibility, value);
               }
           }
       }
       public string DeviceName
       {
           get { return _deviceName; }
           set
           {
               if (_deviceName != value)
               {
                   SetProperty(ref _deviceName, value);
               }
           }
       }

       public bool IsCheckedLogData
       {
           get { return _isCheckedLogData; }
           set
           {
               if (_isCheckedLogData != value)
               {
                   SetProperty(ref _isCheckedLogData, value);
               }
                
               // Runs on every set, not only on a change, so unchecking this item always clears
               // IsAllChecked. Setting it to true never sets IsAllChecked, even when all four
               // items end up checked.
               if (_isCheckedLogData == false)
               {
                   IsAllChecked = false;
               }
           }
       }

       public bool IsCheckedSystemInformation
       {
           get { return _isCheckedSystemInformation; }
           set
           {
               if (_isCheckedSystemInformation != value)
               {
                   SetProperty(ref _isCheckedSystemInformation, value);
               }
               // Same rule as IsCheckedLogData: a false value clears the select-all flag.
               if (_isCheckedSystemInformation==false)
               {
                   IsAllChecked = false; 
               }
           }
       }

       public bool IsCheckedParameterData
       {
           get { return _isCheckedParameterData; }
           set
           {
               if (_isCheckedParameterData != value)
               {
                   SetProperty(ref _isCheckedParameterData, value);
               }
                // A false value clears the select-all flag, as for the other items.
                if (_isCheckedParameterData==false)
               {
                   IsAllChecked = false; 
               }
           }
       }

       public bool IsCheckedPositioningResults
       {
           get { return _isCheckedPositioningResults; }
           set
           {
               if (_isCheckedPositioningResults != value)
               {
                   SetProperty(ref _isCheckedPositioningResults, value);
               }
               // A false value clears the select-all flag, as for the other items.
               if (_isCheckedPositioningResults==false)
               {
                   IsAllChecked = false;
               }
           }
       }

       /// <summary>
       /// Select-all flag. Example: with all four items checked, unchecking parameter data sets
       /// this to false while the other three stay true. Setting it to false directly leaves the
       /// four items as they are.
       /// </summary>
       public bool IsAllChecked
       {
           get { return _isAllChecked; }
           set
           {
               if (_isAllChecked != value)
               {
                   SetProperty(ref _isAllChecked, value);
               }
               // Setting the items to true cannot loop back here, because each item setter only
               // touches IsAllChecked when its own value is false.
               if (_isAllChecked==true)
               {
                   IsCheckedLogData = true;
                   IsCheckedParameterData = true;
                   IsCheckedPositioningResults = true;
                   IsCheckedSystemInformation = true; 
               }
           } 
       }



    }
}
