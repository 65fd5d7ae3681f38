namespace Pridanex.Database.Client.Base
{
    using Pridanex.Database.Client.ComInterface;
    using GarneVo.Basic;
    using Pridanex.WCF.Lib.Interfaces;
    using System;
    using System.Net.Security;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceProcess;
    using System.Windows.Forms;
    using ServiceBase = GarneVo.Basic.ServiceBase;

    /// <summary>
    /// Basisklasse des Datenbank-Client
    /// Kapselt die WCF-Schnittstelle (DatabaseHost) über ChannelFactory 
    /// sowie, Host kann in Web.Config oder App.config angegeben werden
    /// </summary>
    public class DBClientBase : IDbClientBaseInterface
    {
        #region Konstanten

        /// <summary>
        /// Windows service name used for every start, stop and status query; it has to match the
        /// name the host service is installed under.
        /// </summary>
        private const string MyService = "PridanexDAService";

        #endregion Konstanten

        #region Variablen

        /// <summary>
        /// Proxy to the host. It stays null until a connection method has run, and every forwarding
        /// method casts it to IChannel to read its state.
        /// </summary>
        protected IDataAccess MyHost;

        /// <summary>
        /// Kept so the factory lives as long as the channel it created; each connection attempt
        /// replaces it.
        /// </summary>
        private ChannelFactory<IDataAccess> _objFactory;

        #endregion Variablen

        #region Konstruktor und Destruktor

        /// <summary>
        /// Konstruktor und Destruktor
        /// </summary>
        protected DBClientBase()
        {
            // The result of the start attempt is ignored here, so a host that did not start only
            // shows up later, as a WCF error in the connection methods.
            StartDbService();
        }

        ~DBClientBase()
        {
            // Runs on the finalizer thread when the object is collected; the channel is aborted
            // without blocking and without user interface, and exceptions are caught here.
            try
            {
                if (MyHost != null)
                {
                    ((IChannel)MyHost).Abort();
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion Konstruktor und Destruktor

        #region öffentliche Methoden

        #region allg. Methoden der Klasse

        /// <summary>
        /// erzeugt eine Verbindung zum Datenbank-Host über ChannelFactory
        /// Die Host wird weiterhin über die web.config bzw. appconfig reguliert
        /// </summary>
        /// <returns>bool</returns>
        public bool CreateConnectionAutomatic()
        {
            try
            {
                // Binding and address come from the client endpoint with this name in app.config
                // or web.config; a missing or invalid entry throws here and ends in the message
                // box below.
                _objFactory = new ChannelFactory<IDataAccess>("Pridanex.DBHost.Service.PridanexWCFLib_TCP");
                // CreateChannel does not open the channel; it stays in Created until the first
                // call, which IsHostAvailable accepts.
                MyHost = _objFactory.CreateChannel();
                // This first call opens the channel implicitly, so an unreachable host throws here
                // rather than at CreateChannel.
                InitializeConnection(null);
            }
            catch (Exception objException)
            {
                // Errors are shown to the user and turned into false; callers only see the bool.
                MessageBox.Show(objException.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starten des als Service installierten Datenbankhosts
        /// </summary>
        /// <returns>bool: true = OK , false = Error</returns>
        private bool StartDbService()
        {
            var objClass = new ServiceBase();

            //Ist der Dienst bereits gestartet?
            if (objClass.IsServiceRunning(MyService) == true)
            {
                return true;
            }

            //Starten
            ServiceControllerStatus objStatus;
            try
            {
                // StartService returns the status it reached within these 4 seconds, and that
                // status is checked below.
                var objTimeout = new TimeSpan(0, 0, 4); //Timeout für Update-Service ist 2 sec  => mit 4 sec versuchen    
                objStatus = objClass.StartService(MyService, null, objTimeout);
            }
            catch (Exception)
            {
                // Any exception during the start attempt gives false instead of propagating.
                return false;
            }

            //Muss unbedingt laufen
            if (objStatus != ServiceControllerStatus.Running)
            {
                // A service still in StartPending when the timeout ends also counts as failure.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Beenden des als Service installierten Datenbankhosts
        /// </summary>
        /// <returns>bool: true = OK , false = Error</returns>
        private bool StopDbService()
        {
            var objClass = new ServiceBase();

            //Ist der Dienst bereits gestoppt?
            if (objClass.IsServiceRunning(MyService) == false)
            {
                return true;
            }
            //Stoppen
            ServiceControllerStatus objStatus;
            try
            {
                var objTimeout = new TimeSpan(0, 0, 2); //Timeout für Update-Service ist 2 sec
                objStatus = objClass.StopService(MyService, objTimeout);
            }
            catch (Exception)
            {
                return false;
            }

            //Muss gestoppt sein
            if (objStatus != ServiceControllerStatus.Stopped)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// ermittelt den Status des Datenbankhosts
        /// </summary>
        /// <returns>bool: true = gestartet, false (gestoppt)</returns>
        public bool IsServiceRunning()
        {
            var objClass = new ServiceBase();
            return objClass.IsServiceRunning(MyService);
        }

        /// <summary>
        /// erzeugt eine Standard-Verbindung zum Datenbank-Host der InCarDB
        /// Die verwendeten Werte werden über Code im Dataclient gesetzt
        /// </summary>
        /// <returns>bool</returns>
        public bool CreateDefaultConnection()
        {
            // These settings have to agree with the host endpoint. A mismatch in security or
            // transfer mode makes the first call fail.
            var objClientBinding = new NetTcpBinding();

            // Open, close, send and receive are each limited to 15 seconds, so a call to a hung
            // host ends in a timeout after 15 s.
            objClientBinding.OpenTimeout = new TimeSpan(0, 0, 15);
            objClientBinding.CloseTimeout = new TimeSpan(0, 0, 15);
            objClientBinding.ReceiveTimeout = new TimeSpan(0, 0, 15);
            objClientBinding.SendTimeout = new TimeSpan(0, 0, 15);

            objClientBinding.TransactionFlow = false;
            // Replies are streamed, which lets GetDocumentStreamById return a Stream; requests
            // stay buffered.
            objClientBinding.TransferMode = TransferMode.StreamedResponse;
            objClientBinding.TransactionProtocol = TransactionProtocol.OleTransactions;
            objClientBinding.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
            objClientBinding.ListenBacklog = 10;

            objClientBinding.MaxBufferPoolSize = 524288;
            // Both size limits are 8,500,000 bytes, about 8.1 MiB; a larger message is rejected by
            // WCF.
            objClientBinding.MaxBufferSize = 8500000;
            objClientBinding.MaxConnections = 10;
            objClientBinding.MaxReceivedMessageSize = 8500000;

            // The caller's Windows account authenticates to the host, and the TCP stream is
            // encrypted and signed.
            objClientBinding.Security.Mode = SecurityMode.Transport;
            objClientBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
            objClientBinding.Security.Transport.ProtectionLevel = ProtectionLevel.EncryptAndSign;
            objClientBinding.Security.Message.ClientCredentialType = MessageCredentialType.Windows;

            objClientBinding.ReaderQuotas.MaxDepth = 32;
            // Strings over 8,192 characters and arrays over 35,000 elements in one message are
            // rejected while reading.
            objClientBinding.ReaderQuotas.MaxStringContentLength = 8192;
            objClientBinding.ReaderQuotas.MaxArrayLength = 35000;
            objClientBinding.ReaderQuotas.MaxBytesPerRead = 4096;
            objClientBinding.ReaderQuotas.MaxNameTableCharCount = 35000;

            // Mono's NetTcpBinding has no ReliableSession object (null): there it stays off.
            if (objClientBinding.ReliableSession != null)
            {
                objClientBinding.ReliableSession.Ordered = true;
                // Reliable session is disabled below, so ordering and the 4-hour inactivity timeout
                // have no effect.
                objClientBinding.ReliableSession.InactivityTimeout = new TimeSpan(4, 0, 0);
                objClientBinding.ReliableSession.Enabled = false;
            }

            // The address is fixed to this computer on port 8041, so only a host listening locally
            // can be reached.
            var objClientAddress = new EndpointAddress("net.tcp://localhost:8041/PridanexWCFLib");

            return CreateConnectionManually(objClientBinding, objClientAddress);
        }

        /// <summary>
        /// erzeugt eine Standard-Verbindung zum Datenbank-Host der InCarDB wird diese
        /// von extern als Service installiert, kann der HOST verbunden werden
        /// auch ohne Client-Starter, mit Angabe von Connection-Strings
        /// </summary>
        /// <param name="clientBinding">Client-Bindung</param>
        /// <param name="clientAddress">Client-Adresse</param>
        /// <returns>bool</returns>
        private bool CreateConnectionManually(NetTcpBinding clientBinding, EndpointAddress clientAddress)
        {
            try
            {
                _objFactory = new ChannelFactory<IDataAccess>(clientBinding, clientAddress);
                MyHost = _objFactory.CreateChannel();
                InitializeConnection(null);
            }
            catch (Exception objException)
            {
                MessageBox.Show(objException.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// prüft den Status einer Verbindung
        /// Einen aktiven Sendevorgang kann diese methode nicht erkennen
        /// dies führt aber erstmal in einen WCF-Timeout
        /// </summary>
        /// <returns>bool: true nur bei geöffneter Verbindung</returns>
        public bool IsHostConnected()
        {
            // Requires a prior connection call, because MyHost is null before that.
            return ((IChannel)MyHost).State == CommunicationState.Opened;
        }

        public bool IsHostConnectionClosed()
        {
            return ((IChannel)MyHost).State == CommunicationState.Closed;
        }

        public bool IsHostConnectionCreated()
        {
            return ((IChannel)MyHost).State == CommunicationState.Created;
        }

        public bool IsHostConnectionFaulted()
        {
            return ((IChannel)MyHost).State == CommunicationState.Faulted;
        }

        /// <summary>
        /// schließt die Verbindung zum Datenbank-Host
        /// </summary>
        /// <returns>bool</returns>
        public bool CloseConnection()
        {
            try
            {
                // Close is attempted only from Opened; a channel still in Created is left as it
                // is.
                if (MyHost != null && ((IChannel)MyHost).State == CommunicationState.Opened)
                {
                    ((IChannel)MyHost).Close();
                }

                // Checked after Close, so a channel that faulted while closing is aborted as well;
                // a faulted channel cannot be closed gracefully.
                if (MyHost != null && ((IChannel)MyHost).State == CommunicationState.Faulted)
                {
                    ((IChannel)MyHost).Abort();
                }
            }
            catch (Exception objException)
            {
                MessageBox.Show(objException.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// initialisiert die Verbindung zum Datenbank-Host
        /// </summary>
        /// <param name="sSqlConnection">Bezeichner für eine bestehende
        /// Verbindung im Konfig-File</param>
        public void InitializeConnection(string sSqlConnection)
        {
            // Created counts as available, so on a fresh channel this call is the one that opens
            // it.
            if (IsHostAvailable() == true)
            {
                MyHost.Initialize(sSqlConnection);
            }
        }

        /// <summary>
        /// initialisiert die (von extern gestartete Datenbank) mit Connection-parametern
        ///  (für Datenbankimport bzw. Installer/Updater )
        /// </summary>
        /// <param name="server">SQL-Server</param>
        /// <param name="database">Datenbankname</param>
        /// <param name="user">Benutzername</param>
        /// <param name="password">Authentifizierung</param>
        /// <param name="trusted">Integrated Security?	true/false</param>
        public void InitializeConnectionEx(string server, string database, string user, string password, bool trusted)
        {
            if (IsHostAvailable() == true)
            {
                MyHost.InitializeConnectionEx(server, database, user, password, trusted);
            }
        }

        #endregion allg. Methoden der Klasse

        #region Datenbankrelevante Methoden

        /// <summary>
        /// prüft die Existenz der Datenbank
        /// </summary>
        /// <returns>bool</returns>
        public bool CheckDatabaseExist()
        {
            if (IsHostAvailable() == true)
            {
                return MyHost.CheckDatabaseExist();
            }
            return false;
        }

        /// <summary>
        /// erzeugt eine neue Datenbank, übergabe des Laufwerksverzeichnisses der SQL-Datenbank (System!)
        /// </summary>
        /// <param name="databaseFolder">Ablageverzeichnis des SQL-Servers</param>
        /// <returns>bool</returns>
        public bool CreateNewSqlDatabase(string databaseFolder)
        {
            if (IsHostAvailable() == true)
            {
                return MyHost.CreateNewSqlDatabase(databaseFolder);
            }
            return false;
        }

        /// <summary>
        /// Generierung von fehlenden Tabellen (neue Entities müssen übertragen werden)
        /// </summary>
        /// <returns>bool</returns>
        public bool CreateMissingTables()
        {
            if (IsHostAvailable() == true)
            {
                return MyHost.CreateMissingTables();
            }
            return false;
        }

        /// <summary>
        /// Änderung des DB-Passwortes
        /// </summary>
        /// <returns>bool</returns>
        public bool ChangeToPasswordLogin()
        {
            if (IsHostAvailable() == true)
            {
                return MyHost.ChangeToPasswordLogin();
            }
            return false;
        }

        /// <summary>
        /// Festlegung des DB-Passwortbenutzers (wird zum Login verwendet) - kein User-spezifisches Login möglich
        /// </summary>
        /// <returns>bool</returns>
        public bool DefinePasswordLogin()
        {
            if (IsHostAvailable() == true)
            {
                return MyHost.DefinePasswordLogin();
            }
            return false;
        }

        /// <summary>
        /// prüft Autorisierung zur Datenbank
        /// </summary>
        /// <returns>bool</returns>
        public bool DbAuthorization()
        {
            if (IsHostAvailable() == true)
            {
                return MyHost.DbAuthorization();
            }
            return false;
        }

        /// <summary>
        /// hängt eine MDF-/LDB-Datenbank an
        /// </summary>
        /// <param name="sDatabaseFile">FileName + Pfad</param>
        /// <returns>bool</returns>
        public bool AttachSqlDatabase(string sDatabaseFile)
        {
            if (IsHostAvailable() == true)
            {
                return MyHost.AttachSqlDatabase(sDatabaseFile);
            }
            return false;
        }

        /// <summary>
        /// trennt die angehängt SQL-Datenbank wieder
        /// </summary>
        /// <returns>bool</returns>
        public bool DetachSqlDatabase()
        {
            if (IsHostAvailable() == true)
            {
                return MyHost.DetachSqlDatabase();
            }

            return false;
        }

        /// <summary>
        /// führt Plausibilitätsprüfungen auf InCarDB-Datan aus
        /// </summary>
        /// <returns>bool</returns>
        public bool DoPlausibilityChecks()
        {
            if (IsHostAvailable() == true)
            {
                return MyHost.DoPlausibilityChecks();
            }
            return false;
        }

        #endregion Datenbankrelevante Methoden

        #endregion öffentliche Methoden

        #region Interne Methoden

        /// <summary>
        ///  ist der Host verbunden?
        /// </summary>
        /// <returns>bool</returns>
        protected bool IsHostAvailable()
        {
            // Created is accepted along with Opened because a new channel opens on its first call.
            // When the channel is Faulted or Closed, every forwarding method returns its fallback
            // (false, 0, "" or null) without contacting the host.
            if (((IChannel)MyHost).State == CommunicationState.Created || ((IChannel)MyHost).State == CommunicationState.Opened)
            {
                return true;
            }
            return false;
        }

        #endregion Interne Methoden
    }
}
