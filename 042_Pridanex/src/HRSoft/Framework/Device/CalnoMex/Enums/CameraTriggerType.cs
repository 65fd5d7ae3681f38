namespace Pridanex.HRSoft.Framework.Device.CalnoMex.Enums
{
    /// <summary>
    /// Starts at 1, so the default 0 is no defined trigger mode.
    /// </summary>
    public enum CameraTriggerType
    {
        Continuous = 1, //Acquire continuously live images
        SingleGrabMode = 2,
        Idle = 3
    }
}
