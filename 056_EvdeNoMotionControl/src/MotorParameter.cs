/*
 * Keeps one motor's configuration: integer parameters read from one section of an XML parameter
 * store, plus one string slot per motor command for actual values. The constructor first fills
 * every command slot with an empty string and then calls InitFromXML. InitFromXML uses
 * MotorParameterXmlName to map each parameter to its XML key. Values that are missing or not
 * integers are logged and skipped, so they stay absent from the dictionary. Three parameters are
 * also copied into properties. WriteToXML writes the dictionary back to the same section. The
 * getters return the live dictionaries, so edits made by callers change this object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using EvdeNo.Common.FromBase;
using EvdeNo.MotionControl.Enums;
using EvdeNo.MotionControl.Interfaces;
using log4net;

namespace EvdeNo.MotionControl
{
    public class MotorParameter : IMotorParameter
    {
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds an entry for every EnMotorCommand from construction onward, so lookups by command
        /// never miss; each value starts as an empty string.
        /// </summary>
        private readonly Dictionary<EnMotorCommand, string> _motorActualParameter =
            new Dictionary<EnMotorCommand, string>();

        /// <summary>
        /// Holds only parameters whose XML value parsed or that were set through SetValue; all
        /// other keys are absent.
        /// </summary>
        private readonly Dictionary<EnMotorParameter, int> _motorParameter =
            new Dictionary<EnMotorParameter, int>();

        private readonly PridanexXmlParameter _pridanexXmlParameter;
        private readonly string _section;

        /// <summary>
        /// The section chosen here is used for both reading and writing. Loading runs inside the
        /// constructor, so the store must already hold the values when the object is created.
        /// </summary>
        public MotorParameter(int id, PridanexXmlParameter pridanexXmlParameter, string section)
        {
            _pridanexXmlParameter = pridanexXmlParameter;
            _section = section;

            Id = id;

            foreach (EnMotorCommand actualCmd in Enum.GetValues(typeof (EnMotorCommand)))
            {
                _motorActualParameter.Add(actualCmd, string.Empty);
            }
            InitFromXML();
        }

        #region IMotorParameter Members

        /// <summary>
        /// Only code in this assembly or in subclasses can change the Id.
        /// </summary>
        public int Id { get; protected internal set; }

        public int Address { get; set; }
        /// <summary>
        /// Mirrors the parameter as of the last InitFromXML; SetValue does not update this
        /// property.
        /// </summary>
        public int DriveStepAngle { get; set; }
        public int MicroSteps { get; set; }
        public int Gradient { get; set; }
        /// <summary>
        /// A new dictionary of 24 entries is built on every read, so changes made to the returned
        /// object are lost. The XML key does not always match the enum name, for example
        /// LimitSwitchProperty maps to "endSwitchProperty".
        /// </summary>
        public Dictionary<EnMotorParameter, string> MotorParameterXmlName
        {
            get
            {
                var dic = new Dictionary<EnMotorParameter, string>();
                dic.Add(EnMotorParameter.Current, "current");
                dic.Add(EnMotorParameter.HoldUpCurrent, "holdupcurrent");
                dic.Add(EnMotorParameter.DriveStepAngle, "driveStepAngle");
                dic.Add(EnMotorParameter.TypeLimitSwitch, "typeLimitSwitch");
                dic.Add(EnMotorParameter.InversPolarity, "inversPolarity");
                dic.Add(EnMotorParameter.InitBoard, "initBoard");
                dic.Add(EnMotorParameter.DirectionToLimitSwitch, "directionToLimitSwitch");
                dic.Add(EnMotorParameter.DefaultMinFrequency, "defaultMinFrequency");
                dic.Add(EnMotorParameter.DefaultMaxFrequency, "defaultMaxFrequency");
                dic.Add(EnMotorParameter.ReducedMaxFrequency, "reducedMaxFrequency");
                dic.Add(EnMotorParameter.DefaultAccelerateRamp, "defaultAccelerateRamp");
                dic.Add(EnMotorParameter.DefaultBreakRamp, "defaultBreakRamp");
                dic.Add(EnMotorParameter.FrequencyToLimitSwitch, "frequencyToLimitSwitch");
                dic.Add(EnMotorParameter.LimitSwitchProperty, "endSwitchProperty");
                dic.Add(EnMotorParameter.MicroSteps, "microSteps");
                dic.Add(EnMotorParameter.SingleStep, "singleStep");
                dic.Add(EnMotorParameter.ReversalOffset, "reversalOffset");
                dic.Add(EnMotorParameter.Repetition, "repetition");
                dic.Add(EnMotorParameter.Interrupt, "interrupt");
                dic.Add(EnMotorParameter.StepsOverrun, "stepsOverrun");
                dic.Add(EnMotorParameter.Gradient, "gradient");
                dic.Add(EnMotorParameter.WriteDrivingSet, "writeDrivingSet");
                dic.Add(EnMotorParameter.PolePairs, "polePairs");
                dic.Add(EnMotorParameter.InputB, "inputB");
                return dic;
            }
        }

        /// <summary>
        /// Returns the internal dictionary itself, not a copy.
        /// </summary>
        public Dictionary<EnMotorParameter, int> GetAllParameter()
        {
            return _motorParameter;
        }

        public Dictionary<EnMotorCommand, string> GetAllActualParameter()
        {
            return _motorActualParameter;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a parameter that was neither loaded nor set.
        /// </summary>
        public int GetValue(EnMotorParameter parameter)
        {
            return _motorParameter[parameter];
        }

        /// <summary>
        /// The indexer adds the key or overwrites it; the mirrored properties keep their old
        /// values.
        /// </summary>
        public void SetValue(EnMotorParameter parameter, int value)
        {
            _motorParameter[parameter] = value;
        }

        public void SetActualValue(EnMotorCommand cmd, string value)
        {
            _motorActualParameter[cmd] = value;
        }

        public void InitFromXML()
        {
            foreach (var mps in MotorParameterXmlName)
            {
                try
                {
                    // The "as string" cast turns a non-string result into null, which is then
                    // handled the same as a missing value.
                    var strVal = _pridanexXmlParameter.GetValue(_section, mps.Value) as string;
                    int mpVal;

                    // For example, "12" is stored as 12, while "", "abc" or "3.5" are logged and
                    // skipped. On a repeated load, a skipped key keeps its earlier value.
                    if (String.IsNullOrEmpty(strVal) || !Int32.TryParse(strVal, out mpVal))
                    {
                        _logger.Error("ErrorWhileReadingXml: xml.GetValue('" + _section + "', '" + mps.Value + "') = " + (strVal ?? "[NULL]"));
                        continue;
                    }

                    _motorParameter[mps.Key] = mpVal;

                    // Compares the enum member's name as text to pick the three parameters that
                    // also have their own properties.
                    if (String.Compare(mps.Key.ToString(), "DriveStepAngle", StringComparison.Ordinal) == 0)
                    {
                        DriveStepAngle = mpVal;
                    }

                    if (String.Compare(mps.Key.ToString(), "MicroSteps", StringComparison.Ordinal) == 0)
                    {
                        MicroSteps = mpVal;
                    }

                    if (String.Compare(mps.Key.ToString(), "Gradient", StringComparison.Ordinal) == 0)
                    {
                        Gradient = mpVal;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the store is logged, and the loop moves on to the next
                    // key, so one bad entry does not stop the rest from loading.
                    _logger.Error("ErrorWhileReadingXml", ex);
                }
            }
        }

        public void WriteToXML()
        {
            // Loops over every enum value, not over the name map. A value with no XML key, or with
            // no loaded value, throws KeyNotFoundException; it is caught below and that parameter
            // is not written.
            foreach (EnMotorParameter mp in Enum.GetValues(typeof (EnMotorParameter)))
            {
                try
                {
                    _pridanexXmlParameter.SetValue(_section, MotorParameterXmlName[mp],
                                          _motorParameter[mp]);
                }
                catch (Exception ex)
                {
                    // The error is logged, and the remaining parameters are still written.
                    _logger.Error("ErrorWhileReadingXml", ex);
                }
            }
        }

        #endregion
    }
}
