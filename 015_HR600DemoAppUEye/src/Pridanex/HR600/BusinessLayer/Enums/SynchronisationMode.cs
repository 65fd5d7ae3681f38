namespace Pridanex.HR600.BusinessLayer.Enums
{
    /// <summary>
    /// Value of a profile's nSynchronisation; any other value couples the solder and desolder
    /// heater settings.
    /// </summary>
    public enum SynchronisationMode
    {
        SynchNone = 0
    }
}
