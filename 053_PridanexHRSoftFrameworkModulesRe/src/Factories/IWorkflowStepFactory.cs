/*
 * Declares the contract for building each workflow step view model of the rework module. Every
 * method takes the active profile entity and returns a step view model of one concrete type, and
 * only the orient-element-and-board step takes a second argument. WorkflowStepFactory implements
 * it and supplies the hardware, setting and service dependencies itself, so callers need nothing
 * but the profile. Callers can therefore get step view models without knowing their constructor
 * arguments.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.DipElement;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.DipProcess;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.FinishOrientBoardWithVisionBox;
using Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow.WorklowStepViewModels.FinishWork;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.Inspection;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.MoveTrayToCenter;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.OrientBoard;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.OrientElement;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.OrientElementAndBoard;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.PrepareInspection;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.PrepareOrientBoardWithVisionBox;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.ReleaseElement;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.Solder;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.SpotElement;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.SupplyElement;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.SystemIsInAction;
using Pridanex.HRSoft.Framework.Modules.Rework.ViewModel.Workflow.WorklowStepViewModels.TakeUpComponent;

namespace Pridanex.HRSoft.Framework.Modules.Rework.Factories
{
    /// <summary>
    /// Which dependencies each step gets is left to the implementation. In WorkflowStepFactory
    /// every step built by one factory instance also shares a single sidebar view model, which this
    /// contract does not express.
    /// </summary>
    public interface IWorkflowStepFactory
    {
        //FinishWork    
        FinishReleaseElementWorkflowStepViewModel CreateFinishReleaseElementWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        /// <summary>
        /// In WorkflowStepFactory the finish and cancel steps are the only ones that receive the
        /// workflow manager and the Unity container.
        /// </summary>
        FinishWorkflowStepViewModel CreateFinishWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        //Cancel  
        CancelWorkflowStepViewModel CreateCancelWorkWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        // PrepareOrientBoardWithVisionBox
        PrepareOrientBoardWithVisionBoxViewModel CreatePrepareOrientBoardWithVisionBoxViewModel(IPridanexProfileEntity activeProfile);
        // FinishOrientBoardWithVisionBox
        FinishOrientBoardWithVisionBoxViewModel CreateFinishOrientBoardWithVisionBox(IPridanexProfileEntity activeProfile);
        // PrepareReleaseElement
        PrepareReleaseElementWorkflowStepViewModel CreatePrepareReleaseElementWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        // Desolder
        Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow.WorklowStepViewModels.Desolder.UseVisionBoxFordesolderWorkflowStepViewModel CreateUseVisionBoxFordesolderWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        /// <summary>
        /// The desolder step types are written with their full namespace here, while the
        /// implementation file imports that namespace and names them briefly; both refer to the
        /// same types.
        /// </summary>
        Pridanex.HRSoft.Framework.Modules.Rework.UI.ViewModel.Workflow.WorklowStepViewModels.Desolder.DesolderWorkflowStepViewModel CreateDesolderWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        /// <summary>
        /// Dip element and dip element process are two distinct step types. WorkflowStepFactory
        /// builds each of them from the sidebar and the profile alone.
        /// </summary>
        DipElementProcessWorkflowStepViewModel CreateDipElementProcessWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        DipElementWorkflowStepViewModel CreateDipElementWorkflowStepViewModel(IPridanexProfileEntity activeProfile);       
        /// <summary>
        /// The parameter here is named ativeProfile, while the implementation names it
        /// activeProfile. A call with a named argument must use the name of whichever static type
        /// the call is made through.
        /// </summary>
        InspectionWorkflowStepViewModel CreateInspectionWorkflowStepViewModel(IPridanexProfileEntity ativeProfile);
        MoveTrayInCenterWorkflowStepViewModel CreateMoveTrayInCenterWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        OrientBoardWorkflowStepViewModel CreateOrientBoardWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        /// <summary>
        /// isPlacement is the only extra argument in this contract. WorkflowStepFactory forwards it
        /// unchanged as the step's last constructor argument, so the meaning of the flag belongs to
        /// the step.
        /// </summary>
        OrientElementAndBoardWorkflowStepViewModel CreateOrientElementAndBoardWorklowStepViewModel(IPridanexProfileEntity activeProfile,bool isPlacement);
        OrientElementWorklowStepViewModel CreateOrientElementWorklowStepViewModel(IPridanexProfileEntity activeProfile);
        PrepareInspectionWorkflowStepViewModel CreatePrepareInspectionWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        ReleaseElementWorkflowStepViewModel CreateReleaseElementWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        SolderWorkflowStepViewModel CreateSolderWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        SpotElementWorkflowStepViewModel CreateSpotElementWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        /// <summary>
        /// Method names do not follow one pattern, for example
        /// CreateOrientElementAndBoardWorklowStepViewModel, CreateFinishOrientBoardWithVisionBox
        /// and CreatePlacingElementOnBoardWorkflowViewModel, so callers and implementers must match
        /// each name exactly.
        /// </summary>
        PrepareSupplyFromTrayWorkflowStepViewModel CreatePrepareSupplyFromTrayWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        PlacingElementOnBoardWorkflowViewModel CreatePlacingElementOnBoardWorkflowViewModel(IPridanexProfileEntity activeProfile);
        SupplyElementFromTrayWorkflowStepViewModel CreateSupplyElementFromTrayWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        /// <summary>
        /// Supply from board is a separate step with its own method from supply from tray. In
        /// WorkflowStepFactory the board variant gets only the sidebar and the profile, while the
        /// tray variant also gets localization.
        /// </summary>
        SupplyElementFromBoardWorkflowStepViewModel CreateSupplyElementFromBoardWorkflowStepViewModel(IPridanexProfileEntity activeProfile);
        OrientElementFromBoardViewModel CreateOrientElementFromBoardViewModel(IPridanexProfileEntity activeProfile);

    }
}
