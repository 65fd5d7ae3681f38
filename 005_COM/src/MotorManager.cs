/*
 * Builds and configures the motors from two XML parameter sets. The constructor first reads the
 * Motors section, whose count decides how many MotorNanoTec objects are made. It then loads each
 * motor's own section before creating that motor. Finally it pushes the three loaded monitoring
 * settings down to every motor. The Set methods without arguments copy the manager's current
 * property values to the motors, while their overloads apply a given value directly and leave the
 * manager's fields unchanged. Motors live at indexes 1 to Count, and this class never assigns
 * index 0 of the array.
 */
using PRIDANEX.Profile;
using static PRIDANEX.Profile.Types;
using EvdeNo.Common.FromBase;


namespace COM
{
    /// <summary>
    /// Managed die Motoren
    /// </summary>
    public class MotorManager
    {
        /// <summary>
        /// Source for the Motors block and the per-motor sections, and also handed to each
        /// MotorNanoTec.
        /// </summary>
        private readonly PridanexXmlParameter iXmlSettings;
        /// <summary>
        /// Only passed on to each MotorNanoTec; this class reads nothing from it itself.
        /// </summary>
        private readonly PridanexXmlParameter iXmlPositions;
        /// <summary>
        /// Indexed by motor address, so Motor[1] is the first motor. The length is fixed at count +
        /// 1 when the constructor runs.
        /// </summary>
        public MotorNanoTec[] Motor;

        /// <summary>
        /// Starts as true and can be overwritten by LoadMotorParameter through its ref call.
        /// </summary>
        private bool controlByAutoStatusAcknowledge = true;
        private bool controlByMotorDrivingTime;
        /// <summary>
        /// Starts at 4 and can be replaced by the Motors/count entry; it bounds every loop over
        /// Motor.
        /// </summary>
        private int count = 4;
        private double motorDrivingTimeOffset;

        public MotorManager(PridanexXmlParameter xmlSettings, PridanexXmlParameter xmlPositions)
        {
            iXmlSettings = xmlSettings;
            iXmlPositions = xmlPositions;
            // This must run before the array is sized, because it may replace count; if count is
            // read as 3, the array gets 4 slots and motors 1 to 3 are built.
            LoadMotorParameter();
            Motor = new MotorNanoTec[count + 1];
            for (int i = 1; i <= count; i++)
            {

                // Each motor's section is loaded before that motor is constructed.
                VerifyParameters(i);
                Motor[i] = new MotorNanoTec(i, iXmlSettings, iXmlPositions);
                // Parameter.Address is set to the same i the motor is stored under.
                Motor[i].Parameter.Address = i;
            }
            // These run only after all motors exist, since each loops over Motor[1..count] and
            // would reach an empty slot otherwise; they copy the values just read from XML to
            // every motor.
            SetControlByAutoStatusAcknowledge();
            SetControlByMotorDrivingTime();
            SetMotorDrivingTimeOffset();
        }



        /// <summary>
        /// Soll der Motor anhand des Parameterstatus überwacht werden
        /// </summary>
        public bool ControlByAutoStatusAcknowledge
        {
            get { return controlByAutoStatusAcknowledge; }
            set { controlByAutoStatusAcknowledge = value; }
        }


        /// <summary>
        /// Soll der Motor anhand der Berechneten Aktorfahrtzeit überwacht werden
        /// </summary>
        public bool ControlByMotorDrivingTime
        {
            get { return controlByMotorDrivingTime; }
            set { controlByMotorDrivingTime = value; }
        }


        /// <summary>
        /// Motorenfahrtzeit plus Fahrtzeit
        /// </summary>
        public double MotorDrivingTimeOffset
        {
            // Read as a double from motorDrivingTimeOffset in the Motors section; the int overload
            // of SetMotorDrivingTimeOffset does not change it.
            get { return motorDrivingTimeOffset; }
            set { motorDrivingTimeOffset = value; }
        }


        /// <summary>
        /// Anzahl der Motoren im System
        /// </summary>
        public int Count
        {
            get { return count; }
            // Changing Count after construction does not resize Motor; a value above the array
            // length minus one makes the Set loops index past the end and throw.
            set { count = value; }
        }


