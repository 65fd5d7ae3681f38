namespace EvdeNo.Common
{
    /// <summary>
    /// Shows data bytes in hexadecimal format, each byte enclosed in brackets as "[0x..]".
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Each byte becomes six characters, e.g. {0x0A, 0xFF} gives "[0x0A][0xFF]". An empty array
        /// gives an empty string.
        /// </summary>
        public static string GetByteArrayToString(byte[] data)
        {
            // A null array returns a marker instead of throwing.
            if (data == null)
            {
                return "<null>";
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            foreach (byte b in data)
            {
                // X2 pads to two uppercase hex digits.
                sb.Append("[0x" + b.ToString("X2", System.Globalization.CultureInfo.InvariantCulture) + "]");
            }

            return sb.ToString();
        }
    }
}
