using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pridanex.HRSoft.Framework.Device.DeviceControl.Connection
{
    /// <summary>
    /// This component is responsible for network connections
    /// </summary>
    public interface IConnection : IDisposable
    {
        /// <summary>
        ///   Notifies about new data received
        /// </summary>
        event EventHandler<List<byte>> DataReceived;

        /// <summary>
        /// Establish network connection
        /// </summary>
        /// <returns>True if connection is established</returns>
        Task<bool> ConnectAsync();

        /// <summary>
        /// Close established network connection
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Sends data to end point
        /// </summary>
        /// <param name="buffer">Data to send</param>
        /// <returns>True if send is successful</returns>
        Task<bool> SendAsync(byte[] buffer);
    }
}
