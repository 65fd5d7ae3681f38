using System;
using LanreRia.Wcf.Interfaces;

namespace IxdeTor.Communication.Wcf
{
  /// <summary>
  /// Receives the image server's callbacks and raises them as events for the view model and the
  /// communication service.
  /// </summary>
  public class ViewerCallbacks : IViewerCallbacks
  {
    public event EventHandler CloseViewerEvent;
    public event EventHandler<NewImageEventArgs> NewImgEvent;
    public event EventHandler<CamSwitchEventArgs> NewCamEvent;

    public void CloseLiveViewer()
    {
      if (CloseViewerEvent != null)
        CloseViewerEvent(this, EventArgs.Empty);
    }

    public void TransferNewImage(byte[] imagearray)
    {
      if (NewImgEvent != null)
        NewImgEvent(this, new NewImageEventArgs(imagearray));
    }

    public void SetCurrentCam(int cam)
    {
      if (NewCamEvent != null)
        NewCamEvent(this, new CamSwitchEventArgs(cam));
    }
  }
}
