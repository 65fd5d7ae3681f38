namespace EvdeNo.Common.Enums
{
  /// <summary>
  /// The values IPridanexComponentConnection reports through ListenerState. Undefined is zero.
  /// </summary>
  public enum PridanexComponentConnectionListenerStateType
  {
    Undefined = 0,
    Started,
    ClientConnected,
    ClientDisconnected,
    Stopped
  }
}
