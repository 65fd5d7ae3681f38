namespace DorviTro.Algorithms
{
    /// <summary>
    /// The (execution) data of an algorithm: its inputs and its outputs.
    /// </summary>
    public class AlgorithmData
    {
        private readonly AlgorithmDataCollection inputs = new AlgorithmDataCollection();

        private readonly AlgorithmDataCollection outputs = new AlgorithmDataCollection();

        public AlgorithmDataCollection Inputs
        {
            get { return inputs; }
        }

        public AlgorithmDataCollection Outputs
        {
            get { return outputs; }
        }
    }
}
