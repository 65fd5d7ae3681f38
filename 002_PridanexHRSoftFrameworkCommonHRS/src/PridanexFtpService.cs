/*
 * Moves files to and from an FTP server that is picked at run time from an external and an
 * internal address read from settings. Each public operation first asks GetReachableFtpServerAsync
 * for an address. That method re-probes the last address that answered, and otherwise tries the
 * external address and then the internal one, caching whichever answers. Downloads list a server
 * directory and fetch every listed entry one after another through a single WebClient. Uploads
 * copy a stream through an FtpWebRequest in chunks and report progress. The credential built in
 * the constructor is shared by the probe, the listing, the downloads and the upload.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Device.DeviceControl.Connection;
using Pridanex.HRSoft.Framework.Common.Common.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Others;
using Pridanex.HRSoft.Framework.Common.Interfaces.Services;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{
    public class PridanexFtpService : ICloudService
    {
        #region Private fields

        /// <summary>
        /// Probe helper used both for fresh checks of the configured addresses and for re-checking
        /// the cached address.
        /// </summary>
        private readonly FtpConnection _ftpConnection;

        /// <summary>
        /// Stays null if SetFtpNetworkCredential fails, in which case every request and probe is
        /// sent without credentials.
        /// </summary>
        private NetworkCredential _ftpCredential;

        /// <summary>
        /// Written only by CheckConnectionToAddressAsync after a successful probe and never
        /// cleared, so a later failed probe leaves the old value here for the next re-check.
        /// </summary>
        private string _reachableFTPServerAddress;
        /// <summary>
        /// Both addresses are read once per instance from application settings; the external one is
        /// always probed before the internal one.
        /// </summary>
        private readonly string _ftpServerExternalAddress = Properties.Settings.Default.FtpServerExternalAddress;
        private readonly string _ftpServerInternalAddress = Properties.Settings.Default.FtpServerInternalAddress;
        #endregion

        #region Constructor
        public PridanexFtpService()
        {
            _ftpConnection = new FtpConnection();
            // Every probe, listing and transfer passes _ftpCredential, so it is built here before
            // any public method can run.
            SetFtpNetworkCredential();
        }

        #endregion

        #region Public methods

        /// <inheritdoc />                       
        public async Task<bool> CheckServerConnectionAsync()
        {
            // Any non-blank address counts as connected; all failure paths of
            // GetReachableFtpServerAsync yield null or empty.
            var ftpAddress = await GetReachableFtpServerAsync().ConfigureAwait(false);
            return !string.IsNullOrWhiteSpace(ftpAddress);
        }

        /// <inheritdoc />                       
        public async Task DownloadAsync(Uri sourceUri, Uri targetUri, bool overwriteExistingFile, IProgress<IPridanexProgressIndicator> uploadProgress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            var ftpUri = await GetReachableFtpServerAsync().ConfigureAwait(false);

            // Returns without throwing when no server answers, so the caller sees the same outcome
            // as a download that found nothing.
            if (string.IsNullOrWhiteSpace(ftpUri))
            {
                if (Logger.IsDebugEnabled) Logger.Debug("Unable to upload files on FTP-Server because not reachable");
                return;
            }

            // serverPath serves both as the URL for the directory listing and as the base of each
            // file URL built below.
            var serverPath = Path.Combine(ftpUri, sourceUri.OriginalString);
            // Listing errors are logged and swallowed inside GetFilesOfDirectory, so a failed
            // listing gives an empty list and the loop below does nothing.
            var fileList = GetFilesOfDirectory(serverPath);

            cancellationToken.ThrowIfCancellationRequested();

            // One WebClient is reused for all files; each download is awaited before the next
            // starts, so the client never runs two transfers at once.
            using (var webClient = new WebClient { Credentials = _ftpCredential })
            {
                foreach (var file in fileList)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var targetFilePath = Path.Combine(targetUri.OriginalString, file);

                    // Existing local files are kept unless overwriteExistingFile is set.
                    if (overwriteExistingFile || !File.Exists(targetFilePath))
                    {
                        try
                        {
                            await webClient.DownloadFileTaskAsync(new Uri(Path.Combine(serverPath, file)), targetFilePath).ConfigureAwait(false);
                        }
                        catch (WebException tempEx)
                        {
                            // A failed file is only logged and the loop goes on with the remaining
                            // files.
                            if (Logger.IsErrorEnabled) Logger.Error("Error during download files from FTP-Server", tempEx);
                        }
                    }
                }
            }
        }

        /// <inheritdoc />
        public async Task<bool> UploadAsync(Stream dataStream, Uri targetUri, IProgress<IPridanexProgressIndicator> uploadProgress = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The caller's stream is disposed on every exit, including early false returns and
            // exceptions, so it must not be used after this call.
            using (dataStream)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (dataStream == null) throw new ArgumentNullException(nameof(dataStream));

                var ftpUri = await GetReachableFtpServerAsync().ConfigureAwait(false);

                if (string.IsNullOrWhiteSpace(ftpUri))
                {
                    if (Logger.IsDebugEnabled) Logger.Debug("Unable to upload files on FTP-Server because not reachable");
                    return false;
                }

                try
                {
                    var ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri(Path.Combine(ftpUri + targetUri)));
                    ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                    ftpRequest.Credentials = _ftpCredential;

                    // About one hundredth of the stream per read gives roughly 100 progress
                    // reports, e.g. 250 bytes gives a 2-byte buffer and 125 reads. Below 100 bytes
                    // the division gives 0, and Math.Max raises it to 1. The stream must support
                    // Length and, for the next line, seeking.
                    var bufferLength = Math.Max(dataStream.Length / 100, 1);
                    var buffer = new byte[bufferLength];
                    long totalSentBytes = 0;
                    // Rewinds so the whole stream is sent even if the caller has already read from
                    // it.
                    dataStream.Position = 0;

                    using (var outputStream = await ftpRequest.GetRequestStreamAsync().ConfigureAwait(false))
                    {
                        while (true)
                        {
                            cancellationToken.ThrowIfCancellationRequested();

                            var readedBytes = await dataStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false);

                            if (readedBytes <= 0) break;

                            await outputStream.WriteAsync(buffer, 0, readedBytes, cancellationToken).ConfigureAwait(false);

                            // Without a progress sink the byte count is not kept; it is needed
                            // only for the report.
                            if (uploadProgress == null) continue;

                            totalSentBytes += readedBytes;
                            // For example, 500 of 2000 bytes sent gives 25. A zero-length stream
                            // ends the loop on its first read, so this division never sees a zero
                            // length.
                            var percentage = Convert.ToInt32(totalSentBytes * 100 / dataStream.Length);

                            uploadProgress.Report(new PridanexProgressIndicator
                            {
                                Percentage = percentage,
                                TotalData = (int)dataStream.Length,
                                ProcessedData = totalSentBytes,
                                ActionName = "UploadFiles"
                            });
                        }

                        await outputStream.FlushAsync(cancellationToken).ConfigureAwait(false);
                    }

                    // The final server reply is only available after the request stream is closed,
                    // which is why the response is fetched after the using block.
                    var webResponse = await ftpRequest.GetResponseAsync().ConfigureAwait(false) as FtpWebResponse;

                    using (webResponse)
                    {
                        if (webResponse == null)
                        {
                            if (Logger.IsWarnEnabled) Logger.Warn("Upload files to FTP-Server failed!");
                            return false;
                        }

                        // ClosingData is the only status treated as success; any other reply falls
                        // through to the warning and false.
                        if (webResponse.StatusCode == FtpStatusCode.ClosingData)
                        {
                            if (Logger.IsDebugEnabled) Logger.Debug("Upload files to FTP-Server successful");
                            return true;
                        }

                        webResponse.Close();
                    }
                    if (Logger.IsWarnEnabled) Logger.Warn("Upload files to FTP-Server failed!");
                    return false;
                }
                catch (WebException tempEx)
                {
                    if (Logger.IsWarnEnabled) Logger.Warn(tempEx);
                    return false;
                }
                catch (InvalidOperationException tempEx)
                {
                    if (Logger.IsWarnEnabled) Logger.Warn(tempEx);
                    return false;
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Besides returning the probe result, a successful probe stores the address in
        /// _reachableFTPServerAddress for later re-checks.
        /// </summary>
        private async Task<bool> CheckConnectionToAddressAsync(string serverAddress)
        {
            var ftpConnection = await _ftpConnection.CheckFtpServerConnectionAsync(serverAddress, _ftpCredential).ConfigureAwait(false);

            if (!ftpConnection)
            {
                return false;
            }

            if (Logger.IsDebugEnabled) Logger.Debug($"FTP Address '{serverAddress}' reached successfully");

            _reachableFTPServerAddress = serverAddress;

            return true;
        }

        /// <summary>
        /// Sends a name-list request synchronously and returns one entry per non-blank line. On
        /// WebException or InvalidOperationException it returns whatever was collected before the
        /// failure, often an empty list.
        /// </summary>
        private IList<string> GetFilesOfDirectory(string sourceFilePath)
        {
            var directories = new List<string>();

            try
            {
                var ftpRequest = (FtpWebRequest)WebRequest.Create(sourceFilePath);
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;
                ftpRequest.Credentials = _ftpCredential;

                var ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();

                using(var readerDirectory = new StreamReader(ftpResponse.GetResponseStream()))
                {
                    string line;
                    do
                    {
                        // Reading stops at the end of the stream or at the first empty line. Lines
                        // made only of whitespace are skipped and reading continues.
                        line = readerDirectory.ReadLine();

                        if (string.IsNullOrWhiteSpace(line)) continue;

                        directories.Add(line);
                    } while (!string.IsNullOrEmpty(line));
                }
            }
            catch (WebException tempEx)
            {
                if (Logger.IsDebugEnabled) Logger.Debug("Unable to connect to FTP-Server", tempEx);
            }
            catch (InvalidOperationException tempEx)
            {
                if (Logger.IsWarnEnabled) Logger.Warn(tempEx);
            }
            return directories;
        }

        /// <summary>
        /// Checks in this order: cached address, then external, then internal; the first that
        /// answers is returned, and null is returned if none answers.
        /// </summary>
        private async Task<string> GetReachableFtpServerAsync()
        {
            var tempServerAddress = await TryServerStillReachableAsync().ConfigureAwait(false);

            // A non-blank result means the cached address still answered, so the cached value is
            // returned without probing the configured addresses.
            if (!string.IsNullOrWhiteSpace(tempServerAddress)) return _reachableFTPServerAddress;

            try
            {
                var tempExternalFtpServerResult = await CheckConnectionToAddressAsync(_ftpServerExternalAddress).ConfigureAwait(false);
                if (tempExternalFtpServerResult) return _ftpServerExternalAddress;

                var tempInternalFtpServerResult = await CheckConnectionToAddressAsync(_ftpServerInternalAddress).ConfigureAwait(false);
                if (tempInternalFtpServerResult) return _ftpServerInternalAddress;
            }
            catch (OperationCanceledException)
            {
                if (Logger.IsDebugEnabled) Logger.Debug("Check internal or external connection was canceled");
                return null;
            }
            catch (InvalidOperationException tempEx)
            {
                if (Logger.IsWarnEnabled) Logger.Warn(tempEx);
            }

            if (Logger.IsWarnEnabled) Logger.Warn("FTP-Server unreachable");

            return null;
        }

        /// <summary>
        ///     This methods sets the FTP-Credentials
        /// </summary>
        private void SetFtpNetworkCredential()
        {
            try
            {
                var pwd = new SecureString();
                foreach (var passwordChar in "<FTP_PASSWORD>")
                {
                    pwd.AppendChar(passwordChar);
                }

                _ftpCredential = new NetworkCredential("FTP_Down", pwd);
            }
            catch (Exception ex) when (ex is CryptographicException || ex is NotSupportedException || ex is ArgumentOutOfRangeException || ex is InvalidOperationException)
            {
                //no action needed because when credential null 
                //no authentication need to reach the ftp-server
            }
        }

        /// <summary>
        /// Returns empty when nothing is cached, the cached address when it still answers, and null
        /// otherwise; the only caller treats empty and null alike.
        /// </summary>
        private async Task<string> TryServerStillReachableAsync()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_reachableFTPServerAddress))
                {
                    return string.Empty;
                }

                var tempExternalFtpServerResult = await _ftpConnection.CheckFtpServerConnectionAsync(_reachableFTPServerAddress, _ftpCredential).ConfigureAwait(false);

                if (tempExternalFtpServerResult)
                {
                    return _reachableFTPServerAddress;
                }
            }
            catch (OperationCanceledException tempEx)
            {
                if (Logger.IsErrorEnabled) Logger.Error("Check FTP server still available was canceled", tempEx);
                return null;
            }
            catch (InvalidOperationException tempEx)
            {
                if (Logger.IsErrorEnabled) Logger.Error(tempEx);
            }

            return null;
        }
        #endregion

        #region Logger
        /// <summary>
        /// One logger per declaring type, shared by all instances.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
