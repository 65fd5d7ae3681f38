using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.Practices.ServiceLocation;
using Pridanex.HRSoft.Framework.Common.Interfaces.Entities;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.UI.Utils.Commands;
using Pridanex.HRSoft.Framework.UI.Utils.MarkupExtensions;
using Xunit;

namespace HRSoft2.Tests
{
    /// <summary>
    /// The UI.Utils parts that run without WPF: the relay commands the view models bind, and the
    /// permission markup extension that asks the role manager through the service locator.
    /// </summary>
    public class UIUtilsTests
    {
        // ---------- helpers ----------

        private class RoleManager : IPridanexRoleManager
        {
            /// <summary>
            /// Declared only to satisfy the interface; nothing in this class raises it.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// The only state of this role manager: HasPermission is true exactly for names added
            /// here, compared with the set's default case-sensitive string comparer.
            /// </summary>
            public readonly HashSet<string> Granted = new HashSet<string>();

            public bool HasPermission(string permissionName) => Granted.Contains(permissionName);
            /// <summary>
            /// Members off the permission path throw, so any unexpected call fails the test loudly.
            /// </summary>
            public IPridanexRoleEntity CreateRole(string roleName) => throw new NotSupportedException();
            public Task<IReadOnlyList<IPridanexRoleEntity>> GetAllRolesAsync() => throw new NotSupportedException();
            public Task<IPridanexRoleEntity> GetRoleAsync(Guid id) => throw new NotSupportedException();
            public Task<IPridanexRoleEntity> GetRoleAsync(string roleName) => throw new NotSupportedException();
        }

        private class Locator : IServiceLocator
        {
            /// <summary>
            /// Returned for every requested service type and key, so this one object answers
            /// whatever the extension resolves; null stands for nothing registered.
            /// </summary>
            public object Instance;
            public object GetInstance(Type serviceType, string key) => Instance;
            /// <summary>
            /// A null Instance casts to null for a reference type, while an object of another type
            /// throws InvalidCastException.
            /// </summary>
            public TService GetInstance<TService>() => (TService)Instance;
        }

        /// <summary>No IProvideValueTarget: the extension returns the value once.</summary>
        private class NoServices : IServiceProvider
        {
            public object GetService(Type serviceType) => null;
        }

        // ---------- commands ----------

        [Fact]
        public void RelayCommand_HandsTypedParameterToExecuteAndCanExecute()
        {
            // Captures the argument Execute hands to the delegate, so the test can see the typed
            // parameter arrived.
            string executed = null;
            var command = new RelayCommand<string>(s => executed = s, s => s == "ok");

            Assert.True(command.CanExecute("ok"));
            Assert.False(command.CanExecute("no"));
            command.Execute("ok");
            Assert.Equal("ok", executed);

            // A command built without a predicate reports executable even for a null parameter,
            // and a null execute delegate is rejected when the command is built.
            Assert.True(new RelayCommand<object>(o => { }).CanExecute(null));
            Assert.Throws<ArgumentNullException>(() => new RelayCommand<object>(null));
        }

        [Fact]
        public async Task RelayCommandAsync_RunsDelegateAndAsksPredicateWithParameter()
        {
            // Signals from inside the delegate, because ICommand.Execute returns void and gives
            // the test no task to await.
            var done = new TaskCompletionSource<bool>();
            object asked = null;
            // Task.Yield pushes the rest of the delegate past the point where Execute returns, so
            // completion must be awaited rather than checked right away.
            var command = new RelayCommandAsync(async () => { await Task.Yield(); done.SetResult(true); }, p => { asked = p; return false; });

            // The predicate records its argument, so the next assertion proves CanExecute passed
            // the boxed 42 through unchanged.
            Assert.False(command.CanExecute(42));
            Assert.Equal(42, asked);
            command.Execute(null);
            // Racing against a five-second delay bounds the wait: if the delegate never finishes,
            // the delay wins and the assertion fails instead of hanging.
            Assert.True(await Task.WhenAny(done.Task, Task.Delay(5000)) == done.Task);
        }

        // ---------- permission extension ----------

        [Fact]
        public void PermissionEnabled_AsksRoleManagerFromServiceLocator()
        {
            var roles = new RoleManager();
            roles.Granted.Add("ProfileManagement");
            var locator = new Locator { Instance = roles };
            // The provider is static, process-wide state and stays installed after this test.
            ServiceLocator.SetLocatorProvider(() => locator);

            Assert.Equal(true, new PermissionEnabledExtension("ProfileManagement").ProvideValue(new NoServices()));
            Assert.Equal(false, new PermissionEnabledExtension("ManualModeToolbar").ProvideValue(new NoServices()));

            // Without a registered role manager every permission is denied.
            locator.Instance = null;
            // Clearing Instance still takes effect because the provider lambda returns the same
            // locator object each time.
            Assert.Equal(false, new PermissionEnabledExtension("ProfileManagement").ProvideValue(new NoServices()));
        }
    }
}
