using System;
using System.Drawing;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Events
{
    /// <summary>
    /// Carries one image of the camera or of the adapter's processing.
    /// </summary>
    public class ImageAvailableEventArgs : EventArgs
    {
        public Bitmap Bitmap { get; set; }
    }
}
