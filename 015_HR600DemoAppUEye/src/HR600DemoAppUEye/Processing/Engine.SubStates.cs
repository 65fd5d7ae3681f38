using DorviTro.Core.Processing;

namespace HR600DemoAppUEye.Processing
{
    public partial class Engine : Sequencer<Engine.States, Engine.Cmds>
    {
        /// <summary>
        /// Sub-state numbers that code outside a state's own switch compares with SubState.
        /// </summary>
        public static class SubStates
        {
            // The overlay sub-states in which a template may be taught (MatchingTemplateDataManager).
            public const int RegardJobPosition = (int)PositioningSubStates.CreateOverlayImage;
            public const int JobPositioning = (int)PositioningSubStates.RotateAndTranslatePinOverlay;
            public const int RegardDipPosition = (int)DipPositioningSubStates.CreateOverlayImage;
            public const int DipPositioning = (int)DipPositioningSubStates.RotateAndTranslatePinOverlay;
            public const int RegardPrintPosition = (int)PrintPositioningSubStates.CreateOverlayImage;
            public const int PrintPositioning = (int)PrintPositioningSubStates.RotateAndTranslatePinOverlay;

            // RepeatPositioning: the overlay sub-state of Positioning (Start), PrintPositioning (Stop)
            // and DipPositioning (Goto), and the matching sub-state each one falls back to.
            public const int DetectComponent_RepeatMatching_Start = (int)PositioningSubStates.RotateAndTranslatePinOverlay;
            public const int DetectComponent_RepeatMatching_Stop = (int)PrintPositioningSubStates.RotateAndTranslatePinOverlay;
            public const int DetectComponent_RepeatMatching_Goto = (int)DipPositioningSubStates.RotateAndTranslatePinOverlay;
            public const int DetectComponent_Start = (int)PositioningSubStates.FindBestMatchingPosition;
            public const int DetectComponent_Stop = (int)PrintPositioningSubStates.FindBestMatchingPosition;
            public const int DetectComponent_Goto = (int)DipPositioningSubStates.FindBestMatchingPosition;
        }

        /// <summary>
        /// Speed value of the soldering sequence: the mode of its axis moves and the value it gives
        /// MovePipette and MoveHeatingHead.
        /// </summary>
        private enum ScalingMode
        {
            Normal = 0,
            Fast = 1,
            Slow = 2
        }

        public enum TestLiftScalingSubStates
        {
            Init,
            Reference,
            MoveToPosition,
            GrabBottomImage,
            LiftPicker,
            GrabBottomImage_Lifted,
            CalculateAndShowMeanPixelDifference,
            CloseFileAndShowFile,
            EndProcessing
        }

        public enum TestRelativeImageToMotorConversionSubStates
        {
            Init,
            MoveToPosition,
            GrabImageAndFindPickerPosition,
            Lift,
            CalculateAndShowErrorsInPixels,
            CloseFileAndShowFile,
            EndProcessing
        }

        public enum TestRotationSubStates
        {
            CalculateFactorRotationAngleToMotorPhi,
            MoveToCalibrationPosition,
            SwitchOnVacuum,
            MoveToVacuumPosition,
            Rotation,
            MoveHomePosition
        }
    }
}
