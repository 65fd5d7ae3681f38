using System;
using System.Collections.Generic;
using EvdeNo.Common;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Enums;
using EvdeNo.SystemBoardControl;

namespace EvdeNo.SystemBoardControl.Commands
{
	#region SetSolderInfoState

	/// <summary>
	/// Singleton that decodes one status byte from matching streamed packets into eight solder
	/// phase flags.
	/// </summary>
	public class SetSolderInfoState : PridanexCommand
	{
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#region Members

		private readonly List<byte> _inputBuffer = new System.Collections.Generic.List<byte>();
		private readonly List<bool> _states = new List<bool>();
		private static SetSolderInfoState _instance;
		private bool _infoOn = false;

		#endregion Members

		/// <summary>
		/// Konstruktor
		/// </summary>
		protected SetSolderInfoState()
		{
			// Slot 0 holds the info flag, which the InfoOn setter rewrites in place.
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

		public bool Stopped
		{
			// Each flag getter returns false while the list is shorter than its index, for example
			// after a payload that cleared it.
			get { return _states.Count > 0 && _states[0]; }
		}

		public bool InitState
		{
			get { return _states.Count > 1 && _states[1]; }
		}

		public bool HeatingState1
		{
			get { return _states.Count > 2 && _states[2]; }
		}

		public bool HeatingState2
		{
			get { return _states.Count > 3 && _states[3]; }
		}

		public bool HeatingState3
		{
			get { return _states.Count > 4 && _states[4]; }
		}

		public bool HoldTemperatureState
		{
			get { return _states.Count > 5 && _states[5]; }
		}

		public bool CoolingState
		{
			get { return _states.Count > 6 && _states[6]; }
		}

		public PridanexSolderStateType ActualState
		{
			get
			{
				// Fewer than six flags means no status byte is held, which is reported as Error.
				// After that check, the first set bit from 0 to 5 wins, so Stopped outranks every
				// heating phase.
				if (_states.Count < 6)
					return PridanexSolderStateType.Error;
				if (_states[0])
					return PridanexSolderStateType.Stopped;
				if (_states[1])
					return PridanexSolderStateType.InitialState;
				if (_states[2])
					return PridanexSolderStateType.HeatingPhase1;
				if (_states[3])
					return PridanexSolderStateType.HeatingPhase2;
				if (_states[4])
					return PridanexSolderStateType.HeatingPhase3;
				if (_states[5])
					return PridanexSolderStateType.HoldTemperature;

				// Reached when bits 0 to 5 are all clear, even if the cooling bit is set.
				return PridanexSolderStateType.Undefined;
			}
		}

		/// <summary>
		/// Liefert den Instanz des States [SetSolderInfoState] zurück. Durch den Private/Protected Konstruktor, kann die Klasse nur als Singelton genutzt werden.
		/// </summary>
		/// <value>Das SetSolderInfoState Command Objekt</value>
		public static SetSolderInfoState Instance
		{
			// Created on first access; the protected constructor keeps this the only way to get an
			// instance.
			get { return _instance ?? (_instance = new SetSolderInfoState()); }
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
			while (_inputBuffer.Count > 0)
			{
				// Repeats while bytes remain, because one read can hold several packets. A null
				// package keeps the partial tail for the next read.
				var package = protocol.GetNextDataPackage(_inputBuffer.ToArray());
				if (package == null)
					return;

				if (!package.IsValid)
				{
					// An invalid package drops the whole buffer, including any bytes that follow
					// it.
					_inputBuffer.Clear();
					return;
				}

				_inputBuffer.RemoveRange(0, package.Bytes.Length);

				// >>> Process received data

				protocol.ReceiveBytes = package.Bytes;
				if (protocol.FunctionCode == 0x2F && protocol.TicketNumber == TicketNumber)
				{
					// Accepts exactly one byte. Bit i, least significant first, becomes flag i.
					// For example, 0x05 sets Stopped and HeatingState1.
					if (protocol.Data != null && protocol.Data.Length == 1)
					{
						for (var i = 0; i < 8; i++)
						{
							var bitVal = (byte)(1 << i);
							var state = (protocol.Data[0] & bitVal) > 0;
							// The list is grown on the first decode and overwritten in place
							// afterwards, so a States reference held by callers keeps seeing
							// updates.
							if (_states.Count <= i)
								_states.Add(state);
							else
								_states[i] = state;
						}
					}
					else
						_states.Clear();

					// Raised for every matching packet, including one whose wrong length cleared
					// the flags.
					OnNewValueReached();
				}
			}
		}

		public override EvdeNo.Common.Interfaces.IPridanexCommand Clone()
		{
			throw new NotSupportedException("For this command it's not allowed to clone! Please use the GetInstance Methode instead.");
		}
	}

	#endregion SetSolderInfoState
}
