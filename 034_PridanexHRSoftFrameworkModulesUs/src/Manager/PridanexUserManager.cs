using System;

using log4net;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Security.Cryptography;

using System.Linq;
using System.Reflection;
using Pridanex.HRSoft.Framework.Common.Utils;
using Pridanex.HRSoft.Framework.Common.Utils.Conversion.BufferToString;
using Pridanex.HRSoft.Framework.UI.Data.Events;
using Pridanex.HRSoft.Framework.Common.Entities;
using Pridanex.HRSoft.Framework.Common.IxveFen;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;

namespace Pridanex.HRSoft.Framework.Modules.UserManagement.BL.Manager
{
    /// <summary>
    /// Manager class for users.
    /// </summary>
    public class PridanexUserManager : IPridanexUserManager, IEventHandler<PridanexLogoutUserRequestedEvent>
    {
        #region Constants and Fields

        /// <summary>
        /// General data key for saving the user name of the last user logged in.
        /// </summary>
        private const string LAST_LOGGED_IN_USER_TEXT = "LastLoggedInUser";

        /// <summary>
        /// The logger object.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The manager object.
        /// </summary>
        private readonly IPridanexGeneralDataManager _dataManager;

        /// <summary>
        /// The event aggregator object.
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// The user repository object.
        /// </summary>
        private readonly IPridanexUserRepository _userRepository;

        /// <summary>
        /// The current active user object.
        /// </summary>
        private IPridanexUserEntity _activeUser;

        /// <summary>
        /// The hash object for passwords.
        /// </summary>
        private SHA512CryptoServiceProvider _hash;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PridanexUserManager"/> class.
        /// </summary>
        /// <param name="databaseManager">The database Manager.</param>
        /// <param name="dataManager">The injected general data manager object.</param>
        /// <param name="eventAggregator">The injected event aggregator object.</param>
        public PridanexUserManager(IPridanexDatabaseManager databaseManager, IPridanexGeneralDataManager dataManager, 
                               IEventAggregator eventAggregator)
        {
            if (databaseManager == null)
            {
                throw new ArgumentNullException("databaseManager", "Database manager must not be null!");
            }

            if (databaseManager.UnitOfWork.UserRepository == null)
            {
                throw new ArgumentNullException("UserRepository", "User repository must not be null!");
            }

            if (dataManager == null)
            {
                throw new ArgumentNullException("dataManager", "Data manager must not be null!");
            }

            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator", "Event aggregator must not be null!");
            }

            _dataManager = dataManager;
            _eventAggregator = eventAggregator;
            _eventAggregator.Subscribe(this);

