namespace DorviTro.Algorithms
{
    /// <summary>
    /// Process-wide settings for saving the input and output data of the algorithms: the folder
    /// and whether saving is switched on.
    /// </summary>
    public sealed class AlgorithmDataWriter
    {
        private static readonly AlgorithmDataWriter instance = new AlgorithmDataWriter();

        private AlgorithmDataWriter()
        {
        }

        public static AlgorithmDataWriter Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Folder the algorithm data is saved to.
        /// </summary>
        public string SavePath { get; set; }

        /// <summary>
        /// Whether algorithm data is saved at all.
        /// </summary>
        public bool DoSave { get; set; }
    }
}
