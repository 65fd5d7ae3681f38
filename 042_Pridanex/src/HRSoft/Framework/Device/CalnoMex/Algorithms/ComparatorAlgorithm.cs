using System;
using System.Threading.Tasks;
using OpenCvSharp;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Enums;
using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;

namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Algorithms
{
  /// <summary>
  /// Class to compare two images
  /// </summary>
  public class ComparatorAlgorithm : IComparatorAlgorithm
  {
    /// <summary>
    /// Image storing blue channel properties
    /// </summary>
    private IplImage _channelBlue;

    /// <summary>
    /// Image storing green channel properties
    /// </summary>
    private IplImage _channelGreen;

    /// <summary>
    /// Image to store placement of images
    /// </summary>
    private IplImage _channelPlacement;

    /// <summary>
    /// Image storing red channel properties
    /// </summary>
    private IplImage _channelRed;

    /// <summary>
    /// Image storing threshold image of green channel
    /// </summary>
    private IplImage _channelThresholdGreen;

    /// <summary>
    /// Copy of _channelThresholdGreen
    /// </summary>
    private IplImage _channelThresholdGreenCopy = null;

    /// <summary>
    /// Image storing threshold image of red channel
    /// </summary>
    private IplImage _channelThresholdRed;

    /// <summary>
    /// Copy of _channelThresholdRed
    /// </summary>
    private IplImage _channelThresholdRedCopy = null;

    /// <summary>
    /// Flag to include or exclude blue channel 
    /// in the processed image
    /// </summary>
    private bool _includeBlueChannelInfo;

    /// <summary>
    /// Store threshold value for green channel
    /// </summary>
    private double _thresholdGreen = 100;

    /// <summary>
    /// Store threshold value for red channel
    /// </summary>
    private double _thresholdRed = 100;

    /// <summary>
    /// Constructor
    /// </summary>
    public ComparatorAlgorithm()
    {
      // Both thresholds start at 0 here, replacing the field defaults of 100, so every non-zero
      // pixel passes.
      ShowOverlap = true;
      ThresholdGreen = 0;
      ThresholdRed = 0;
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="comparatorAlgorithm">Object to copied</param>
    public ComparatorAlgorithm(IComparatorAlgorithm comparatorAlgorithm)
    {
      // Only these three settings are copied, so _includeBlueChannelInfo stays false.
      ShowOverlap = comparatorAlgorithm.ShowOverlap;
      ThresholdGreen = comparatorAlgorithm.ThresholdGreen;
      ThresholdRed = comparatorAlgorithm.ThresholdRed;
    }

    /// <summary>
    /// Stores status of the algorithm
    /// </summary>
    public AlgorithmStatusType AlgStatus { get; set; }

    /// <summary>
    /// Image to be processed
    /// </summary>
    public IplImage InputImage { get; set; }

    /// <summary>
    /// Processed image
    /// </summary>
    public IplImage OutputImage { get; set; }

    /// <summary>
    /// Contains information about whether to show overlap of input image and output image
    /// </summary>
    public bool ShowOverlap { get; set; }

    /// <summary>
    /// Threshold value for green channel
    /// </summary>
    public double ThresholdGreen 
    {
      get
      {
        return _thresholdGreen;
      }
      set
      {
        // The value is kept in 0..254, so 300 becomes 254 and -5 becomes 0. Thresholding keeps
        // pixels strictly above the level, and 254 still lets 255 through.
        if(value >= 254)
        {
          _thresholdGreen = 254;
        }
        else if(value < 0)
        {
          _thresholdGreen = 0;
        }
        else
        {
          _thresholdGreen = value;
        }
      }
    }

    /// <summary>
    /// Threshold value for red channel
    /// </summary>
    public double ThresholdRed 
    {
      get
      {
        return _thresholdRed;
      }
      set
      {
        if(value >= 254)
        {
          _thresholdRed = 254;
        }
        else if(value < 0)
        {
          _thresholdRed = 0;
        }
        else
        {
          _thresholdRed = value;
        }
      }
    }

    /// <summary>
    /// Disposes resources used by the class
    /// </summary>
    public void Dispose()
    {

    }

    /// <summary>
    /// Executes the algorithm
    /// </summary>
    public void Execute()
    {
      // OutputImage must already exist as a 3-channel image of the input size. An
      // ArgumentException ends processing without rethrowing, and the finally block still releases
      // the channel images.
      try
      {
        //Separate the channels
        Parallel.Invoke(() => { OutputImage.SetZero(); },
                        () => { _channelGreen = new IplImage(InputImage.Width, InputImage.Height, BitDepth.U8, 1); }, 
                        () => { _channelRed = new IplImage(InputImage.Width, InputImage.Height, BitDepth.U8, 1); }, 
                        () => { _channelBlue = new IplImage(InputImage.Width, InputImage.Height, BitDepth.U8, 1); },
                        () => { _channelPlacement = new IplImage(InputImage.Width, InputImage.Height, BitDepth.U8, 1); });

        // IplImage channels are in BGR order, and the null means no fourth channel.
        InputImage.Split(_channelBlue, _channelGreen, _channelRed, null);

        // The clones only provide correctly sized buffers, because Threshold overwrites them.
        Parallel.Invoke(() => { _channelThresholdGreen = _channelGreen.Clone(); },
                        () => { _channelThresholdRed = _channelRed.Clone(); },
                        () => { _channelThresholdGreenCopy = _channelGreen.Clone(); },
                        () => { _channelThresholdRedCopy = _channelRed.Clone(); });

        // ToZero keeps the original intensity above the level and zeroes the rest. At level 100,
        // 150 stays 150 and 100 becomes 0.
        Parallel.Invoke(() => { _channelGreen.Threshold(_channelThresholdGreen, _thresholdGreen, 255, ThresholdType.ToZero); },
                        () => { _channelRed.Threshold(_channelThresholdRed, _thresholdRed, 255, ThresholdType.ToZero); });

        //Check whether to show overlapping pixels
        if (ShowOverlap)
        {
          // These are 0/255 masks, and their AND marks pixels where both channels exceed their
          // levels.
          Parallel.Invoke(() => { _channelGreen.Threshold(_channelThresholdGreenCopy, _thresholdGreen, 255, ThresholdType.Binary); },
                          () => { _channelRed.Threshold(_channelThresholdRedCopy, _thresholdRed, 255, ThresholdType.Binary); });

          _channelThresholdGreenCopy.And(_channelThresholdRedCopy, _channelPlacement);

          // Subtracting the 255 mask saturates overlapping pixels to 0, so they drop out of the
          // green and red planes.
          Parallel.Invoke(() => { _channelThresholdGreen.Sub(_channelPlacement, _channelThresholdGreen); },
                          () => { _channelThresholdRed.Sub(_channelPlacement, _channelThresholdRed); });

          // The overlap mask fills the blue plane, so overlap shows as pure blue and the other
          // pixels as green or red.
          OutputImage.Merge(_channelPlacement, _channelThresholdGreen, _channelThresholdRed, null);
        }
        else
        if(_includeBlueChannelInfo)
        {
          OutputImage.Merge(_channelBlue, _channelThresholdGreen, _channelThresholdRed, null);
        }
        else
        {
          // The blue plane is not written and keeps the zero from SetZero.
          OutputImage.Merge(null, _channelThresholdGreen, _channelThresholdRed, null);
        }
      }
      catch(ArgumentException)
      {

      }
      finally
      {
        Parallel.Invoke(() => { if (_channelGreen != null) _channelGreen.Dispose(); },
                        () => { if (_channelRed != null) _channelRed.Dispose(); },
                        () => { if (_channelBlue != null) _channelBlue.Dispose(); },
                        () => { if (_channelPlacement != null) _channelPlacement.Dispose(); },
                        () => { if (_channelThresholdGreen != null) _channelThresholdGreen.Dispose(); },
                        () => { if (_channelThresholdRed != null) _channelThresholdRed.Dispose(); },
                        () => { if (_channelThresholdGreenCopy != null) _channelThresholdGreenCopy.Dispose(); },
                        () => { if (_channelThresholdRedCopy != null) _channelThresholdRedCopy.Dispose(); });
      }
    }
  }
}
