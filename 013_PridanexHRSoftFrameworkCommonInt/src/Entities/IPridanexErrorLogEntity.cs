/*
 * Records one firmware error from a device and source: its number, name, severity, source type and
 * message, when it occurred and disappeared, and whether it is active and confirmed.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexErrorLogEntity : IBaseEntity
    {
        #region Properties

        Guid DeviceId { get; set; }

        Guid SourceId { get; set; }

        PridanexFwErrorNumber Error { get; set; }

        /// <summary>
        /// Nullable, as is ErrorOccuredTime.
        /// </summary>
        DateTime? ErrorDisappearedTime { get; set; }

        /// <summary>
        /// An int, kept apart from the Guid ID inherited from IBaseEntity.
        /// </summary>
        int ErrorId { get; set; }

        string ErrorMessage { get; set; }

        FwErrorName ErrorName { get; set; }

        DateTime? ErrorOccuredTime { get; set; }

        PridanexErrorSeverity ErrorSeverity { get; set; }

        PridanexErrorSourceType ErrorSource { get; set; }

        bool IsActive { get; set; }

        bool IsConfirmed { get; set; }

        #endregion
    }
}
