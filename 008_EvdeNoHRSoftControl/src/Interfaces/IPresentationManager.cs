/*
 * Exposes eight manager interfaces read-only for the presentation side. It also offers the current
 * profile tree nodes, three firmware version strings, and info and error message events.
 */
using EvdeNo.Common.Interfaces;
using EvdeNo.HRSoftControl.Events;
using System;
using System.Collections.Generic;

namespace EvdeNo.HRSoftControl.Interfaces
{
    public interface IPresentationManager
    {
        IUserManager UserManager { get; }
        IProfileManager ProfileManager { get; }
        IConfigurationManager ConfigurationManager { get; }
        IWorkflowManager WorkflowManager { get; }
        ISolderManager SolderManager { get; }
        IMotionControlManager MotionControlManager { get; }
        IImageProcessingManager ImageProcessingManager { get; }
        IComponentManager ComponentManager { get; }
        List<IPridanexProfileTreeNode> ActualPridanexProfileTreeNodes { get; }
        bool Initialized { get; }
        string VersionNumberOfSystemBoardFirmware { get; }
        string VersionNumberOfMotionControlFirmware { get; }
        string VersionNumberOfImageProcessingFirmware { get; }

        bool Init();
        event EventHandler<InfoMessageEventArgs> InfoMessageReached;
        /// <summary>
        /// ErrorMessageReached reuses InfoMessageEventArgs, so both message events carry the same
        /// payload type.
        /// </summary>
        event EventHandler<InfoMessageEventArgs> ErrorMessageReached;
        /// <summary>
        /// Besides Init, this is the only action method declared.
        /// </summary>
        bool MakeReferenzRunOfMotionControl();
    }
}
