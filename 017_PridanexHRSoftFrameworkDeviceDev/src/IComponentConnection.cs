using System;
using System.Threading.Tasks;

namespace Pridanex.HRSoft.Framework.Device.DeviceControl
{
    /// <summary>
    /// <see cref="IComponentConnection"/> is responsible for initializing, sending messages and receiving response messages
    /// </summary>
    public interface IComponentConnection : IDisposable
    {
        /// <summary>
        /// Data can be sent and revived if connection is established
        /// </summary>
        event EventHandler ConnectedChanged;

        /// <summary>
        /// Possibility to check if connection is established.
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// Establishes the connection to the given <see cref="Components.IComponent"/>.
        /// </summary>
        /// <returns>True if connection is successful established</returns>
        Task<bool> ConnectAsync();

        /// <summary>
        /// Tears down the connection to given <see cref="Components.IComponent"/> if connection is established
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Sends a command message to given <see cref="Components.IComponent"/> without waiting for acknowledgment (NAK, ACK, REJ)
        /// </summary>
        /// <typeparam name="T">Type of message</typeparam>
        /// <param name="message">Message to be send (<see cref="Message.IMessage"/>)</param>
        /// <returns>True if message is sent successful</returns>
        Task<bool> SendCommandMessageAsync<T>(T message);

        /// <summary>
        /// Send message of given type to <see cref="Components.IComponent"/> and waits for response message
        /// </summary>
        /// <typeparam name="T">Type of message</typeparam>
        /// <param name="message">Message to be send (<see cref="Message.IMessage"/>)</param>
        /// <returns>The response message to the corresponding ticket number</returns>
        Task<T> SendMessageAsync<T>(T message);
    }
}
