/*
 * Hosts the WCF service PridanexWCFLib on a TCP base address read from app settings, keeping one
 * ServiceHost in a field across start and stop calls. Start creates the host if none exists and
 * opens it only while it is still in Created state; stop closes it, aborts it if it did not reach
 * Closed, then clears the field. Exceptions in both are logged, not rethrown.
 */
using System;
using System.Configuration;
using System.Reflection;
using Pridanex.Service.WCFLib;
using WCF = System.ServiceModel;
using Pridanex.DBHost.Service.Service;

namespace Pridanex.DBHost.Service.Provider
{
	public class PridanexDBProvider
	{
		WCF::ServiceHost _serviceHost;

		#region Custom Methods
		public void StartWCFService()
		{
			LoggerService.Instance.GetLogger().WriteMessage("Info", "Enter PridanexDBImpl.StartWCFService()");
			try
			{
				// A missing setting yields null, and new Uri(null) throws; the catch logs it and
				// no host is created.
				string strTcpAddress = ConfigurationManager.AppSettings["tcp_base_address"];
				var tcpBaseAddress = new Uri(strTcpAddress);

				if (_serviceHost == null)
				{
					_serviceHost = new WCF::ServiceHost(typeof(PridanexWCFLib), new []{tcpBaseAddress});
				}

				// Only a host that has never been opened is opened, so a second call on an open
				// host does nothing.
				if (_serviceHost.State == WCF::CommunicationState.Created)
				{
					if (_serviceHost.State != WCF::CommunicationState.Opened)
					{
						_serviceHost.Open();		
					}
				}
			}
			catch (Exception e)
			{
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, 
														MethodBase.GetCurrentMethod().Name, e);
			}
		}

		public void StopWCFService()
		{
			LoggerService.Instance.GetLogger().WriteMessage("Info","Enter PridanexDBImpl.StopWCFService()");
			try
			{
				// close it, expect an exception if there are sessions available/not closed
				
				if (_serviceHost != null)
				{
					_serviceHost.Close();
				}
			}
			catch (Exception e)
			{
				LoggerService.Instance.LogException(MethodBase.GetCurrentMethod().DeclaringType, 
														MethodBase.GetCurrentMethod().Name, e);
			}
			finally
			{
				// Runs whether or not Close threw, forcing teardown of any host left open or
				// faulted.
				if (_serviceHost != null && _serviceHost.State != WCF::CommunicationState.Closed)
				{
					_serviceHost.Abort();
				}
				// A closed ServiceHost cannot be reopened, so clearing the field makes the next
				// StartWCFService build a new one.
				_serviceHost = null;
			}
		}
		#endregion
	}
}
