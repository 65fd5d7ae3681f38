using EvdeNo.MotionControl;

namespace PRIDANEX.Profile
{
    public partial class Types
    {
        /// <summary>
        /// All fields start at 0 or false.
        /// </summary>
        public class MotorState
        {
            public int State = 0;                        // Actual State                   
            public int Version = 0;                      // Version of the Controller

            // State of the Slave Control
            public bool InProgress = false;            // Processing
            public bool InUse = false;                 // Used
            public bool ReadyForPolling = false;       // Ready for polling 
            public bool PositioningError = false;      // Slave has a PositionError. A new execution command is required
            public bool JavaError = false;             // Motor System has a JavaError. Error message should be shown and the Operator should remove the Obstacle 			
        }

        /// <summary>
        /// Plain int constants: 0 means enabled and 1 means blocked.
        /// </summary>
        public class LimitStopState
        {
            public const int Enabled = 0;
            public const int Blocked = 1;

        }

        public class MotorProperties
        {
            public MotorState MotorState = new MotorState();
            public LimitStopAxis LimitStopAxis = new LimitStopAxis();
        }

        /// <summary>
        /// These fields are mutable statics, so any code can change a direction for the whole
        /// process. The values match sums of the single-axis limit values X 1, Y 2 and Z 4: 3 = 1 +
        /// 2 (X and Y), and 7 = 1 + 2 + 4 (all three).
        /// </summary>
        public static class ValidDirections
        {
            public static int DevicePosition = 7;
            public static int TestPosition = 7;
            public static int PickerDevicePosition = 7;
            public static int CalibrationStartPositionX = 7;      // this direction leaves the camera view
            public static int CalibrationStopPositionX  = 7;      // this direction leaves the camera view
            public static int CalibrationStartPositionY  = 7;     // this direction leaves the camera view
            public static int CalibrationStopPositionY  = 7;      // this direction leaves the camera view
            public static int TargetPosition = 7;                 // Target
            public static int ReferencePosition = 7;              // RefPos

            // direction of the Limits
            public static int LimitXRight = 1;
            public static int LimitXLeft = 1;
            public static int LimitYLeft = 2;
            public static int LimitYRight = 2;
            public static int LimitZLeft = 4;
            public static int LimitZRight = 4;

            // direction of calibrate steps on X and Y 
            public static int ImageToMotorCalibrationStart = 3;
            public static int ImageToMotorCalibrationEnd = 3;

            public static int PickerTransportPieceZ = 4;

            public static int LaserPosition = 3;
            public static int HeatingPosition = 3;
            public static int CameraPosition = 3;
            public static int ClipboardPosition = 3;
            public static int ParkingPosition = 7;
            public static int DippAndPrintPosition = 7;
            public static int PickerPosition = 7;

            public static int SwitchOffPosition = 4;

            public static int SlowerZSpeed = 4;
            public static int ChangePlacementNozzle = 7;
            public static int InitHeatingHead = 3;
        }
        /// <summary>
        /// Like the other axis classes, every setting here is a mutable static shared by the whole
        /// process.
        /// </summary>
        public static class MotorX
        {
            public static int ReducedMaxFrequency = 1000;       
            public static int WriteDrivingSet = 1;             // write 1 == write tableset; 0 == don't write tableset
            public static int StepsOverrun = 100;

            public static int Gradient = 2000;                  // Default lower values for first steps (control sensitivity)
            public static int PolePairs = 100;                 // Size of the steps

            /// <summary>
            /// X uses a different InversPolarity from Y, Z and Phi (0xFF019F), and only X has
            /// InitBoard, so each axis must be changed on its own.
            /// </summary>
            public static int InversPolarity = 0xFB019D;          // PhaseB (17 & 18) [1] inverted; GPIO (G3) -Hindernis- [1] not inverted; 
                                                                //GPI (Input) [0] inverted, is ok for motor and must be active LOW.
            public static int InitBoard = 0xFF019D;
            public static int InputB = 0xA;                        // Change pin #27 to GPIO
        }

        public static class MotorY
        {
            public static int ReducedMaxFrequency = 1000;       
            public static int WriteDrivingSet = 1;             // write 1 == write tableset; 0 == don't write tableset
            public static int StepsOverrun = 100;
            public static int Gradient = 2000;                  // Default lower values for first steps (control sensitivity)
            public static int PolePairs = 100;                 // Size of the steps
            public static int InversPolarity = 0xFF019F;      // PhaseB (17 & 18) [1] inverted; GPIO (G3) -Hindernis- [1] not inverted; GPI (Input) [0] inverted, is ok for motor and must be active LOW.
            public static int InputB = 0xA;                    // Change pin #27 to GPIO
        }

        public static class MotorZ
        {
            public static int ReducedMaxFrequency = 1000;       
            public static int WriteDrivingSet = 1;             // write 1 == write tableset; 0 == don't write tableset
            public static int StepsOverrun = 100;
            public static int Gradient = 2000;                  // Default lower values for first steps (control sensitivity)
            public static int PolePairs = 100;                 // Size of the steps
            public static int InversPolarity = 0xFF019F;      // PhaseB (17 & 18) [1] inverted; GPIO (G3) -Hindernis- [1] not inverted; GPI (Input) [0] inverted, is ok for motor and must be active LOW.
            public static int InputB = 0xA;                    // Change pin #27 to GPIO
        }

        /// <summary>
        /// Phi has no WriteDrivingSet or Gradient. Its StepsOverrun (20) and PolePairs (50) are
        /// smaller than those of X, Y and Z.
        /// </summary>
        public static class MotorPhi
        {
            public static int ReducedMaxFrequency = 1000;
            public static int StepsOverrun = 20;
            public static int PolePairs = 50;                // Size of the steps
            public static int InversPolarity = 0xFF019F;      // PhaseB (17 & 18) [1] inverted; GPIO (G3) -Hindernis- [1] not inverted; GPI (Input) [0] inverted, is ok for motor and must be active LOW.
            public static int InputB = 0xA;                    // Change pin #27 to GPIO
        }
    }
}
