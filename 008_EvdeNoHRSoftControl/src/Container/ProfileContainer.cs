/*
 * Holds an editable copy of a soldering profile: three ramp temperatures above a start
 * temperature, a separate desolder peak, and four phase times. Each setter writes to a cached
 * field and also pushes the value into the cloned profile, while the Gain properties turn
 * temperature steps and times into ramp rates and back. Temperature setters enforce TInit ≤ T1 ≤
 * T2 ≤ T3 and T2 ≤ T3Desolder, and raising a lower value pushes the higher ones up through their
 * own setters. When synchronisation is on, the desolder temperature and time follow T3 and Time4.
 */
using System;
using EvdeNo.Common.Interfaces;

namespace EvdeNo.HRSoftControl.Container
{
    public class ProfileContainer
    {
        /// <summary>
        /// Private clone of the assigned profile, so edits never reach the caller's object; null
        /// when no profile is loaded.
        /// </summary>
        private IPridanexProfile _profile;
        /// <summary>
        /// Cached flag mirroring Profile.Synchronisation, where any nonzero value counts as true.
        /// </summary>
        private bool _synchronisation;
        /// <summary>
        /// Cached temperatures and times held as doubles, while the profile stores whole numbers;
        /// these fields keep fractions such as those from Gain setters.
        /// </summary>
        private double _t1;
        private double _t2;
        private double _t3;
        private double _temp3Desolder;
        private double _tempInit;
        private double _time1;
        private double _time2;
        private double _time3;
        private double _time4;
        private double _time4Desolder;

        public IPridanexProfile Profile
        {
            get { return _profile; }
            set
            {
                // Fields are loaded straight from the clone, bypassing the clamping setters, so a
                // profile that breaks the ordering rules is taken as it is. A null value clears
                // every field to 0 and turns synchronisation off.
                _profile = value?.Clone();
                _tempInit = _profile?.TempInit ?? 0;
                _t1 = _profile?.Temp1 ?? 0;
                _t2 = _profile?.Temp2 ?? 0;
                _t3 = _profile?.Temp3 ?? 0;
                _temp3Desolder = _profile?.Temp3Desolder ?? 0;
                _time1 = _profile?.Time1 ?? 0;
                _time2 = _profile?.Time2 ?? 0;
                _time3 = _profile?.Time3 ?? 0;
                _time4 = _profile?.Time4 ?? 0;
                _time4Desolder = _profile?.Time4Desolder ?? 0;
                _synchronisation = _profile != null && _profile.Synchronisation != 0;
            }
        }


        public bool Synchronisation
        {
            get { return _synchronisation; }
            set
            {
                //Sichern in Profil nicht vergessen.
                _synchronisation = value;
                // Writing to the profile is skipped when none is loaded, leaving only the cached
                // flag changed.
                if (Profile != null)
                {
                    Profile.Synchronisation = _synchronisation ? 1 : 0;
                }

                // Turning synchronisation on copies the current T3 and Time4 into the desolder
                // values at once. Turning it off leaves them as they are.
                if (_synchronisation)
                {
                    T3Desolder = T3;
                    Time4Desolder = Time4;
                }
            }
        }

        #region calculated values GAIN
        /// <summary>
        /// Ramp rate of phase 1 in degrees per time unit, for example TInit 25 and T1 150 over
        /// Time1 50 gives 2.5.
        /// </summary>
        public double Gain1
        {
            get
            {
                // Times below 0.01 in magnitude give NaN instead of a division by near zero.
                if (Math.Abs(_time1) >= 0.01)
                {
                    return (_t1 - _tempInit) / _time1;
                }
                return Double.NaN;
            }
            set
            {
                // Gains near zero are ignored, so Time1 keeps its value.
                if (Math.Abs(value) < 0.01) return;

                // The time is derived from the current temperatures and passes through the Time1
                // clamp. Gain 2.5 with a 125 degree step gives 50, and gain 0.1 would give 1250,
                // which is stored as 300.
                Time1 = (_t1 - _tempInit) / value;

            }
        }
        /// <summary>
        /// Ramp rate from T1 to T2 over Time2; setting it solves for Time2 the same way Gain1 does.
        /// </summary>
        public double Gain2
        {
            get { if (
                    Math.Abs(_time2) >= 0.01)
                    {
                        return (_t2 - _t1) / _time2;
                    }
                    return double.NaN;
            }
            set
            {
                if (Math.Abs(value) < 0.01) return;
                Time2 = (_t2 - _t1) / value;
                
            }
        }

