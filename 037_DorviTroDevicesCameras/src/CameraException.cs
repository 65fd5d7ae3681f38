/*
 * Internal camera exception with only a parameterless constructor, so it carries no message.
 */
using System;

namespace DorviTro.Devices.Cameras
{
    class CameraException : Exception
    {
        public CameraException()
        {
        }
    }
}
