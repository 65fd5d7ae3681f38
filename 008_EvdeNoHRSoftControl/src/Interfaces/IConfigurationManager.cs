/*
 * Contract for settings and calibration records. Callers get blank objects from the GetNew
 * methods, look settings up by code, check records with the validation methods and persist them
 * through the Save overloads. The ErrorOccurred event carries any errors the implementation
 * reports.
 */
using System;
using EvdeNo.Common.Events;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.HRSoftControl.Interfaces
{
    public interface IConfigurationManager
    {
        bool IsDataManagerReady { get; }
        IPridanexCalibration LastCalibration { get; }

        bool Init();

        event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        IPridanexSettings GetNewSettings();
        IPridanexCalibration GetNewCalibration();

        IPridanexSettings GetSettingByCode(string code);

        bool Save(IPridanexSettings pridanexSettings);
        bool Save(IPridanexCalibration pridanexCalibration);

        bool CheckIfSettingsDataAreValid(IPridanexSettings pridanexSettings);
        bool CheckIfCalibrationDataAreValid(IPridanexCalibration pridanexCalibration);
    }
}
