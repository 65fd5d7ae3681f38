namespace Pridanex.Usb.Protocol.Modbus.Basic
{
    using System;

    /// <summary>
    /// Byte-level conversions for reply data. BitConverter uses the machine's byte order, so on a
    /// little-endian host the first byte passed in is the least significant.
    /// </summary>
    public static class BasicHelper
    {
        //***************************************************************************
        /// <summary>
        /// Converts 2 int values into a single float value
        /// </summary>
        /// <param name="data1">First value</param>
        /// <param name="data2">Second value</param>
        /// <returns><see cref="float">Float value</see></returns>
        public static float ConvertIntToFloat(int data1, int data2)
        {
            // Only the two low-order bytes of each int are used. On a little-endian host data1
            // supplies the low half of the float bits and data2 the high half. Example: data1 = 0,
            // data2 = 0x3F80 gives bytes 00 00 80 3F, which is 1.0f.
            var tmpIntArray1 = BitConverter.GetBytes(data1);
            var tmpIntArray2 = BitConverter.GetBytes(data2);

            return ConvertByteToFloat(tmpIntArray1[0], tmpIntArray1[1], tmpIntArray2[0], tmpIntArray2[1]);
        }

        //***************************************************************************
        /// <summary>
        /// Converts 4 byte values into a single float value
        /// </summary>
        /// <param name="data1">First Byte</param>
        /// <param name="data2">Second Byte</param>
        /// <param name="data3">Third Byte</param>
        /// <param name="data4">Fourth Byte</param>
        /// <returns><see cref="float">Float value</see></returns>
        public static float ConvertByteToFloat(byte data1, byte data2, byte data3, byte data4)
        {
            var tmpByteArrayToBeConverted = new[] { data1, data2, data3, data4 };
            return BitConverter.ToSingle(tmpByteArrayToBeConverted, 0);
        }

        /// <summary>
        /// '0'-'9' map to 0-9 and 'A'-'F' map to 10-15. Example: 'C' (67) - 55 = 12.
        /// </summary>
        private static byte CharToByte(char cData)
        {
            byte cRet;
            if (cData >= 'A')
            {
                cRet = (byte)(cData - 55);
            }
            else
            {
                cRet = (byte)(cData - 48);
            }
            return cRet;
        }


        /// <summary>
        /// Convert two ASCII chars into a single value byte
        /// </summary>
        /// <param name="cAsciiHighByte">First ascii char as numeric byte</param>
        /// <param name="cAsciiLowByte">Second ascii char as numeric byte</param>
        /// <returns><see cref="byte">Value byte</see></returns>
        public static byte AsciiHex8BitToBin(char cAsciiHighByte, char cAsciiLowByte)
        {
            // The first char becomes the high nibble. Example: '3' and 'F' give (3 << 4) | 15 =
            // 0x3F.
            var bReturnHighLowData = new[] { CharToByte(cAsciiHighByte), CharToByte(cAsciiLowByte) };

            // Ascii-H*10H + Ascii-L
            var bLowByte = (byte)(bReturnHighLowData[0] << 4);
            bLowByte = (byte)(bLowByte | bReturnHighLowData[1]);

            return bLowByte;
        }

        /// <summary>
        /// Convert a checksum value into a 2er complement
        /// </summary>
        /// <param name="uiChecksum">checksum value byte</param>
        /// <returns><see cref="byte">2er Complement</see></returns>
        public static byte Get2ErComplementChecksum(uint uiChecksum)
        {
            // Only the low byte of the sum counts. Example: 0x1234 -> 0x34 -> ~0x34 = 0xCB ->
            // 0xCC, and 0x34 + 0xCC wraps to 0x00. A low byte of 0 gives 0xFF + 1, which wraps to
            // 0.
            var uiModulo = uiChecksum % 256;
            var bTmp = (byte)~((byte)uiModulo);
            return (byte)(bTmp + 0x01);
        }

        /// <summary>
        /// Convert the string at a specific into a char
        /// </summary>
        /// <param name="sString">Subject string object</param>
        /// <param name="nIndex">Index of char</param>
        /// <returns><see cref="char">Char at index</see></returns>
        public static char GetStringIndex(string sString, int nIndex)
        {
            // Throws ArgumentOutOfRangeException when nIndex is outside the string.
            return Convert.ToChar(sString.Substring(nIndex, 1));
        }
    }
}
