using Pridanex.Base;

namespace Pridanex.Voidless.BL
{
    /// <summary>
    /// Order is one sample of the OrderInformations, there is also all the other information saved
    /// which is needed  for parameterization 
    /// </summary>
    public class Order
    {
       /// <summary>
       /// The name of the module.
       /// </summary>
        public string OrderName { get; set; }

        /// <summary>
        /// The name of the recipe.
        /// </summary>
        public string OrderRecipe { get; set; }

        /// <summary>
        /// Gets all protocol data from the USB class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher with the access for the IDevice interface object.</param>
        /// <returns>Returns the protocol data.</returns>
        public ProtocollCommands GetSendProtocoll(Dispatcher dispatcher)
        {
            // OrderName and OrderRecipe are not used here. The protocol comes from the device
            // shared through the dispatcher.
            return dispatcher._usbDevice.GetProtocoll();
        }

        /// <summary>
        /// Calls the Usb IDevice interface for sending the initcommands.
        /// </summary>
        /// <param name="dispatcher">The dispatcher with the access for the IDevice interface object.</param>
        /// <param name="initCommands">The initcommands which should be sended.</param>
        public void InitVoidless(Dispatcher dispatcher, ref Commands initCommands)
        {
            // All three send paths post "|Clean" to the message handler before SendData. Keep it
            // first when adding another send path.
            MessageHandling.OnCallMessageHandler("|Clean");
            dispatcher._usbDevice.SendData(ref initCommands);
        }

        /// <summary>
        /// Calls the Usb IDevice interface for sending the recipecommands.
        /// </summary>
        /// <param name="dispatcher">The dispatcher with the access for the IDevice interface object.</param>
        /// <param name="recipeCommands">The recipecommands which should be sended.</param>
        public void SendRecipe(Dispatcher dispatcher, ref Commands recipeCommands)
        {
            MessageHandling.OnCallMessageHandler("|Clean");
            dispatcher._usbDevice.SendData(ref recipeCommands);
        }

        /// <summary>
        /// Calls the Usb IDevice interface for sending the startcommands.
        /// </summary>
        /// <param name="dispatcher">The dispatcher with the access for the IDevice interface object.</param>
        /// <param name="startCommands">The startcommands which should be sended.</param>
        public void StartVoidless(Dispatcher dispatcher, ref Commands startCommands)
        {
            MessageHandling.OnCallMessageHandler("|Clean");
            // Only the start path sets ActivateDelayTime. It is set before SendData so that this
            // send already sees it.
            dispatcher._usbDevice.ActivateDelayTime = true;
            dispatcher._usbDevice.SendData(ref startCommands);
        }
    }
}
