namespace Pridanex.HR600.BusinessLayer.Enums
{
    /// <summary>
    /// Indices into the 20 status flags that ModBusBase.GetStatusRegsiterDetails fills.
    /// </summary>
    public enum ESTNoField
    {
        StatusNoHeadTopEndPos = 5
    }
}
