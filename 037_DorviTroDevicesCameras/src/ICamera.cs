/*
 * Camera contract covering single and asynchronous grabs with a caller-supplied target, live video
 * control, and name-based parameter access that reports success as a boolean. It also exposes a
 * timeout, the last image and an info text.
 */
using DorviTro.Data.Imaging;

namespace DorviTro.Devices.Cameras
{
    public interface ICamera
    {
        string Info { get; }

        Image LastImage { get; }

        bool Live { get; }

        Camera2Parameters Parameters { get; }

        int Timeout { get; set; }

        bool AsyncGrab(object target);

        Image Grab(object target);

        bool GetParameter(string paramterName, out object parameterValue);

        bool SetParameter(string parameterName, object value);

        bool IsParameterSupported(string parameterName);

        void RefreshCameraParameters();

        bool StartLiveVideo();

        bool StopLiveVideo();
    }
}
