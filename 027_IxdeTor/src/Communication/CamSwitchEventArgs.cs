using System;

namespace IxdeTor.Communication
{
  /// <summary>
  /// The camera the server now shows, as the int value of AppConstants.Cameras.
  /// </summary>
  public class CamSwitchEventArgs : EventArgs
  {
    public readonly int Cam;

    public CamSwitchEventArgs(int cam)
    {
      Cam = cam;
    }
  }
}
