/*
 * Contract for a disposable imaging controller. It exposes its current state and the vision box
 * adapter, captures images asynchronously with a success result, and resets imaging settings. It
 * also switches capture settings between live mode and comparator mode, the latter chosen by lens
 * type.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Manager
{
    using Enums;
    using Others;
    using System;
    using System.Threading.Tasks;
    using Device.CalnoMex.Interfaces;

    public interface ICalnoMexControlManager : IDisposable
    {
        #region Properties

        ICalnoMexState ImageProcessingState { get; }

        ICalnoMexAdapter VisionBoxAdapter { get; }

        #endregion  Properties

        #region Method

        Task<bool> CaptureImageAsync();

        Task<bool> ResetImagingSettings();

        Task SetVbSettingsForComperatorMode(ObjectLensType optic);

        Task SetVbSettingForLiveMode();

        #endregion  Method
    }
}
