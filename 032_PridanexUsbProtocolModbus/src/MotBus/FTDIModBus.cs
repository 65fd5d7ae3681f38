/*
 * Exchanges Motbus telegrams with devices behind an FTDI USB adapter. It builds on FTDIImpl, whose
 * ReadFromComport, RetByte, RetWord, RetFloat and DataBuffer carry out each exchange and expose
 * the reply. Each read or write method builds a telegram and sends it with ReadFromComport,
 * passing the expected reply length and the _closeCom flag. The telegram holds the receiver byte,
 * function code, total length, two address bytes, value count, four bytes per float and a CRC-16.
 * CheckCommunicationError then validates the reply and records a code in _lastCommunicationError,
 * and read methods decode floats only after it passes. StartFirmwareUpdate turns Intel HEX text
 * into 276-byte page frames and sends them to a bootloader at 38400 baud.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Pridanex.Usb.Protocol.Modbus.Basic;
using Pridanex.Usb.Protocol.Modbus.Wrapper.Impl;
using RentaNex;
using Pridanex.Usb.Protocol.Modbus.ComInterface;
using FTD2XX_NET;

namespace Pridanex.Usb.Protocol.Modbus.MotBus
{
    /// <summary>
    /// Each read and write method below is synchronous and returns the result of
    /// CheckCommunicationError for its own reply.
    /// </summary>
    public class FTDIModBus :  FTDIImpl, IModBus2FtdiInterface
    {
        /// <summary>
        /// Request length with no values: six header bytes plus two CRC bytes. Reply lengths add
        /// four bytes per float.
        /// </summary>
        private const uint TelegramStdLength = 8;
        /// <summary>
        /// A device error reply is seven bytes, and CheckCommunicationError takes its error code
        /// from byte 3.
        /// </summary>
        private const uint ErrorTelegramLength = 7;
        /// <summary>
        /// Expected reply length for every write. It equals ErrorTelegramLength, so for writes only
        /// bit 0x80 of the function byte separates an error reply from an acknowledgement.
        /// </summary>
        private const uint WriteAnswer = 7;
        /// <summary>
        /// Bytelength/2 gives 4, the size of one float, in ReadDirect and WriteDirect.
        /// </summary>
        private const uint Bytelength = 8;
        /// <summary>
        /// Send buffer size for WriteAdress and WriteBuffer. A request uses 8 + 4·cDataLength bytes
        /// of it, so 73 values fill all 300.
        /// </summary>
        private const int BufferSendMax = 300;

        /// <summary>
        /// Used once, by StartFirmwareUpdate through WriteDirect, before the bootloader exchange
        /// begins.
        /// </summary>
        private const byte WriteCodeFwupdate = 0x4C;
        /// <summary>
        /// Function codes go into byte 1 of a request. The reply must echo the same code, or
        /// CheckCommunicationError reports MotBusErrReceiver.
        /// </summary>
        private const byte ReadBufferCode = 0x2E;
        private const byte WriteBufferCode = 0x4E;
        private const byte ReadFunctionCode = 0x2F;
        private const byte WriteFunctionCode = 0x4F;

        /// <summary>
        /// Baud rate passed to every bootloader exchange. The previous rate from GetBaudrate is
        /// restored afterwards.
        /// </summary>
        private const uint FwuptBaudrate = 38400;
        /// <summary>
        /// Page frame size: one command byte, three header bytes and 16 line slots of 16 data bytes
        /// plus one checksum each, so 1 + 3 + 16·17 = 276.
        /// </summary>
        private const uint FwuptFrameLength = 276;
        /// <summary>
        /// Number of sends per page before the update is aborted.
        /// </summary>
        private const uint FwuptTries = 6;
        /// <summary>
        /// Hex lines packed into one page frame. It is also used as the count of 0xFF bytes in a
        /// slot past the end of the data.
        /// </summary>
        private const uint FwuptLinesppage = 16;
        /// <summary>
        /// Initial progress range while the hex text is parsed, before the real page count is
        /// known.
        /// </summary>
        private const uint FwuptMaxpages = 256;
        /// <summary>
        /// Data bytes per line slot. Shorter lines are padded with 0xFF to this size, and a longer
        /// line makes the update fail before anything is sent.
        /// </summary>
        private const uint FwuptLinedata = 16;
        /// <summary>
        /// Intel HEX record of length 2 and type 02. Only lines between the first and second such
        /// record are sent.
        /// </summary>
        private const string FwuptAdressSig = ":02000002";
        /// <summary>
        /// Each line is cut from one ':' up to the next, so trailing line breaks stay in the line
        /// and text after the last ':' is never used.
        /// </summary>
        private const string FwuptLineSig = ":";
        /// <summary>
        /// Command bytes that open a bootloader exchange: one before the pages, one at the head of
        /// each page frame, and one after the last page.
        /// </summary>
        private const uint FwuptWriteWait = 0x78;
        private const uint FwuptWritePage = 0x79;
        private const uint FwuptResetDevice = 0x7a;
        /// <summary>
        /// The single reply byte that acknowledges a page.
        /// </summary>
        private const uint FwuptReplyNoerror = 10;
        /// <summary>
        /// Size of the buffer for the start command, of which only the first byte is sent.
        /// </summary>
        private const uint FwuptHexLength = 2;

        /// <summary>
        /// Codes stored in _lastCommunicationError. This class itself assigns only MotBusNoError,
        /// MotBusErrCrc, MotBusErrUndef and MotBusErrReceiver. For a seven-byte error reply, the
        /// device's own code from byte 3 is stored instead, without checking it against this list.
        /// </summary>
        private enum BusStateErrors
        {
            MotBusNoError = 0,
            MotBusErrFunctionCode = 1,
            MotBusErrAdressFail = 2,
            MotBusErrDataFail = 3,
            MotBusErrCrc = 4,
            MotBusErrTimeOut = 5,
            MotBusErrUndef = 6,
            MotBusErrReceiver = 7,
        }
    
        /// <summary>
        /// Result of the last CheckCommunicationError call: 0 on success, otherwise a
        /// BusStateErrors value or a device error code. The constructors and ReInItialize reset it
        /// to 0.
        /// </summary>
        private uint _lastCommunicationError;
        /// <summary>
        /// Passed as the last argument of ReadFromComport on every bus transfer.
        /// StartFirmwareUpdate clears it for the bootloader exchange and puts the old value back on
        /// both exit paths.
        /// </summary>
        private bool _closeCom;



        //#################################################################
        // Initialisierung
        //#################################################################
        #region Initialisierung

        public FTDIModBus(string serialNumber, bool closeCom) : base(serialNumber)
        {
            // closeCom sets the flag handed to each transfer. The protected constructor and
            // ReInItialize default it to false.
            _lastCommunicationError = 0;
            _closeCom = closeCom;
        }

        protected FTDIModBus(string serialNumber) : base(serialNumber)
        {
            _lastCommunicationError = 0;
            _closeCom = false;
        }

        /// <summary>
        /// Resets the base state first, then clears the error code and the close flag. A closeCom
        /// choice made at construction is lost and can only be set again by a subclass through
        /// SetCloseComeFlag.
        /// </summary>
        public override void ReInItialize()
        {
            base.ReInItialize();
            _lastCommunicationError = 0;
            _closeCom = false;
        }

        /// <summary>
        /// Set Close Std True or False
        /// </summary>
        /// <param name="bCloseCom"></param>
        protected void SetCloseComeFlag(bool bCloseCom)
        {
            _closeCom = bCloseCom;
        }

        /// <summary>
        /// Hides the base Close with a bool result. It swallows any exception from the base call
        /// and maps the returned FT_STATUS, with FT_OK giving true.
        /// </summary>
        public bool Close()
        {
            FTDI.FT_STATUS status = 0;
            try
            {
                status = base.Close();
            }
            catch (Exception)
            {
            }
            return (status == FTDI.FT_STATUS.FT_OK);
        }

        #endregion 

        // Functions with Result 1
        //#################################################################
        // ???bertragungsfunktionen Ein Wert mit Standard Resulttelegramm
        //#################################################################
        #region FunctionalityTransfer1
        public bool WriteAdress(float[] fValues, byte cReceiver, uint uiStartAdress, byte cDataLength)
        {
            // Writes cDataLength floats from uiStartAdress with code 0x4F, so fValues must hold at
            // least that many values. The length byte is 8 + 4·cDataLength kept in a byte, so it
            // is right only up to 61 values. With 3 values the telegram is 20 bytes: values at 6
            // to 17 and the CRC over 18 bytes at 18 and 19.
            byte[] cOrderCode = new byte[BufferSendMax];

            // Anzahl der Telegrammbytes bei einer Single Adressierung
            // gesendeter und empfangener Telegramme
            byte cTelegramLength = (byte)(cDataLength*4);
            cTelegramLength += (byte)TelegramStdLength;

            // uiStartAdress must fit in 16 bits. Only the first two BitConverter bytes are sent,
            // yet CheckCommunicationError compares the whole value with the echoed word.
            byte[] array = BitConverter.GetBytes(uiStartAdress);

            cOrderCode[0] = cReceiver;
            cOrderCode[1] = WriteFunctionCode;
            cOrderCode[2] = cTelegramLength;
            cOrderCode[3] = array[0];
            cOrderCode[4] = array[1];
            cOrderCode[5] = cDataLength;
            // Werte kopiren
            int i;
            int position = 0;
            // i ends at 6 + 4·cDataLength, which is exactly where the CRC bytes are placed below.
            for (i = 6; i < (6+cDataLength*4); i += 4)
            {
                byte[] arraysValue = BitConverter.GetBytes(fValues[position]);
                cOrderCode[i] = arraysValue[0];
                cOrderCode[i + 1] = arraysValue[1];
                cOrderCode[i + 2] = arraysValue[2];
                cOrderCode[i + 3] = arraysValue[3];
                position++;
            }

            // CRC berechnen
            // Wert 2 da zwei Stellen fuer CRC
           short checksum = Crc16Sum(cOrderCode, cTelegramLength - 2);
           // The CRC short is stored in BitConverter byte order right after the last value.
           byte[] arrayChecksum = BitConverter.GetBytes(checksum);
            cOrderCode[i] = arrayChecksum[0];
            cOrderCode[i + 1] = arrayChecksum[1];

            uint uiAnswerLength;
            // Antwortl?nge: Fehlertelegramm, da keine Ruecklesdaten vorhanden
            uiAnswerLength = ReadFromComport(cOrderCode, cTelegramLength, WriteAnswer, _closeCom);
            
           // A write reply carries no data. Its 7 bytes must hold the receiver, the code, the
           // address echo at byte 3 and the CRC at byte 5; byte 2 is not checked.
           return CheckCommunicationError(uiAnswerLength, WriteAnswer, cReceiver, WriteFunctionCode, uiStartAdress);
        }

        /// <summary>
        /// Requests cDataLength floats from uiStartAdress with code 0x2F in a fixed 8-byte telegram
        /// and expects 8 + 4·cDataLength bytes back, e.g. 12 for one value. Floats are read at
        /// reply offsets 6, 10, 14 and so on, only after CheckCommunicationError succeeds. On
        /// failure fValues is left unchanged.
        /// </summary>
        public bool ReadAdress(float[] fValues, byte cReceiver, uint uiStartAdress, byte cDataLength)
        {
            byte[] cOrderCode = new byte[TelegramStdLength];
            byte[] arraysAdress = BitConverter.GetBytes(uiStartAdress);
            cOrderCode[0] = cReceiver;
            cOrderCode[1] = ReadFunctionCode;
            cOrderCode[2] = (byte)TelegramStdLength;
            cOrderCode[3] = arraysAdress[0];
            cOrderCode[4] = arraysAdress[1];
            cOrderCode[5] = cDataLength;

            
            // The CRC covers the six header bytes and fills bytes 6 and 7.
            short checksum = Crc16Sum(cOrderCode, 6);
            byte[] arrayChecksum = BitConverter.GetBytes(checksum);
            cOrderCode[6] = arrayChecksum[0];
            cOrderCode[7] = arrayChecksum[1];

            uint uiAnswerRcv = TelegramStdLength + (uint) cDataLength*4;
            uint uiAnswerLength;
            uiAnswerLength = ReadFromComport(cOrderCode, TelegramStdLength, uiAnswerRcv, _closeCom);

            bool bReceived = CheckCommunicationError(uiAnswerLength, uiAnswerRcv, cReceiver, ReadFunctionCode, uiStartAdress);
            if (bReceived)
            {
                int i;
                uint uiPosition = 6;
                for (i = 0; i < cDataLength; i++)
                {
					// fValues must have room for cDataLength entries.
					fValues[i] = RetFloat(uiPosition);

                    uiPosition += 4;
                }
            }
           return bReceived;
        }

         /// <summary>
         /// Same exchange and checks as ReadAdress, but with function code 0x2E, which the reply
         /// must echo.
         /// </summary>
         public bool ReadBuffer(float[] fValues, byte cReceiver, uint uiStartAdress, byte cDataLength)
        {
            byte[] cOrderCode = new byte[TelegramStdLength];
            byte[] arraysAdress = BitConverter.GetBytes(uiStartAdress);
            cOrderCode[0] = cReceiver;
            cOrderCode[1] = ReadBufferCode;
            cOrderCode[2] = (byte)TelegramStdLength;
            cOrderCode[3] = arraysAdress[0];
            cOrderCode[4] = arraysAdress[1];
            cOrderCode[5] = cDataLength;

            
            short checksum = Crc16Sum(cOrderCode, 6);
            byte[] arrayChecksum = BitConverter.GetBytes(checksum);
            cOrderCode[6] = arrayChecksum[0];
            cOrderCode[7] = arrayChecksum[1];

            uint uiAnswerRcv = TelegramStdLength + (uint)cDataLength * 4;
            uint uiAnswerLength;
            uiAnswerLength = ReadFromComport(cOrderCode, TelegramStdLength, uiAnswerRcv, _closeCom);

            bool bReceived = CheckCommunicationError(uiAnswerLength, uiAnswerRcv, cReceiver,
                ReadBufferCode, uiStartAdress);

            if (bReceived)
            {
                int i;
                uint uiPosition = 6;
                for (i = 0; i < cDataLength; i++)
                {
                    fValues[i] = RetFloat(uiPosition);
                    uiPosition += 4;
                }
            }
            return bReceived;
        }


         /// <summary>
         /// Same telegram and checks as WriteAdress, but with function code 0x4E. The same 61-value
         /// limit on the length byte applies.
         /// </summary>
         public bool WriteBuffer(float[] fValues, byte cReceiver, uint uiStartAdress, byte cDataLength)
         {
             byte[] cOrderCode = new byte[BufferSendMax];

             // Anzahl der Telegrammbytes bei einer Single Adressierung
             // gesendeter und empfangener Telegramme
             byte cTelegramLength = (byte)(cDataLength * 4);
             cTelegramLength += (byte)TelegramStdLength;

             byte[] array = BitConverter.GetBytes(uiStartAdress);

             cOrderCode[0] = cReceiver;
             cOrderCode[1] = WriteBufferCode;
             cOrderCode[2] = cTelegramLength;
             cOrderCode[3] = array[0];
             cOrderCode[4] = array[1];
             cOrderCode[5] = cDataLength;

             // Werte kopiren
             int i;
             int position = 0;
             for (i = 6; i < (6 + cDataLength * 4); i += 4)
             {
                 byte[] arraysValue = BitConverter.GetBytes(fValues[position]);
                 cOrderCode[i] = arraysValue[0];
                 cOrderCode[i + 1] = arraysValue[1];
                 cOrderCode[i + 2] = arraysValue[2];
                 cOrderCode[i + 3] = arraysValue[3];
                 position++;
             }

             // CRC berechnen
             // Wert 2 da zwei Stellen fuer CRC
             short checksum = Crc16Sum(cOrderCode, cTelegramLength - 2);
             byte[] arrayChecksum = BitConverter.GetBytes(checksum);
             cOrderCode[i] = arrayChecksum[0];
             cOrderCode[i + 1] = arrayChecksum[1];

             uint uiAnswerLength;
             // Antwortl?nge: Fehlertelegramm, da keine Ruecklesdaten vorhanden
             uiAnswerLength = ReadFromComport(cOrderCode, cTelegramLength, WriteAnswer, _closeCom);

             return CheckCommunicationError(uiAnswerLength, WriteAnswer, cReceiver, WriteBufferCode, uiStartAdress);
         }



        #endregion   
    
        // Functions with Result 2
        //#################################################################
        // ???bertragungsfunktionen Byte Word leseRuecklesdatenmit Ruecklese Funktionscode und ueberpruefen
        //#################################################################
        #region FunctionalityTransfer2
        public bool ReadDirect(float[] fValues, byte cReceiver, byte cCode)
        {
            // Reads one float selected only by cCode, with address 0 and count 1 fixed. The reply
            // must be 12 bytes and echo address 0. The value at offset 6 is stored in fValues[0]
            // only on success.
            byte[] cOrderCode = new byte[TelegramStdLength];
            cOrderCode[0] = cReceiver;
            cOrderCode[1] = cCode;
            cOrderCode[2] = (byte) TelegramStdLength;
            cOrderCode[3] = 0x00; // MSB Adresse
            cOrderCode[4] = 0x00; // LSB Adresse
            cOrderCode[5] = 0x01; // Datenl?nge

            short checksum = Crc16Sum(cOrderCode, 6);
            byte[] arrayChecksum = BitConverter.GetBytes(checksum);

            cOrderCode[6] = arrayChecksum[0];
            cOrderCode[7] = arrayChecksum[1];

            // TelegramStdLength + Bytelength/2 = 8 + 4 = 12 bytes expected back.
            uint uiAnswerLength = ReadFromComport(cOrderCode, TelegramStdLength, TelegramStdLength + Bytelength/2, _closeCom);
            bool bReceived = CheckCommunicationError(uiAnswerLength, TelegramStdLength + Bytelength/2, cReceiver, cCode, 0);
            if (bReceived)
            {
                fValues[0] = RetFloat(6);
            }
            return bReceived;
        }

        /// <summary>
        /// Writes one float with function code cCode at fixed address 0. The 12-byte telegram holds
        /// six header bytes, the float at 6 to 9, and the CRC over the first ten bytes at 10 and
        /// 11. The reply is checked like any other write.
        /// </summary>
        public bool WriteDirect(float fValue, byte cReceiver, byte cCode)
        {
            byte[] cOrderCode = new byte[60];

            // Anzahl der Telegrammbytes bei einer Single Adressierung gesendeter und empfangener Telegramme
            byte cTelegramLength = (byte)TelegramStdLength;
            cTelegramLength += (byte)(Bytelength/2);

            cOrderCode[0] = cReceiver;
            cOrderCode[1] = cCode;
            cOrderCode[2] = cTelegramLength;
            cOrderCode[3] = 0x00; // MSB Adresse
            cOrderCode[4] = 0x00; // LSB Adresse
            cOrderCode[5] = 0x01; // Datenl?nge

            byte[] arraysValue = BitConverter.GetBytes(fValue);
            cOrderCode[6] = arraysValue[0];
            cOrderCode[7] = arraysValue[1];
            cOrderCode[8] = arraysValue[2];
            cOrderCode[9] = arraysValue[3];

            short checksum = Crc16Sum(cOrderCode, cTelegramLength - 2);
            byte[] arrayChecksum = BitConverter.GetBytes(checksum);
            cOrderCode[10] = arrayChecksum[0];
            cOrderCode[11] = arrayChecksum[1];

            uint uiAnswerLength;

                // Antwortl?nge: Fehlertelegramm, da keine Ruecklesdaten vorhanden
            uiAnswerLength = ReadFromComport(cOrderCode, cTelegramLength, WriteAnswer, _closeCom);

            return CheckCommunicationError(uiAnswerLength, WriteAnswer, cReceiver, cCode, 0);
        }
        #endregion   
    
        // Interne Funktionen
        //#################################################################
        // Initialisierung
        //#################################################################
        #region InternalFuncions
        /// <summary>
        /// CRC Sum aus einem Zeitgramm berechnen.
        /// </summary>
        /// <param name="cOrderCode">Telegramm</param>
        /// <param name="nTelegramCount">Bytes die verwendet werden</param>
        private short Crc16Sum(byte[] cOrderCode, int nTelegramCount)
        {
            // Bitwise CRC-16 over the first nTelegramCount bytes: polynomial 0x1021, start value
            // 0, most significant bit first, no final XOR. Zero or a negative count returns 0.
            // Example: byte 0x01 gives 0x0100, seven shifts reach 0x8000, and the eighth shift
            // plus the XOR yields 0x1021. The same routine signs requests and verifies replies.
            short wResult = 0;
            int wCurrent = 0;

            while (--nTelegramCount >= 0)
            {
                // The byte enters the high half. The math runs in int, and the cast back to short
                // drops everything above 16 bits.
                wResult = (short) (wResult ^ (cOrderCode[wCurrent++] << 8));
                int i = 8;
                do
                {
                    // wResult is widened with its sign, but masking with 0x8000 leaves only bit
                    // 15, so the test is true exactly when the top bit is set.
                    if ((wResult & 0x8000) > 0)
                    {
                        wResult = (short) ((wResult << 1) ^ 0x1021);
                    }
                    else
                    {
                        wResult = (short) (wResult << 1);
                    }
                } while (--i > 0);
            }
            return wResult;
        } // Crc16Sum


        /// <summary>
        /// Tel Sendung auf Fehler untersuchen.
        /// </summary>
        /// <param name="uiAnswerLength"></param>
        /// <param name="uiExpectedLength"></param>
        /// <param name="cReceiver"></param>
        /// <param name="cCode"></param>
        /// <param name="uiStartAdress"></param>
        /// <returns></returns>
        private bool CheckCommunicationError(uint uiAnswerLength, uint uiExpectedLength, byte cReceiver, byte cCode,
                                             uint uiStartAdress)
        {
            // Judges the reply left by the last ReadFromComport. Bit 0x80 in byte 1 or a wrong
            // length fails: seven bytes count as a device error whose code is byte 3, and any
            // other wrong length gives MotBusErrUndef. Otherwise the CRC is checked, then the
            // receiver, the function code and the address word.
            if (((RetByte(1) & 0x80) > 0) || (uiAnswerLength != uiExpectedLength))
            {
                if (uiAnswerLength == ErrorTelegramLength)
                    // Error command received.
                {
                    _lastCommunicationError = RetByte(3);
                    return false;
                }
                if ((uiAnswerLength != ErrorTelegramLength) && (uiAnswerLength != uiExpectedLength))
                {
                    _lastCommunicationError = (uint)BusStateErrors.MotBusErrUndef;
                    return false;
                }
            }
            // A reply with bit 0x80 set gets here only when its length is right and not 7, and it
            // then fails the code test below. The received CRC sits at expected length − 2 (offset
            // 10 for a 12-byte read reply) and is recomputed over the bytes before it.
            short wOrgChecksum = (short) RetWord(uiExpectedLength - 2);
            short wNewChecksum = Crc16Sum(DataBuffer, (int) uiExpectedLength - 2);
            if (wOrgChecksum != wNewChecksum)
            {
                _lastCommunicationError = (uint) BusStateErrors.MotBusErrCrc;
                return false;
            }
            // The start address to match is 0 for ReadDirect and WriteDirect.
            if ((RetByte(0) != cReceiver) || (RetByte(1) != cCode) || (RetWord(3) != uiStartAdress))
            {
                _lastCommunicationError = (uint) BusStateErrors.MotBusErrReceiver;
                return false;
            }
            _lastCommunicationError = (uint) BusStateErrors.MotBusNoError;
            return true;
        }
        #endregion

        //#################################################################
        // ???bertragungsfunktionen Firmwareupdate mit Motbus Protokoll
        //#################################################################
        #region Firmwareupdate
        public bool StartFirmwareUpdate(IntPtr hwndSendTo, string sHexFileContent, byte cReceiver)
        {
            // Parses the hex text, writes 1.0 with code 0x4C, runs the bootloader exchange page by
            // page, sends the end command and restores the port settings. Returns false if a hex
            // line declares more than 16 bytes, before anything is sent, or if a page is not
            // acknowledged within six tries. Progress goes to hwndSendTo only when it is non-zero.
            // With no usable lines it still sends both commands and returns true.
            List<String> lineBuffer = new List<string>();
            int iAdrFound = 0;

            if (hwndSendTo != IntPtr.Zero)
            {
                GuiEventEngine.ProgressRange(hwndSendTo, FwuptMaxpages);
            }

            // parse the hex file content and put it in memory
            int iNextLF = sHexFileContent.IndexOf(FwuptLineSig, 0);
            // Lines before the first address record are skipped and lines after it are kept. A
            // second address record ends parsing; without one, parsing runs up to the last ':'.
            while (iNextLF != -1)
            {
                int iOldLF = iNextLF;
                iNextLF = sHexFileContent.IndexOf(FwuptLineSig, iOldLF + 1);
                if (iNextLF != -1)
                {
                    string sLine = sHexFileContent.Substring(iOldLF, iNextLF - iOldLF);
                    if (sLine.IndexOf(FwuptAdressSig) == -1)
                    {
                        if (iAdrFound == 1)
                        {
                            // a page line carries at most FwuptLinedata data bytes
                            uint uiLineBytes = BasicHelper.AsciiHex8BitToBin(BasicHelper.GetStringIndex(sLine, 1), BasicHelper.GetStringIndex(sLine, 2));
                            // This check also keeps FwuptLinedata − uiBytes below from wrapping
                            // around as a uint.
                            if (uiLineBytes > FwuptLinedata)
                            {
                                return false;
                            }
                            // Line without :02000002xxyy and a valid Address-Block
                            lineBuffer.Add(sLine);
                            if (hwndSendTo != IntPtr.Zero)
                            {
                                GuiEventEngine.ProgressStep(hwndSendTo);
                            }
                        }
                    }
                    else // found address
                    {
                        iAdrFound++;
                        if (iAdrFound == 2)
                        {
                            // we have enough to update the page
                            break;
                        }
                    }
                }
            }

            // get pagecount
            if (hwndSendTo != IntPtr.Zero)
            {
                // Integer division rounds down: 40 lines give a range of 2, while the loop below
                // sends 3 frames, the last one padded.
                uint uiPages = (uint) (lineBuffer.Count/FwuptLinesppage);
                GuiEventEngine.ProgressRange(hwndSendTo, uiPages);
            }


            // write codecheck to flash for error comparision after startup
            WriteDirect(1, cReceiver, WriteCodeFwupdate);

            // lock out the other communication in the linetalker lib
            ResetComErrors();
            Close();
            // The flag is saved and cleared so no bootloader exchange receives it.
            bool bMBclose = _closeCom;
            _closeCom = false;
            // Uart Baudrate = FwupdateBaudrate
            uint uiOldBaudrate = GetBaudrate();
            // start bootloader
            byte[] btTele = new byte[FwuptHexLength];
            btTele[0] = (byte)FwuptWriteWait;
            btTele[1] = (byte)FwuptWriteWait;

            // Only the first byte, 0x78, is sent and one reply byte is allowed. The result is not
            // used.
            ReadFromComport(FwuptBaudrate, btTele, 1, 1, false);
            // loop to send all pages
            int iHexLinesSent = 0;
            int iHexLinesBuffer = lineBuffer.Count;
            while (iHexLinesSent < iHexLinesBuffer)
            {
                // build page
                uint uiSum = 0;
                int i = 0;
                // Each frame is freshly allocated, so any byte not written stays zero.
                byte[] btCachePage = new byte[FwuptFrameLength];
                btCachePage[i++] = (byte)FwuptWritePage;

                // init header und rewrite back
                bool bMakeHeader = true;

                // get lines for a write page or pad the buffernot full
                int k;
                // Each of the 16 slots takes 17 bytes: the line's data, 0xFF up to 16 bytes, and a
                // checksum of their sum. A line with 10 data bytes gives 10 data bytes, six 0xFF
                // bytes and one checksum.
                for (k = 0; k < FwuptLinesppage; k++)
                {
                    if (iHexLinesSent < iHexLinesBuffer)
                    {
                        string sLine = lineBuffer[iHexLinesSent++];
                        // get the bytes defined in the line
                        uint uiBytes = BasicHelper.AsciiHex8BitToBin(BasicHelper.GetStringIndex(sLine, 1), BasicHelper.GetStringIndex(sLine, 2));
                        if (uiBytes > 0) // if data defined
                        {
                            // Only the first line with data on a page writes the header 0, address
                            // high, address low. If no line on the page has data, no header is
                            // written and the last three frame bytes stay zero.
                            if (bMakeHeader) // write header on demand
                            {
                                btCachePage[i++] = 0;
                                int iAdrHighByte = BasicHelper.AsciiHex8BitToBin(BasicHelper.GetStringIndex(sLine, 3), BasicHelper.GetStringIndex(sLine, 4));
                                btCachePage[i++] = (byte)iAdrHighByte;
                                int iAdrLowByte = BasicHelper.AsciiHex8BitToBin(BasicHelper.GetStringIndex(sLine, 5), BasicHelper.GetStringIndex(sLine, 6));
                                btCachePage[i++] = (byte)iAdrLowByte;

                                bMakeHeader = false;
                            }
                            int iChar = 9;
                            uiSum = 0;
                            int iBt;
                            for (iBt = 0; iBt < uiBytes; iBt++)
                            {
                                char cAscii1 = BasicHelper.GetStringIndex(sLine, iChar++);
                                char cAscii2 = BasicHelper.GetStringIndex(sLine, iChar++);
                                byte cByte = BasicHelper.AsciiHex8BitToBin(cAscii1, cAscii2);
                                btCachePage[i++] = cByte;
                                uiSum += cByte;
                            }
                        }
                        // fill withd empty bytes
                        uint uiEmpty = FwuptLinedata - uiBytes;
                        int j;
                        for (j = 0; j < uiEmpty; j++)
                        {
                            btCachePage[i++] = byte.MaxValue;
                            uiSum += byte.MaxValue;
                        }
                        // append local checksum
                        btCachePage[i++] = BasicHelper.Get2ErComplementChecksum(uiSum);
                    }
                    else
                    {
                        // pad buffer
                        uiSum = 0;
                        int j;
                        for (j = 0; j < FwuptLinesppage; j++)
                        {
                            btCachePage[i++] = byte.MaxValue;
                            uiSum += byte.MaxValue;
                        }
                        btCachePage[i++] = BasicHelper.Get2ErComplementChecksum(uiSum);
                    }

                }

                uint kc;
                // Up to 6 sends. Setting kc to FwuptTries ends the loop once the single reply byte
                // equals 10. After 6 failed tries the update is aborted.
                bool bPageAcknowledged = false;
                for (kc = 0; kc < FwuptTries; kc++)
                {
                    // Each try resends the whole 276-byte frame and accepts only a reply of
                    // exactly one byte.
                    uint uiReadback = ReadFromComport(FwuptBaudrate, btCachePage, FwuptFrameLength, 1, false);
                    if (uiReadback == 1)
                    {
                        uint uiCha = RetByte(0);// testequality to see if its bootloader
                        if (uiCha == FwuptReplyNoerror)
                        {
                            bPageAcknowledged = true;
                            kc = FwuptTries;
                        }
                    }
                }
                if (!bPageAcknowledged)
                {
                    // The failure path restores the port the same way as the normal end.
                    Close();
                    SetBaudrate(uiOldBaudrate);
                    _closeCom = bMBclose;
                    return false;
                }

                if (hwndSendTo != IntPtr.Zero)
                {
                    GuiEventEngine.ProgressStep(hwndSendTo);
                }
            }

            // reset device
            byte[] btFlashBitForFirmware = new byte[FwuptFrameLength];
            // Only the first byte, 0x7A, of this otherwise zero frame is sent, and the reply is
            // not checked.
            btFlashBitForFirmware[0] = (byte)FwuptResetDevice;
            ReadFromComport(FwuptBaudrate, btFlashBitForFirmware, 1, 1, false);

            // clean up
            Close();
            // The baud rate and close flag are restored only after the port is closed, as on the
            // failure path.
            SetBaudrate(uiOldBaudrate);
            _closeCom = bMBclose;
            return true;
        }

        #endregion
    }
}
