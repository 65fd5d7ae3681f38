/*
 * Holds one motor's configuration, read from and written back to one section of an XML settings
 * object, together with the text codes that stand for motor commands. The constructor gives every
 * command an empty actual value and then loads the numeric parameters through InitFromXML.
 * InitFromXML looks up each parameter's XML key in MotorParameterXmlName and stores the parsed
 * integers in a dictionary keyed by EnMotorParameter. WriteToXML uses the same key table in the
 * other direction. GetMotorCommandFromChar maps a received code back to its command by scanning
 * MotorCommandChar.
 */
using System;
using System.Collections.Generic;
using DorviTro.Core.Diagnostics;
using PRIDANEX.Profile;

namespace COM
{
    public class MotorParameter
    {
        #region fields

        private readonly int _id;
        /// <summary>
        /// Numeric parameters by kind. A key exists only after it was parsed from XML or set
        /// through SetValue, so GetValue on a key whose XML entry failed throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<EnMotorParameter, int> _motorParameter = new Dictionary<EnMotorParameter, int>();
        /// <summary>
        /// Last reported value per command, as text. The constructor adds every EnMotorCommand with
        /// an empty string, so SetActualValue only ever overwrites.
        /// </summary>
        private readonly Dictionary<EnMotorCommand, string> _motorActualParameter = new Dictionary<EnMotorCommand, string>();

        /// <summary>
        /// The XML store and section name are shared by InitFromXML and WriteToXML, so reads and
        /// writes address the same section.
        /// </summary>
        private readonly Xml _xml;
        private readonly string _section;

        /// <summary>
        /// Stays "default" until Name is set; nothing here reads it from XML.
        /// </summary>
        private string _name = "default";
        /// <summary>
        /// Only InitFromXML copies values from the dictionary into these backing fields. Setting
        /// DriveStepAngle, MicroSteps or Gradient later leaves _motorParameter, and so WriteToXML,
        /// unchanged.
        /// </summary>
        private int _driveStepAngle;
        private int _microSteps;
        private int _gradient;

        #endregion

        #region Externally accessible methods to read/write communication parameter

        /// <summary>
        /// Returns the live dictionary, so a caller's changes show up in GetValue and WriteToXML.
        /// </summary>
        public Dictionary<EnMotorParameter, int> GetAllParameter()
        {
            return _motorParameter;
        }

        public Dictionary<EnMotorCommand, string> GetAllActualParameter()
        {
            return _motorActualParameter;
        }

        public int GetValue(EnMotorParameter parameter)
        {
            return _motorParameter[parameter];
        }

        /// <summary>
        /// The indexer adds a new key or replaces an existing value, so it never throws on a
        /// missing key.
        /// </summary>
        public void SetValue(EnMotorParameter parameter, int value)
        {
            _motorParameter[parameter] = value;
        }

        public void SetActualValue(EnMotorCommand cmd, string value)
        {
            _motorActualParameter[cmd] = value;
        }

        #endregion

        public int Id
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Unlike DriveStepAngle, MicroSteps and Gradient, these auto-properties are not filled by
        /// InitFromXML. They stay 0 until a caller sets them.
        /// </summary>
        public int Address { get; set; }
        public int Current { get; set; }
        public int Holdupcurrent { get; set; }
        public int DriveStepAngle
        {
            get { return _driveStepAngle; }
            set { _driveStepAngle = value; }
        }
        public int TypeLimitSwitch { get; set; }
        public int InversPolarity { get; set; }
        public int InitBoard { get; set; }
        public int PolePairs { get; set; }
        public int InputB { get; set; }
        public int DirectionToLimitSwitch { get; set; }
        public int DefaultMinFrequency { get; set; }
        public int DefaultMaxFrequency { get; set; }
        public int ReducedMaxFrequency { get; set; }
        public int DefaultAccelerateRamp { get; set; }
        public int DefaultBreakRamp { get; set; }
        public int FrequencyToLimitSwitch { get; set; }
        public int EndSwitchProperty { get; set; }
        public int MicroSteps
        {
            get { return _microSteps; }
            set { _microSteps = value; }
        }
        public int SingleStep { get; set; }
        public int ReversalOffset { get; set; }
        public int Repetition { get; set; }
        public int Interrupt { get; set; }
        public int StepsOverrun { get; set; }
        public int Gradient
        {
            get { return _gradient; }
            set { _gradient = value; }
        }

