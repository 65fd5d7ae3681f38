using System.ServiceProcess;
using Pridanex.DBHost.Service.Provider;
using Pridanex.DBHost.Service.Service;
using GarneVo.Basic;

namespace Pridanex.DBHost.Service
{
	public class PridanexDBHostService : System.ServiceProcess.ServiceBase
	{
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Service creates an instance for the database provider 
		/// </summary>
		private readonly PridanexDBProvider _dbProvider = new PridanexDBProvider();

		public PridanexDBHostService()
		{
			InitializeComponent();
			
			//Create the log folder
			string dirToCreate = System.IO.Path.Combine(SpecialFolder.GetProgramDataFolder(), "PRIDANEX GmbH\\HRControl\\Logs");
			// The folder is created before the first logger call, so it exists when the writer is
			// built.
			FileUtil.CreateDirectory(dirToCreate);

			//First call to the logger service, logger will be created
			LoggerService.Instance.GetLogger().WriteMessage("Info", "Service started");
		}

		/// <summary>
		/// Opens the endpoint without the service control manager, the same way OnStart does.
		/// </summary>
		public void DebugStart()
		{
			LoggerService.Instance.GetLogger().WriteMessage("Info", "Service DebugStart");
			
			//Start the WCF Service
			_dbProvider.StartWCFService();
		}


		#region ServiceStateChangeEvents
		/// <summary>
		/// When Service is started this function is called, should be used to control the life cycle 
		/// of WCF Service, startup and shutdown should be cleanly handled
		/// </summary>
		/// <param name="args"></param>
		protected override void OnStart(string[] args)
		{
			// StartWCFService logs and swallows its own errors, so the service reports running
			// even if the endpoint failed to open.
			LoggerService.Instance.GetLogger().WriteMessage("Info", "Service OnStart");

			//Start the WCF Service
			_dbProvider.StartWCFService();

			//Super
			base.OnStart(args);
		}

		protected override void OnStop()
		{
			// StopWCFService never throws, so base.OnStop always runs.
			LoggerService.Instance.GetLogger().WriteMessage("Info", "Service OnStop");
			
			//Stop the WCF service gracefully
			_dbProvider.StopWCFService();

			//Super
			base.OnStop();
		}

		protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
		{
			LoggerService.Instance.GetLogger().WriteMessage("Info", "Service OnPowerEvent");
			
			// Resume states, including a refused suspend (QuerySuspendFailed), reopen the
			// endpoint; low battery or a pending suspend closes it. Other states leave it
			// unchanged.
			if (powerStatus == PowerBroadcastStatus.ResumeAutomatic || powerStatus == PowerBroadcastStatus.ResumeCritical ||
				 powerStatus == PowerBroadcastStatus.ResumeSuspend || powerStatus == PowerBroadcastStatus.QuerySuspendFailed)
			{
				// Resume from a suspended state, start the service
				_dbProvider.StartWCFService();
			}
			else if (powerStatus == PowerBroadcastStatus.BatteryLow || powerStatus == PowerBroadcastStatus.QuerySuspend|| powerStatus == PowerBroadcastStatus.Suspend)
			{
				// Suspended, pause the service
				_dbProvider.StopWCFService();
			}

			// The base implementation returns true, which lets a queried suspend go ahead.
			return base.OnPowerEvent(powerStatus);
		}

		protected override void OnShutdown()
		{
			LoggerService.Instance.GetLogger().WriteMessage("Info", "Service OnShutdown");

			//Stop the WCF service gracefully
			_dbProvider.StopWCFService();

			//Super
			base.OnShutdown();
		}

		/// <summary>
		/// After a pause, StartWCFService builds a new host if the previous one was discarded by a
		/// stop.
		/// </summary>
		protected override void OnContinue()
		{
			LoggerService.Instance.GetLogger().WriteMessage("Info", "Service OnContinue");
			
			//Start the WCF Service
			_dbProvider.StartWCFService();

			//Super
			base.OnContinue();
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.ServiceName = "Service1";
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		override protected void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}
		#endregion
	}
}
