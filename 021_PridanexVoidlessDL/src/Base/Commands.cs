using System.Collections.Generic;

namespace Pridanex.Base
{
    /// <summary>
    /// One command file of the Voidless module (init, start or recipe): its name and its commands.
    /// </summary>
    public class Commands
    {
        public string _name;

        public readonly List<SingleParameter> _listOfCommands = new List<SingleParameter>();
    }
}
