namespace Pridanex.HRSoft.Framework.Device.CalnoMex.ImageAcquisition
{
    using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;
    using TIS.Imaging;

    /// <summary>
    /// Sets and gets camera parameters using TIS.Imaging.ICImagingControl API.
    /// </summary>
    internal class CameraParameters : ICameraParameters
    {
        /// <summary>
        /// This field is shared by SetCameraFlipProperties and ClearFilters. ClearFilters only
        /// looks for this instance in the device filter list.
        /// </summary>
        private readonly FrameFilter _rotateFlipFilter;

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraParameters" /> class.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("StyleCop.CSharp.ReadabilityRules", "SA1122:UseStringEmptyForEmptyStrings", Justification = "Reviewed. Must be a compile time constant!")]
        public CameraParameters(ICImagingControl ic)
        {
            // The filter is created once per instance from the name "Rotate Flip" and kept for the
            // object's lifetime, so ClearFilters can later find this exact instance. The
            // constructor dereferences ic, so ic must not be null here. If this yields null,
            // SetCameraFlipProperties adds and sets nothing.
            _rotateFlipFilter = ic.FrameFilterCreate("Rotate Flip", string.Empty);
        }

        /// <summary>
        /// Clear all image filters.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        public void ClearFilters(ICImagingControl ic)
        {
            // This is the only method here that accepts a null ic; in that case, or with an empty
            // filter list, it does nothing. The Count test runs first, so Contains is never asked
            // about an empty list.
            if ((ic != null) && ic.DeviceFrameFilters.Count > 0)
            {
                // Only this class's own rotate/flip filter is removed, and any other device frame
                // filters stay. If the filter is not in the list, for example before
                // SetCameraFlipProperties or on a second call, nothing happens.
                if (ic.DeviceFrameFilters.Contains(_rotateFlipFilter))
                {
                    ic.DeviceFrameFilters.Remove(_rotateFlipFilter);
                }
            }
        }

        /// <summary>
        /// Gets the VCDID_Color_Enhancement_Enable_Switch property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True or false, depending on the device property state.</returns>
        public bool Get_Color_Enhancement_Enable_Switch(ICImagingControl ic)
        {
            // Every getter here follows the same rule. A null ic throws NullReferenceException at
            // DeviceValid; no valid device or a missing property gives the default value instead
            // of an error.
            if (ic.DeviceValid)
            {
                // A null lookup result casts to null and ends in false below. A found interface
                // that is not a VCDSwitchProperty makes the explicit cast throw
                // InvalidCastException.
                VCDSwitchProperty prop = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_ColorEnhancement, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Switch);
                if (prop != null)
                {
                    return prop.Switch;
                }
            }

            // false means any of three things: the switch is off, there is no valid device, or the
            // property is missing. Is_Color_Enhancement_Enable_Available tells these cases apart.
            return false;
        }

