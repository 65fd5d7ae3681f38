namespace Pridanex.HR600.BusinessLayer.Base
{
    public delegate void MFUStart(int ready);
    public delegate void SendGUIState(int state);
    /// <summary>
    /// Carries no value, so handlers must read the light state themselves.
    /// </summary>
    public delegate void RPCLightChanged();
}
