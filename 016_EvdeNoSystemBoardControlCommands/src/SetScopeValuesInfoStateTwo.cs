using System;
using System.Collections.Generic;
using EvdeNo.Common;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Enums;
using EvdeNo.SystemBoardControl;

namespace EvdeNo.SystemBoardControl.Commands
{
	/// <summary>
	/// Streams eight float sensor values from each matching packet. Unlike the other info-state
	/// commands it has a public constructor, so each instance keeps its own buffer and lists.
	/// </summary>
	class SetScopeValuesInfoStateTwo : PridanexCommand
	{
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		private readonly List<byte> _inputBuffer = new System.Collections.Generic.List<byte>();
		private readonly List<float> _sensorValues = new List<float>();
		private readonly List<int> _values = new List<int>();
		private bool _infoOn = false;

		public SetScopeValuesInfoStateTwo()
		{
			// Slot 0 of Parameters holds the info flag and InfoOn overwrites index 0, so no
			// parameter may be inserted before it.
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
				// Switching off only unsubscribes. The handler is added again when IsRunning is
				// set while the flag is on.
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

		public List<int> Values
		{
			get
			{
				return _values;
			}
		}

		public List<float> SensorValues
		{
			get
			{
				return _sensorValues;
			}
		}

		/// <summary>
		/// Spezifiziert, was der letzte Wert war der von der Commandostation ankam.
		/// </summary>
		public float Time { get; protected internal set; }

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
				// The base value is stored first because the condition below reads IsRunning back.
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
			// One read can carry several packets, so the loop runs until none is left. A null
			// package leaves an incomplete tail buffered for the next read.
			while (_inputBuffer.Count > 0)
			{
				var package = protocol.GetNextDataPackage(_inputBuffer.ToArray());
				if (package == null)
					return;

				if (!package.IsValid)
				{
					// An invalid package discards the whole buffer, including any bytes after it.
					_inputBuffer.Clear();
					return;
				}
				
				_inputBuffer.RemoveRange(0, package.Bytes.Length);

				// >>> Process received data

				protocol.ReceiveBytes = package.Bytes;
				if (protocol.FunctionCode == 0x2F && protocol.TicketNumber == TicketNumber)
				{
					// Needs at least 32 bytes, eight 4-byte floats read by BitConverter in machine
					// byte order at offsets 0, 4, ..., 28. Extra bytes are ignored.
					if (protocol.Data != null && protocol.Data.Length >= 8 * 4)
					{
						_sensorValues.Clear();
						for (var i = 0; i < 8 * 4; i += 4)
						{
							var val = BitConverter.ToSingle(protocol.Data, i);
							_sensorValues.Add(val);
						}
					}
					else
					{
						// A short or missing payload empties both lists, and the event below still
						// fires for it.
						_values.Clear();
						_sensorValues.Clear();
					}
					OnNewValueReached();
					Result = _sensorValues;
				}
			}
		}

		public override EvdeNo.Common.Interfaces.IPridanexCommand Clone()
		{
			throw new NotSupportedException("For this command it's not allowed to clone! Please use the GetInstance Methode instead.");
		}
	}
}
