using System;
using System.ServiceProcess;

namespace GarneVo.Basic
{
    /// <summary>
    /// Steuerung eines installierten Windows-Dienstes (Status, Starten, Stoppen)
    /// </summary>
    public class ServiceBase
    {
        /// <summary>
        /// Prüft, ob der Dienst läuft
        /// </summary>
        /// <param name="serviceName">Name des Dienstes</param>
        /// <returns>true = läuft, false = gestoppt oder nicht installiert</returns>
        public bool IsServiceRunning(string serviceName)
        {
            try
            {
                using (var controller = new ServiceController(serviceName))
                {
                    return controller.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception)
            {
                // Dienst nicht installiert bzw. Dienststeuerung nicht verfügbar
                return false;
            }
        }

        /// <summary>
        /// Startet den Dienst und wartet höchstens timeout auf den Status Running
        /// </summary>
        /// <param name="serviceName">Name des Dienstes</param>
        /// <param name="args">Startparameter, null = keine</param>
        /// <param name="timeout">maximale Wartezeit</param>
        /// <returns>der nach dem Warten erreichte Status</returns>
        public ServiceControllerStatus StartService(string serviceName, string[] args, TimeSpan timeout)
        {
            using (var controller = new ServiceController(serviceName))
            {
                if (args == null)
                {
                    controller.Start();
                }
                else
                {
                    controller.Start(args);
                }
                return WaitForStatus(controller, ServiceControllerStatus.Running, timeout);
            }
        }

        /// <summary>
        /// Stoppt den Dienst und wartet höchstens timeout auf den Status Stopped
        /// </summary>
        /// <param name="serviceName">Name des Dienstes</param>
        /// <param name="timeout">maximale Wartezeit</param>
        /// <returns>der nach dem Warten erreichte Status</returns>
        public ServiceControllerStatus StopService(string serviceName, TimeSpan timeout)
        {
            using (var controller = new ServiceController(serviceName))
            {
                controller.Stop();
                return WaitForStatus(controller, ServiceControllerStatus.Stopped, timeout);
            }
        }

        private static ServiceControllerStatus WaitForStatus(ServiceController controller, ServiceControllerStatus status, TimeSpan timeout)
        {
            try
            {
                controller.WaitForStatus(status, timeout);
            }
            catch (System.ServiceProcess.TimeoutException)
            {
                // Zeit abgelaufen: der bis dahin erreichte Status wird zurückgegeben
            }
            controller.Refresh();
            return controller.Status;
        }
    }
}
