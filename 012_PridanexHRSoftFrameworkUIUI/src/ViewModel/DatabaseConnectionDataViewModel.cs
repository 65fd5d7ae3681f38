/*
 * A view model for a dialog where the user picks a database server instance and enters a database
 * name, user name and password (typed twice). Construction starts an asynchronous scan for server
 * instances through the database manager. If the manager's stored instance is among the results,
 * its saved database and user name are filled in. Each text setter runs a per-property Validate,
 * and the save and test commands run only when IsValid passes and no load is running. Save hands
 * the data to the manager and closes the window on success, while Cancel shuts the application
 * down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Pridanex.HRSoft.Framework.Common.Common.Events;
using Pridanex.HRSoft.Framework.Common.Interfaces.Enums;
using Pridanex.HRSoft.Framework.Common.Interfaces.Manager;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;
using Pridanex.HRSoft.Framework.UI.Localization;
using Pridanex.HRSoft.Framework.UI.UI.ViewModel.StandardWindow;
using Pridanex.HRSoft.Framework.UI.Utils.Commands;

namespace Pridanex.HRSoft.Framework.UI.UI.ViewModel
{
    /// <summary>
    /// Holds the entered connection data and exposes it to the view through properties, commands
    /// and per-property validation errors.
    /// </summary>
    public class DatabaseConnectionDataViewModel : StandardWindowViewModelBase
    {
        private readonly IPridanexDatabaseManager _databaseManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILocalizationService _localizationService;
        private ICommand _cancelCommand;
        private bool _connectionTestResult;
        private string _databaseName;
        private IEnumerable<string> _databaseServers;
        private bool _isCancelButtonVisible;
        private bool _isLoading;
        private bool _isLoadingInProgress;
        private string _password;
        private ICommand _reloadInstancesCommand;
        private string _repeatPassword;
        private ICommand _saveCommand;
        private string _selectedDatabaseServer;
        private ICommand _testConnectionCommand;
        private string _userName;

        public DatabaseConnectionDataViewModel(IPridanexDatabaseManager databaseManager,
            IEventAggregator eventAggregator,
            ILocalizationService localizationService)
        {
            _databaseManager = databaseManager;
            _eventAggregator = eventAggregator;
            _localizationService = localizationService;
            // Starts with an empty list so the server list binding has a value before the first
            // scan finishes.
            _databaseServers = new List<string>();
            // The returned task is not awaited, so the constructor returns while the scan is still
            // running and IsLoading is already true.
            LoadSqlServerInstancesAsync();
            _isCancelButtonVisible = true;
        }

        public ICommand CancelCommand
        {
            get
            {
                // Each command is created on first access and cached in its field, so later reads
                // return the same instance.
                return _cancelCommand ??
                       (_cancelCommand = new RelayCommand<object>(Cancel, CanExecuteCancel));
            }
        }

        public bool ConnectionTestResult
        {
            get { return _connectionTestResult; }
            set { SetProperty(ref _connectionTestResult, value); }
        }

        public string DatabaseName
        {
            get { return _databaseName; }
            set
            {
                SetProperty(ref _databaseName, value);
                // Validate runs after the store and is called with no argument, so
                // CallerMemberName passes "DatabaseName" and errors are reported under that
                // property.
                Validate();
            }
        }

        public IEnumerable<string> DatabaseServer
        {
            get { return _databaseServers; }
            set { SetProperty(ref _databaseServers, value); }
        }

        public bool IsCancelButtonVisible
        {
            get { return _isCancelButtonVisible; }
            set { SetProperty(ref _isCancelButtonVisible, value); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public bool IsLoadingInProgress
        {
            get { return _isLoadingInProgress; }
            set { SetProperty(ref _isLoadingInProgress, value); }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "ExplicitCallerInfoArgument",
             Justification = "Is ok, because OnPropertyChanged notification is for other property")]
        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != null)
                {
                    _password = value;
                }

                SetProperty(ref _password, value);
                Validate();
                // Revalidates RepeatPassword as well, because its equality rule depends on
                // Password. For example, with both set to "a", changing Password to "b" gives
                // RepeatPassword the must-be-equal error.
                Validate("RepeatPassword");
            }
        }

        public ICommand ReloadInstancesCommand
        {
            get
            {
                return _reloadInstancesCommand ??
                       (_reloadInstancesCommand = new RelayCommandAsync(LoadSqlServerInstancesAsync, CanExecuteReload));
            }
        }

        public string RepeatPassword
        {
            get { return _repeatPassword; }
            set
            {
                SetProperty(ref _repeatPassword, value);
                Validate();
            }
        }

        public ICommand SaveCommand
        {
            get { return _saveCommand ?? (_saveCommand = new RelayCommandAsync(SaveAsync, CanExecute)); }
        }

        public string SelectedDatabaseServer
        {
            get { return _selectedDatabaseServer; }
            set { SetProperty(ref _selectedDatabaseServer, value); }
        }

        public ICommand TestConnectionCommand
        {
            get
            {
                return _testConnectionCommand ??
                       (_testConnectionCommand = new RelayCommandAsync(TestConnectionAsync, CanExecute));
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                SetProperty(ref _userName, value);
                Validate();
            }
        }

        /// <summary>
        /// Builds the error list only for the property named in memberName. A null, empty or
        /// whitespace name returns without touching errors, and each call replaces that property's
        /// earlier errors through SetErrors.
        /// </summary>
        protected override void Validate([CallerMemberName] string memberName = "")
        {
            if (string.IsNullOrWhiteSpace(memberName))
            {
                return;
            }

            IList<string> errors = new List<string>();

            // RepeatPassword can report two errors at once. For example, whitespace against a
            // non-empty Password reports both the empty error and the mismatch.
            if (memberName.Equals("RepeatPassword"))
            {
                if (string.IsNullOrWhiteSpace(RepeatPassword))
                {
                    errors.Add(_localizationService.GetStringByKey("RepeatPasswordMustNotBeEmptyErrorMessage"));
                }

                // Uses ordinal string comparison, so "Secret" and "secret" are not equal.
                if (RepeatPassword != Password)
                {
                    errors.Add(_localizationService.GetStringByKey("RepeatPasswordAndPasswordMustBeEqual"));
                }
            }

            if (memberName.Equals("Password") && string.IsNullOrWhiteSpace(Password))
            {
                errors.Add(_localizationService.GetStringByKey("PasswordMustNotBeEmptyErrorMessage"));
            }

            if (memberName.Equals("DatabaseName") && string.IsNullOrWhiteSpace(DatabaseName))
            {
                errors.Add(_localizationService.GetStringByKey("DatabaseNameMustNotBeEmptyErrorMessage"));
            }

            if (memberName.Equals("UserName") && string.IsNullOrWhiteSpace(UserName))
            {
                errors.Add(_localizationService.GetStringByKey("UserNameMustNotBeEmptyErrorMessage"));
            }

            SetErrors(memberName, errors);
            RaiseErrorsChanged(memberName);
        }

        /// <summary>
        /// Publishes the shutdown event first so subscribers hear it before the application is
        /// asked to shut down. The exception then ends the command call.
        /// </summary>
        private void Cancel(object param)
        {
            _eventAggregator.Publish(new ApplicationShutDownEvent());
            System.Windows.Application.Current.Shutdown();
            throw new OperationCanceledException("Canceled input database connection data!");
        }

        /// <summary>
        /// Shared by Save and TestConnection, so both stay disabled while a server scan runs or any
        /// field fails IsValid.
        /// </summary>
        private bool CanExecute(object param)
        {
            return !IsLoading && IsValid();
        }

        private bool CanExecuteCancel(object param)
        {
            return !IsLoading;
        }

        private bool CanExecuteReload(object param)
        {
            return !IsLoading;
        }

        /// <summary>
        /// Both flags move together here. TestConnectionAsync sets only IsLoadingInProgress, which
        /// leaves command availability unchanged.
        /// </summary>
        private void ChangeLoadingState(bool isLoading)
        {
            IsLoading = isLoading;
            IsLoadingInProgress = isLoading;
        }

        /// <summary>
        /// Checks the current values directly rather than relying only on stored errors.
        /// SelectedDatabaseServer has no Validate call, so an empty selection is caught only here.
        /// </summary>
        private bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(DatabaseName) &&
                   !string.IsNullOrWhiteSpace(Password) &&
                   !string.IsNullOrWhiteSpace(RepeatPassword) &&
                   !string.IsNullOrWhiteSpace(SelectedDatabaseServer) &&
                   !string.IsNullOrWhiteSpace(UserName) &&
                   Password == RepeatPassword &&
                   !HasErrors;
        }

        private async Task LoadSqlServerInstancesAsync()
        {
            ChangeLoadingState(true);

            try
            {

            // The manager calls run on a thread pool thread so the window stays responsive during
            // the scan.
            await Task.Run(() =>
            {
                DatabaseServer = _databaseManager.GetAvailableDatabaseServerInstances();

                // Restores the saved database and user name only when the manager's current
                // instance appears in the scan. For example, if the manager's instance is "SRV1"
                // and the scan returns {"SRV1","SRV2"}, all three fields are filled.
                if (DatabaseServer.Any(server => server == _databaseManager.DatabaseServerInstance))
                {
                    SelectedDatabaseServer = _databaseManager.DatabaseServerInstance;
                    DatabaseName = _databaseManager.Database;
                    UserName = _databaseManager.UserName;
                }
                else
                {
                    // Without a match, only the first server is chosen and the text fields keep
                    // their values. An empty scan result leaves the selection null, so CanExecute
                    // stays false.
                    SelectedDatabaseServer = DatabaseServer.FirstOrDefault();
                }
            });
            }
            finally
            {
                // Runs in finally so the loading flags clear even when the manager throws, and the
                // commands become usable again.
                ChangeLoadingState(false);
            }
        }

        private async Task SaveAsync()
        {
            // Starts as false so the window stays open unless the manager reports success.
            var saveResult = false;

            await Task.Run(() => { saveResult = _databaseManager.SaveConnectionData(SelectedDatabaseServer, UserName, DatabaseName, Password); });

            if (saveResult)
            {
                // A false result from SaveConnectionData leaves the dialog open with the entered
                // data in place.
                CloseWindow = true;
            }
        }

        private async Task TestConnectionAsync()
        {
            // Runs the connection check off the UI thread. The outcome goes into
            // ConnectionTestResult, and IsLoadingInProgress marks the check as running for the
            // view.
            await Task.Run(() =>
            {
                IsLoadingInProgress = true;
                ConnectionTestResult = _databaseManager.CheckDatabaseConnection(SelectedDatabaseServer,
                    UserName,
                    DatabaseName,
                    Password);
                IsLoadingInProgress = false;
            });
        }
    }
}
