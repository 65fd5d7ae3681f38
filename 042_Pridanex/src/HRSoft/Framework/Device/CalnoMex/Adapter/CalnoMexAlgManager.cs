/*
 * Runs one image through up to three stages in a fixed order: pixel-shift correction, comparison
 * and split optic, each switched on by its Use flag. Every stage writes the shared OutputImage,
 * and that result is copied into InputImage before the next stage reads it.
 */
namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Adapter
{
	using Algorithms;
	using Interfaces;
	using OpenCvSharp;
	using System;

	public class CalnoMexAlgManager: ICalnoMexAlgManager, ICalnoMexBase, IDisposable
	{
		/// <summary>
		/// All Use flags stay false, so Execute on a fresh manager only copies InputImage into
		/// OutputImage. The comparator is set to show overlap.
		/// </summary>
		public CalnoMexAlgManager()
		{
			PixelShiftCorrectionAlgorithm = new PixelShiftCorrectionAlgorithm();
			ComparatorAlgorithm = new ComparatorAlgorithm { ShowOverlap = true };
			SplitOpticAlgorithm = new SplitOpticAlgorithm();
			PixelShiftAlgorithm = new PixelShiftAlgorithm();
			FindFocusAlgorithm = new FocusFindingAlgorithm();
		}

		/// <summary>
		/// Each image algorithm of the source manager is wrapped in a new instance and the three
		/// flags are copied. FindFocusAlgorithm is taken by reference, so both managers share it.
		/// </summary>
		public CalnoMexAlgManager(ICalnoMexAlgManager _pridanexAlgorithmManager)
		{
			PixelShiftCorrectionAlgorithm = new PixelShiftCorrectionAlgorithm(_pridanexAlgorithmManager.PixelShiftCorrectionAlgorithm);
			ComparatorAlgorithm = new ComparatorAlgorithm(_pridanexAlgorithmManager.ComparatorAlgorithm);
			SplitOpticAlgorithm = new SplitOpticAlgorithm(_pridanexAlgorithmManager.SplitOpticAlgorithm);
			PixelShiftAlgorithm = new PixelShiftAlgorithm(_pridanexAlgorithmManager.PixelShiftAlgorithm);

			UsePixelShift = _pridanexAlgorithmManager.UsePixelShift;
			UseComparator = _pridanexAlgorithmManager.UseComparator;
			UseSplitOptic = _pridanexAlgorithmManager.UseSplitOptic;

			FindFocusAlgorithm = _pridanexAlgorithmManager.FindFocusAlgorithm;
		}

		public IComparatorAlgorithm ComparatorAlgorithm { get; set; }
		public IFocusFindingAlgorithm FindFocusAlgorithm { get; set; }
		public IplImage InputImage { get; set; }
		public IplImage OutputImage { get; set; }
		public IPixelShiftAlgorithm PixelShiftAlgorithm { get; set; }
		public IPixelShiftCorrectionAlgorithm PixelShiftCorrectionAlgorithm { get; set; }
		public ISplitOpticAlgorithm SplitOpticAlgorithm { get; set; }
		public bool UseComparator { get; set; }
		public bool UsePixelShift { get; set; }
		public bool UseSplitOptic { get; set; }

		public void Dispose()
		{
			if (PixelShiftCorrectionAlgorithm != null)
			{
				PixelShiftCorrectionAlgorithm.Dispose();
			}
			if (PixelShiftAlgorithm != null)
			{
				PixelShiftAlgorithm.Dispose();
			}
			if (ComparatorAlgorithm != null)
			{
				ComparatorAlgorithm.Dispose();
			}
			if (SplitOpticAlgorithm != null)
			{
				SplitOpticAlgorithm.Dispose();
			}
		}

		public void Execute()
		{

			PixelShiftCorrectionAlgorithm.InputImage = InputImage;
			// OutputImage is allocated on the first call with InputImage's size, depth and channel
			// count, and reused on later calls. InputImage must be set before Execute runs.
			if (OutputImage==null)
			{
				OutputImage = new IplImage(InputImage.Size, InputImage.Depth, InputImage.NChannels);
			}
			PixelShiftCorrectionAlgorithm.OutputImage = OutputImage;

			if (UsePixelShift)
			{
				PixelShiftCorrectionAlgorithm.Execute();		
			}
			else
			{
				InputImage.Copy(PixelShiftCorrectionAlgorithm.OutputImage);
			}
			
			ComparatorAlgorithm.InputImage = InputImage;
			// Copies the corrected image back into InputImage, which the comparator reads, so the
			// caller's input image is overwritten.
			PixelShiftCorrectionAlgorithm.OutputImage.Copy(ComparatorAlgorithm.InputImage);
			ComparatorAlgorithm.OutputImage = OutputImage;

			if (UseComparator)
			{
				ComparatorAlgorithm.Execute();
			}
							
			
			if (UseSplitOptic)
			{
				SplitOpticAlgorithm.InputImage = InputImage;
				// With the comparator off, OutputImage still holds the corrected image, so that is
				// what split optic receives.
				ComparatorAlgorithm.OutputImage.Copy(SplitOpticAlgorithm.InputImage);
				SplitOpticAlgorithm.OutputImage = OutputImage;
				SplitOpticAlgorithm.Execute();
			}			
		}
	}
}
