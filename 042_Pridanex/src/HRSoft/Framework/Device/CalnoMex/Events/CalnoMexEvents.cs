/*
 * Declares the image-available callback, which takes the sender and an ImageAvailableEventArgs.
 */
namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Events
{
    public delegate void ImageAvailableHandler(object source, ImageAvailableEventArgs e);
}
