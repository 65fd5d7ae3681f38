namespace Pridanex.HRSoft.Framework.Common.Interfaces.Enums
{
    /// <summary>
    /// CurrentThread is 0, so an unset choice publishes on the current thread.
    /// </summary>
    public enum PublicationThread
    {
        CurrentThread ,
        NewThread ,       
        BackgroundThread,
        UIThread,
        // On the UI thread, without the publisher waiting for the handlers.
        UIThreadAsync
    }
}
