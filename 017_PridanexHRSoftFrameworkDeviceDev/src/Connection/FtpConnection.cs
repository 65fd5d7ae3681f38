/*
 * Checks whether an FTP server accepts the given credentials by asking for the timestamp of a file
 * name that cannot exist, built from the server path plus a fresh GUID. The blocking request runs
 * on the thread pool, and its outcome becomes a boolean. A normal response, or the server's "file
 * unavailable" reply, counts as a successful login. Any other WebException, or an out-of-range
 * argument, gives false.
 */
using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using log4net;

namespace Pridanex.HRSoft.Framework.Device.DeviceControl.Connection
{
    public class FtpConnection
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public async Task<bool> CheckFtpServerConnectionAsync(string serverPath, NetworkCredential networkCredentials)
        {
            if (string.IsNullOrWhiteSpace(serverPath))
            {
                throw new ArgumentNullException(nameof(serverPath));
            }

            if (networkCredentials == null)
            {
                throw new ArgumentNullException(nameof(networkCredentials));
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"Try to connect to FTP-Server path:'{serverPath}'");
            }

            // The appended GUID makes the name unique, so a reachable, logged-in server answers
            // with status 550 instead of sending data. serverPath is concatenated exactly as
            // given, with no separator added.
            var ftpRequest = (FtpWebRequest)WebRequest.Create(serverPath + Guid.NewGuid());
            ftpRequest.Proxy = null;
            ftpRequest.Method = WebRequestMethods.Ftp.GetDateTimestamp;
            ftpRequest.Credentials = networkCredentials;
            // Both timeouts are 1000 ms, so an unreachable host fails within about a second
            // instead of waiting for the default timeout.
            ftpRequest.Timeout = 1000;
            ftpRequest.ReadWriteTimeout = 1000;
            ftpRequest.KeepAlive = false;

            return await Task.Run(() =>
            {
                try
                {
                    using (ftpRequest.GetResponse())
                        return true;
                }
                catch (WebException webExc)
                {
                    // A timeout or a refused connection leaves Response null, so the
                    // null-conditional gives a false result here instead of throwing.
                    if (((FtpWebResponse) webExc.Response)?.StatusCode ==
                        FtpStatusCode.ActionNotTakenFileUnavailable)
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("FTP-Server login successful");
                        }

                        return true;
                    }

                    if (Logger.IsDebugEnabled)
                    {
                        Logger.Debug("FTP-Server login failed");
                    }

                    return false;
                }
                catch (ArgumentOutOfRangeException argExc)
                {
                    if (Logger.IsErrorEnabled)
                    {
                        Logger.Error($"Argument '{argExc.ParamName}' is out of range, value was {argExc.ActualValue}");
                    }
                    return false;
                }
            }).ConfigureAwait(false);
        }
    }
}
