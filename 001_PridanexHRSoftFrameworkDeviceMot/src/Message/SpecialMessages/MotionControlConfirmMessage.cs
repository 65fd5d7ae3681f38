using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Pridanex.HRSoft.Framework.Device.MotionControl.Enums;

namespace Pridanex.HRSoft.Framework.Device.MotionControl.Message.SpecialMessages
{
    /// <summary>
    /// A confirm message class. It is received from the machine, when the machine has received a message.
    /// </summary>
    public sealed class MotionControlConfirmMessage : BaseMotionControlMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MotionControlConfirmMessage"/> class.
        /// </summary>
        /// <param name="data">
        /// The received data from the machine.
        /// </param>
        public MotionControlConfirmMessage(byte[] data)
            : base(data)
        {
            // Type and Version are set before the data check. The base constructor has already run
            // with the same data.
            Type = MessageType.Confirm;
            Version = 1;

            if (data == null || data.Length == 0)
            {
                throw new ArgumentNullException(
                    "data", 
                    string.Format(
                        "The data of the {0} message can´t be null or empty!", 
                        typeof(BaseMotionControlMessage).Name));
            }

            this.Deserialize(data);
        }

        /// <summary>
        /// Parses the message content and sets the properties.
        /// </summary>
        /// <param name="data">
        /// The received data from the machine.
        /// </param>
        protected override void ParseContent(string data)
        {
            // The first pattern finds a "%digits" group directly followed by a command character.
            // The second drops that group so that Content starts at the command character. For
            // "%7%2a=1" the content is "a=1".
            Match match = Regex.Match(data, @"(%[0-9]{1,3})([a-wA-Z]|>|\||:)[\w=.,0-9a-wA-Z\|-]*");
            match = Regex.Match(match.Value, @"([a-wA-Z]|>|\||:)[\w=.,\|-]*");
            if (!match.Success)
            {
                Content = string.Empty;
                return;
            }

            Content = match.Value;
        }

        /// <summary>
        /// Parses the message header and call other parse methods to sets the properties.
        /// </summary>
        /// <param name="data">
        /// The received data from the machine.
        /// </param>
        protected override void ParseHeader(string data)
        {
            // Takes the leading run of '%' and digits. A frame that starts with anything else
            // yields an empty header.
            Match match = Regex.Match(data, @"[%0-9]*");
            if (!match.Success)
            {
                throw new InvalidDataException(string.Format("Unable to find header in data:'{0}'", data));
            }

            Header = match.Value;
            this.ParseTicketNumber(Header);
            this.ParseAddress(data);
        }

        /// <summary>
        /// Parses the message address and sets the properties.
        /// </summary>
        /// <param name="data">
        /// The received data from the machine.
        /// </param>
        private void ParseAddress(string data)
        {
            // Exactly two "%digits" groups are expected anywhere in the frame, and the second is
            // the address, so "%7%2a=1" gives address 2. Any other count sets Address to -1
            // instead of throwing.
            MatchCollection matches = Regex.Matches(data, @"%[0-9]{1,3}");
            if (matches.Count != 2)
            {
                Address = -1;
                return;
            }

            string strippedString = matches[1].Value.Remove(0, 1);
            Address = Convert.ToInt32(strippedString);
        }
    }
}
