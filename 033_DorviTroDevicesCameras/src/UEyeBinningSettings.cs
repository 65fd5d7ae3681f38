namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Struktura, ktorá zapuzdruje v sebe Binning nastavenie.
    /// </summary>
    public struct UEyeBinningSettings
    {
        /// <summary>
        /// poloha X
        /// </summary>
        private int x;
        /// <summary>
        /// poloha Y
        /// </summary>
        private int y;
        /// <summary>
        /// hodnota uEye
        /// </summary>
        private int uEye;

        /// <summary>
        /// Interný konštruktor.
        /// Nastaví hodnoty, ktoré zadal užívateľ v internom UEye (int) formáte.
        /// </summary>
        /// <param name="uEye"></param>
        internal UEyeBinningSettings(int uEye)
        {
            // Decodes a camera binning value. X factors come from bits 2, 8, 32, 128, 512, 2048
            // and 8192, and Y factors come from bits 1, 4, 16, 64, 256, 1024 and 4096. These
            // tables are the same as in UEyeSubsamplingSettings.
            this.uEye = uEye;
            this.x = getBinningX(uEye);
            this.y = getBinningY(uEye);
        }

        /// <summary>
        /// Externý konštruktor.
        /// Nastaví hodnoty x a y o ktoré zaníma užívateľ a automaticky vypočíta UEye nastavenie
        /// (SetBinning funkcia pracuje s UEye nastavením)
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public UEyeBinningSettings(int x, int y)
        {
            this.x = x;
            this.y = y;
            // The wrapper's Binning setter sends this computed value. Factors outside 2, 3, 4, 5,
            // 6, 8 and 16 contribute 0, yet X and Y keep what was passed.
            uEye = getBinningUEye(x, y);
        }

        /// <summary>
        /// Vráti hodnotu X, pri ktorej je binning aktívny.
        /// </summary>
        public int X
        {
            get { return x; }
        }

        /// <summary>
        /// Vráti hodnotu Y, pri ktorej je binning aktívny.
        /// </summary>
        public int Y
        {
            get { return y; }
        }

        /// <summary>
        /// Vráti reťazec, ktorý vyjadruje binningové nastavenia.
        /// Obsahuje hodnoty x a y.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("({0};{1})", x, y);
        }

        /// <summary>
        /// Vráti binningové nastavenie predané kamere.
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
        private static int getBinningX(int uEye)
        {
            // Bits are tested in a fixed order, so with several X bits set the first one listed
            // wins. With none set, the factor is 1.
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
        private static int getBinningY(int uEye)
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
        /// Vráti pre x a y hodnotu pozitívnu hodnotu pridanú resp binning.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        private static int getBinningUEye(int x, int y)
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
            // Adding equals OR here because the X and Y bit sets are disjoint. For example, x = 3
            // and y = 2 give 32 + 1 = 33, and x = y = 1 gives 0.
            return ueyeX + ueyeY;
        }

    }
}
