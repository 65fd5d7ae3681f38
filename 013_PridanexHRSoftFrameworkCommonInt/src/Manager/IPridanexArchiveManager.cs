/*
 * Asynchronous contract for stored archive entries. It can list all entries or those in a time
 * span, count entries in a span, insert a profile with a user id and its serialized form, and
 * remove an entry by id.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Manager
{
    using Entities;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IPridanexArchiveManager
    {
        Task<IEnumerable<IPridanexArchiveEntity>> GetAllArchivesAsync();

        Task<IEnumerable<IPridanexArchiveEntity>> GetArchiveByTimeSpanAsync(DateTime from, DateTime to);

        Task<int> GetCountAsync(DateTime from, DateTime to);

        Task InsertAsync(IPridanexProfileEntity profile, Guid userId, string serializedObject);

        Task RemoveAsync(Guid id);
    }
}
