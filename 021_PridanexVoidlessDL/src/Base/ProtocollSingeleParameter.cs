namespace Pridanex.Base
{
    /// <summary>
    /// The protocol entry of one sent command: the command, whether it failed and the error text.
    /// </summary>
    public class ProtocollSingeleParameter
    {
        public string _command;
        public bool _error;
        public string _errorCode;
    }
}
