using System;
namespace HR600Algorithm
{
	using System;
	using DorviTro.Algorithms;
	using OpenCvSharp;
	using System.IO;

	/// <summary>
	/// This algorithm calls MatchTemplateAlgorithm.
	/// </summary>
	public class FindTemplateAlgorithm : Algorithm
	{
		#region Data Names
		public struct DataNames
		{
			public const string InputTemplatePath = "InputTemplatePath";
			public const string InputTemplateType = "InputTemplateType";
			public const string InputSearchImage = "InputSearchImage";
			public const string InputRoi = "InputRoi";
			public const string OutputTranslationX = "OutputTranslationX";
			public const string OutputTranslationY = "OutputTranslationY";
			public const string OutputRotation = "OutputRotation";
			public const string OutputBox = "OutputBox";
		}
		#endregion Data Names

		#region Parameter Names
		public struct ParameterNames
		{
			public const string MatchingMethod = "MatchingMethod";
			public const string RotationTolerance = "RotationTolerance";
			public const string RotationToleranceStep = "RotationToleranceStep";
			public const string RoiGrowFactor = "RoiGrowFactor";
			public const string UseMultiThreading = "UseMultiThreading";
			public const string NumberOfThreadsLeftForOtherOperations = "NumberOfThreadsLeftForOtherOperations";
		}
		#endregion Parameter Names

		public FindTemplateAlgorithmParameters Parameters
		{
			get { return parameters; }
		}

		#region Input/Output

		public string InputTemplatePath
		{
			// The unboxing casts on value-type inputs throw if the item was never set or holds
			// another type. InputSearchImage uses "as" and yields null instead.
			get { return (string)Data.Inputs[DataNames.InputTemplatePath].Item; }
			set { Data.Inputs[DataNames.InputTemplatePath].Item = value; }
		}

		public TemplateType InputTemplateType
		{
			get { return (TemplateType)Data.Inputs[DataNames.InputTemplateType].Item; }
			set { Data.Inputs[DataNames.InputTemplateType].Item = value; }
		}
			
		public IplImage InputSearchImage
		{
			get { return Data.Inputs[DataNames.InputSearchImage].Item as IplImage; }
			set { Data.Inputs[DataNames.InputSearchImage].Item = value; }
		}

		public CvRect InputRoi
		{
			get { return (CvRect)Data.Inputs[DataNames.InputRoi].Item; }
			set { Data.Inputs[DataNames.InputRoi].Item = value; }
		}

		public float OutputTranslationX
		{
			get { return (float)Data.Outputs[DataNames.OutputTranslationX].Item; }
			private set { Data.Outputs[DataNames.OutputTranslationX].Item = value; }
		}

		public float OutputTranslationY
		{
			get { return (float)Data.Outputs[DataNames.OutputTranslationY].Item; }
			private set { Data.Outputs[DataNames.OutputTranslationY].Item = value; }
		}

		public float OutputRotation
		{
			get { return (float)Data.Outputs[DataNames.OutputRotation].Item; }
			private set { Data.Outputs[DataNames.OutputRotation].Item = value; }
		}

		public CvBox2D OutputBox
		{
			get { return (CvBox2D)Data.Outputs[DataNames.OutputBox].Item; }
			private set { Data.Outputs[DataNames.OutputBox].Item = value; }
		}
		#endregion Input/Output


		protected override void OnInitInstance()
		{
			Inputs.Add(DataNames.InputTemplatePath, new DataItem(typeof(string)));
			Inputs.Add(DataNames.InputTemplateType, new DataItem(typeof(TemplateType)));
			Inputs.Add(DataNames.InputSearchImage, new DataItem(typeof(IplImage)));
			Inputs.Add(DataNames.InputRoi, new DataItem(typeof(CvRect)));
			Outputs.Add(DataNames.OutputTranslationX, new DataItem(typeof(float)));
			Outputs.Add(DataNames.OutputTranslationY, new DataItem(typeof(float)));
			Outputs.Add(DataNames.OutputRotation, new DataItem(typeof(float)));
			Outputs.Add(DataNames.OutputBox, new DataItem(typeof(CvBox2D)));

			// The base class and the Parameters property share this one instance, so settings made
			// through either are what OnExecute reads.
			this.algorithmParameters = this.parameters;
		}