        public MotorParameter(int id, Xml xml, string section)
        {
            _xml = xml;
            _section = section;

            _id = id;
            // Pre-filling every command key lets later code index _motorActualParameter without
            // checking that the key is present.
            Array arrayEnMotorCommand = Enum.GetValues(typeof(EnMotorCommand));
            foreach (EnMotorCommand cmd in arrayEnMotorCommand)
            {
                _motorActualParameter.Add(cmd, "");
            }

            InitFromXML();
        }

        public void InitFromXML()
        {
            // The getter builds a fresh table on each call, so it is taken once before the loop.
            Dictionary<EnMotorParameter, string> motorParameter = MotorParameterXmlName;

            foreach (var item in motorParameter)
            {
                try
                {
                    int parameter;
                    // A missing entry gives null or an empty string, and text such as "abc" fails
                    // TryParse. In either case the problem is logged, reported as error 10002 and
                    // skipped, so that key keeps its earlier value or stays absent on a first
                    // load.
                    var sParameter = _xml.GetValue(_section, item.Value) as string;
                    if (string.IsNullOrEmpty(sParameter) || !Int32.TryParse(sParameter, out parameter))
                    {
                        Trace.Write(TraceTypes.InfoCritical, "ErrorWhileReadingXml: xml.GetValue('" + _section + "', '" + item.Value + "') = " + (sParameter ?? "[NULL]"));

                        ExceptionHandling.OnCallError(10002, 1, true);
                        continue;
                    }

                    // Indexer assignment lets a second call of InitFromXML overwrite the values
                    // from the first.
                    _motorParameter[item.Key] = parameter;

                    // Compares against the enum name. For example, a "microSteps" value of "16"
                    // lands in both _motorParameter[MicroSteps] and _microSteps.
                    if (String.Compare(item.Key.ToString(), "DriveStepAngle", StringComparison.Ordinal) == 0)
                        _driveStepAngle = parameter;
                    if (String.Compare(item.Key.ToString(), "MicroSteps", StringComparison.Ordinal) == 0)
                        _microSteps = parameter;
                    if (String.Compare(item.Key.ToString(), "Gradient", StringComparison.Ordinal) == 0)
                        _gradient = parameter;

                }
                catch (Exception ex)
                {
                    // Any other exception from the XML lookup is reported the same way, and the
                    // loop moves on to the next parameter.
                    Trace.Write(TraceTypes.InfoCritical, string.Format("ErrorWhileReadingXml: {0}", ex));
                    ExceptionHandling.OnCallError(10002, 1, true);
                }
            }
        }

        public void WriteToXML()
        {
            // Iterates the enum rather than the dictionary. A parameter that never loaded throws
            // inside the try and is reported as error 10002, and the remaining parameters are
            // still written.
            Array arrayEnMotorParameter = Enum.GetValues(typeof(EnMotorParameter));
            foreach (EnMotorParameter param in arrayEnMotorParameter)
            {
                try
                {
                    _xml.SetValue(_section, MotorParameterXmlName[param], _motorParameter[param]);
                }
                catch (Exception)
                {
                    Trace.Write(TraceTypes.InfoCritical, string.Format("ErrorWhileReadingXml"));
                    ExceptionHandling.OnCallError(10002, 1, true);
                }
            }
        }

        /// <summary>
        /// Built anew on each get. Every EnMotorCommand except Unknown has a code. InversPolarity
        /// and InitBoard share "h", and several codes are longer than one character.
        /// </summary>
        public static Dictionary<EnMotorCommand, string> MotorCommandChar
        {
            get
            {
                var motorCommandChar = new Dictionary<EnMotorCommand, string>
                {
                    {EnMotorCommand.Start, "A"},
                    {EnMotorCommand.MotorModus, "p"},
                    {EnMotorCommand.Current, "i"},
                    {EnMotorCommand.HoldUpCurrent, "r"},
                    {EnMotorCommand.DriveStepAngle, "a"},
                    {EnMotorCommand.TypeLimitSwitch, "e"},
                    {EnMotorCommand.InversPolarity, "h"},
                    {EnMotorCommand.InitBoard, "h"},
                    {EnMotorCommand.MinFrequency, "u"},
                    {EnMotorCommand.MaxFrequency, "o"},
                    {EnMotorCommand.Direction, "d"},
                    {EnMotorCommand.LimitSwitchProperty, "l"},
                    {EnMotorCommand.MicroSteps, "g"},
                    {EnMotorCommand.AccelerateRamp, "b"},
                    {EnMotorCommand.BreakRamp, "B"},
                    {EnMotorCommand.SetPosition, "s"},
                    {EnMotorCommand.ReadPosition, "C"},
                    {EnMotorCommand.MotorResponse, "j"},
                    {EnMotorCommand.Stop, "S"},
                    {EnMotorCommand.SendStatus, "J"},
                    {EnMotorCommand.WriteDrivingSet, ">"},
                    {EnMotorCommand.ReadDrivingSet, "|"},
                    {EnMotorCommand.LoadFromEEprom, "y"},
                    {EnMotorCommand.ReversalOffset, "z"},
                    {EnMotorCommand.Repetition, "W"},
                    {EnMotorCommand.Interrupt, "P"},
                    {EnMotorCommand.Sequence, "N"},
                    {EnMotorCommand.StartJavaScript, "(JA"},
                    {EnMotorCommand.SetOutput, "Y"},
                    {EnMotorCommand.ResetPosition, "D"},
                    {EnMotorCommand.GetVersion, "v"},
                    {EnMotorCommand.GetStatus, "$"},
                    {EnMotorCommand.LoadJavaPrg, "(J"},
                    {EnMotorCommand.ReadAddress, "M"},
                    {EnMotorCommand.SetID, ":mt"},
                    {EnMotorCommand.PolePairs, ":CL_motor_pp"},
                    {EnMotorCommand.InputB, ":port_in_b" }
                };

                return motorCommandChar;
            }
        }

