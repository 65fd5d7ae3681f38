namespace Pridanex.HRSoft.Framework.Common.Interfaces.Manager
{
    using System;
    using System.Threading.Tasks;

    using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
    using Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs;

    /// <summary>
    /// The <see cref="ISolderManager"/> interface definition.
    /// </summary>
    public interface ISolderManager : IDisposable
    {
        #region Public Events

        /// <summary>
        /// Gets or sets the event handler for <see cref="PridanexSolderStateChangedEventArgs"/> events.
        /// </summary>
        event EventHandler<PridanexSolderStateChangedEventArgs> SolderStateChanged;

        /// <summary>
        /// Gets or sets the event handler for <see cref="PridanexSolderTimeStampEventArgs"/> events.
        /// </summary>
        event EventHandler<PridanexSolderTimeStampEventArgs> SolderTimeStampChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether the rework process is started and perform a desoldering. once started it is only possible to stop it with <see cref="StopDesolder()"/>.
        /// There is no possibility to cancel it like <see cref="StopSolderAsync"/>.
        /// </summary>
        bool IsDesolderingInProgress { get; }

        /// <summary>
        /// Gets a value indicating whether the rework process is started. This value is used to disable the vacuum pipette movement XYZ, the XYZT button for machine reset and the status after processing a process.
        /// After the process is triggered, this value is true and will be false at the end of the process.
        /// </summary>
        bool IsSolderingActive { get; }

        /// <summary>
        /// Gets a value indicating whether the rework process is started. Once the ReworkProcess is started it is only possible to stop it with <see cref="StopSolderAsync"/>
        /// </summary>
        bool IsSolderingInProgress { get; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Prepares the desolder process.
        /// </summary>
        /// <param name="pridanexProfile">
        /// The <see cref="IPridanexProfileEntity"/> to prepare.
        /// </param>
        /// <param name="useForDesolder">
        /// To indicate if the profile including start value for the preheating should be used.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>
        /// </returns>
        bool PrepareForDesolderProcess(IPridanexProfileEntity pridanexProfile, bool useForDesolder);

        /// <summary>
        /// Creates a cancellation token.
        /// </summary>
        void SetCancelationToken();
        
        /// <summary>
        /// The SetProfile.
        /// </summary>
        /// <param name="profile">
        /// The <see cref="IPridanexProfileEntity"/>
        /// </param>
        void SetProfile(IPridanexProfileEntity profile);

        /// <summary>
        /// Starts the process depending on the the state of the machine to the current state.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        Task<bool> StartSolderAsync();

        /// <summary>
        /// The StopDesolder.
        /// </summary>
        /// <exception cref="SolderingActiveException">
        /// </exception>
        /// <exception cref="SolderingAlreadyFinishedException">
        /// </exception>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        bool StopDesolder();

        /// <summary>
        /// The StopSolderAsync.
        /// </summary>
        /// <exception cref="SolderingNotActiveException">
        /// </exception>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        Task<bool> StopSolderAsync();

        #endregion
    }
}
