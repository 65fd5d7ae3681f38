/*
 * Manages a duplex WCF net.tcp connection to an image server and is shared through a lazily
 * created singleton. AttacheToImageServer builds the channel factory and proxy first, then asks
 * the server to activate callbacks. A ViewerCallbacks instance receives server calls and forwards
 * new-image and camera-switch events to the MainViewModel, while a close request shuts the
 * application down. Each Send/Set/Reset method makes one server call through the stored proxy and
 * returns false when no proxy exists or the call throws, logging the exception.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.Windows;
using LanreRia.Wcf.Interfaces;
using IxdeTor.Communication.Wcf;
using IxdeTor.ViewModels.MainWindow;
using LannoLix.Constants;
using LannoLix.Services;

namespace IxdeTor.Services
{
  public class ServerComService
  {
    #region private member vars
    /// <summary>
    /// Lazy&lt;T&gt; uses thread-safe initialization by default, so the instance is created once,
    /// on the first read of Instance.
    /// </summary>
    private static readonly Lazy<ServerComService> MySingleton = new Lazy<ServerComService>(() => new ServerComService());
    /// <summary>
    /// Both fields stay null until CreateChannel succeeds; every request method checks _server
    /// before calling.
    /// </summary>
    private DuplexChannelFactory<IServerCallbacks> _channelfactory;
    private IServerCallbacks _server;
    #endregion

    #region singleton
    public static ServerComService Instance
    {
      get
      {
        return MySingleton.Value;
      }
    }
    #endregion

    public ServerComService() { }

    /// <summary>
    /// Returns false if building the channel fails or if the first call, ActivateCallbacks, throws.
    /// Connection problems therefore surface here, because the proxy opens on its first operation.
    /// </summary>
    public Boolean AttacheToImageServer(string address)
    {
      if (CreateChannel(address) == false)
        return false;

      return SendActivateCallbackRequest();
    }

    /// <summary>
    /// Closes the factory with a one-second timeout. Exceptions such as a timeout are logged and
    /// swallowed, and both fields keep their references.
    /// </summary>
    public void DetacheFromImageServer()
    {
      if (_channelfactory == null)
        return;

      try
      {
        if (_channelfactory.State != CommunicationState.Closed)
          _channelfactory.Close(new TimeSpan(0, 0, 0, 1));
      }
      catch (Exception e)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e);
      }
    }

    /// <summary>
    /// Creates the WCF Channel to the Server
    /// </summary>
    private Boolean CreateChannel(string address)
    {
      try
      {
        // Callback target for the duplex channel. Image and camera events are wired only when a
        // MainViewModel can be resolved; otherwise the server's pushes are not forwarded anywhere.
        var context = new ViewerCallbacks();
        context.CloseViewerEvent += CallbackCloseViewerEvent;
        var mainvm = ViewModelResolverService.Instance.Resolve(typeof(MainViewModel)) as MainViewModel;
        if (mainvm != null)
        {
          context.NewImgEvent += mainvm.CallbackNewImgEvent;
          context.NewCamEvent += mainvm.CallbackNewCamEvent;
        }

        var uri = new Uri(address);
        // One configured size is used for every reader quota and buffer limit. In buffered
        // transfer mode WCF requires MaxBufferSize to equal MaxReceivedMessageSize, which using
        // the same value keeps.
        int maxsize = LannoLix.Settings.SettingsManager.Instance.ApplicationSettings.WcfBufferSize;
        var bind = new NetTcpBinding
        {
          ReaderQuotas = { MaxStringContentLength = maxsize, MaxDepth = maxsize, MaxArrayLength = maxsize, MaxBytesPerRead = maxsize, MaxNameTableCharCount = maxsize },
          ReliableSession = { InactivityTimeout = new TimeSpan(0, LannoLix.Settings.SettingsManager.Instance.ApplicationSettings.WcfSessionTimeout, 0, 0) },
          ReceiveTimeout = new TimeSpan(0, 2, 0, 0), //2 h
          OpenTimeout = new TimeSpan(0, 0, 0, 30), //30sec
          SendTimeout = new TimeSpan(0, 0, 0, 30), //30sec,
          TransferMode = TransferMode.Buffered,
          MaxBufferSize = maxsize,
          MaxReceivedMessageSize = maxsize,
          MaxBufferPoolSize = maxsize
        };

        // Each call replaces the stored factory and proxy with new ones.
        _channelfactory = new DuplexChannelFactory<IServerCallbacks>(context, bind, new EndpointAddress(uri));
        _server = _channelfactory.CreateChannel();
      }
      catch (Exception ex)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// A close request from the server ends the whole application.
    /// </summary>
    private void CallbackCloseViewerEvent(object sender, EventArgs e)
    {
      Application.Current.Shutdown();
    }

    /// <summary>
    /// Cameras.BvModul matches none of the branches, so selecting it sends no request.
    /// </summary>
    public void ActivateCamByIndex(AppConstants.Cameras cam)
    {
      // Return values are discarded here, so a failed request is visible only in the log.
      if (cam == AppConstants.Cameras.TopCam)
        SendTopCamRequest();
      if (cam == AppConstants.Cameras.BotCam)
        SendBotCamRequest();
      if (cam == AppConstants.Cameras.RpcCam)
        SendRpcCamRequest();
    }

    public bool SendActivateCallbackRequest()
    {
      if (_server == null)
        return false;

      try
      {
        _server.ActivateCallbacks();
      }
      catch (Exception e)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e);
        return false;
      }

      return true;
    }

    public bool SendCloseSessionRequest()
    {
      if (_server == null)
        return false;

      try
      {
        _server.CloseSession();
      }
      catch (Exception e)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e);
        return false;
      }

      return true;
    }

    public bool SendTopCamRequest()
    {
      if (_server == null)
        return false;

      try
      {
        _server.LiveTop();
      }
      catch (Exception e)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e);
        return false;
      }
      return true;
    }

    public bool SendBotCamRequest()
    {
      if (_server == null)
        return false;

      try
      {
        _server.LiveBot();
      }
      catch (Exception e)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e);
        return false;
      }
      return true;
    }

    public bool SendRpcCamRequest()
    {
      if (_server == null)
        return false;

      try
      {
        _server.LiveRpc();
      }
      catch (Exception e)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Corner coordinates are passed to the server unchanged, with no ordering or range check on
    /// this side.
    /// </summary>
    public bool SetRpcAoi(int topLeftX, int topLeftY, int bottomRightX, int bottomRightY)
    {
      if (_server == null)
        return false;

      try
      {
        _server.SetRpcAoi(topLeftX, topLeftY, bottomRightX, bottomRightY);
      }
      catch (Exception e)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e);
        return false;
      }
      return true;
    }

    public bool ResetRpcAoi()
    {
      if (_server == null)
        return false;

      try
      {
        _server.ResetRpcAoi();
      }
      catch (Exception e)
      {
        LoggerService.Instance.LogException(MethodInfo.GetCurrentMethod().DeclaringType, MethodInfo.GetCurrentMethod().Name, e);
        return false;
      }
      return true;
    }
  }
}
