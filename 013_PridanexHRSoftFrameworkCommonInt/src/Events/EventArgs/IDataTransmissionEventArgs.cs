namespace Pridanex.HRSoft.Framework.Common.Interfaces.Events.EventArgs
{
    /// <summary>
    /// The property is get-only, but the elements of the returned array stay writable.
    /// </summary>
    public interface IDataTransmissionEventArgs
    {
        /// <summary>
        /// Pass the data
        /// </summary>
        byte[] Data { get; }
    }
}
