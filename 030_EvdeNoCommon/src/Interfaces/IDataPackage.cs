/*
 * Message bytes together with their protocol message type and a validity flag that can be set.
 */
using EvdeNo.Common.Enums;

namespace EvdeNo.Common.Interfaces
{
  public interface IDataPackage
  {
    byte[] Bytes { get; }
    ProtocolMessageType MessageTyp { get; }
    bool IsValid { get; set; }
  }
}
