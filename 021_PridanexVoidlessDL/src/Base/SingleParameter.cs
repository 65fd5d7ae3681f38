namespace Pridanex.Base
{
    /// <summary>
    /// One command of a command file; the module gets it as command, space, value.
    /// </summary>
    public class SingleParameter
    {
        public string _name;
        public string _command;
        public string _value;
        public string _defaultvalue;
        public string _explanation;
        public string _example;
        public string _unit;
        public string _options;
        public string _lowerLimits;
        public string _upperLimits;
    }
}
