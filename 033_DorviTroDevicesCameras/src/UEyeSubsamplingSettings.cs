namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Pairs the horizontal and vertical subsampling factors with the single int the camera takes.
    /// X factors use bits 2, 8, 32, 128, 512, 2048 and 8192, and Y factors use bits 1, 4, 16, 64,
    /// 256, 1024 and 4096, so the two sets never overlap.
    /// </summary>
    public struct UEyeSubsamplingSettings
    {
        private int x;
        private int y;
        private int uEye;

        /// <summary>
        /// Interný konštruktor.
        /// Nastaví hodnoty, ktoré zadá uživateľ v internom UEye nastavení/
        /// </summary>
        /// <param name="uEye"></param>
        internal UEyeSubsamplingSettings(int uEye)
        {
            this.uEye = uEye;
            // Bits are decoded in a fixed order, so if several X or Y bits are set, the first
            // match wins. If no bit is set for an axis, its factor is 1.
            this.x = getSubsamplingX(uEye);
            this.y = getSubsamplingY(uEye);
        }

        /// <summary>
        /// Externý konštruktor.
        /// Nastaví hodnoty x a y o ktoré zaníma užívateľ a automaticky vypočíta UEye nastavenie
        /// (SetSubsampling funkcia pracuje s UEye nastavením)
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public UEyeSubsamplingSettings(int x, int y)
        {
            this.x = x;
            this.y = y;
            // Supported factors are 2, 3, 4, 5, 6, 8 and 16. Any other value, including 1, adds 0
            // to the camera value, while X and Y still keep the value passed in.
            uEye = getSubsamplingUEye(x, y);
        }

        /// <summary>
        /// Vráti hodnotu X, pri ktorej je subsampling aktívny.
        /// </summary>
        public int X
        {
            get { return x; }
        }

        /// <summary>
        /// Vráti hodnotu Y, pri ktorej je subsampling aktívny.
        /// </summary>
        public int Y
        {
            get { return y; }
        }

        /// <summary>
        /// Vráti reťazec, ktorý vyjadruje subsamplingové nastavenia.
        /// Obsahuje hodnoty x a y.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("({0};{1})", x, y);
        }

        /// <summary>
        /// Vráti subsamplingové nastavenie predané kamere.
        /// </summary>
        internal int UEye
        {
            get { return uEye; }
        }

        /// <summary>
        /// Vráti pre x kladnú hodnotu.
        /// </summary>
        /// <param name="uEye"></param>
        /// <returns></returns>
        private static int getSubsamplingX(int uEye)
        {
            if ((uEye & 2) > 0) { return 2; }
            else if ((uEye & 32) > 0) { return 3; }
            else if ((uEye & 8) > 0) { return 4; }
            else if ((uEye & 128) > 0) { return 5; }
            else if ((uEye & 512) > 0) { return 6; }
            else if ((uEye & 2048) > 0) { return 8; }
            else if ((uEye & 8192) > 0) { return 16; }
            else { return 1; }

        }

        /// <summary>
        /// Vráti pre y kladnú hodnotu.
        /// </summary>
        /// <param name="uEye"></param>
        /// <returns></returns>
        private static int getSubsamplingY(int uEye)
        {
            if ((uEye & 1) > 0) { return 2; }
            else if ((uEye & 16) > 0) { return 3; }
            else if ((uEye & 4) > 0) { return 4; }
            else if ((uEye & 64) > 0) { return 5; }
            else if ((uEye & 256) > 0) { return 6; }
            else if ((uEye & 1024) > 0) { return 8; }
            else if ((uEye & 4096) > 0) { return 16; }
            else { return 1; }

        }

        /// <summary>
        /// Vráti pre x a y hodnotu pozitívnu hodnotu pridanú resp subsampling.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private static int getSubsamplingUEye(int x, int y)
        {
            int ueyeX = 0;
            int ueyeY = 0;

            switch (x)
            {
                case 2: { ueyeX = 2; break; }
                case 3: { ueyeX = 32; break; }
                case 4: { ueyeX = 8; break; }
                case 5: { ueyeX = 128; break; }
                case 6: { ueyeX = 512; break; }
                case 8: { ueyeX = 2048; break; }
                case 16: { ueyeX = 8192; break; }
            }

            switch (y)
            {
                case 2: { ueyeY = 1; break; }
                case 3: { ueyeY = 16; break; }
                case 4: { ueyeY = 4; break; }
                case 5: { ueyeY = 64; break; }
                case 6: { ueyeY = 256; break; }
                case 8: { ueyeY = 1024; break; }
                case 16: { ueyeY = 4096; break; }

            }
            // The X and Y bits are disjoint, so the sum equals a bitwise OR. For example, x = 2
            // and y = 4 give 2 + 4 = 6, which decodes back to X = 2 and Y = 4.
            return ueyeX + ueyeY;
        }

    }
}
