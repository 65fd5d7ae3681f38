/*
 * Holds the per-motor settings of a NanoTec drive as plain integer properties on top of the shared
 * MotorParameter base. It also maps each EnMotorCommand to the command string sent for it. Callers
 * fill in the settings after construction, since the constructor only hands id, XML source and
 * section to the base. GetMotorCommandFromChar runs the map backwards, turning a received command
 * string into its EnMotorCommand through an exact, case-sensitive comparison in CharArrayEquals.
 */
using System.Collections.Generic;
using COM.Interfaces;
using EvdeNo.Common.FromBase;
using EvdeNo.MotionControl;
using EvdeNo.MotionControl.Enums;

namespace COM
{
   public class MotorParameterNanoTec : MotorParameter, IMotorParameterNanoTec
    {
        private readonly string _section;
        private readonly PridanexXmlParameter _xml;
        private string _name = "default";

        /// <summary>
        /// The body is empty, so every integer setting below starts at zero and Name at "default"
        /// until a caller sets them.
        /// </summary>
        public MotorParameterNanoTec(int id,PridanexXmlParameter xml,string section):base(id,xml,section)
        {
        }

        /// <summary>
        /// Each read builds a new dictionary, so a caller can change the copy it gets without
        /// affecting later reads. Codes are case-sensitive: "s" is SetPosition while "S" is Stop.
        /// InversPolarity and InitBoard both use "h".
        /// </summary>
        public static Dictionary<EnMotorCommand, string> MotorCommandChar 
        {
            get
             {
                 return new Dictionary<EnMotorCommand, string>()
                    {
                        {EnMotorCommand.Start,"A"},
                        {EnMotorCommand.MotorModus,"p"},
                        {EnMotorCommand.Current,"i"},
                        {EnMotorCommand.HoldUpCurrent,"r"},
                        {EnMotorCommand.DriveStepAngle,"a"},
                        {EnMotorCommand.TypeLimitSwitch,"e"},
                        {EnMotorCommand.InversPolarity,"h"},
                        {EnMotorCommand.InitBoard,"h"},
                        {EnMotorCommand.MinFrequency,"u"},
                        {EnMotorCommand.MaxFrequency,"o"},
                        {EnMotorCommand.Direction,"d"},
                        {EnMotorCommand.LimitSwitchProperty,"l"},
                        {EnMotorCommand.MicroSteps,"g"},
                        {EnMotorCommand.AccelerateRamp,"b"},
                        {EnMotorCommand.BreakRamp,"B"},
                        {EnMotorCommand.SetPosition,"s"},
                        {EnMotorCommand.ReadPosition,"C"},
                        {EnMotorCommand.MotorResponse,"j"},
                        {EnMotorCommand.Stop,"S"},
                        {EnMotorCommand.SendStatus,"J"},
                        {EnMotorCommand.WriteDrivingSet,">"},
                        {EnMotorCommand.ReadDrivingSet,"|"},
                        {EnMotorCommand.LoadFromEEprom,"y"},
                        {EnMotorCommand.ReversalOffset,"z"},
                        {EnMotorCommand.Repetition,"W"},
                        {EnMotorCommand.Interrupt,"P"},
                        {EnMotorCommand.Sequence,"N"},
                        {EnMotorCommand.StartJavaScript,"(JA"},
                        {EnMotorCommand.SetOutput,"Y"},
                        {EnMotorCommand.ResetPosition,"D"},
                        {EnMotorCommand.GetVersion,"v"},
                        {EnMotorCommand.GetStatus,"$"},
                        {EnMotorCommand.LoadJavaPrg,"(J"},
                        {EnMotorCommand.ReadAddress,"M"},
                        {EnMotorCommand.SetID,":mt"},
                        {EnMotorCommand.PolePairs, ":CL_motor_pp"},
                        {EnMotorCommand.InputB,":port_in_b"},
                    };
            }
        }

        public string Name 
        {
            get { return _name; }
            set { _name = value; }
        }

        public int Current
        {
            get;set;
        }

        public int Holdupcurrent
        {
            get;set;
        }

        public int TypeLimitSwitch
        {
            get;set;
        }

        public int InversPolarity
        {
            get;set;
        }

        public int InitBoard
        {
            get;set;
        }

        public int PolePairs
        {
            get;set;
        }

        public int InputB
        {
            get;set;
        }

        public int DirectionToLimitSwitch
        {
            get;set;
        }

        public int DefaultMinFrequency
        {
            get;set;
        }

        public int DefaultMaxFrequency
        {
            get;set;
        }

        public int ReducedMaxFrequency
        {
            get; set;
        }

        public int DefaultAccelerateRamp
        {
            get;set;
        }

        public int DefaultBreakRamp
        {
            get;set;
        }

        public int FrequencyToLimitSwitch
        {
            get;set;
        }

        public int EndSwitchProperty
        {
            get;set;
        }

        public int SingleStep
        {
            get;set;
        }

        public int ReversalOffset
        {
            get;set;
        }

        public int Repetition
        {
            get;set;
        }

        public int Interrupt
        {
            get;set;
        }

        public int StepsOverrun
        {
            get;set;
        }

        /// <summary>
        /// Does a reverse lookup by a linear scan over a freshly built map, and only a whole-string
        /// match counts. So "(J" gives LoadJavaPrg, "(JA" gives StartJavaScript, and "x" falls
        /// through to Unknown. For "h", which two commands share, the result is whichever of them
        /// the enumeration reaches first.
        /// </summary>
        public static EnMotorCommand GetMotorCommandFromChar(string c)
        {
            foreach (var e in MotorCommandChar)
            {
                if (CharArrayEquals(e.Value, c))
                {
                    return e.Key;
                }
            }
            // Returned when no entry matches, including codes with extra or missing characters
            // such as "A1".
            return EnMotorCommand.Unknown;
        }

        /// <summary>
        /// Compares two strings character by character. Unequal lengths fail at once; otherwise
        /// characters are compared pairwise and the first difference returns false, so "o" against
        /// "O" is false. c2 must not be null, because its Length is read before any character is
        /// compared.
        /// </summary>
        private static bool CharArrayEquals(string c1, string c2)
        {
            if (c1.Length != c2.Length)
                return false;

            for (var i =0;i<c1.Length;i++)
            {
                if (c1[i] != c2[i])
                    return false;
            }

            return true;
        }
    }
}
