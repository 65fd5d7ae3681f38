/*
 * Groups the six repositories behind one object, so a holder of an IUnitOfWork reaches archive,
 * general data, profile, role, user and error log access through read-only properties.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess
{
    public interface IUnitOfWork
    {
        #region Properties

        IPridanexArchiveRepository ArchiveRepository { get; }

        IPridanexGeneralDataRepository GeneralDataRepository { get; }

        IPridanexProfileRepository ProfileRepository { get; }

        IPridanexRoleRepository RoleRepository { get; }

        IPridanexUserRepository UserRepository { get; }

        IPridanexErrorLogRepository ErrorLogRepository { get; }

        #endregion
    }
}
