using System;

namespace Pridanex.Base
{
    /// <summary>
    /// Hands the messages of the Voidless parts ("|Start", "|Clean", "|Finished", device replies)
    /// on to every subscriber of OnMessageHandler.
    /// </summary>
    public static class MessageHandling
    {
        public static event Action<string> OnMessageHandler;

        public static void OnCallMessageHandler(string message)
        {
            var handler = OnMessageHandler;
            if (handler != null)
                handler(message);
        }
    }
}
