using System;
using System.Collections.Generic;
using EvdeNo.Common;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Enums;
using EvdeNo.SystemBoardControl;

namespace EvdeNo.SystemBoardControl.Commands
{
	#region SetTemperatureInfoState

	/// <summary>
	/// Singleton that decodes one status byte from matching streamed packets into temperature
	/// controller flags.
	/// </summary>
	public class SetTemperatureInfoState : PridanexCommand
	{
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#region Members

		private readonly List<byte> _inputBuffer = new System.Collections.Generic.List<byte>();
		private readonly List<bool> _states = new List<bool>();
		private static SetTemperatureInfoState _instance;
		private bool _infoOn = false;

		#endregion Members

		/// <summary>
		/// Konstruktor
		/// </summary>
		protected SetTemperatureInfoState()
		{
			// Slot 0 holds the info flag, which the InfoOn setter overwrites.
			Parameters.Add(InfoOn);
		}

		/// <summary>
		/// Value from parameter scope
		/// </summary>
		public bool InfoOn
		{
			get { return _infoOn; }
			set
			{
				_infoOn = value;
				Parameters[0] = _infoOn;
				if (!_infoOn)
				{
					if (Connection != null)
					{
						_logger.Debug("Remove delegate.");
						Connection.DataReceived -= PridanexComponentConnection_DataReceived;
					}
				}
			}
		}

		/// <summary>
		/// Überprüft, ob das automatische Empfangen von Meldungen der Kommandostation gestartet wurde.
		/// </summary>
		public override bool IsRunning
		{
			get
			{
				return base.IsRunning; // Call base class method
			}
			protected set
			{
				base.IsRunning = value; // Call base class method

				// Starte Überprüfung
				if (Connection != null && _infoOn && IsRunning)
				{
					_logger.Debug("Add delegate.");
					Connection.DataReceived -= PridanexComponentConnection_DataReceived;
					Connection.DataReceived += new EventHandler<EvdeNo.Common.Events.DataTransmissionEventArgs>(PridanexComponentConnection_DataReceived);
				}
			}
		}

		public List<bool> States
		{
			get
			{
				return _states;
			}
		}

		public bool ControllerActive
		{
			// Each getter returns false while the list is shorter than its index, as after a
			// payload that cleared it.
			get { return _states.Count > 0 && _states[0]; }
		}

		public bool TempInit
		{
			get { return _states.Count > 1 && _states[1]; }
		}

		public bool Temp1
		{
			get { return _states.Count > 2 && _states[2]; }
		}

		public bool Temp2
		{
			get { return _states.Count > 3 && _states[3]; }
		}

		public bool Temp3
		{
			get { return _states.Count > 4 && _states[4]; }
		}

		public bool TempPipette
		{
			get { return _states.Count > 5 && _states[5]; }
		}

		/// <summary>
		/// Liefert den Instanz des States [SetTemperatureInfoState] zurück. Durch den Private/Protected Konstruktor, kann die Klasse nur als Singelton genutzt werden.
		/// </summary>
		/// <value>Das SetTemperatureInfoState Command Objekt</value>
		public static SetTemperatureInfoState Instance
		{
			get { return _instance ?? (_instance = new SetTemperatureInfoState()); }
		}

		/// <summary>
		/// An event that clients can use to be notified whenever the
		/// elements of the list have changed.
		/// </summary>
		public event EventHandler NewValueReached;

		/// <summary>
		/// Invoke the Changed event; called whenever list changes
		/// </summary>
		protected internal virtual void OnNewValueReached()
		{
			if (NewValueReached != null)
				NewValueReached(this, EventArgs.Empty);
		}

		/// <summary>
		/// Pridanex Component Connection - Data Received
		/// Daten empfangen
		/// Bestimmt die Empfangenen Daten.
		/// </summary>
		/// <param name="source">The sender.</param>
		/// <param name="e">The <see cref="EvdeNo.Common.Events.DataTransmissionEventArgs" /> instance containing the event data.</param>
		void PridanexComponentConnection_DataReceived(object source, EvdeNo.Common.Events.DataTransmissionEventArgs e)
		{
			_logger.Debug("e.Data=" + Helper.GetByteArrayToString(e.Data));
			EvdeNo.Common.PridanexProtocol protocol = new PridanexProtocol
																										 {
																											 Version = PridanexProtocolVersionType.Version2014
																										 };
			_inputBuffer.AddRange(e.Data);
			// One read can carry several packets. A null package keeps the partial tail buffered
			// until more bytes arrive.
			while (_inputBuffer.Count > 0)
			{
				var package = protocol.GetNextDataPackage(_inputBuffer.ToArray());
				if (package == null)
					return;

				if (!package.IsValid)
				{
					// An invalid package clears the whole buffer, including any bytes behind it.
					_inputBuffer.Clear();
					return;
				}

				_inputBuffer.RemoveRange(0, package.Bytes.Length);

				// >>> Process received data

				protocol.ReceiveBytes = package.Bytes;
				if (protocol.FunctionCode == 0x2F && protocol.TicketNumber == TicketNumber)
				{
					// Accepts exactly one byte. Bit i, least significant first, becomes flag i.
					// For example, 0x21 sets ControllerActive and TempPipette. Bits 6 and 7 stay
					// in States without a named getter.
					if (protocol.Data != null && protocol.Data.Length == 1)
					{
						for (var i = 0; i < 8; i++)
						{
							var bitVal = (byte)(1 << i);
							var state = (protocol.Data[0] & bitVal) > 0;
							// Grown once and then overwritten in place, so callers holding States
							// see new values.
							if (_states.Count <= i)
								_states.Add(state);
							else
								_states[i] = state;
						}
					}
					else
						_states.Clear();

					// Fires for every matching packet, including one whose wrong length emptied
					// the list.
					OnNewValueReached();
				}
			}
		}

		public override EvdeNo.Common.Interfaces.IPridanexCommand Clone()
		{
			throw new NotSupportedException("For this command it's not allowed to clone! Please use the GetInstance Methode instead.");
		}
	}

	#endregion SetTemperatureInfoState
}