		protected override void OnExecute()
		{
			/* Der Name der Template-Datei ergibt sich aus dem input-Parameter TemplateType.
			 * Das Template wird aus dem vorgegebenen Pfad geöffnet und an MatchTemplateAlgorithm übergeben.
			 */
			string templatename;
			// Any TemplateType other than Component is handled as a target.
			if (this.InputTemplateType == TemplateType.Component)
				templatename = "componentTemplate";
			else
				templatename = "targetTemplate";

			DirectoryInfo templateDir = new DirectoryInfo(this.InputTemplatePath);
			// The folder must hold componentTemplate.png/.xml or targetTemplate.png/.xml with the
			// same base name. The path is joined with a backslash.
			IplImage template = new IplImage(templateDir.FullName + "\\" + templatename + ".png");

			// obtain the parameters
			TemplateParameters templateParams = new TemplateParameters();
			templateParams.Load(templateDir.FullName + "\\" + templatename + ".xml");

			// prepare the init of MatchTemplateAlgorithm
			matchTemplateAlgorithm.PreferredMatchingMethod = (MatchTemplateMethod)this.parameters.MatchingMethod;
			// The stored values are doubles and are narrowed to float for the matcher.
			matchTemplateAlgorithm.Parameters.RotationTolerance = (float)this.parameters.RotationTolerance;
			matchTemplateAlgorithm.Parameters.RotationToleranceStep = (float)this.parameters.RotationToleranceStep;
			matchTemplateAlgorithm.Parameters.RoiGrowFactor = (float)this.parameters.RoiGrowFactor;
			matchTemplateAlgorithm.Parameters.UseMultiThreading = this.parameters.UseMultiThreading;
			matchTemplateAlgorithm.Parameters.NumberOfThreadsLeftForOtherOperations = this.parameters.NumberOfThreadsLeftForOtherOperations;
			matchTemplateAlgorithm.Parameters.KeepDataForExtendedAlgorithm = false;
			matchTemplateAlgorithm.InputTargetImage = this.InputSearchImage;

			// calculate the box from the template parameters
			CvBox2D box = CreateBoxFromTemplateParameters(templateParams);

			IplImage templateForBA;
			if (this.InputTemplateType == TemplateType.Component)
			{
				// for the component the roi of the target has to be set
				// and the template has to be extended in accordance with the search image
				matchTemplateAlgorithm.TargetRoi = this.InputRoi;
				// The component branch supplies TargetRoi itself, so the matcher must not derive
				// one from the component box.
				matchTemplateAlgorithm.Parameters.CreateRoiFromComponentBox = false;
				// The template is placed at its stored X/Y on a canvas the size of the search
				// image. This keeps template and search coordinates the same, so the found shift
				// is relative to the stored position.
				templateForBA = ExtendTemplate(template, templateParams.X, templateParams.Y, this.InputSearchImage.Width, this.InputSearchImage.Height);
			}
			else
			{
				// for the target the roi is ascertained by the algorithms
				matchTemplateAlgorithm.Parameters.CreateRoiFromComponentBox = true;
				templateForBA = template;
			}

			// plug the template in the match template algorithm chain
			matchTemplateAlgorithm.InputComponentImage =  templateForBA;
			matchTemplateAlgorithm.InputComponentOBB = box;
			// This must follow the branch above, because it copies whatever TargetRoi holds at
			// that point. In the component branch that is InputRoi.
			matchTemplateAlgorithm.BlackRoi = matchTemplateAlgorithm.TargetRoi;

			// execute the algorithm(s)
			matchTemplateAlgorithm.Execute();

			// determine the outputs
			this.OutputTranslationX = matchTemplateAlgorithm.OutputTranslationX;
			this.OutputTranslationY = matchTemplateAlgorithm.OutputTranslationY;
			this.OutputRotation = matchTemplateAlgorithm.OutputRotation;
			// The reported box is the stored, unrotated box at angle zero. The found translation
			// and rotation are not applied to it.
			this.OutputBox = box;
		}

		/// <summary>
		/// creates a quatradic roi at the center of the image with integer side lengths
		/// that is the next integer sized square to fit the complete component box in
		/// </summary>
		/// <param name="template">the template image (component)</param>
		private CvRect CreateRoi(IplImage template)
		{
			// The side is the template diagonal, rounded to the nearest integer and clamped to the
			// smaller image side. For example, a 30x40 template gives d = 50, and in a 640x480
			// image the ROI is (295, 215, 50, 50). An odd d places the square half a pixel off
			// centre.
			int d = Convert.ToInt32(Math.Sqrt(template.Width * template.Width + template.Height * template.Height));
			if (d > this.InputSearchImage.Height)
				d = this.InputSearchImage.Height;
			if (d > this.InputSearchImage.Width)
				d = this.InputSearchImage.Width;

			int s = d / 2;
			return new CvRect((this.InputSearchImage.Width / 2) - s, (this.InputSearchImage.Height / 2) - s, d, d);
		}

		/// <summary>
		/// extends the image to the desired size that the template fits into it 
		/// at the given position
		/// </summary>
		/// <param name="template">source image with single template</param>
		/// <param name="x">x position in the destination image</param>
		/// <param name="y">y position in the destination image</param>
		/// <param name="width">width of destination image</param>
		/// <param name="height">heigth of destination image</param>
		private IplImage ExtendTemplate(IplImage template, int x, int y, int width, int height)
		{
			IplImage templateImage = new IplImage(width, height, template.Depth, template.NChannels);
			templateImage.Zero();
			// The template must lie fully inside width x height at (x, y), since the copy needs
			// the ROI and the source to be the same size.
			CvRect templateRoi = new CvRect(x, y, template.Width, template.Height);
			templateImage.SetROI(templateRoi);
			template.Copy(templateImage);
			// The ROI is cleared so that callers get the full-size image, not just the pasted
			// region.
			templateImage.ResetROI();
			return templateImage;
		}

