using System;
using System.Collections.Generic;
using EvdeNo.Common;
using EvdeNo.Common.Commands;
using EvdeNo.Common.Enums;
using EvdeNo.SystemBoardControl;

namespace EvdeNo.SystemBoardControl.Commands
{
	#region SetTemperaturBottomHeaterInfoState

	/// <summary>
	/// Singleton that converts a 16-bit raw reading from matching streamed packets into
	/// Temperature.
	/// </summary>
	public class SetTemperaturBottomHeaterInfoState : PridanexCommand
	{
		private static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#region Members

		private readonly List<byte> _inputBuffer = new System.Collections.Generic.List<byte>();
		private static SetTemperaturBottomHeaterInfoState _instance;
		private bool _infoOn = false;
		/// <summary>
		/// Both fields keep the last decoded reading when a packet is too short.
		/// </summary>
		private float _temperature;
		private ushort _value;

		#endregion Members

		/// <summary>
		/// Konstruktor
		/// </summary>
		protected SetTemperaturBottomHeaterInfoState()
		{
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

		public int Value
		{
			get { return _value; }
		}

		public float Temperature
		{
			get { return _temperature; }
		}

		/// <summary>
		/// Liefert den Instanz des States [SetTemperaturBottomHeaterInfoState] zurück. Durch den Private/Protected Konstruktor, kann die Klasse nur als Singelton genutzt werden.
		/// </summary>
		/// <value>Das SetTemperaturBottomHeaterInfoState Command Objekt</value>
		public static SetTemperaturBottomHeaterInfoState Instance
		{
			get { return _instance ?? (_instance = new SetTemperaturBottomHeaterInfoState()); }
		}

		/// <summary>
		/// An event that clients can use to be notified whenever the
		/// elements of the list have changed.
		/// </summary>
		public event EventHandler NewValueReached;

		/// <summary>
		/// Invoke the Changed event; called whenever list changes
		/// </summary>
		internal virtual void OnNewValueReached()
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
			// Loops because one read can hold several packets. A null package leaves the
			// incomplete tail for the next read.
			while (_inputBuffer.Count > 0)
			{
				var package = protocol.GetNextDataPackage(_inputBuffer.ToArray());
				if (package == null)
					return;

				if (!package.IsValid)
				{
					// An invalid package discards the entire buffer, including any bytes after it.
					_inputBuffer.Clear();
					return;
				}

				_inputBuffer.RemoveRange(0, package.Bytes.Length);

				// >>> Process received data
				protocol.ReceiveBytes = package.Bytes;
				if (protocol.FunctionCode == 0x2F && protocol.TicketNumber == TicketNumber)
				{
					// Payloads shorter than two bytes are skipped without raising the event. Bytes
					// beyond the first two are ignored.
					if (protocol.Data != null && protocol.Data.Length >= 2)
					{
						/*
							Zahlen lt. Excel-Liste (PAD-OF-25-217-016_V02_Kommandos_an_Systemboard_Test)
							PcbUMin = 4371
							PcbUMax = 5593
						*/

						_value = BitConverter.ToUInt16(protocol.Data, 0);
						// Offset 4371, 16 counts per step. Raw 4531 gives 10.0 and raw 5593 gives
						// 76.375. A raw value below 4371 gives a negative result, because the
						// subtraction is done in int.
						_temperature = (_value - 4371) / 16f;
						Result = _temperature;
						OnNewValueReached();
					}
				}
			}
		}


		public override EvdeNo.Common.Interfaces.IPridanexCommand Clone()
		{
			throw new NotSupportedException("For this command it's not allowed to clone! Please use the GetInstance Methode instead.");
		}
	}

	#endregion SetTemperaturBottomHeaterInfoState
}
