namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    /// <summary>
    /// sets the image type for camera pixelshift (capturing of particular image type)
    /// </summary>
    public enum PixelShiftImageType
    { 
		/// <summary>
		/// Bit 1 selects red over green and bit 0 selects tele over wide angle.
		/// </summary>
		GreenWideAngle = 0,

        GreenTele = 1,

        RedWideAngle = 2,

        RedTele = 3
    }
}
