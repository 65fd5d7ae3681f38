/*
 * Groups the application's repositories behind one object and saves their changes. The constructor
 * builds four separate Database contexts from the same connection string, each paired with its own
 * SemaphoreSlim(1, 1). The role, profile and user repositories share one context and one
 * semaphore, while general data, archive and error log each get their own. SaveAsync then commits
 * the contexts one after the other.
 */
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer.Repositories;
using Pridanex.HRSoft.Framework.Modules.DataAccess.EntityFramework;
using log4net;

namespace Pridanex.HRSoft.Framework.Modules.DataAccess.DataAccessLayer
{
    public class UnitOfWork : IUnitOfWork
    {
        #region Private Fields

        private readonly Database _archiveDataContext;


        private readonly Database _generalDataContext;

        private readonly PridanexProfileRepository _profileRepository;

        private readonly Database _userProfileRoleContext;

        private readonly PridanexUserRepository _userRepository;
        private readonly Database _errorLogDataContext;

        #endregion

        #region Public Methods

        public UnitOfWork(string connectionString)
        {
            AutoMapperMappings.CreateMapping();

            if (Logger.IsDebugEnabled)
                Logger.Debug("Creating all Semaphores for the dbContext...");

            //Use a 'Mutex' for every dbContext so that only one repository can use a specific context 
            //The number inside the constructor defines how many repositories can access this lock
            var userProfileRoleSemaphore = new SemaphoreSlim(1, 1);
            var generalDataSemaphore = new SemaphoreSlim(1, 1);
            var archiveDataSemaphore = new SemaphoreSlim(1, 1);
            var errorLogDataSemaphore = new SemaphoreSlim(1, 1);

            if (Logger.IsDebugEnabled)
                Logger.Debug("Creating different dbContexts for the Repositories...");

            // Four separate instances even though the connection string is the same, so each group
            // of repositories works on its own context and its own lock.
            _userProfileRoleContext = new Database(connectionString);
            _generalDataContext = new Database(connectionString);
            _archiveDataContext = new Database(connectionString);
            _errorLogDataContext=new Database(connectionString);

            if (Logger.IsDebugEnabled)
                Logger.Debug("Creating all Repositories...");

            //Create all Repositories with an unique context and lock
            RoleRepository = new PridanexRoleRepository(_userProfileRoleContext, userProfileRoleSemaphore);
            _profileRepository = new PridanexProfileRepository(_userProfileRoleContext, userProfileRoleSemaphore);
            _userRepository = new PridanexUserRepository(_userProfileRoleContext, userProfileRoleSemaphore);
            // The profile and user repositories refer to each other, so both must exist before
            // these two assignments run.
            _profileRepository.UserRepository = _userRepository;
            _userRepository.ProfileRepository = _profileRepository;

            GeneralDataRepository = new PridanexGeneralDataRepository(_generalDataContext, generalDataSemaphore);
            ArchiveRepository = new PridanexArchiveRepository(_archiveDataContext, archiveDataSemaphore);
            ErrorLogRepository = new PridanexErrorLogRepository(_errorLogDataContext, errorLogDataSemaphore);
        }

        public IPridanexArchiveRepository ArchiveRepository { get; }
        public IPridanexErrorLogRepository ErrorLogRepository { get; }
	    public IPridanexGeneralDataRepository GeneralDataRepository { get; }

        /// <summary>
        /// Backed by concrete fields because the constructor needs the concrete types to wire the
        /// profile and user repositories together.
        /// </summary>
        public IPridanexProfileRepository ProfileRepository => _profileRepository;

        public IPridanexRoleRepository RoleRepository { get; }

        public IPridanexUserRepository UserRepository => _userRepository;

        public async Task SaveAsync()
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug("Saving the current state of the all data objects to database...");

            // Awaited in sequence: if one save throws, the contexts after it are not saved.
            // ConfigureAwait(false) lets the continuations run without returning to the caller's
            // synchronization context.
            await _userProfileRoleContext.SaveChangesAsync().ConfigureAwait(false);
            await _generalDataContext.SaveChangesAsync().ConfigureAwait(false);
            
            await _archiveDataContext.SaveChangesAsync().ConfigureAwait(false);
        }

        #endregion

        #region Loggers

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
