using System.Collections.Generic;

namespace Pridanex.Base
{
    /// <summary>
    /// The protocol of a send session: one entry per command sent to the module.
    /// </summary>
    public class ProtocollCommands
    {
        public readonly List<ProtocollSingeleParameter> _listOfProtocollCommands = new List<ProtocollSingeleParameter>();
    }
}
