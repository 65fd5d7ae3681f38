/*
 * Event payload pairing a received serial text with the ParsedMotorCommand built from it; both are
 * read-only after construction.
 */
#region

using DorviTro.Core.Diagnostics;

#endregion

namespace COM {
	public class ComSerialDataReceivedEventArgs : System.EventArgs {
		public string String {
			get { return data; }
		}

		public ParsedMotorCommand Command {
			get { return command; }
		}

		private string data;
		private ParsedMotorCommand command;

		public ComSerialDataReceivedEventArgs(string data, ParsedMotorCommand pmc)
			: base() {
			this.data = data;
			command = pmc;
		}
	}

}
