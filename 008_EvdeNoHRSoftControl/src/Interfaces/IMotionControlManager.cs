/*
 * Declares motion control for the heating head and pipette: Init, a position move and a
 * ReferenzRun for each, all returning bool, plus ErrorOccurred.
 */
using EvdeNo.Common.Enums;
using EvdeNo.Common.Events;
using System;

namespace EvdeNo.HRSoftControl.Interfaces
{
    public interface IMotionControlManager
    {
        IComponentManager ComponentManager { get; set; }
        bool Initialized { get; }

        event EventHandler<PridanexErrorEventArgs> ErrorOccurred;

        bool Init();
        /// <summary>
        /// The heating head takes an enum position, while the pipette takes a plain int.
        /// </summary>
        bool MoveHeatingHeadToPosition(PridanexHeaterHeadPositionType position);
        bool MovePipetteToPosition(int position);
        bool ReferenzRunHeatingHead();
        bool ReferenzRunPipette();
    }
}
