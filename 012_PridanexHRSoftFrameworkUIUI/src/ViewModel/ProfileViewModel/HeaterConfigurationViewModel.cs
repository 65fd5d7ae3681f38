/*
 * Exposes one heater configuration entity to the UI as integer properties for fan speed, three
 * bottom boost zones and two balance sliders, and writes each change straight into that entity.
 * Every setter does nothing while no entity is assigned, skips a write equal to the stored value,
 * limits what it stores to 0..100, then recomputes the entity's derived enable flags before
 * raising its change notification. The flags depend on HeaterBalance and IR2FanBalance together,
 * so the balance setters rerun several checks. Assigning HeaterConfig swaps the entity and raises
 * notifications for every wrapped property, but does not recompute the flags.
 */
using System;
using Pridanex.HRSoft.Framework.Common.Common.Base;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel.ProfileViewModel
{
    public class HeaterConfigurationViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing entity that every property and flag check reads and writes directly; while it is
        /// null every getter returns 0.
        /// </summary>
        private IPridanexHeaterConfigEntity _heaterConfig;

        public int FanRotation
        {
            get => _heaterConfig?.Fan ?? 0;
            set
            {
                if (_heaterConfig == null)
                    return;
                if (_heaterConfig.Fan == value)
                    return;

                try
                {
                    // Clamping first keeps the value in byte range, so 150 becomes 100 and -5
                    // becomes 0 before conversion.
                    if (value > 100)
                        value = 100;
                    else if (value < 0)
                        value = 0;

                    var byteValue = Convert.ToByte(value);
                    if (byteValue > 100)
                        _heaterConfig.Fan = 100;
                    else
                        _heaterConfig.Fan = byteValue;
                }
                catch (OverflowException)
                {
                    _heaterConfig.Fan = 0;
                }

                // The flags are updated on the entity before the notification for the property is
                // raised.
                CheckHotAirEnabled();
                CheckIREnabled();
                OnPropertyChanged("FanRotation");
            }
        }

        public int Heater1Value
        {
            get => _heaterConfig?.BottomBoostZone1 ?? 0;

            set
            {
                if (_heaterConfig == null)
                    return;
                // The comparison uses the raw input, so writing 150 while 100 is stored still
                // passes and stores 100 again, raising the notification and validation again.
                if (_heaterConfig.BottomBoostZone1 == value)
                    return;
                if (value < 0)
                {
                    _heaterConfig.BottomBoostZone1 = 0;
                }
                else if (value > 100)
                {
                    _heaterConfig.BottomBoostZone1 = 100;
                }
                else
                {
                    _heaterConfig.BottomBoostZone1 = value;
                }

                // Zone flags depend on the boost values and on HeaterBalance; see
                // CheckIfBottomHeaterEnabled.
                CheckIfBottomHeaterEnabled();

                OnPropertyChanged("Heater1Value");
                // Validate runs after the notification, keyed by the property name.
                Validate("Heater1Value");
            }
        }

        public int Heater2Value
        {
            get => _heaterConfig?.BottomBoostZone2 ?? 0;

            set
            {
                if (_heaterConfig == null)
                    return;
                if (_heaterConfig.BottomBoostZone2 == value)
                    return;

                if (value < 0)
                {
                    _heaterConfig.BottomBoostZone2 = 0;
                }
                else if (value > 100)
                {
                    _heaterConfig.BottomBoostZone2 = 100;
                }
                else
                {
                    _heaterConfig.BottomBoostZone2 = value;
                }

                CheckIfBottomHeaterEnabled();

                OnPropertyChanged("Heater2Value");
                Validate("Heater2Value");
            }
        }

        public int Heater3Value
        {
            get => _heaterConfig?.BottomBoostZone3 ?? 0;

            set
            {
                if (_heaterConfig == null)
                    return;
                if (_heaterConfig.BottomBoostZone3 == value)
                    return;

                if (value < 0)
                {
                    _heaterConfig.BottomBoostZone3 = 0;
                }
                else if (value > 100)
                {
                    _heaterConfig.BottomBoostZone3 = 100;
                }
                else
                {
                    _heaterConfig.BottomBoostZone3 = value;
                }

                CheckIfBottomHeaterEnabled();

                OnPropertyChanged("Heater3Value");
                Validate("Heater3Value");
            }
        }

        /// <summary>
        /// Assigning null is accepted; afterwards the getters return 0 and the setters ignore input
        /// until a new entity is set.
        /// </summary>
        public IPridanexHeaterConfigEntity HeaterConfig
        {
            get => _heaterConfig;
            set
            {
                _heaterConfig = value;
                OnPropertyChanged("HeaterConfig");
                OnPropertyChanged("VerticalSliderValue");
                OnPropertyChanged("HorizontalSliderValue");
                OnPropertyChanged("FanRotation");
                OnPropertyChanged("Heater1Value");
                OnPropertyChanged("Heater2Value");
                OnPropertyChanged("Heater3Value");
            }
        }

        /// <summary>
        /// Stored in IR2FanBalance; unlike the fan and zone setters it converts to a byte without
        /// clamping first.
        /// </summary>
        public int HorizontalSliderValue
        {
            get => _heaterConfig?.IR2FanBalance ?? 0;
            set
            {
                if (_heaterConfig == null)
                    return;
                if (_heaterConfig.IR2FanBalance == value)
                    return;
                try
                {
                    // Convert.ToByte throws OverflowException below 0 or above 255, which the
                    // catch turns into 0, so -1 and 300 both store 0 while 150 stores 100.
                    var byteValue = Convert.ToByte(value);
                    if (byteValue > 100)
                        _heaterConfig.IR2FanBalance = 100;
                    else
                        _heaterConfig.IR2FanBalance = byteValue;
                }
                catch (OverflowException)
                {
                    _heaterConfig.IR2FanBalance = 0;
                }

                // IR2FanBalance feeds the IR and hot air flags, so those checks rerun; the bottom
                // zone flags do not read it.
                CheckIfIRSIsEnabled();
                CheckHotAirEnabled();
                CheckIREnabled();

                OnPropertyChanged("HorizontalSliderValue");
            }
        }

        /// <summary>
        /// Stored in HeaterBalance, which every flag check reads, so this setter reruns all four
        /// checks.
        /// </summary>
        public int VerticalSliderValue
        {
            get => _heaterConfig?.HeaterBalance ?? 0;
            set
            {
                if (_heaterConfig == null)
                    return;
                if (_heaterConfig.HeaterBalance == value)
                    return;
                try
                {
                    // Same conversion rule as the horizontal slider: 150 stores 100, while -1 or
                    // 300 fall into the catch and store 0.
                    var byteValue = Convert.ToByte(value);
                    if (byteValue > 100)
                        _heaterConfig.HeaterBalance = 100;
                    else
                        _heaterConfig.HeaterBalance = byteValue;
                }
                catch (OverflowException)
                {
                    _heaterConfig.HeaterBalance = 0;
                }

                CheckIfBottomHeaterEnabled();
                CheckIfIRSIsEnabled();
                CheckHotAirEnabled();
                CheckIREnabled();

                OnPropertyChanged("VerticalSliderValue");
            }
        }

        /// <summary>
        /// Hot air is on only when IR2FanBalance is below 100 and HeaterBalance is above 0, e.g. 40
        /// and 60 turn it on, while IR2FanBalance 100 or HeaterBalance 0 turns it off.
        /// </summary>
        private void CheckHotAirEnabled()
        {
            if (_heaterConfig == null)
                return;
            if (_heaterConfig.IR2FanBalance < 100 && _heaterConfig.HeaterBalance > 0)
            {
                _heaterConfig.HotAirEnabled = true;
                return;
            }

            _heaterConfig.HotAirEnabled = false;
        }

        /// <summary>
        /// Each zone is enabled only when its boost is above 0 and HeaterBalance is below 100, so
        /// HeaterBalance 100 disables all three zones whatever their boosts, and a zone with boost
        /// 0 stays off at any balance.
        /// </summary>
        private void CheckIfBottomHeaterEnabled()
        {
            if (_heaterConfig == null)
                return;
            if (_heaterConfig.BottomBoostZone1 > 0 && _heaterConfig.HeaterBalance < 100)
                _heaterConfig.BottomZone1Enabled = true;
            else
                _heaterConfig.BottomZone1Enabled = false;


            if (_heaterConfig.BottomBoostZone2 > 0 && _heaterConfig.HeaterBalance < 100)
                _heaterConfig.BottomZone2Enabled = true;
            else
                _heaterConfig.BottomZone2Enabled = false;


            if (_heaterConfig.BottomBoostZone3 > 0 && _heaterConfig.HeaterBalance < 100)
                _heaterConfig.BottomZone3Enabled = true;
            else
                _heaterConfig.BottomZone3Enabled = false;
        }

        /// <summary>
        /// IR is on only when both IR2FanBalance and HeaterBalance are above 0; a 0 on either
        /// slider turns it off.
        /// </summary>
        private void CheckIfIRSIsEnabled()
        {
            if (_heaterConfig == null)
                return;
            if (_heaterConfig.IR2FanBalance > 0 && _heaterConfig.HeaterBalance > 0)
                _heaterConfig.IREnabled = true;
            else
                _heaterConfig.IREnabled = false;
        }

        /// <summary>
        /// Applies the same rule to IREnabled as CheckIfIRSIsEnabled and is called from the fan
        /// setter and both slider setters.
        /// </summary>
        private void CheckIREnabled()
        {
            if (_heaterConfig == null)
                return;
            if (_heaterConfig.IR2FanBalance > 0 && _heaterConfig.HeaterBalance > 0)
                _heaterConfig.IREnabled = true;
            else
                _heaterConfig.IREnabled = false;
        }
    }
}
