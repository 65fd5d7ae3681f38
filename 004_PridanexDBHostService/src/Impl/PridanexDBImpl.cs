/*
 * Runs one WCF ServiceHost for PridanexWCFLib on a TCP base address read from app settings. Start
 * builds or reuses the host held in _serviceHost, and Stop closes that same host. Both log
 * failures instead of rethrowing them.
 */
using System;
using System.Configuration;
using System.Reflection;
using System.ServiceModel;
using Pridanex.DBHost.Service.Service;
using Pridanex.Service.WCFLib;
using GarneVo.Basic;

namespace Pridanex.DBHost.Service.Impl
{
    public class PridanexDBImpl
    {
        private readonly LogWriter _logger =
            LoggerService.Instance.GetLogger();

        /// <summary>
        /// Null until the first start; Stop closes it but keeps the reference, so a later start
        /// sees Closed and builds a new host.
        /// </summary>
        private ServiceHost _serviceHost;//WCF ServiceHost

        //1.初始化DBHost日誌物件
        public PridanexDBImpl()
        {
            _logger.WriteMessage("Info", "Create PridanexDBImpl");
        }

        /// <summary>
        /// 設定和啟動服務
        /// </summary>
        public void StartWCFService()
        {
            _logger.WriteMessage("Info", "Enter PridanexDBImpl.StartWCFService()");
            try
            {
                //為ErsaWCFLib設置和啟動WCF服務
                String baseAddress = ConfigurationManager.AppSettings["tcp_base_address"];
                // A missing setting (null) or a malformed address throws here; the general catch
                // logs it and no host is created.
                Uri baseAddressUri = new Uri(baseAddress);
                // Abort tears the host down without waiting and works even on a Faulted host;
                // dropping the reference forces the rebuild below.
                if (_serviceHost != null && (_serviceHost.State == CommunicationState.Closed || _serviceHost.State == CommunicationState.Faulted))
                {
                    _serviceHost.Abort();
                    _serviceHost = null;
                }
                if (_serviceHost == null)
                {
                    //創建service host
                    _serviceHost = new ServiceHost(typeof(PridanexWCFLib), new[] { baseAddressUri });
                }
                // Only a host still in Created state is opened, so repeated calls do nothing. A
                // host that is Closed or Faulted is discarded above and recreated, so it can be
                // opened again.
                if (_serviceHost.State == CommunicationState.Created)
                {
                    //開啟服務
                    _serviceHost.Open();
                }
            }
            catch (TimeoutException exception)
            {
                // Exceptions are logged with the declaring type and method name, and the method
                // returns normally, so callers learn of a failed start only from the log.
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, exception);
            }
            catch (CommunicationException ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, ex);
            }
            catch (Exception ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// 關閉服務
        /// </summary>
        public void StopWCFService()
        {
            _logger.WriteMessage("Info", "Enter PridanexDBImpl.StopWCFService()");
            try
            {
                // Closing a host that is still Created also moves it to Closed, so a later start
                // replaces it.
                if (_serviceHost != null && _serviceHost.State != CommunicationState.Closed)
                {
                    _serviceHost.Close();
                }
            }
            catch (TimeoutException exception)
            {
                // Stop catches only these two exception kinds, while Start also has a general
                // catch.
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, exception);
            }
            catch (CommunicationException ex)
            {
                LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType,
                    MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