		/// <summary>
		/// creates a cvox2 from the template parameters that is positioned 
		/// according to these parameters and angle of zero (rotation is created 
		/// in validation algorithms
		/// </summary>
		/// <param name="templateParameters">template parameters loaded from xml file</param>
		private CvBox2D CreateBoxFromTemplateParameters(TemplateParameters templateParameters)
		{
			float halfWidth = templateParameters.Width * 0.5F;
			float halfHeight = templateParameters.Height * 0.5F;
			// X/Y is the top-left corner, while CvBox2D takes the centre. For example, X=100,
			// Y=50, W=40, H=20 gives centre (120, 60), size 40x20 and angle 0.
			CvBox2D box = new CvBox2D(new CvPoint2D32f(templateParameters.X + halfWidth, templateParameters.Y + halfHeight), new CvSize2D32f(templateParameters.Width, templateParameters.Height), (float)0.0);
			return box;
		}

		/// <summary>
		/// This renders the template over the search image at half transparency, using the given
		/// shift and rotation, and saves the result to a file named by template type.
		/// </summary>
		private void CreateTestImage(IplImage template, CvBox2D box, float translationX, float translationY, float rotationAngle)
		{
			VirtualOverlayAlgorithm virtAlg = new VirtualOverlayAlgorithm();
			virtAlg.InputComponentImage = template;
			virtAlg.InputComponentOBB = box;
			virtAlg.InputTargetImage = this.InputSearchImage;
			virtAlg.Parameters.DisplayMode = VirtualOverlayAlgorithm.DisplayType.RealImage;
			virtAlg.OverlayTransparency = 0.5;
			virtAlg.TranslationX = translationX; 
			virtAlg.TranslationY = translationY;
			virtAlg.RotationAngle = rotationAngle;

			virtAlg.Execute();

			if (this.InputTemplateType == TemplateType.Component)
				virtAlg.OutputImageWithTransformedPinOverlay.SaveImage(@"D:\temp\ComponentWithTransformedPinOverlay.png");
			else
				virtAlg.OutputImageWithTransformedPinOverlay.SaveImage(@"D:\temp\TargetWithTransformedPinOverlay.png");
		}

		#region Inner classes

		public class FindTemplateAlgorithmParameters : AlgorithmParameters
		{
			/// <summary>
			/// Constructor - creates a new parameter instance
			/// </summary>
			public FindTemplateAlgorithmParameters()
			{
				// The keys must match the ParameterNames constants, which are not used here, so a
				// rename must change both. The literals such as 30.0 are doubles because the
				// getters unbox with a double cast, and a boxed int would throw there.
				this.Parameters.Add("MatchingMethod", 1);
				this.Parameters.Add("RotationTolerance", 30.0);
				this.Parameters.Add("RotationToleranceStep", 0.1);
				this.Parameters.Add("RoiGrowFactor", 1.3);
				this.Parameters.Add("UseMultiThreading", true);
				this.Parameters.Add("NumberOfThreadsLeftForOtherOperations", 1);
			}

			public int MatchingMethod
			{
				get { return (int)this.Parameters["MatchingMethod"]; }
				set { this.UpdateParameter("MatchingMethod", value); }
			}

			public double RotationTolerance
			{
				get { return (double)this.Parameters["RotationTolerance"]; }
				set { this.UpdateParameter("RotationTolerance", value); }
			}

			public double RotationToleranceStep
			{
				get { return (double)this.Parameters["RotationToleranceStep"]; }
				set { this.UpdateParameter("RotationToleranceStep", value); }
			}

			public double RoiGrowFactor
			{
				get { return (double)this.Parameters["RoiGrowFactor"]; }
				set { this.UpdateParameter("RoiGrowFactor", value); }
			}

			public bool UseMultiThreading
			{
				get { return (bool)this.Parameters["UseMultiThreading"]; }
				set { this.UpdateParameter("UseMultiThreading", value); }
			}


			public int NumberOfThreadsLeftForOtherOperations
			{
				get { return (int)this.Parameters["NumberOfThreadsLeftForOtherOperations"]; }
				set { this.UpdateParameter("NumberOfThreadsLeftForOtherOperations", value); }
			}
		}
		#endregion Inner classes

		/// <summary>
		/// The parameters instance is created once per algorithm object and is shared with the base
		/// class through OnInitInstance.
		/// </summary>
		private FindTemplateAlgorithmParameters parameters = new FindTemplateAlgorithmParameters();
		private MatchTemplateExtendedAlgorithm matchTemplateExtendedAlgorithm = new MatchTemplateExtendedAlgorithm();
		private MatchTemplateAlgorithm matchTemplateAlgorithm = new MatchTemplateAlgorithm();

	}
}
