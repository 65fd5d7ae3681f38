using System;
using DorviTro.Data.Imaging;
namespace DorviTro.Devices.Cameras
{
    /// <summary>
    /// Struktura reprezentujúca farebný mód
    /// </summary>
    public struct UEyeColor
    {
        /// <summary>
        /// farebný mód
        /// </summary>
        UEyeColorMode colorMode;
        /// <summary>
        /// pocet kanalov
        /// </summary>
        int channels;
        /// <summary>
        /// pocet bitov na kanal
        /// </summary>
        int bitsPerChannel;
        /// <summary>
        /// usporiadanie kanalov
        /// </summary>
        Image.ChannelSorting channelSorting;
        /// <summary>
        /// konstruktor struktury
        /// </summary>
        /// <param name="mode">farebny mod</param>
        public UEyeColor(UEyeColorMode mode)
        {
            colorMode = mode;
            bitsPerChannel = 8;
            // Only Rgb32, Rgb24 and Monochrom are accepted. Any other mode throws
            // ArgumentException, so every constructed value has 1, 3 or 4 channels.
            switch (mode)
            {
                //RGBA formát ako BGRA
                case UEyeColorMode.Rgb32:
                    channels = 4;
                    channelSorting = Image.ChannelSorting.BGRA;
                    break;
                case UEyeColorMode.Rgb24:
                    channels = 3;
                    channelSorting = Image.ChannelSorting.BGR;
                    break;
                case UEyeColorMode.Monochrom:
                    channels = 1;
                    channelSorting = Image.ChannelSorting.Grayscale;
                    break;
                default:
                    throw new ArgumentException("Wrong color mode!");
            }
        }
        /// <summary>
        /// vrati farebny mod
        /// </summary>
        public UEyeColorMode ColorMode
        {
            get
            {
                return colorMode;
            }
        }
        /// <summary>
        /// vrati pocet kanalov (farebnych vrstiev)
        /// </summary>
        public int Channels
        {
            get
            {
                return channels;
            }
        }
        /// <summary>
        /// vrati pocet bitov na kanal
        /// </summary>
        public int BitsPerChannel
        {
            get
            {
                // This always returns 8, because every accepted mode uses 8 bits per channel, the
                // same value the constructor stores.
                return 8;
            }
        }
        /// <summary>
        /// vrati počet bitov na pixel
        /// </summary>
        public int BitsPerPixel
        {
            get
            {
                // For example, Rgb24 gives 3 × 8 = 24 and Rgb32 gives 4 × 8 = 32. A
                // default(UEyeColor) has 0 channels and so reports 0.
                return (channels * 8);
            }
        }
        /// <summary>
        /// vrati usporiadanie kanalov
        /// </summary>
        public Image.ChannelSorting ChannelSorting
        {
            get
            {
                return channelSorting;
            }
        }
    }
}
