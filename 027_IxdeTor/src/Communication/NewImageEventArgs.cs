using System;

namespace IxdeTor.Communication
{
  /// <summary>
  /// One image as the server sent it, still encoded (JPEG).
  /// </summary>
  public class NewImageEventArgs : EventArgs
  {
    public readonly byte[] Buffer;

    public NewImageEventArgs(byte[] buffer)
    {
      Buffer = buffer;
    }
  }
}
