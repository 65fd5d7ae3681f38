/*
 * Checks that the archive module registers one archive manager in the Unity container, and that
 * this manager reaches storage only through the archive repository of the database manager's unit
 * of work. The constructor registers fakes for the database, user, profile and event services and
 * then runs the module's Initialize, after which Manager resolves the archive manager. Events
 * published through the fake aggregator reach the manager synchronously, so a test can publish and
 * assert straight away. The repository fake records removals, inserts, saves and the last date
 * range, and it answers every count with a fixed 7.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Practices.Unity;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.DataAccess;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.Modules.Archive.BL;
using Pridanex.HRSoft.Framework.UI.Utils.Enums;
using Pridanex.HRSoft.Framework.UI.Utils.Interfaces.TemperatureChart;
using Xunit;

namespace HRSoft2.Tests
{
    // Part 031: the archive manager as the module registers it, over a fake archive repository.
    // Every IPridanexProfileEntity (PridanexProfileEntity and any test double) carries a WPF
    // BitmapSource and does not load under Mono, and WorkflowArchiveData knows PridanexProfileEntity
    // as a DataContract type; so InsertAsync, the save with an active user and the reading of stored
    // archives (GetAllArchivesAsync) are not run here.
    public class ArchiveBLTests
    {
        #region Test doubles of the 013 interfaces

        /// <summary>
        /// Records what the manager asks of storage; From and To keep only the range of the last
        /// range query.
        /// </summary>
        private class FakeArchiveRepository : IPridanexArchiveRepository
        {
            public readonly List<IPridanexArchiveEntity> Inserted = new List<IPridanexArchiveEntity>();
            public readonly List<Guid> Removed = new List<Guid>();
            public int Saves;
            public DateTime From, To;

            public Task<IEnumerable<IPridanexArchiveEntity>> GetAllArchivesAsync() => Task.FromResult(Enumerable.Empty<IPridanexArchiveEntity>());
            public Task<IEnumerable<IPridanexArchiveEntity>> GetArchiveByTimeSpanAsync(DateTime from, DateTime to)
            {
                From = from;
                To = to;
                return Task.FromResult(Enumerable.Empty<IPridanexArchiveEntity>());
            }
            public Task<int> GetArchiveCountAsync(DateTime from, DateTime to)
            {
                From = from;
                To = to;
                // A fixed count of 7, so the test can see the repository's answer passed through
                // unchanged.
                return Task.FromResult(7);
            }
            public Task InsertAsync(IPridanexArchiveEntity archiveEntity) { Inserted.Add(archiveEntity); return Task.CompletedTask; }
            public Task RemoveAsync(Guid id) { Removed.Add(id); return Task.CompletedTask; }
            public Task SaveAsync() { Saves++; return Task.CompletedTask; }
            /// <summary>
            /// Members the tests never need throw NotSupportedException, so an unexpected call
            /// shows up as a failing test.
            /// </summary>
            public Task<IEnumerable<IPridanexArchiveEntity>> GetAllArchivesOfUserAsync(Guid userID) => throw new NotSupportedException();
            public Task<string> GetHighestTrackingIdAsync() => throw new NotSupportedException();
            public Task<IPridanexArchiveEntity> GetArchiveAsync(Guid archiveID) => throw new NotSupportedException();
            public Task<IEnumerable<IPridanexArchiveEntity>> GetArchivesByTrackingIDAsync(string trackingID) => throw new NotSupportedException();
        }

        private class FakeUnitOfWork : IUnitOfWork
        {
            /// <summary>
            /// Only the archive repository can be set; every other repository throws, so the
            /// manager under test must not touch them.
            /// </summary>
            public IPridanexArchiveRepository ArchiveRepository { get; set; }
            public IPridanexGeneralDataRepository GeneralDataRepository => throw new NotSupportedException();
            public IPridanexProfileRepository ProfileRepository => throw new NotSupportedException();
            public IPridanexRoleRepository RoleRepository => throw new NotSupportedException();
            public IPridanexUserRepository UserRepository => throw new NotSupportedException();
            public IPridanexErrorLogRepository ErrorLogRepository => throw new NotSupportedException();
        }

        private class FakeDatabaseManager : IPridanexDatabaseManager
        {
            /// <summary>
            /// Only the unit of work is settable; every connection member throws when read or
            /// called.
            /// </summary>
            public IUnitOfWork UnitOfWork { get; set; }
            public string Database => throw new NotSupportedException();
            public string DatabaseConnectionString => throw new NotSupportedException();
            public string DatabaseServerInstance => throw new NotSupportedException();
            public string UserName => throw new NotSupportedException();
            public bool CheckDatabaseConnection() => throw new NotSupportedException();
            public bool CheckDatabaseConnection(IDatabaseConnectionData connectionData) => throw new NotSupportedException();
            public bool CheckDatabaseConnection(string databaseServerInstance, string username, string databaseName, string password) => throw new NotSupportedException();
            public IList<string> GetAvailableDatabaseServerInstances() => throw new NotSupportedException();
            public bool SaveConnectionData(IDatabaseConnectionData connectionData) => throw new NotSupportedException();
            public bool SaveConnectionData(string databaseServerInstance, string username, string databaseName, string password) => throw new NotSupportedException();
        }

        private class FakeUserManager : IPridanexUserManager
        {
            /// <summary>
            /// Left null in these tests, so no user is logged in.
            /// </summary>
            public IPridanexUserEntity ActiveUser { get; set; }
            public Task<IReadOnlyList<IPridanexUserEntity>> GetAllUsersAsync() => Task.FromResult<IReadOnlyList<IPridanexUserEntity>>(new List<IPridanexUserEntity>());
            public IPridanexUserEntity CreateUser() => throw new NotSupportedException();
            public Task DeleteUserAsync(Guid userID) => throw new NotSupportedException();
            public string GetLastLoggedInUserName() => throw new NotSupportedException();
            public Task<IPridanexUserEntity> GetUserAsync(Guid userId) => throw new NotSupportedException();
            public Task<IPridanexUserEntity> GetUserAsync(string userName) => throw new NotSupportedException();
            public Task<bool> LoginUserAsync(string userName, string password) => throw new NotSupportedException();
            public void LogoutCurrentUser() => throw new NotSupportedException();
            public Task<bool> SaveAsync(IPridanexUserEntity user) => throw new NotSupportedException();
        }

        private class FakeProfileManager : IPridanexProfileManager
        {
            /// <summary>
            /// Left null, so there is no active profile.
            /// </summary>
            public IPridanexProfileEntity ActiveProfile { get; set; }
            public IReadOnlyList<IPridanexProfileEntity> Profiles => throw new NotSupportedException();
            public IPridanexProfileEntity CreateProfile() => throw new NotSupportedException();
            public IPridanexTimeZoneEntity CreateTimeZone() => throw new NotSupportedException();
            public Task DeleteAsync(Guid profileID) => throw new NotSupportedException();
            public Task<IReadOnlyList<IPridanexProfileEntity>> GetAllProfilesOfUserAsync(Guid userID) => throw new NotSupportedException();
            public IPridanexProfileEntity GetProfile(Guid id) => throw new NotSupportedException();
            public Task<IPridanexProfileEntity> GetProfileAsync(Guid id) => throw new NotSupportedException();
            public Task SaveAsync(IPridanexProfileEntity profile) => throw new NotSupportedException();
            public void SetActiveProfile(IPridanexProfileEntity profile) => throw new NotSupportedException();
        }

        private class FakeEventAggregator : IEventAggregator
        {
            public readonly List<object> Subscribers = new List<object>();
            public void Subscribe(object subscriber) => Subscribers.Add(subscriber);
            public void Unsubscribe(object subscriber) => Subscribers.Remove(subscriber);
            public void Publish<T>(T eventToPublish, PublicationThread publicationThread = PublicationThread.CurrentThread)
            {
                // Each subscriber handling events of type T is called synchronously on the
                // publishing thread, whatever thread was requested; ToList copies the subscribers,
                // so a handler that unsubscribes during the call does not break the loop.
                foreach (var handler in Subscribers.OfType<IEventHandler<T>>().ToList())
                {
                    handler.HandleEvent(eventToPublish);
                }
            }
            public Task PublishAsync<T>(T eventToPublish) { Publish(eventToPublish); return Task.CompletedTask; }
            public void Dispose() { }
        }

        #endregion

        private readonly FakeArchiveRepository _repository = new FakeArchiveRepository();
        private readonly FakeUserManager _users = new FakeUserManager();
        private readonly FakeProfileManager _profiles = new FakeProfileManager();
        private readonly FakeEventAggregator _events = new FakeEventAggregator();
        private readonly IUnityContainer _container = new UnityContainer();

        public ArchiveBLTests()
        {
            // The unit of work carries this test's repository, so all archive storage goes through
            // _repository.
            _container.RegisterInstance<IPridanexDatabaseManager>(new FakeDatabaseManager { UnitOfWork = new FakeUnitOfWork { ArchiveRepository = _repository } });
            _container.RegisterInstance<IPridanexUserManager>(_users);
            _container.RegisterInstance<IPridanexProfileManager>(_profiles);
            _container.RegisterInstance<IEventAggregator>(_events);
            // The module registers the archive manager here, with the services above already in
            // the container.
            new ArchiveBusinessLogicModule(_container).Initialize();
        }

        /// <summary>
        /// Resolves on each use; the first test shows that each resolution returns the same
        /// instance.
        /// </summary>
        private IPridanexArchiveManager Manager => _container.Resolve<IPridanexArchiveManager>();

        [Fact]
        public void Module_RegistersOneArchiveManagerThatListensToTheEvents()
        {
            var manager = Manager;

            // Two resolutions give the same instance, and that instance is the aggregator's only
            // subscriber.
            Assert.Same(manager, Manager);
            Assert.Equal(new object[] { manager }, _events.Subscribers);
            // A null container is refused when the module is constructed.
            Assert.Throws<ArgumentNullException>(() => new ArchiveBusinessLogicModule(null));
        }

        [Fact]
        public async Task Remove_RemovesThroughTheRepositoryAndSaves()
        {
            var id = Guid.NewGuid();

            await Manager.RemoveAsync(id);

            Assert.Equal(new[] { id }, _repository.Removed);
            // Exactly one save follows the removal.
            Assert.Equal(1, _repository.Saves);
        }

        [Fact]
        public async Task CountAndTimeSpan_PassTheRange_TheTimeSpanEndMovesToTheEndOfTheDay()
        {
            // Midnight of a day, so the moved end is easy to compute.
            var day = new DateTime(2020, 5, 4);

            // The count passes its range through unchanged: To stays at midnight of the next day.
            Assert.Equal(7, await Manager.GetCountAsync(day, day.AddDays(1)));
            Assert.Equal(day.AddDays(1), _repository.To);

            Assert.Empty(await Manager.GetArchiveByTimeSpanAsync(day, day));
            Assert.Equal(day, _repository.From);
            // A span from a day's midnight to that same midnight ends at 23:59 of the day, which
            // is the day plus 23 hours and 59 minutes.
            Assert.Equal(day.AddHours(23).AddMinutes(59), _repository.To);
        }

        [Fact]
        public void SaveEvent_WithoutActiveUser_StoresNothing()
        {
            // Resolving first makes sure the manager exists and is subscribed before the events
            // are published.
            Assert.NotNull(Manager);

            // Empty graphs and empty text are enough here, because without an active user the
            // manager is expected to store nothing.
            _events.Publish(new ArchiveSaveGraphEvent(new ObservableCollection<IActualGraph>(), TemperatureGraphSelection.SolderGraph));
            _events.Publish(new ArchiveDataSaveEvent(string.Empty));

            Assert.Empty(_repository.Inserted);
            Assert.Equal(0, _repository.Saves);
        }
    }
}