            _userRepository = databaseManager.UnitOfWork.UserRepository;
            _hash = new SHA512CryptoServiceProvider();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the currently active user.
        /// </summary>
        public IPridanexUserEntity ActiveUser
        {
            get
            {
                return _activeUser;
            }

            private set
            {
                if (_activeUser == value)
                {
                    return;
                }

                _activeUser = value;
                _eventAggregator.Publish(new PridanexActiveUserChangedEvent(_activeUser), PublicationThread.BackgroundThread);
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Creates new entity instance for user.
        /// </summary>
        /// <returns>New instance for user entity.</returns>
        public IPridanexUserEntity CreateUser()
        {
            return new PridanexUserEntity();
        }

        /// <summary>
        /// Delete the specified user from the database.
        /// </summary>
        /// <param name="userID">The id of the user to be deleted.</param>
        /// <returns>A task.</returns>
        public async Task DeleteUserAsync(Guid userID)
        {
            await _userRepository.RemoveAsync(userID).ConfigureAwait(false);
            await _userRepository.SaveAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Gets all users from the database.
        /// </summary>
        /// <returns>A collection of user entities.</returns>
        public async Task<IReadOnlyList<IPridanexUserEntity>> GetAllUsersAsync()
        {
            try
            {
                var users = await _userRepository.GetAllUsersAsync().ConfigureAwait(false);
                return users.ToList().AsReadOnly();
            }
            catch (ArgumentNullException ex)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("ArgumentNullException occurs in GetAllUsersAsync method.", ex);
                }
                return new List<IPridanexUserEntity>().AsReadOnly();
            }
        }

        /// <summary>
        /// Returns the username of the user that logged in the last time.
        /// </summary>
        /// <returns>The user name.</returns>
        public string GetLastLoggedInUserName()
        {
            IPridanexGeneralDataEntity entity = _dataManager.GetGeneralData(LAST_LOGGED_IN_USER_TEXT);

            if (entity == null)
            {
                return string.Empty;
            }

            return entity.StringValue;
        }

        /// <summary>
        /// Gets the user with the given ID from the database.
        /// </summary>
        /// <param name="userId">The ID of the user to get.</param>
        /// <returns>The user or null if their ID is not found.</returns>
        /// <exception cref="ArgumentNullException">
        /// If the given ID is empty.
        /// </exception>
        public async Task<IPridanexUserEntity> GetUserAsync(Guid userId)
        {
            if (userId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException("userId", "User ID must not be empty!");
            }

            return userId.Equals(Guid.Empty) 
                ? null
                : await _userRepository.GetUserAsync(userId).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the user with the given name from the database.
        /// </summary>
        /// <param name="userName">The user name of the user to get.</param>
        /// <returns>The user or null if no user matches the given userName.</returns>
        public async Task<IPridanexUserEntity> GetUserAsync(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentNullException("userName", "Username must not be null or empty!");
            }

            return string.IsNullOrWhiteSpace(userName) 
                ? null 
                : await _userRepository.GetUserByUserNameAsync(userName).ConfigureAwait(false);
        }

        /// <summary>
        /// Handles the logout user request event.
        /// </summary>
        /// <param name="event">The event.</param>
        public void HandleEvent(PridanexLogoutUserRequestedEvent @event)
        {
            LogoutCurrentUser();
        }

        /// <summary>
        /// Logs in the user with the given username and password.
        /// </summary>
        /// <param name="userName">The name of the user that wants to login.</param>
        /// <param name="password">The password of the user that wants to login.</param>
        /// <returns>In case of a successful login, returns true; false otherwise.</returns>
        public async Task<bool> LoginUserAsync(string userName, string password)
        {
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
            {
                return false;
            }

            // super password is a special password.
            // it logs in a user who has no password yet (a new database's Admin and StandardUser);
            // a user with a password of his own logs in only with that.
            string hashedPassword = Converter.ByteArrayToString(_hash.ComputeHash(Converter.StringToByteArray(password)));
            string superPassword = EncryptionHelper.CreateSuperPassword();

            IPridanexUserEntity user = await GetUserAsync(userName).ConfigureAwait(true);
            if (user == null)
            {
                return false;
            }

            if (password != superPassword || !string.IsNullOrEmpty(user.Password))
            {
                if (user.Password != hashedPassword)
                {
                    return false;
                }
            }

            ActiveUser = user;
            SetCurrentUserToLastUserLoggedIn();
            return true;
        }

        /// <summary>
        /// Logs out the current user.
        /// </summary>
        public void LogoutCurrentUser()
        {
            _activeUser = null;
            _eventAggregator.Publish(new PridanexActiveUserChangedEvent(null), PublicationThread.BackgroundThread);

            _eventAggregator.Publish(new ShowLoginWindowEvent(), PublicationThread.BackgroundThread);
        }

        /// <summary>
        /// Saves the user.
        /// </summary>
        /// <param name="user">The user to save.</param>
        /// <returns>True if saving was possible; false otherwise.</returns>
        /// <exception cref="ArgumentNullException">
        /// If the given user is null.
        /// </exception>
        public async Task<bool> SaveAsync(IPridanexUserEntity user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user", "User to save must not be null!");
            }

            try
            {
                await _userRepository.InsertAsync(user).ConfigureAwait(false);
            }
            catch (Exception ex) when ((ex is InvalidOperationException) ||
                                       (ex is AutoMapperMappingException) ||
                                       (ex is PridanexInvalidDataException))
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("Exception occurs.", ex);
                }
                return false;
            }

            await _userRepository.SaveAsync().ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Saves the username of the currently logged in user to the general data.
        /// </summary>
        private void SetCurrentUserToLastUserLoggedIn()
        {
            if (_activeUser == null)
            {
                return;
            }

            IPridanexGeneralDataEntity data = _dataManager.GetGeneralData(LAST_LOGGED_IN_USER_TEXT);

            if (data == null)
            {
                data = _dataManager.CreateGeneralData();
                data.Key = LAST_LOGGED_IN_USER_TEXT;
                data.StringValue = _activeUser.UserName;
            }
            else
            {
                if (data.StringValue == _activeUser.UserName)
                {
                    return;
                }

                data.StringValue = _activeUser.UserName;
            }
            _dataManager.Save(data);
        }

        #endregion
    }
}