        /// <summary>
        /// Gets the VCDID_Exposure_Auto_Switch property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True or false, depending on the device property state.</returns>
        public bool Get_Exposure_Auto_Switch(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDSwitchProperty prop = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_Auto, VCDIDs.VCDInterface_Switch);
                if (prop != null)
                {
                    return prop.Switch;
                }
            }

            // false here does not by itself mean exposure is manual; check
            // Is_Exposure_Auto_Available first.
            return false;
        }

        /// <summary>
        /// Gets the VCDID_Flip_Horizontal_Enable_Switch property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True or false, depending on the device property state, current by camera value.</returns>
        public bool Get_Flip_Horizontal_Enable_Switch(ICImagingControl ic)
        {
            // This identifier string also appears in Is_Flip_Horizontal_Enable_Available and
            // Set_Flip_Horizontal_Enable_Switch. All three copies must stay identical, or the
            // getter, the check and the setter address different properties. It differs from the
            // vertical identifier only in its last character.
            const string VCDid_FlipH = "{E33B9C58-0BF8-442D-8035-B4ABD7AF44AA}";

            if (ic.DeviceValid)
            {
                VCDSwitchProperty prop = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDid_FlipH, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Switch);
                if (prop != null)
                {
                    return prop.Switch;
                }
            }

            // This reads the camera's own horizontal flip switch, not the software filter set by
            // SetCameraFlipProperties.
            return false;
        }

        /// <summary>
        /// Gets the VCDID_Flip_Vertical_Enable_Switch property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True or false, depending on the device property state, current by camera value.</returns>
        public bool Get_Flip_Vertical_Enable_Switch(ICImagingControl ic)
        {
            // This identifier string also appears in Is_Flip_Vertical_Enable_Available and
            // Set_Flip_Vertical_Enable_Switch, and all three copies must stay identical.
            const string VCDid_FlipV = "{E33B9C58-0BF8-442D-8035-B4ABD7AF44AB}";

            if (ic.DeviceValid)
            {
                VCDSwitchProperty prop = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDid_FlipV, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Switch);
                if (prop != null)
                {
                    return prop.Switch;
                }
            }

            // This reads the camera's own vertical flip switch, not the software filter set by
            // SetCameraFlipProperties.
            return false;
        }

        /// <summary>
        /// Gets the VCDID_Gain_Auto_Switch property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True or false, depending on the device property state.</returns>
        public bool Get_Gain_Auto_Switch(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDSwitchProperty prop = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Gain, VCDIDs.VCDElement_Auto, VCDIDs.VCDInterface_Switch);
                if (prop != null)
                {
                    return prop.Switch;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the VCDID_WhiteBalance_Auto_Switch property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True or false, depending on the device property state.</returns>
        public bool Get_WhiteBalance_Auto_Switch(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDSwitchProperty prop = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_Auto, VCDIDs.VCDInterface_Switch);

                if (prop != null)
                {
                    return prop.Switch;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the VCDID_Brightness_Value_Max property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_Brightness_Value_Max property.</returns>
        public int GetBrightnessValueMax(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                // Brightness, contrast and white balance are read through the Range interface as
                // int, while exposure and gain go through AbsoluteValue as double. Changing the
                // interface ID also means changing the cast and the return type.
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Brightness, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    // Min, Max and Value each do their own lookup. Reading all three therefore
                    // means three separate lookups, and the results can disagree if the device
                    // changes in between.
                    return prop.RangeMax;
                }
            }

            // 0 comes back when there is no valid device or no brightness range, and the caller
            // cannot tell that from a real 0. For example, on a camera without brightness, Min and
            // Max both return 0, giving a 0..0 range. Check IsBrightnessValueAvailable first.
            return 0;
        }

        /// <summary>
        /// Gets the VCDID_Brightness_Value_Min property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_Brightness_Value_Min property.</returns>
        public int GetBrightnessValueMin(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Brightness, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    return prop.RangeMin;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the VCDID_Brightness_Value_Value property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_Brightness_Value_Value property.</returns>
        public int GetBrightnessValueValue(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Brightness, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    return prop.Value;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the VCDID_Contrast_Value_Max property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_Contrast_Value_Max property.</returns>
        public int GetContrastValueMax(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Contrast, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    return prop.RangeMax;
                }
            }

            // A 0 here is ambiguous in the same way as for brightness; IsContrastValueAvailable
            // tells the cases apart.
            return 0;
        }

        /// <summary>
        /// Gets the VCDID_Contrast_Value_Min property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_Contrast_Value_Min property.</returns>
        public int GetContrastValueMin(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Contrast, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    return prop.RangeMin;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the VCDID_Contrast_Value_Value property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_Contrast_Value_Value property.</returns>
        public int GetContrastValueValue(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Contrast, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    return prop.Value;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the VCDID_Exposure_AutoMaxValue_Value_Max property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_Exposure_AutoMaxValue_Value_Max property.</returns>
        public double GetExposureAutoMaxValueMax(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                // AutoMaxValue is a separate element of exposure with its own range. Its Min and
                // Max are not those of the exposure Value read by GetExposureValueMin and
                // GetExposureValueMax.
                VCDAbsoluteValueProperty prop = (VCDAbsoluteValueProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_AutoMaxValue, VCDIDs.VCDInterface_AbsoluteValue);
                if (prop != null)
                {
                    return prop.RangeMax;
                }
            }

            // Returns 0.0 both when there is no valid device and when the AutoMaxValue element is
            // missing.
            return 0;
        }

        /// <summary>
        /// Gets the VCDID_Exposure_AutoMaxValue_Value_Min property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_Exposure_AutoMaxValue_Value_Min property.</returns>
        public double GetExposureAutoMaxValueMin(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDAbsoluteValueProperty prop = (VCDAbsoluteValueProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_AutoMaxValue, VCDIDs.VCDInterface_AbsoluteValue);
                if (prop != null)
                {
                    return prop.RangeMin;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the VCDID_Exposure_AutoMaxValue_Value_Value property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_Exposure_AutoMaxValue_Value_Value property.</returns>
        public double GetExposureAutoMaxValueValue(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDAbsoluteValueProperty prop = (VCDAbsoluteValueProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_AutoMaxValue, VCDIDs.VCDInterface_AbsoluteValue);
                if (prop != null)
                {
                    return prop.Value;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the VCDID_Exposure_Value_Max property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_Exposure_Value_Max property.</returns>
        public double GetExposureValueMax(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                // This reads the range of the exposure Value element, not of AutoMaxValue.
                VCDAbsoluteValueProperty prop = (VCDAbsoluteValueProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_AbsoluteValue);
                if (prop != null)
                {
                    return prop.RangeMax;
                }
            }

            // Returns 0.0 when unavailable; IsExposureValueAvailable distinguishes that case from
            // a real value.
            return 0;
        }

        /// <summary>
        /// Gets the VCDID_Exposure_Value_Min property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_Exposure_Value_Min property.</returns>
        public double GetExposureValueMin(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDAbsoluteValueProperty prop = (VCDAbsoluteValueProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_AbsoluteValue);
                if (prop != null)
                {
                    return prop.RangeMin;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the VCDID_Exposure_Value_Value property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_Exposure_Value_Value property.</returns>
        public double GetExposureValueValue(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDAbsoluteValueProperty prop = (VCDAbsoluteValueProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_AbsoluteValue);
                if (prop != null)
                {
                    return prop.Value;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the VCDID_Gain_Value_Max property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_Gain_Value_Max property.</returns>
        public double GetGainValueMax(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                // The Gain property is a VCDAbsoluteValueProperty
                VCDAbsoluteValueProperty prop = (VCDAbsoluteValueProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Gain, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_AbsoluteValue);
                if (prop != null)
                {
                    return prop.RangeMax;
                }
            }

            // Returns 0.0 when unavailable, so check IsGainValueAvailable before building a range
            // from Min and Max.
            return 0;
        }

        /// <summary>
        /// Gets the VCDID_Gain_Value_Min property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_Gain_Value_Min property.</returns>
        public double GetGainValueMin(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                // The Gain property is a VCDAbsoluteValueProperty
                VCDAbsoluteValueProperty prop = (VCDAbsoluteValueProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Gain, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_AbsoluteValue);
                if (prop != null)
                {
                    return prop.RangeMin;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the VCDID_Gain_Value_Value property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_Gain_Value_Value property.</returns>
        public double GetGainValueValue(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDAbsoluteValueProperty prop = (VCDAbsoluteValueProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Gain, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_AbsoluteValue);
                if (prop != null)
                {
                    return prop.Value;
                }
            }

            return 0;
        }

        /// <summary>
        ///  Gets the  VCDID_WhiteBalance_Value_Value_Max property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>Maximum value of the WhiteBalance_Value_Value property.</returns>
        public int GetWhiteBalanceWhite_Balance_BlueMax(ICImagingControl ic)
        {
            // Debug.Assert only runs in debug builds. In a release build a null ic still fails at
            // DeviceValid with NullReferenceException, the same way as in the getters without an
            // assert.
            System.Diagnostics.Debug.Assert(ic != null, "Argument must not be null!");
            if (ic.DeviceValid)
            {
                // Blue, green and red are separate elements of the white balance property, each
                // with its own range and value.
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceBlue, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    return prop.RangeMax;
                }
            }

            // Returns 0 when there is no valid device or no blue channel, which cannot be told
            // apart from a real 0.
            return 0;
        }

        /// <summary>
        /// Gets the VCDID_WhiteBalance_Value_Value_Min property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_WhiteBalance_Value_Value_Min property.</returns>
        public int GetWhiteBalanceWhite_Balance_BlueMin(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceBlue, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    return prop.RangeMin;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the VCDID_WhiteBalance_Value_Value_Value property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_WhiteBalance_Value_Value_Value property.</returns>
        public int GetWhiteBalanceWhite_Balance_BlueValue(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceBlue, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    return prop.Value;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the VCDID_WhiteBalance_Value_Value_Max property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_WhiteBalance_Value_Value_Max property.</returns>
        public int GetWhiteBalanceWhite_Balance_GreenMax(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceGreen, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    return prop.RangeMax;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the VCDID_WhiteBalance_Value_Value_Min property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_WhiteBalance_Value_Value_Min property.</returns>
        public int GetWhiteBalanceWhite_Balance_GreenMin(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceGreen, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    return prop.RangeMin;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the VCDID_WhiteBalance_Value_Value_Value property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_WhiteBalance_Value_Value_Value property.</returns>
        public int GetWhiteBalanceWhite_Balance_GreenValue(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceGreen, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    return prop.Value;
                }
            }

            return 0;
        }

        /// <summary>
        ///  Gets the  VCDID_WhiteBalance_Value_Value_Max property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>Maximum value of the WhiteBalance_Value_Value property.</returns>
        public int GetWhiteBalanceWhite_Balance_RedMax(ICImagingControl ic)
        {
            // This assert has no effect in a release build; a null ic then throws at DeviceValid.
            System.Diagnostics.Debug.Assert(ic != null, "Argument must not be null!");
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceRed, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    return prop.RangeMax;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the VCDID_WhiteBalance_Value_Value_Min property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_WhiteBalance_Value_Value_Min property.</returns>
        public int GetWhiteBalanceWhite_Balance_RedMin(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceRed, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    return prop.RangeMin;
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets the VCDID_WhiteBalance_Value_Value_Value property value from the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>A value from the VCDID_WhiteBalance_Value_Value_Value property.</returns>
        public int GetWhiteBalanceWhite_Balance_RedValue(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty WhiteBlanceItem = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceRed, VCDIDs.VCDInterface_Range);
                if (WhiteBlanceItem != null)
                {
                    return WhiteBlanceItem.Value;
                }
            }

            return 0;
        }

        /// <summary>
        /// Checks availability of the VCDID_Color_Enhancement_Enable_Switch property.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True, if property is available.</returns>
        public bool Is_Color_Enhancement_Enable_Available(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDSwitchProperty prop = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_ColorEnhancement, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Switch);
                if (prop != null)
                {
                    // Available means the lookup found this property with the Switch interface on
                    // a valid device. Only then does false from the matching getter mean the
                    // switch is really off.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks availability of the VCDID_Exposure_Auto_Switch property.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True, if property is available.</returns>
        public bool Is_Exposure_Auto_Available(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDSwitchProperty prop = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_Auto, VCDIDs.VCDInterface_Switch);
                if (prop != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks availability of the VCDID_Flip_Horizontal_Enable_Switch property.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True, if property is available.</returns>
        public bool Is_Flip_Horizontal_Enable_Available(ICImagingControl ic)
        {
            const string VCDid_FlipH = "{E33B9C58-0BF8-442D-8035-B4ABD7AF44AA}";

            if (ic.DeviceValid)
            {
                VCDSwitchProperty switchProp = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDid_FlipH, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Switch);
                if (switchProp != null)
                {
                    // Availability of the camera's own horizontal flip switch does not affect the
                    // software filter, which SetCameraFlipProperties adds regardless.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks availability of the VCDID_Flip_Vertical_Enable_Switch property.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True, if property is available.</returns>
        public bool Is_Flip_Vertical_Enable_Available(ICImagingControl ic)
        {
            const string VCDid_FlipV = "{E33B9C58-0BF8-442D-8035-B4ABD7AF44AB}";

            if (ic.DeviceValid)
            {
                VCDSwitchProperty switchProp = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDid_FlipV, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Switch);
                if (switchProp != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks availability of the VCDID_Gain_Auto_Switch property.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True, if property is available.</returns>
        public bool Is_Gain_Auto_Available(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDSwitchProperty prop = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Gain, VCDIDs.VCDElement_Auto, VCDIDs.VCDInterface_Switch);
                if (prop != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks availability of the VCDID_WhiteBalance_Auto_Switch property.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True, if property is available.</returns>
        public bool Is_WhiteBalance_Auto_Available(ICImagingControl ic)
        {
            if (ic.DeviceValid)
            {
                VCDSwitchProperty switchProp = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_Auto, VCDIDs.VCDInterface_Switch);  // Auto Switch
                if (switchProp != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks availability of the VCDID_BrightnessValue  property.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True, if property is available.</returns>
        public bool IsBrightnessValueAvailable(ICImagingControl ic)
        {
            // result stays false when there is no valid device or the range property is missing.
            // The method throws rather than returning false when ic is null.
            bool result = false;

            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Brightness, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks availability of the VCDID_ContrastValue  property.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True, if property is available.</returns>
        public bool IsContrastValueAvailable(ICImagingControl ic)
        {
            bool result = false;

            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Contrast, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks availability of the VCDID_ExposureAutoMaxValue property.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True, if property is available.</returns>
        public bool IsExposureAutoMaxValueAvailable(ICImagingControl ic)
        {
            // Checks the AutoMaxValue element only; the exposure Value element can be available
            // while this one is not.
            bool result = false;

            if (ic.DeviceValid)
            {
                // The AutoMaxValue property is a VCDAbsoluteValueProperty
                VCDAbsoluteValueProperty prop = (VCDAbsoluteValueProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_AutoMaxValue, VCDIDs.VCDInterface_AbsoluteValue);
                if (prop != null)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks availability of the VCDID_ExposureValue  property.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True, if property is available.</returns>
        public bool IsExposureValueAvailable(ICImagingControl ic)
        {
            bool result = false;

            if (ic.DeviceValid)
            {
                VCDAbsoluteValueProperty prop = (VCDAbsoluteValueProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_AbsoluteValue);
                if (prop != null)

                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks availability of the VCDID_GainValue  property.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True, if property is available.</returns>
        public bool IsGainValueAvailable(ICImagingControl ic)
        {
            bool result = false;

            if (ic.DeviceValid)
            {
                // The Gain property is a VCDAbsoluteValueProperty
                VCDAbsoluteValueProperty prop = (VCDAbsoluteValueProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Gain, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_AbsoluteValue);
                if (prop != null)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks availability of the VCDID_WhiteBalanceWhite_Balance_BlueValue  property.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True, if property is available.</returns>
        public bool IsWhiteBalanceWhite_Balance_BlueAvailable(ICImagingControl ic)
        {
            bool result = false;

            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceBlue, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks availability of the VCDID_WhiteBalanceWhite_Balance_GreenValue  property.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True, if property is available.</returns>
        public bool IsWhiteBalanceWhite_Balance_GreenAvailable(ICImagingControl ic)
        {
            bool result = false;

            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceGreen, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Checks availability of the VCDID_WhiteBalanceWhite_Balance_RedValue  property.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <returns>True, if property is available.</returns>
        public bool IsWhiteBalanceWhite_Balance_RedAvailable(ICImagingControl ic)
        {
            bool result = false;

            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceRed, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the VCDID_Color_Enhancement_Enable_Switch property value in the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <param name="onOff">Set VCDID_Color_Enhancement_Enable_Switch to true or false.</param>
        public void Set_Color_Enhancement_Enable_Switch(ICImagingControl ic, bool onOff)
        {
            if (ic.DeviceValid)
            {
                VCDSwitchProperty prop = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_ColorEnhancement, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Switch);
                if (prop != null)
                {
                    // Nothing is written, and no error is raised, when the device is invalid or
                    // the property is missing. A caller that needs to know must check
                    // Is_Color_Enhancement_Enable_Available.
                    prop.Switch = onOff;
                }
            }
        }

        /// <summary>
        /// Sets the VCDID_Exposure_Auto_Switch property value in the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <param name="onOff">Set VCDID_Exposure_Auto_Switch to true or false.</param>
        public void Set_Exposure_Auto_Switch(ICImagingControl ic, bool onOff)
        {
            if (ic.DeviceValid)
            {
                VCDSwitchProperty prop = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_Auto, VCDIDs.VCDInterface_Switch);
                if (prop != null)
                {
                    // Does nothing when the device is invalid or the auto switch is missing.
                    prop.Switch = onOff;
                }
            }
        }

        /// <summary>
        /// Sets the Flip_Horizontal_Enable property value in the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <param name="onOff">Set VCDID_Flip_Horizontal_Enable_Switch to true or false.</param>
        public void Set_Flip_Horizontal_Enable_Switch(ICImagingControl ic, bool onOff)
        {
            const string VCDid_FlipH = "{E33B9C58-0BF8-442D-8035-B4ABD7AF44AA}";

            if (ic.DeviceValid)
            {
                VCDSwitchProperty prop = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDid_FlipH, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Switch);
                if (prop != null)
                {
                    // This writes the camera's own flip switch, which is independent of the
                    // "Rotate Flip" software filter. Both can be active at once.
                    prop.Switch = onOff;
                }
            }
        }

        /// <summary>
        /// Sets the VCDID_Flip_Vertical_Enable_Switch property value in the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <param name="onOff">Set VCDID_Flip_Vertical_Enable_Switch to true or false.</param>
        public void Set_Flip_Vertical_Enable_Switch(ICImagingControl ic, bool onOff)
        {
            const string VCDid_FlipV = "{E33B9C58-0BF8-442D-8035-B4ABD7AF44AB}";

            if (ic.DeviceValid)
            {
                VCDSwitchProperty prop = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDid_FlipV, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Switch);
                if (prop != null)
                {
                    // This writes the camera's own vertical flip switch, independent of the "Flip
                    // V" filter parameter.
                    prop.Switch = onOff;
                }
            }
        }

        /// <summary>
        /// Sets the VCDID_Gain_Auto_Switch property value in the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <param name="onOff">Set VCDID_Gain_Auto_Switch  to true or false.</param>
        public void Set_Gain_Auto_Switch(ICImagingControl ic, bool onOff)
        {
            if (ic.DeviceValid)
            {
                VCDSwitchProperty prop = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Gain, VCDIDs.VCDElement_Auto, VCDIDs.VCDInterface_Switch);
                if (prop != null)
                {
                    // Does nothing when the device is invalid or the auto switch is missing.
                    prop.Switch = onOff;
                }
            }
        }

        /// <summary>
        /// Sets the VCDID_WhiteBalance_Auto_Switch property value in the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <param name="onOff">Set VCDID_WhiteBalance_Auto_Switch to true or false.</param>
        public void Set_WhiteBalance_Auto_Switch(ICImagingControl ic, bool onOff)
        {
            if (ic.DeviceValid)
            {
                VCDSwitchProperty prop = (VCDSwitchProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_Auto, VCDIDs.VCDInterface_Switch);
                if (prop != null)
                {
                    // Does nothing when the device is invalid or the auto switch is missing.
                    prop.Switch = onOff;
                }
            }
        }

        /// <summary>
        /// Sets the VCDID_Brightness_Value_Value property value in the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <param name="value">A value for the VCDID_Brightness_Value_Value property.</param>
        public void SetBrightnessValue(ICImagingControl ic, int value)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Brightness, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    // The value is passed on unchanged, with no check here against
                    // GetBrightnessValueMin and GetBrightnessValueMax. If the device is invalid or
                    // the property is missing, the call silently does nothing.
                    prop.Value = value;
                }
            }
        }

        /// <summary>
        /// Sets flip vertical and flip horizontal frame filters with the needed parameters.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <param name="flipVertical">Wanted flip vertical state - true or false.</param>
        /// <param name="flipHorizontal">Wanted flip horizontal state - true or false.</param>
        public void SetCameraFlipProperties(ICImagingControl ic, bool flipVertical, bool flipHorizontal)
        {
            // Add rotate flip filters to handle orientation change requests
            if (_rotateFlipFilter != null)
            {
                // Add the software "Rotate Flip" filter to the device frame filter list. It acts
                // on the delivered frames and never touches the camera's own flip switch
                // properties. Get_Flip_Horizontal_Enable_Switch and
                // Get_Flip_Vertical_Enable_Switch therefore do not report what is set here. Unlike
                // the other methods, this one checks neither ic nor DeviceValid, so a null ic
                // throws NullReferenceException whenever the filter exists.
                ic.DeviceFrameFilters.Add(_rotateFlipFilter);
            }

            // Set-up the filters
            if (_rotateFlipFilter != null)
            {
                // The parameter names "Flip V" and "Flip H" must match the names the "Rotate Flip"
                // filter uses, character for character. The flags are set on the same instance
                // that was just added to the list, so they apply to the filter in that list.
                _rotateFlipFilter.SetBoolParameter("Flip V", flipVertical);
                _rotateFlipFilter.SetBoolParameter("Flip H", flipHorizontal);
            }
        }

        /// <summary>
        /// Sets the VCDID_Contrast_Value_Value property value in the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <param name="value">A value for the VCDID_Contrast_Value_Value property.</param>
        public void SetContrastValue(ICImagingControl ic, int value)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Contrast, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    // The value is passed on unchanged, with no check against GetContrastValueMin
                    // and GetContrastValueMax, and the call is silently skipped when unavailable.
                    prop.Value = value;
                }
            }
        }

        /// <summary>
        /// Sets the VCDID_Exposure_AutoMaxValue_Value property value in the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <param name="Value">A value for the VCDID_Exposure_AutoMaxValue_Value property.</param>
        public void SetExposureAutoMaxValueValue(ICImagingControl ic, double Value)
        {
            if (ic.DeviceValid)
            {
                VCDAbsoluteValueProperty prop = (VCDAbsoluteValueProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_AutoMaxValue, VCDIDs.VCDInterface_AbsoluteValue);
                if (prop != null)
                {
                    // This sets the auto-maximum, not the exposure itself; compare it with
                    // GetExposureAutoMaxValueMin and GetExposureAutoMaxValueMax. The call is
                    // silently skipped when unavailable.
                    prop.Value = Value;
                }
            }
        }

        /// <summary>
        /// Sets the VCDID_Exposure_Value_Value property value in the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <param name="value">A value for the VCDID_Exposure_Value_Value property.</param>
        public void SetExposureValue(ICImagingControl ic, double value)
        {
            if (ic.DeviceValid)
            {
                VCDAbsoluteValueProperty prop = (VCDAbsoluteValueProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Exposure, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_AbsoluteValue);
                if (prop != null)
                {
                    // The value is passed on unchanged, with no check against GetExposureValueMin
                    // and GetExposureValueMax, and the call is silently skipped when unavailable.
                    prop.Value = value;
                }
            }
        }

        /// <summary>
        /// Sets the VCDID_Gain_Value_Value property value in the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <param name="value">A value for the VCDID_Gain_Value_Value property.</param>
        public void SetGainValue(ICImagingControl ic, double value)
        {
            if (ic.DeviceValid)
            {
                // The Gain property is a VCDAbsoluteValueProperty
                VCDAbsoluteValueProperty prop = (VCDAbsoluteValueProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_Gain, VCDIDs.VCDElement_Value, VCDIDs.VCDInterface_AbsoluteValue);
                if (prop != null)
                {
                    // The value is passed on unchanged, with no check against GetGainValueMin and
                    // GetGainValueMax, and the call is silently skipped when unavailable.
                    prop.Value = value;
                }
            }
        }

        /// <summary>
        /// Sets the VCDID_WhiteBalanceWhite_Balance_BlueValue property value in the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <param name="value">A value for the VCDID_WhiteBalanceWhite_Balance_BlueValue property.</param>
        public void SetWhiteBalanceWhite_Balance_BlueValue(ICImagingControl ic, int value)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceBlue, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    // The value is passed on unchanged, with no check against the blue channel's
                    // Min and Max, and the call is silently skipped when unavailable.
                    prop.Value = value;
                }
            }
        }

        /// <summary>
        /// Sets the VCDID_WhiteBalanceWhite_Balance_GreenValue property value in the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <param name="value">A value for the VCDID_WhiteBalanceWhite_Balance_GreenValue property.</param>
        public void SetWhiteBalanceWhite_Balance_GreenValue(ICImagingControl ic, int value)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceGreen, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    // The value is passed on unchanged, with no check against the green channel's
                    // Min and Max, and the call is silently skipped when unavailable.
                    prop.Value = value;
                }
            }
        }

        /// <summary>
        /// Sets the VCDID_WhiteBalanceWhite_Balance_RedValue property value in the camera.
        /// </summary>
        /// <param name="ic">ICImagingControl component.</param>
        /// <param name="value">A value for the VCDID_WhiteBalanceWhite_Balance_RedValue property.</param>
        public void SetWhiteBalanceWhite_Balance_RedValue(ICImagingControl ic, int value)
        {
            if (ic.DeviceValid)
            {
                VCDRangeProperty prop = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface(VCDIDs.VCDID_WhiteBalance, VCDIDs.VCDElement_WhiteBalanceRed, VCDIDs.VCDInterface_Range);
                if (prop != null)
                {
                    // The value is passed on unchanged, with no check against the red channel's
                    // Min and Max, and the call is silently skipped when unavailable.
                    prop.Value = value;
                }
            }
        }
    }
}
