namespace Pridanex.HRSoft.Framework.Common.Interfaces.Others
{
    using Pridanex.HRSoft.Framework.Device.CalnoMex.Interfaces;

    /// <summary>
    /// The <see cref="ICalnoMexState"/> interface definition.
    /// </summary>
    public interface ICalnoMexState
    {
        #region Public Properties

        /// <summary>
        /// Gets the <see cref="IPridanexCamera"/> connected for the RPC.
        /// </summary>
        IPridanexCamera RpcCamera { get; }

        /// <summary>
        /// Gets the <see cref="IPridanexCamera"/> connected for the visionbox.
        /// </summary>
        IPridanexCamera VisionBox { get; }
        #endregion
    }
}
