using System.Windows.Forms;

namespace DorviTro.Algorithms
{
    /// <summary>
    /// The default control that shows the results of an algorithm (named by <see cref="AlgorithmAttribute"/>).
    /// </summary>
    public class AlgorithmResultsControl : UserControl
    {
    }
}