        /// <summary>
        /// Linear search for the entry whose whole code equals c, so "(J" matches only LoadJavaPrg
        /// and not StartJavaScript's "(JA". Matching is case-sensitive: "A" gives Start and "a"
        /// gives DriveStepAngle. For "h" the result is whichever of InversPolarity or InitBoard the
        /// dictionary yields first.
        /// </summary>
        public static EnMotorCommand GetMotorCommandFromChar(string c)
        {
            Dictionary<EnMotorCommand, string> motorCommandChar = MotorCommandChar;

            foreach (var pair in motorCommandChar)
            {
                if (CharArrayEquals(pair.Value, c))
                {
                    return pair.Key;
                }
            }
            // Reached when no code matched, which includes an empty string.
            return EnMotorCommand.Unknown;
        }

        /// <summary>
        /// Maps each of the 24 EnMotorParameter values to its XML key. LimitSwitchProperty is
        /// stored under "endSwitchProperty".
        /// </summary>
        public Dictionary<EnMotorParameter, string> MotorParameterXmlName
        {
            get
            {
                var motorParameterXmlName = new Dictionary<EnMotorParameter, string> 
                { 
                { EnMotorParameter.Current, "current" },
                { EnMotorParameter.HoldUpCurrent, "holdupcurrent" },
                { EnMotorParameter.DriveStepAngle, "driveStepAngle" },
                { EnMotorParameter.TypeLimitSwitch, "typeLimitSwitch" },
                { EnMotorParameter.InversPolarity, "inversPolarity" },
                { EnMotorParameter.InitBoard, "initBoard" },
                { EnMotorParameter.DirectionToLimitSwitch, "directionToLimitSwitch" }, 
                { EnMotorParameter.DefaultMinFrequency, "defaultMinFrequency" },
                { EnMotorParameter.DefaultMaxFrequency, "defaultMaxFrequency" },
                { EnMotorParameter.ReducedMaxFrequency, "reducedMaxFrequency" },
                { EnMotorParameter.DefaultAccelerateRamp, "defaultAccelerateRamp" },
                { EnMotorParameter.DefaultBreakRamp, "defaultBreakRamp" },
                { EnMotorParameter.FrequencyToLimitSwitch, "frequencyToLimitSwitch" },
                { EnMotorParameter.LimitSwitchProperty, "endSwitchProperty" },
                { EnMotorParameter.MicroSteps, "microSteps" },
                { EnMotorParameter.SingleStep, "singleStep" },
                { EnMotorParameter.ReversalOffset, "reversalOffset" },
                { EnMotorParameter.Repetition, "repetition" },
                { EnMotorParameter.Interrupt, "interrupt" },
                { EnMotorParameter.StepsOverrun, "stepsOverrun" },
                { EnMotorParameter.Gradient, "gradient" },
                { EnMotorParameter.WriteDrivingSet, "writeDrivingSet" },
                { EnMotorParameter.PolePairs, "polePairs" },
                { EnMotorParameter.InputB, "inputB"}  
                };

                return motorParameterXmlName;
            }
        }


        /// <summary>
        /// Ordinal, case-sensitive equality. A length mismatch returns early, and a null argument
        /// throws NullReferenceException.
        /// </summary>
        static bool CharArrayEquals(string c1, string c2)
        {
            if (c1.Length != c2.Length)
            {
                return false;
            }

            for (var i = 0; i < c1.Length; i++)
                if (c1[i] != c2[i])
                    return false;

            return true;
        }
    }
}
