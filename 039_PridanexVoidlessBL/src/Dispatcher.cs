using Pridanex.Base;
using Pridanex.Voidless.UsbDevice;

namespace Pridanex.Voidless.BL
{
    /// <summary>
    /// Is the combined class to need the machine for recipe, install commands on the module  and parameterization, there will be the   
    /// connection to the machine over the protocol os these Dispatcher 
    /// </summary>
    public class Dispatcher
    {
        /// <summary>
        /// Variable for the access to the Usb-driver.
        /// </summary>
        public IDevice _usbDevice;

        /// <summary>
        /// Constructor for intialisation of the Usb-driver, enable both threads and start it.
        /// </summary>
        public Dispatcher()
        {
            // Both dispatch flags are set in the object initializer, so they are already on when
            // StartDispatchThreads runs on the next line.
            _usbDevice = new Device {RcvDispatcher = true, SendDispatcher = true};
            // Every new Dispatcher creates its own Device and starts its own dispatch threads. All
            // sends and protocol reads then go through this one _usbDevice.
            _usbDevice.StartDispatchThreads();
        }

        /// <summary>
        /// Calling the function to send the recipe commands to the module.
        /// </summary>
        /// <param name="recipeCommands">The recipe commands.</param>
        /// <param name="newOrder">The Order for all the forther Informations.</param>
        public void SendOrder(ref Commands recipeCommands, Order newOrder)
        {
            // The Dispatcher passes itself so the Order can reach _usbDevice. The ref lets a
            // reassignment made further down reach the caller.
            newOrder.SendRecipe(this, ref recipeCommands);
        }

        /// <summary>
        /// Calling the function to send the startstartup commands which are saved in the data.
        /// </summary>
        /// <param name="startCommands">The start up commands.</param>
        /// <param name="newOrder">The Order for all the forther Informations.</param>
        public void StartVoidless(ref Commands startCommands, Order newOrder)
        {
            newOrder.StartVoidless(this, ref startCommands);
        }

        /// <summary>
        /// Calling the function to send the initialize commands to the module.
        /// </summary>
        /// <param name="initCommands">The initialisation commands.</param>
        /// <param name="newOrder">The Order for all the forther Informations.</param>
        public void InitVoidless(ref Commands initCommands, Order newOrder)
        {
            newOrder.InitVoidless(this, ref initCommands);
        }

        /// <summary>
        /// Getting the protocol from the actual session, who was created from the Devices class in the UsbDevice project
        /// </summary>
        /// <param name="newOrder">The actual order.</param>
        /// <returns>The protocol commands with all the protocol data</returns>
        public ProtocollCommands GetProtocoll(Order newOrder)
        {
            // The protocol is read from the device session behind _usbDevice, not from the fields
            // of the order.
            return newOrder.GetSendProtocoll(this);
        }
    }
}