        /// <summary>
        /// Ramp rate from T2 to T3 over Time3; setting it changes only Time3, not T3Desolder or
        /// Time4.
        /// </summary>
        public double Gain3
        {
            get
            {
                if (Math.Abs(_time3) >= 0.01)
                {
                    return (_t3 - _t2) / _time3;
                }
                return double.NaN;
            }
            set
            {
                if (Math.Abs(value) < 0.01) return;

                Time3 = (_t3 - _t2) / value;
            }
        }


        #endregion

        #region calculated values Temp
        /// <summary>
        /// Raising TInit above T1 pushes T1 up, which can cascade to T2, T3 and T3Desolder.
        /// Lowering it changes nothing else.
        /// </summary>
        public double TInit
        {
            get { return _tempInit; }
            set
            {
                //Sichern im Profil nicht vergessen.
                _tempInit = value;
                if (Profile != null)
                {
                    // The cast to long truncates, so 25.9 is stored in the profile as 25 while the
                    // cache keeps 25.9.
                    Profile.TempInit = (long)_tempInit;
                }


                if (T1 < value)
                {
                    T1 = value;
                }
            }
        }

        /// <summary>
        /// Values below TInit are raised to TInit before storing, for example TInit 25 and value 10
        /// gives 25.
        /// </summary>
        public double T1
        {
            get { return _t1; }
            set
            {
                if (TInit > value) value = TInit;

                //Sichern im Profil nicht vergessen.
                _t1 = value;
                if (Profile != null)
                {
                    Profile.Temp1 = (long)_t1;
                }


                // Cascade step: T2 runs its own setter, which can in turn raise T3 and T3Desolder.
                if (T2 < value)
                {
                    T2 = value;
                }
            }
        }

        /// <summary>
        /// Clamped to at least T1. Both peak temperatures are then raised to at least T2.
        /// </summary>
        public double T2
        {
            get { return _t2; }
            set
            {
                if (_t1 > value) value = _t1;

                //Sichern im Profil nicht vergessen.
                _t2 = value;
                if (Profile != null)
                {
                    Profile.Temp2 = (long)_t2;
                }


                if (T3 < value)
                {
                    T3 = value;
                }

                if (T3Desolder < value)
                {
                    T3Desolder = value;
                }
            }
        }

        /// <summary>
        /// Clamped to at least T2. With synchronisation on, T3Desolder is set to the same value
        /// before the profile's Temp3 is written.
        /// </summary>
        public double T3
        {
            get { return _t3; }
            set
            {
                if (_t2 > value) value = _t2;

                //Sichern im Profil nicht vergessen.
                _t3 = value;

                if (_synchronisation)
                {
                    T3Desolder = _t3;
                }

                //Sichern im Profil nicht vergessen.
                if (Profile != null)
                {
                    Profile.Temp3 = (long)_t3;
                }

            }
        }

        /// <summary>
        /// Clamped to at least T2 only; it has no link to T3 unless synchronisation copies it.
        /// </summary>
        public double T3Desolder
        {
            get { return _temp3Desolder; }
            set
            {
                if (_t2 > value) value = _t2;

                //Sichern im Profil nicht vergessen.
                _temp3Desolder = value;

                //Sichern im Profil nicht vergessen.
                if (Profile != null)
                {
                    Profile.Temp3Desolder = (long)_temp3Desolder;
                }
            }
        }
        #endregion

        #region calculated values time

        /// <summary>
        /// Times are clamped to 0 to 300, then truncated to int in the profile, so 49.8 becomes 49
        /// there.
        /// </summary>
        public double Time1
        {
            get { return _time1; }
            set
            {
                if (value < 0) value = 0;
                if (value > 300) value = 300;


                _time1 = value;
                if (Profile != null)
                {
                    Profile.Time1 = (int)_time1;
                }
            }
        }

        public double Time2
        {
            get { return _time2; }
            set
            {
                if (value < 0) value = 0;
                if (value > 300) value = 300;

                _time2 = value;
                if (Profile != null)
                {
                    Profile.Time2 = (int)_time2;
                }
            }
        }

