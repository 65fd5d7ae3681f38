/*
 * Lower and upper boundary values for the red and green channels used in thresholding.
 */
namespace ImageProcessingControl.Interfaces
{
    public interface IThresholdParameter
    {
        int LowerBoundaryRed { get; set; }
        int LowerBoundaryGreen { get; set; }
        int UpperBoundaryRed { get; set; }
        int UpperBoundaryGreen { get; set; }
    }
}
