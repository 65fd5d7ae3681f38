/*
 * Byte-sized addresses for the host software and each board, used as message source and
 * destination.
 */
namespace Pridanex.HRSoft.Framework.Device.SystemControl.Enums {
    public enum CommunicationComponent : byte {
        HRSoft = 0x00,

        ControlBoard = 0x01,

        PowerBoard = 0x11,

        SatelliteBottomHeaterBoard = 0x22,

        SatelliteHeatingHeadBoard = 0x23,
    }
}
