namespace Pridanex.HRSoft.Framework.Common.Interfaces.Manager
{
    using Enums;
    using Others;
    using System;
    using System.Threading.Tasks;

    public interface IPridanexMotionControlManager : IDisposable
    {
        #region Properties

        /// <summary>
        /// Microsteps per millimetre of heating-head travel; a 2 mm move needs twice this value,
        /// which may be fractional.
        /// </summary>
        double MicroStepsHeatingHeadForOneMillimeter { get; }

        /// <summary>
        /// The same scale for the pipette axis, kept separate from the heating-head factor.
        /// </summary>
        double MicroStepsPipetteForOneMillimeter { get; }

        IPridanexMotionControlState MotionControlState { get; }

        #endregion Properties

        #region Method

        Task<bool> ConnectAsync();

        bool Disconnect();

        /// <summary>
        /// Returns the position of the heating head and the pipette as a tuple. First value returns the heating head
        /// second value returns the pipette position
        /// </summary>
        Task<Tuple<int, int>> GetMotorPositionsAsync();

        /// <summary>
        /// Sets the GUI to the correct initial position
        /// </summary>
        Task PositionsOfMotionControlInitAsync();

        /// <summary>
        /// executes InitMotionControlBoard: this conmmand is neccessary for initialisition of the boards and machine parameters (from files on boards)
        /// Message cmd:5 register: 687
        /// </summary>
        Task<bool> InitMotionControlBoardAsync();

        double MicrometersAllowedToDriveWithComponent();

        Task<bool> MoveComponentAboveVisionBoxAsync();

        Task<bool> MoveComponentAboveVisionBoxPrintOffsetAsync();

        Task<bool> MoveHeatingHeadRelativeAsync(int mm);

        /// <summary>
        /// moves the heating head up and down once to break up underlyring component held by vacuum
        /// </summary>
        Task<bool> MoveHeatingHeadSecureToPositionAsync(PridanexHeaterHeadPositionType position);

        Task<bool> MoveHeatingHeadToContactAsync();

        Task<bool> MoveHeatingHeadToParkPositionAsync();

        Task<bool> MoveHeatingHeadToPositionAsync(PridanexHeaterHeadPositionType position);

        Task MoveMotorsToParkPositionAsync();

        Task<bool> MovePipetteCloseToBoardAsync();

        /// <summary>
        /// Pipette moves to rdy for contact position
        /// </summary>
        Task<bool> MovePipetteCloseToComponentAsync();

        /// <summary>
        /// These overloads differ by parameter type alone: a long is micrometres and an int is
        /// millimetres. A literal 5 moves 5 mm, while 5L moves 5 µm.
        /// </summary>
        Task<bool> MovePipetteRelativeAsync(long movementInMicrometer);

        Task<bool> MovePipetteRelativeAsync(int movementInMillimeter);

        /// <summary>
        /// In this case (including microstep registers) values are written directly to the current-position register
        /// of the Z-axis motor including microsteps.
        /// </summary>
        Task<bool> MovePipetteRelativeInMicrostepsSecureAsync(int microsteps);

        Task<bool> MovePipetteToAboveTrayPositionAsync();

        Task<bool> MovePipetteToContactAsync();

        Task<bool> ManualModeMovePipetteToContactAsync();

        Task<bool> MovePipetteToParkPositionAsync();

        Task<bool> MovePipetteToPositionAsync(int position);

        Task<bool> ManualModeMovePipetteToPositionAsync(int position);

        /// <summary>
        /// Takes raw motor steps, unlike MovePipetteToPositionAsync.
        /// </summary>
        Task<bool> MovePipetteToPositionByMotorStepsAsync(int positionInMotorSteps);

        /// <summary>
        /// Takes millimetres, while MovePipetteSlowAsync takes micrometres; 1 mm there is 1000.
        /// </summary>
        Task<bool> MovePipetteVerySlowAsync(int millimeter);

        Task<bool> MovePipetteSlowAsync(int micrometer);

        Task MoveToReferencePositionAsync();

        Task<bool> PutDownComponentAsync(Func<Task<bool>> motorAction, bool blowOff = false);

        /// <summary>
        /// Array overload: several motor actions report their results together as one bool array.
        /// </summary>
        Task<bool> PutDownComponentAsync(Func<Task<bool[]>> motorActions, bool blowOff = false);

        Task<bool> ReferenceMotorsAsync();

        Task<Tuple<int, int>> SetMotorPositionsAndDeltasAsync();

        /// <summary>
        /// Setting the both null positions (ergo heating head and pipette) thus component removal and positioning both references to zero
        /// </summary>
        void SetNullPositions(int motorValueHeatingHead, int motorValuePipette);

        int TakePositionWithDeltaComponent(int actualPosition);

        Task StopAllMotorsAsync();

        #endregion Method
    }
}
