/*
 * Declares the operations a caller uses for an FTDI-attached device: device listing and selection
 * by serial number, float transfers addressed by receiver, start address and count or by a
 * function code alone, firmware update, closing and error queries. FTDIModBus implements it, and
 * its transfer methods return false when an answer fails the checks.
 */
using System;

namespace Pridanex.Usb.Protocol.Modbus.ComInterface
{
    public interface IModBus2FtdiInterface
    {
        void SetSerialNumber(string sSerialNumber);
        void ReInItialize();
        UInt32 ReadFTDIDeviceList();
        void GetDeviceInfoByListIndex(UInt32 nIndex, ref string sDescription, ref string sSerialNumber, ref string sTyp);
        bool WriteAdress(float[] fValues, Byte cReceiver, UInt32 uiStartAdress, Byte cDataLength);
        bool ReadAdress(float[] fValues, Byte cReceiver, UInt32 uiStartAdress, Byte cDataLength);
        bool WriteBuffer(float[] fValues, Byte cReceiver, UInt32 uiStartAdress, Byte cDataLength);
        bool ReadBuffer(float[] fValues, Byte cReceiver, UInt32 uiStartAdress, Byte cDataLength);
        bool WriteDirect(float fValue, Byte cReceiver, Byte cCode);
        bool ReadDirect(float[] fValues, Byte cReceiver, Byte cCode);
        bool StartFirmwareUpdate(IntPtr hwndSendTo, string sHexFile, byte cReceiver);
        bool Close();
        bool CheckCom(bool bResult);
        bool IsComError();
        UInt32 GetCommunicationErrorCode();

    }
}
