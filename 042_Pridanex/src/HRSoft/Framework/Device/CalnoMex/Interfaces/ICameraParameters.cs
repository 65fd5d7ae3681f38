using TIS.Imaging;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces
{
    /// <summary>
    /// Every member acts on the ICImagingControl passed in rather than on a stored device.
    /// Brightness, contrast and white balance are ints; exposure and gain are doubles. Most values
    /// come with Min, Max and Value getters, an availability check, and a setter.
    /// </summary>
    public interface ICameraParameters
    {
        /// <summary>
        /// Clear all filters
        /// </summary>
        void ClearFilters(ICImagingControl ic);

        /// <summary>
        /// Get_Color_Enhancement_Enable_Switch
        /// </summary>
        bool Get_Color_Enhancement_Enable_Switch(ICImagingControl ic);

        /// <summary>
        /// Get_Exposure_Auto_Switch
        /// </summary>
        bool Get_Exposure_Auto_Switch(ICImagingControl ic);

        /// <summary>
        /// Reads the horizontal flip switch. Is_Flip_Horizontal_Enable_Available reports whether
        /// this switch exists on the device.
        /// </summary>
        bool Get_Flip_Horizontal_Enable_Switch(ICImagingControl ic);

        /// <summary>
        /// Reads the vertical flip switch. Is_Flip_Vertical_Enable_Available reports whether it
        /// exists.
        /// </summary>
        bool Get_Flip_Vertical_Enable_Switch(ICImagingControl ic);

        /// <summary>
        /// Get_Gain_Auto_Switch
        /// </summary>
        bool Get_Gain_Auto_Switch(ICImagingControl ic);

        /// <summary>
        /// Get_WhiteBalance_Auto_Switch
        /// </summary>
        bool Get_WhiteBalance_Auto_Switch(ICImagingControl ic);

        /// <summary>
        /// GetBrightnessValueMax
        /// </summary>
        int GetBrightnessValueMax(ICImagingControl ic);

        /// <summary>
        /// GetBrightnessValueMin
        /// </summary>
        int GetBrightnessValueMin(ICImagingControl ic);

        /// <summary>
        /// GetBrightnessValueValue
        /// </summary>
        int GetBrightnessValueValue(ICImagingControl ic);

        /// <summary>
        /// GetContrastValueMax
        /// </summary>
        int GetContrastValueMax(ICImagingControl ic);

        /// <summary>
        /// GetContrastValueMin
        /// </summary>
        int GetContrastValueMin(ICImagingControl ic);

        /// <summary>
        /// GetContrastValueValue
        /// </summary>
        int GetContrastValueValue(ICImagingControl ic);

        /// <summary>
        /// GetExposureAutoMaxValueMax
        /// </summary>
        double GetExposureAutoMaxValueMax(ICImagingControl ic);

        /// <summary>
        /// GetExposureAutoMaxValueMin
        /// </summary>
        double GetExposureAutoMaxValueMin(ICImagingControl ic);

        /// <summary>
        /// GetExposureAutoMaxValueValue
        /// </summary>
        double GetExposureAutoMaxValueValue(ICImagingControl ic);

        /// <summary>
        /// GetExposureMax
        /// </summary>
        double GetExposureValueMax(ICImagingControl ic);

        /// <summary>
        /// GetExposureMin
        /// </summary>
        double GetExposureValueMin(ICImagingControl ic);

        /// <summary>
        /// GetExposureValue
        /// </summary>
        double GetExposureValueValue(ICImagingControl ic);

        /// <summary>
        /// GetGainMax
        /// </summary>
        double GetGainValueMax(ICImagingControl ic);

        /// <summary>
        /// GetGainMin
        /// </summary>
        double GetGainValueMin(ICImagingControl ic);

        /// <summary>
        /// GetGainValue
        /// </summary>
        double GetGainValueValue(ICImagingControl ic);

        /// <summary>
        /// GetWhite_Balance_BlueMax
        /// </summary>
        int GetWhiteBalanceWhite_Balance_BlueMax(ICImagingControl ic);

        /// <summary>
        /// GetWhite_Balance_BlueMin
        /// </summary>
        int GetWhiteBalanceWhite_Balance_BlueMin(ICImagingControl ic);

        /// <summary>
        /// GetWhite_Balance_BlueValue
        /// </summary>
        int GetWhiteBalanceWhite_Balance_BlueValue(ICImagingControl ic);

        /// <summary>
        /// GetWhite_Balance_GreenMax
        /// </summary>
        int GetWhiteBalanceWhite_Balance_GreenMax(ICImagingControl ic);

        /// <summary>
        /// GetWhite_Balance_GreenMin
        /// </summary>
        int GetWhiteBalanceWhite_Balance_GreenMin(ICImagingControl ic);

        /// <summary>
        /// GetWhite_Balance_GreenValue
        /// </summary>
        int GetWhiteBalanceWhite_Balance_GreenValue(ICImagingControl ic);

        /// <summary>
        /// GetWhite_Balance_RedMax
        /// </summary>
        int GetWhiteBalanceWhite_Balance_RedMax(ICImagingControl ic);

        /// <summary>
        /// GetWhite_Balance_RedMin
        /// </summary>
        int GetWhiteBalanceWhite_Balance_RedMin(ICImagingControl ic);

        /// <summary>
        /// GetWhite_Balance_RedValue
        /// </summary>
        int GetWhiteBalanceWhite_Balance_RedValue(ICImagingControl ic);

        /// <summary>
        /// Is_Color_Enhancement_Enable_Available
        /// </summary>
        bool Is_Color_Enhancement_Enable_Available(ICImagingControl ic);

        /// <summary>
        /// Is_Exposure_Auto_Available
        /// </summary>
        bool Is_Exposure_Auto_Available(ICImagingControl ic);

        /// <summary>
        /// Availability check for the horizontal flip switch read and written by the matching Get
        /// and Set members.
        /// </summary>
        bool Is_Flip_Horizontal_Enable_Available(ICImagingControl ic);

        /// <summary>
        /// Availability check for the vertical flip switch used by the matching Get and Set
        /// members.
        /// </summary>
        bool Is_Flip_Vertical_Enable_Available(ICImagingControl ic);

        /// <summary>
        /// IsGainAutoAvailable
        /// </summary>
        bool Is_Gain_Auto_Available(ICImagingControl ic);

        /// <summary>
        /// Is_WhiteBalance_Auto_Available
        /// </summary>
        bool Is_WhiteBalance_Auto_Available(ICImagingControl ic);

        /// <summary>
        /// IsBrightnessValueAvailable
        /// </summary>
        bool IsBrightnessValueAvailable(ICImagingControl ic);

        /// <summary>
        /// IsContrastValueAvailable
        /// </summary>
        bool IsContrastValueAvailable(ICImagingControl ic);

        /// <summary>
        /// IsExposureAutoMaxAvailable
        /// </summary>
        bool IsExposureAutoMaxValueAvailable(ICImagingControl ic);

        /// <summary>
        /// IsExposureValueAvailable
        /// </summary>
        bool IsExposureValueAvailable(ICImagingControl ic);

        /// <summary>
        /// IsGainValueAvailable
        /// </summary>
        bool IsGainValueAvailable(ICImagingControl ic);

        /// <summary>
        /// IsWhite_Balance_BlueAvailable
        /// </summary>
        bool IsWhiteBalanceWhite_Balance_BlueAvailable(ICImagingControl ic);

        /// <summary>
        /// IsWhite_Balance_GreenAvailable
        /// </summary>
        bool IsWhiteBalanceWhite_Balance_GreenAvailable(ICImagingControl ic);

        /// <summary>
        /// IsWhite_Balance_RedAvailable
        /// </summary>
        bool IsWhiteBalanceWhite_Balance_RedAvailable(ICImagingControl ic);

        /// <summary>
        /// Set_Color_Enhancement_Enable_Switch
        /// </summary>
        void Set_Color_Enhancement_Enable_Switch(ICImagingControl ic, bool onOff);

        /// <summary>
        /// Set_Exposure_Auto_Switch
        /// </summary>
        void Set_Exposure_Auto_Switch(ICImagingControl ic, bool onOff);

        /// <summary>
        /// Writes the horizontal flip switch alone. SetCameraFlipProperties sets both flips in one
        /// call.
        /// </summary>
        void Set_Flip_Horizontal_Enable_Switch(ICImagingControl ic, bool onOff);

        /// <summary>
        /// Writes the vertical flip switch alone.
        /// </summary>
        void Set_Flip_Vertical_Enable_Switch(ICImagingControl ic, bool onOff);

        /// <summary>
        /// Set_Gain_Auto_Switch
        /// </summary>
        void Set_Gain_Auto_Switch(ICImagingControl ic, bool onOff);

        /// <summary>
        /// Set_WhiteBalance_Auto_Switch
        /// </summary>
        void Set_WhiteBalance_Auto_Switch(ICImagingControl ic, bool onOff);

        /// <summary>
        /// SetBrightnessValue
        /// </summary>
        void SetBrightnessValue(ICImagingControl ic, int value);

        /// <summary>
        /// Sets both flips at once. The vertical flag comes first, before the horizontal one.
        /// </summary>
        void SetCameraFlipProperties(ICImagingControl ic, bool flipVertical, bool flipHorizontal);

        /// <summary>
        /// SetContrastValue
        /// </summary>
        void SetContrastValue(ICImagingControl ic, int value);

        /// <summary>
        /// SetExposureAutoMaxValueValue
        /// </summary>
        void SetExposureAutoMaxValueValue(ICImagingControl ic, double Value);

        /// <summary>
        /// SetExposureValue()
        /// </summary>
        void SetExposureValue(ICImagingControl ic, double value);

        /// <summary>
        /// SetGainValue
        /// </summary>
        void SetGainValue(ICImagingControl ic, double value);

        /// <summary>
        /// SetWhite_Balance_BlueValue
        /// </summary>
        void SetWhiteBalanceWhite_Balance_BlueValue(ICImagingControl ic, int value);

        /// <summary>
        /// SetWhite_Balance_GreenValue
        /// </summary>
        void SetWhiteBalanceWhite_Balance_GreenValue(ICImagingControl ic, int value);

        /// <summary>
        /// SetWhite_Balance_RedValue
        /// </summary>
        void SetWhiteBalanceWhite_Balance_RedValue(ICImagingControl ic, int value);
    }
}