        /// <summary>
        /// Soll der Motor anhand des Parameterstatus überwacht werden
        /// </summary>
        public void SetControlByAutoStatusAcknowledge()
        {
            // Copies the manager's stored flag to each motor, so a call after changing the
            // property brings all motors in line.
            for (int i = 1; i <= count; i++)
            {
                Motor[i].ControlByAutoStatusAcknowledge = ControlByAutoStatusAcknowledge;
            }
        }



        /// <summary>
        /// Soll der Motor anhand des Parameterstatus überwacht werden
        /// </summary>
        /// <param name="mode">Überwachung</param>
        public void SetControlByAutoStatusAcknowledge(bool mode)
        {
            // Applies mode to each motor but leaves the manager's own flag unchanged, so a later
            // call without arguments restores the stored value.
            for (int i = 1; i <= count; i++)
            {
                Motor[i].ControlByAutoStatusAcknowledge = mode;
            }
        }


        /// <summary>
        /// Soll der Motor anhand der Berechneten Aktorfahrtzeit überwacht werden
        /// </summary>
        public void SetControlByMotorDrivingTime()
        {
            for (int i = 1; i <= count; i++)
            {
                Motor[i].ControlByMotorDrivingTime = ControlByMotorDrivingTime;
            }
        }


        /// <summary>
        /// Soll der Motor anhand der Berechneten Aktorfahrtzeit überwacht werden
        /// </summary>
        /// <param name="mode">Überwachung</param>
        public void SetControlByMotorDrivingTime(bool mode)
        {
            // Same as the overload above, but with the given mode instead of the stored flag; the
            // manager's field keeps its old value.
            for (int i = 1; i <= count; i++)
            {
                Motor[i].ControlByMotorDrivingTime = mode;
            }
        }

        /// <summary>
        /// Lese den Offset der Fahrzeit plus Motorenfahrzeit
        /// </summary>
        public void SetMotorDrivingTimeOffset()
        {
            for (int i = 1; i <= count; i++)
            {
                Motor[i].MotorDrivingTimeOffset = MotorDrivingTimeOffset;
            }
        }


        /// <summary>
        /// Lese den Offset der Fahrzeit plus Motorenfahrzeit
        /// </summary>
        /// <param name="offset">Offset Wert</param>
        public void SetMotorDrivingTimeOffset(int offset)
        {
            // The int offset is widened to double for each motor; the manager's
            // MotorDrivingTimeOffset keeps its previous value.
            for (int i = 1; i <= count; i++)
            {
                Motor[i].MotorDrivingTimeOffset = offset;
            }
        }

