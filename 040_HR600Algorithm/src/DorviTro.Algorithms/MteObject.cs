namespace DorviTro.Algorithms
{
    /// <summary>
    /// Base of the named objects of the algorithm framework.
    /// </summary>
    public abstract class MteObject
    {
        /// <summary>
        /// Gets or sets the name of the instance.
        /// </summary>
        public string Name { get; set; }
    }
}
