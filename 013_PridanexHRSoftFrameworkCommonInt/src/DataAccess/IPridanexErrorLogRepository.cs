/*
 * Declares data access for firmware error logs, looked up by device, by source or by error ID,
 * with single and batch inserts and a separate save. Most members return tasks, but
 * GetAllActiveErrorsOfDevice and TakeErrorLogsOfDevice return a List directly.
 */
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess
{
    public interface IPridanexErrorLogRepository
    {
        #region Methods

        Task<bool> ErrorExistsAsync(Guid errorId);

        List<IPridanexErrorLogEntity> GetAllActiveErrorsOfDevice(Guid deviceId);

        /// <summary>
        /// Looks logs up by source ID, which IPridanexErrorLogEntity stores as SourceId.
        /// </summary>
        Task<IList<IPridanexErrorLogEntity>> GetAllErrorLogsOfBoardAsync(Guid sourceId);

        Task<IList<IPridanexErrorLogEntity>> GetAllErrorLogsOfDeviceAsync(Guid deviceId);

        Task<IPridanexErrorLogEntity> GetErrorLogAsync(Guid errorId);

        Task InsertErrorLogAsync(IPridanexErrorLogEntity errorLog);

        Task InsertErrorLogsAsync(IList<IPridanexErrorLogEntity> errorLogs);

        Task SaveAsync();

        /// <summary>
        /// Synchronous twin of TakeErrorOfDeviceAsync: it takes the same device ID and number but
        /// returns the list without a task.
        /// </summary>
        List<IPridanexErrorLogEntity> TakeErrorLogsOfDevice(Guid deviceId, int number);

        Task<List<IPridanexErrorLogEntity>> TakeErrorOfDeviceAsync(Guid deviceId, int number);

        #endregion
    }
}
