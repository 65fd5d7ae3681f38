/*
 * Event data for DataRead and DataWritten: the address passed to the transfer plus the bytes, the
 * text or both, with any part not supplied left null.
 */
using System;

namespace DorviTro.Devices
{
    public class ReadWriteEventArgs:EventArgs
    {
        #region public enumerations
        public enum Direction
        {
            Read,
            Write
        }
        #endregion

        #region Privaet Fields

        private uint adress;
        private byte[] data;
        private string text;
        #endregion

        #region public propoerties

        public uint Adress
        {
            get { return adress; }
            set { adress = value; }
        }

        /// <summary>
        /// This is the same array the transfer used, so a handler changing it changes the caller's
        /// buffer.
        /// </summary>
        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        #endregion
    }
}
