/*
 * Declares delegate signatures for callbacks: two take an int ready value, one sends a GuiCommands
 * state, and the light-change and operation delegates take no arguments.
 */
using Pridanex.HR600.BusinessLayer.Enums;

namespace Pridanex.HR600.BusinessLayer.Base
{
    public delegate void MfuStart(int ready);
    public delegate void MfuStartPending(int ready);
    public delegate void SendGuiState(GuiCommands state);
    public delegate void RpcLightChanged();
    public delegate void TopLightChanged();
    public delegate void BottomLightChanged();

    public delegate void Init();
    public delegate void InitLimits();
    public delegate void Parking();
    /// <summary>
    /// Pairs an integer address with a string value; VirtualMovement instead passes only a
    /// direction string.
    /// </summary>
    public delegate void Sequence(int address, string value);
    public delegate void VirtualMovement(string direction);
}