        /// <summary>
        /// Reads the XML section named Motor plus the address into static fields of Types by ref;
        /// an address outside 1 to 4 matches no case and loads nothing.
        /// </summary>
        private void VerifyParameters(int address)
        {
            switch (address)
            {
                case 1:
                    // Each LoadParameter call names a section and a key, and the field passed by
                    // ref receives the value.
                    Inspector.LoadParameter(iXmlSettings, "Motor1", "reducedMaxFrequency",
                                            ref Types.MotorX.ReducedMaxFrequency);
                    Inspector.LoadParameter(iXmlSettings, "Motor1", "writeDrivingSet",
                                            ref Types.MotorX.WriteDrivingSet);
                    Inspector.LoadParameter(iXmlSettings, "Motor1", "stepsOverrun",
                                            ref Types.MotorX.StepsOverrun);
                    Inspector.LoadParameter(iXmlSettings, "Motor1", "gradient",
                                            ref Types.MotorX.Gradient);
                    Inspector.LoadParameter(iXmlSettings, "Motor1", "polePairs",
                                            ref Types.MotorX.PolePairs);
                    Inspector.LoadParameter(iXmlSettings, "Motor1", "inversPolarity",
                                            ref Types.MotorX.InversPolarity);
                    Inspector.LoadParameter(iXmlSettings, "Motor1", "initBoard",
                                            ref Types.MotorX.InitBoard);
                    Inspector.LoadParameter(iXmlSettings, "Motor1", "inputB",
                                           ref Types.MotorX.InputB);
                    break;
                case 2:
                    Inspector.LoadParameter(iXmlSettings, "Motor2", "reducedMaxFrequency",
                                            ref Types.MotorX.ReducedMaxFrequency);
                    Inspector.LoadParameter(iXmlSettings, "Motor2", "writeDrivingSet",
                                            ref Types.MotorX.WriteDrivingSet);
                    Inspector.LoadParameter(iXmlSettings, "Motor2", "stepsOverrun",
                                            ref Types.MotorY.StepsOverrun);
                    Inspector.LoadParameter(iXmlSettings, "Motor2", "gradient",
                                            ref Types.MotorY.Gradient);
                    Inspector.LoadParameter(iXmlSettings, "Motor2", "polePairs",
                                            ref Types.MotorX.PolePairs);
                    Inspector.LoadParameter(iXmlSettings, "Motor2", "inversPolarity",
                                           ref Types.MotorX.InversPolarity);
                    Inspector.LoadParameter(iXmlSettings, "Motor2", "initBoard",
                                            ref Types.MotorX.InitBoard);
                    Inspector.LoadParameter(iXmlSettings, "Motor2", "inputB",
                                            ref Types.MotorX.InputB);
                    break;
                case 3:
                    Inspector.LoadParameter(iXmlSettings, "Motor3", "reducedMaxFrequency",
                                            ref Types.MotorX.ReducedMaxFrequency);
                    Inspector.LoadParameter(iXmlSettings, "Motor3", "writeDrivingSet",
                                            ref Types.MotorX.WriteDrivingSet);
                    Inspector.LoadParameter(iXmlSettings, "Motor3", "stepsOverrun",
                                            ref Types.MotorZ.StepsOverrun);
                    Inspector.LoadParameter(iXmlSettings, "Motor3", "gradient",
                                            ref Types.MotorZ.Gradient);
                    Inspector.LoadParameter(iXmlSettings, "Motor3", "polePairs",
                                            ref Types.MotorX.PolePairs);
                    Inspector.LoadParameter(iXmlSettings, "Motor3", "inversPolarity",
                                            ref Types.MotorX.InversPolarity);
                    Inspector.LoadParameter(iXmlSettings, "Motor3", "initBoard",
                                            ref Types.MotorX.InitBoard);
                    Inspector.LoadParameter(iXmlSettings, "Motor3", "inputB",
                                           ref Types.MotorX.InputB);
                    break;
                case 4:
                    Inspector.LoadParameter(iXmlSettings, "Motor4", "reducedMaxFrequency",
                                            ref Types.MotorX.ReducedMaxFrequency);
                    Inspector.LoadParameter(iXmlSettings, "Motor4", "writeDrivingSet",
                                            ref Types.MotorX.WriteDrivingSet);
                    Inspector.LoadParameter(iXmlSettings, "Motor4", "stepsOverrun",
                                            ref Types.MotorPhi.StepsOverrun);
                    Inspector.LoadParameter(iXmlSettings, "Motor4", "gradient",
                                            ref Types.MotorZ.Gradient);
                    Inspector.LoadParameter(iXmlSettings, "Motor4", "polePairs",
                                            ref Types.MotorX.PolePairs);
                    Inspector.LoadParameter(iXmlSettings, "Motor4", "inversPolarity",
                                            ref Types.MotorX.InversPolarity);
                    Inspector.LoadParameter(iXmlSettings, "Motor4", "initBoard",
                                            ref Types.MotorX.InitBoard);
                    Inspector.LoadParameter(iXmlSettings, "Motor4", "inputB",
                                           ref Types.MotorX.InputB);
                    break;
            }
        }


        /// <summary>
        /// Parameter für den Motor Laden
        /// </summary>
        public void LoadMotorParameter()
        {
            // The fields passed by ref receive the values directly, which is why the constructor
            // can use count right after this call. Calling it later changes only the manager's
            // fields; the motors see them after the Set methods without arguments run, and a new
            // count does not resize Motor.
            Inspector.LoadParameter(iXmlSettings, "Motors", "count", ref count);
            Inspector.LoadParameter(iXmlSettings, "Motors", "controlAutoStatusAcknowledge",
                                    ref controlByAutoStatusAcknowledge);
            Inspector.LoadParameter(iXmlSettings, "Motors", "controlByMotorDrivingTime", ref controlByMotorDrivingTime);
            Inspector.LoadParameter(iXmlSettings, "Motors", "motorDrivingTimeOffset", ref motorDrivingTimeOffset);
        }
    }
}
