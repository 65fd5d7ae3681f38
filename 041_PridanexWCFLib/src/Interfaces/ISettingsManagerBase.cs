/*
 * Service contract for reading and writing settings records by code and for reading or adding
 * calibration records; only the two settings operations take a transaction id.
 */
using System.ServiceModel;

using LanreRia.DataObjects;

namespace Pridanex.WCF.Lib.Interfaces
{
    [ServiceContract]
    public interface ISettingsManagerBase
    {
        [OperationContract]
        SettingsObj GetSettingsFromCode(int nTransActionId, string settingcode);
        
        [OperationContract]
        bool WriteSettingsByCode(int nTransActionId, SettingsObj data);
        
        [OperationContract]
        string GetLastCalibrationSignature();
        
        [OperationContract]
        CalibrationObj GetLastCalibrationObj();
        
        [OperationContract]
        bool AddNewCalibration(CalibrationObj obj);
    }
}
