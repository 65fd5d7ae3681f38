// Stands in for Measurement Computing's DAQFlex DaqDevice: text messages that set values ("AI{0}:VALUE=0.4") and query them ("?AI{0}:VALUE/VOLTS").
using System;
using System.Collections.Generic;

namespace MeasurementComputing.DAQFlex
{
    /// <summary>
    /// A message "COMPONENT=VALUE" stores VALUE under COMPONENT and is answered with COMPONENT. A
    /// query "?COMPONENT" or "?COMPONENT/UNIT" is answered with "COMPONENT[/UNIT]=VALUE": the value
    /// last stored under COMPONENT, or 0 when none was. Units are not converted. Any other message
    /// is answered with itself.
    /// </summary>
    public class DaqDevice
    {
        private readonly string _name;
        private readonly Dictionary<string, string> _values;
        private bool _released;

        internal DaqDevice(string name, Dictionary<string, string> values)
        {
            _name = name;
            _values = values;
        }

        public DaqResponse SendMessage(string message)
        {
            if (_released)
            {
                throw new InvalidOperationException("The device " + _name + " has been released.");
            }

            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            message = message.Trim();
            if (message.StartsWith("?", StringComparison.Ordinal))
            {
                string query = message.Substring(1);
                int unitStart = query.IndexOf('/');
                string component = unitStart < 0 ? query : query.Substring(0, unitStart);
                string value;
                lock (_values)
                {
                    if (!_values.TryGetValue(component, out value))
                    {
                        value = "0";
                    }
                }

                return new DaqResponse(query + "=" + value);
            }

            int equals = message.IndexOf('=');
            if (equals > 0)
            {
                string component = message.Substring(0, equals);
                lock (_values)
                {
                    _values[component] = message.Substring(equals + 1);
                }

                return new DaqResponse(component);
            }

            return new DaqResponse(message);
        }

        public override string ToString()
        {
            return _name;
        }

        internal void Release()
        {
            _released = true;
        }
    }
}
