/*
 * Draws rectangles over a copy of an input image and publishes the annotated image. OnExecute
 * clones the input, turns it into a three-channel 8-bit image, and outlines every non-null
 * rectangle from InputRoi in a fixed colour. Only 1-channel and 3-channel inputs are accepted.
 */
namespace HR600Algorithm
{
    using DorviTro.Algorithms;
    using OpenCvSharp;
    
    public class RenderFiducialRoiAlgorithm : Algorithm
    {
        private RenderFiducialRoiAlgorithmParameters parameters = new RenderFiducialRoiAlgorithmParameters();

        public RenderFiducialRoiAlgorithmParameters Parameters
        {
            get { return this.parameters; }
        }

        public IplImage InputImage
        {
            // With `as`, a stored item that is not an IplImage comes back as null instead of
            // throwing.
            get { return Data.Inputs[DataNames.Image].Item as IplImage; }
            set { Data.Inputs[DataNames.Image].Item = value; }
        }

        public System.Collections.ObjectModel.Collection<CvRect?> InputRoi
        {
            get { return (System.Collections.ObjectModel.Collection<CvRect?>)Data.Inputs[DataNames.Roi].Item; }
            set { Data.Inputs[DataNames.Roi].Item = value; }
        }

        public IplImage OutputOverlayImage
        {
            get { return Data.Outputs[DataNames.OverlayImage].Item as IplImage; }
            private set { Data.Outputs[DataNames.OverlayImage].Item = value; }
        }

        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.Image, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.Roi, new DataItem(typeof(System.Collections.ObjectModel.Collection<CvRect?>)));
            Outputs.Add(DataNames.OverlayImage, new DataItem(typeof(IplImage)));

            this.algorithmParameters = this.parameters;
        }

        protected override void OnExecute()
        {
            // OpenCV stores channels in blue, green, red order, so the scalar's components follow
            // that order.
            CvScalar blue = new CvScalar(16, 92, 192);  // has to be BGR

            // Drawing is done on a copy, so the caller's image is not modified.
            IplImage srcRgb = InputImage.Clone();
            IplImage overlayImage = new IplImage(srcRgb.Width, srcRgb.Height, BitDepth.U8, 3);

            // A gray image is copied into three separate planes and merged, so the rectangles can
            // be drawn in colour.
            if (srcRgb.NChannels == 1)
            {
                // merge up to RGB image
                IplImage outputImageGray1 = new IplImage(srcRgb.Width, srcRgb.Height, OpenCvSharp.BitDepth.U8, 1);
                IplImage outputImageGray2 = new IplImage(srcRgb.Width, srcRgb.Height, OpenCvSharp.BitDepth.U8, 1);
                IplImage outputImageGray3 = new IplImage(srcRgb.Width, srcRgb.Height, OpenCvSharp.BitDepth.U8, 1);

                srcRgb.Copy(outputImageGray1);
                srcRgb.Copy(outputImageGray2);
                srcRgb.Copy(outputImageGray3);
                overlayImage.Merge(outputImageGray1, outputImageGray2, outputImageGray3, null);

                // Keeps the three plane images reachable until after Merge has read them.
                System.GC.KeepAlive(outputImageGray1);
                System.GC.KeepAlive(outputImageGray2);
                System.GC.KeepAlive(outputImageGray3);
            }
            else if (srcRgb.NChannels == 3)
            {
                srcRgb.Copy(overlayImage);
            }
            else
            {
                // Any channel count other than 1 or 3 stops execution with an exception.
                throw new System.NotImplementedException("Only works with gray and BGR images");
            }

            // Null entries are skipped, and each remaining rectangle is drawn 3 pixels thick.
            foreach (CvRect? roi in InputRoi)
            {
                if (roi != null)
                    overlayImage.DrawRect((CvRect)roi, blue, 3);
            }

            OutputOverlayImage = overlayImage;
        }

        public class RenderFiducialRoiAlgorithmParameters : AlgorithmParameters
        {
            public RenderFiducialRoiAlgorithmParameters()
            {
            }
        }

        public struct DataNames
        {
            public const string Image = "Image";
            public const string Roi = "Roi";
            public const string OverlayImage = "Image";
        }
    }
}
