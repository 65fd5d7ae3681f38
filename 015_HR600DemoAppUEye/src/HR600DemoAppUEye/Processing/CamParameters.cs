/*
 * Static helpers that apply fixed preset settings to a `UEye2` camera's `UEye2Parameter` object,
 * and that load a `ParameterCollection` from a configuration file. The three preset methods are
 * independent: each writes the same set of properties, in the same order, with its own values.
 * `LoadParameters` builds a `CfgDocument` for the file, then either fills the collection from it
 * or, when the file is absent, writes the collection's current values out as a new file.
 */
namespace HR600DemoAppUEye.Processing
{
    using System.Drawing;
    using DorviTro.Core.Utils;
    using DorviTro.Devices.Cameras;
    using DorviTro.Core.Parameters;
    using System.IO;

    /// <summary>
    /// The cam parameters class.
    /// </summary>
    internal class CamParameters
    {
        /// <summary>
        /// Sets the cam 1 parameters.
        /// </summary>
        /// <param name="cam">
        /// The cam.
        /// </param>
        public static void SetCam1Parameters(UEye2 cam)
        {
            cam.UEye2Parameter.PixelClock = 12;
            cam.UEye2Parameter.Brightness = 100;
            // Binning and subsampling of 1 by 1 pair with the full 1280 by 1024 resolution set
            // below.
            cam.UEye2Parameter.Binning = new Size(1, 1);
            cam.UEye2Parameter.Subsampling = new Size(1, 1);
             
            cam.UEye2Parameter.Resolution = new Size(1280, 1024);
            cam.UEye2Parameter.ColorMode = UEyeColorMode.Rgb24;
            cam.UEye2Parameter.MirrorUpDown = false;
            cam.UEye2Parameter.MirrorLeftRight = false;
            cam.UEye2Parameter.FlashMode = UEyeFlashMode.Off;
            cam.UEye2Parameter.TriggerMode = UEyeTriggerMode.Software;
            // The area of interest starts at the origin and spans the whole resolution set above,
            // so a change to one of them should be matched in the other.
            cam.UEye2Parameter.Aoi = new Rectangle(0, 0, 1280, 1024); 
            cam.UEye2Parameter.Framerate = 15;
            cam.UEye2Parameter.Exposure = 15;
            cam.UEye2Parameter.HardwareGamma = false;
            // These are fixed manual gain values; AutoGain and AutoExposure are both switched off
            // further down.
            cam.UEye2Parameter.GainMaster = 24;
            cam.UEye2Parameter.GainRed = 15;
            cam.UEye2Parameter.GainGreen = 0;
            cam.UEye2Parameter.GainBlue = 25;
            cam.UEye2Parameter.AutoGain = false;
            cam.UEye2Parameter.AutoExposure = false;
            cam.UEye2Parameter.AutoReferenceValue = 128;
            cam.UEye2Parameter.HotpixelCorrection = false;        }

        /// <summary>
        /// Sets the cam 2 parameters.
        /// </summary>
        /// <param name="cam">
        /// The cam.
        /// </param>
        public static void SetCam2Parameters(UEye2 cam)
        {
            cam.UEye2Parameter.PixelClock = 12;
            cam.UEye2Parameter.Brightness = 100;
            cam.UEye2Parameter.Binning = new Size(1, 1);
            cam.UEye2Parameter.Subsampling = new Size(1, 1);

            cam.UEye2Parameter.Resolution = new Size(1280, 1024);
            cam.UEye2Parameter.ColorMode = UEyeColorMode.Rgb24;
            // Unlike the first preset, this one flips the image vertically, uses exposure 10 and
            // sets every gain to 0.
            cam.UEye2Parameter.MirrorUpDown = true;
            cam.UEye2Parameter.MirrorLeftRight = false;
            cam.UEye2Parameter.FlashMode = UEyeFlashMode.Off;
            cam.UEye2Parameter.TriggerMode = UEyeTriggerMode.Software;
            cam.UEye2Parameter.Aoi = new Rectangle(0, 0, 1280, 1024);
            cam.UEye2Parameter.Framerate = 15;
            cam.UEye2Parameter.Exposure = 10;
            cam.UEye2Parameter.HardwareGamma = false;
            cam.UEye2Parameter.GainMaster = 0;
            cam.UEye2Parameter.GainRed = 0;
            cam.UEye2Parameter.GainGreen = 0;
            cam.UEye2Parameter.GainBlue = 0;
            cam.UEye2Parameter.AutoGain = false;
            cam.UEye2Parameter.AutoExposure = false;
            cam.UEye2Parameter.AutoReferenceValue = 128;
            cam.UEye2Parameter.HotpixelCorrection = false;
        }

