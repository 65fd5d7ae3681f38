/*
 * Finds the places where a pin template matches a search image and draws a red rectangle around
 * each one on a copy of that image, and that copy becomes the output. OnInitInstance registers the
 * two inputs and the output by name, and the accessor properties read and write those entries, so
 * OnInitInstance must run before OnExecute. OnExecute builds a normalized correlation map. It then
 * repeatedly takes the map's highest peak, marks it, and blanks it out, stopping when no remaining
 * score reaches 0.75.
 */
using DorviTro.Algorithms;

using OpenCvSharp;
using EvdeNo.MotionControl;

namespace HR600Algorithm
{
    public class MatchingPinsWithTemplateAlgorithm : Algorithm
    {
        private struct DataNames
        {
            public const string InputSearchImage = "InputSearchImage";
            public const string InputPinTemplate = "InputPinTemplate";
            public const string OutputPinImage = "OutputPinImage";
        }

        private struct ParameterNames
        {
            public const string Dummy = "Dummy";
        }

        #region Accessors

        public IplImage InputPinTemplate
        {
            get { return Data.Inputs["InputPinTemplate"].Item as IplImage; }
            set { Data.Inputs["InputPinTemplate"].Item = value; }
        }

        public IplImage InputSearchImage
        {
            get { return Data.Inputs["InputSearchImage"].Item as IplImage; }
            set { Data.Inputs["InputSearchImage"].Item = value; }
        }

        public IplImage OutputPinImage
        {
            get { return Data.Outputs["OutputPinImage"].Item as IplImage; }
            set { Data.Outputs["OutputPinImage"].Item = value; }
        }

        private readonly MatchingPinsWithTemplateAlgorithmParameters _parameters 
            = new MatchingPinsWithTemplateAlgorithmParameters();
        public MatchingPinsWithTemplateAlgorithmParameters Parameters
        {
            get { return _parameters; }
        }

        public bool SaveResultImages { get; set; }
        public string SaveImagePath { get; set; }
        #endregion

        public MatchingPinsWithTemplateAlgorithm()
        {
            SaveResultImages = true;
            SaveImagePath = @"..\";
        }

        protected override void OnInitInstance()
        {
            Inputs.Add(DataNames.InputPinTemplate, new DataItem(typeof(IplImage)));
            Inputs.Add(DataNames.InputSearchImage, new DataItem(typeof(IplImage)));
            Outputs.Add(DataNames.OutputPinImage, new DataItem(typeof(IplImage)));

            // The base class's parameter field now points at the same instance that the Parameters
            // property returns.
            algorithmParameters = _parameters;
        }
                
        protected override void OnExecute()
        {
            // Rectangles are drawn on this clone, so the InputSearchImage handed to MatchTemplate
            // keeps its original pixels.
            IplImage original = InputSearchImage.Clone();            

            // The map holds one score per template placement: a 640×480 search image and a 40×30
            // template give a 601×451 single-channel float map.
            IplImage result = new IplImage(original.Width - InputPinTemplate.Width + 1,
                original.Height - InputPinTemplate.Height + 1, BitDepth.F32, 1);

            // With CCoeffNormed each score lies between -1 and 1, where 1 is a perfect match with
            // the template's top-left corner at that point.
            Cv.MatchTemplate(InputSearchImage, InputPinTemplate, result, MatchTemplateMethod.CCoeffNormed);

            double minValue, maxValue;
            CvPoint maxLoc, minLoc;
            
            while(true)
            {
                // Each pass reads the current global maximum and its location, which is the
                // top-left corner of the best match that has not yet been marked.
                result.MinMaxLoc(out minValue, out maxValue, out minLoc, out maxLoc);
                if (maxValue >= 0.75)
                {
                    original.Rectangle(maxLoc, new CvPoint(maxLoc.X + InputPinTemplate.Width, maxLoc.Y + InputPinTemplate.Height),
                        CvColor.Red, 2);
                    // Filling from the peak with black writes zero there, which is below the
                    // threshold, so the next pass moves on to another location.
                    result.FloodFill(maxLoc, CvColor.Black);
                }
                else break;
            }

            // If no score reached 0.75, the output is an unmarked copy of the input.
            OutputPinImage = original;
        }

        #region MatchingPinsWithTemplateAlgorithmParameters Class

        public class MatchingPinsWithTemplateAlgorithmParameters : AlgorithmParameters
        {
            public int Dummy
            {
                get { return (int)Parameters["Dummy"]; }
                set { UpdateParameter("Dummy", value); }
            }

            public MatchingPinsWithTemplateAlgorithmParameters()
            {
                Parameters.Add("Dummy", 1);
            }
        }

        #endregion       
    }
}
