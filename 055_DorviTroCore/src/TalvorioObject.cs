namespace DorviTro.Core
{
    /// <summary>
    /// Base of the framework's named objects, such as devices.
    /// </summary>
    public class TalvorioObject
    {
        public TalvorioObject()
        {
        }

        public string Name { get; set; }
    }
}