        /// <summary>
        /// Sets the RPC cam parameters.
        /// </summary>
        /// <param name="cam">
        /// The cam.
        /// </param>
        public static void SetCamRPCParameters(UEye2 cam)
        {
            cam.UEye2Parameter.PixelClock = 12;
            cam.UEye2Parameter.Brightness = 100;
            // This preset bins 4 by 4 instead of 1 by 1 and uses a 960 by 686 resolution, with an
            // area of interest that matches it.
            cam.UEye2Parameter.Binning = new Size(4, 4);
            cam.UEye2Parameter.Subsampling = new Size(1, 1);

            cam.UEye2Parameter.Resolution = new Size(960, 686);
            cam.UEye2Parameter.ColorMode = UEyeColorMode.Rgb24;
            cam.UEye2Parameter.MirrorUpDown = false;
            cam.UEye2Parameter.MirrorLeftRight = false;
            cam.UEye2Parameter.FlashMode = UEyeFlashMode.Off;
            cam.UEye2Parameter.TriggerMode = UEyeTriggerMode.Software;
            cam.UEye2Parameter.Aoi = new Rectangle(0, 0, 960, 686);
            cam.UEye2Parameter.Framerate = 12;
            cam.UEye2Parameter.Exposure = 15;
            cam.UEye2Parameter.HardwareGamma = false;
            // The master gain of 78 is the highest of the three presets, and the frame rate here
            // is 12 instead of 15.
            cam.UEye2Parameter.GainMaster = 78;
            cam.UEye2Parameter.GainRed = 35;
            cam.UEye2Parameter.GainGreen = 0;
            cam.UEye2Parameter.GainBlue = 32;
            cam.UEye2Parameter.AutoGain = false;
            cam.UEye2Parameter.AutoExposure = false;
            cam.UEye2Parameter.AutoReferenceValue = 128;
            // This is the only preset that turns on hot pixel correction.
            cam.UEye2Parameter.HotpixelCorrection = true;
        }

        /// <summary>
        /// The load parameters.
        /// </summary>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <param name="filename">
        /// The filename.
        /// </param>
        /// <param name="collection">
        /// The collection.
        /// </param>
        public static void LoadParameters(string path, string filename, ParameterCollection collection)
        {
            // The path and file name are joined by plain concatenation, so the path must end with
            // a separator: "cfg\" + "cam.cfg" gives "cfg\cam.cfg", while "cfg" + "cam.cfg" gives
            // "cfgcam.cfg".
            string filePath = path + filename;

            CfgDocument file = new CfgDocument(filePath);
            // The document is loaded before the existence check, and the check below decides
            // whether its root node is read or written.
            file.Load();

            if (File.Exists(filePath))
            {
                DorviTro.Core.Diagnostics.Trace.WriteInfo("Loading " + filename);

                // For an existing file, the collection takes its values from the document's root
                // node.
                collection.Load(file.RootNode);
            }
            else
            {
                DorviTro.Core.Diagnostics.Trace.WriteInfo(
                    "Could not find file " + filename + ". File will be created with standard values");
                // For a missing file, the collection's current values are written into the root
                // node and saved to filePath, so the next call finds the file and takes the load
                // branch.
                collection.Save(file.RootNode);
                file.Save();
            }
        }
    }
}