        public double Time3
        {
            get { return _time3; }
            set
            {
                if (value < 0) value = 0;
                if (value > 300) value = 300;

                _time3 = value;
                if (Profile != null)
                {
                    Profile.Time3 = (int)_time3;
                }
            }
        }

        /// <summary>
        /// Same 0 to 300 clamp as the other times, and with synchronisation on, Time4Desolder
        /// follows the clamped value.
        /// </summary>
        public double Time4
        {
            get { return _time4; }
            set
            {
                if (value < 0) value = 0;
                if (value > 300) value = 300;

                _time4 = value;
                if (Profile != null)
                {
                    Profile.Time4 = (int)_time4;
                }

                if (_synchronisation)
                {
                    Time4Desolder = _time4;
                }
            }
        }

        /// <summary>
        /// Desolder hold time, clamped like the other times; it is set directly or copied from
        /// Time4 when synchronised.
        /// </summary>
        public double Time4Desolder
        {
            get { return _time4Desolder; }
            set
            {
                if (value < 0) value = 0;
                if (value > 300) value = 300;

                _time4Desolder = value;
                if (Profile != null)
                {
                    Profile.Time4Desolder = (int)_time4Desolder;
                }
            }
        }
        #endregion

        #region HeaterConfig methods

        /// <summary>
        /// Copies 18 settings from the given heater configuration into each of the profile's four
        /// heater configurations. A null source returns at once, and a profile must already be
        /// assigned because Profile is read without a check.
        /// </summary>
        public void SetAllHeaterConfigValuesEqual(IPridanexHeaterConfig heaterConfig)
        {
            if (heaterConfig == null) return;
            // The index picks HeatertConfig1 to HeatertConfig4 in turn.
            for (var i = 0; i < 4; i++)
            {
                IPridanexHeaterConfig targetHeaterConfig = null;
                switch (i)
                {
                    case 0:
                        targetHeaterConfig = Profile.HeatertConfig1;
                        break;
                    case 1:
                        targetHeaterConfig = Profile.HeatertConfig2;
                        break;
                    case 2:
                        targetHeaterConfig = Profile.HeatertConfig3;
                        break;
                    case 3:
                        targetHeaterConfig = Profile.HeatertConfig4;
                        break;
                }
                // Slots the profile leaves null are skipped instead of created.
                if (targetHeaterConfig != null)
                {

                    targetHeaterConfig.Balance = heaterConfig.Balance;
                    targetHeaterConfig.BoostBotHeater1 = heaterConfig.BoostBotHeater1;
                    targetHeaterConfig.BoostBotHeater2 = heaterConfig.BoostBotHeater2;
                    targetHeaterConfig.BoostBotHeater3 = heaterConfig.BoostBotHeater3;
                    targetHeaterConfig.BotHeater1Enable = heaterConfig.BotHeater1Enable;
                    targetHeaterConfig.BotHeater2Enable = heaterConfig.BotHeater2Enable;
                    targetHeaterConfig.BotHeater3Enable = heaterConfig.BotHeater3Enable;
                    targetHeaterConfig.ControlMode = heaterConfig.ControlMode;
                    targetHeaterConfig.FanSpeed = heaterConfig.FanSpeed;
                    targetHeaterConfig.BotHeater1Fixed = heaterConfig.BotHeater1Fixed;
                    targetHeaterConfig.BotHeater2Fixed = heaterConfig.BotHeater2Fixed;
                    targetHeaterConfig.BotHeater3Fixed = heaterConfig.BotHeater3Fixed;
                    targetHeaterConfig.ContactOffset = heaterConfig.ContactOffset;
                    targetHeaterConfig.HotAirEnable = heaterConfig.HotAirEnable;
                    targetHeaterConfig.IR2FanBalance = heaterConfig.IR2FanBalance;
                    targetHeaterConfig.PipetteEnable = heaterConfig.PipetteEnable;
                    targetHeaterConfig.TopHeater1Enable = heaterConfig.TopHeater1Enable;
                    targetHeaterConfig.TopHeater2Enable = heaterConfig.TopHeater2Enable;
                }
            }
        }
        #endregion
    }
}
