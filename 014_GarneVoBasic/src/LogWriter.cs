using System;
using System.ComponentModel;
using log4net;

namespace GarneVo.Basic
{
	/// <summary>
	/// Handles a log file
	/// </summary>
	[Description("Handles a log file")]
	[Obsolete("This class is obsolete, use Log4Net instead")]
	public class LogWriter : Component
	{
		/// <summary>
		/// Level Debug
		/// </summary>
		public const string LogLevelDebug = "Debug";
		/// <summary>
		/// Level Error
		/// </summary>
		public const string LogLevelError = "Error";
		/// <summary>
		/// Level Info
		/// </summary>
		public const string LogLevelInfo = "Info";
		/// <summary>
		/// Level Warn
		/// </summary>
		public const string LogLevelWarn = "Warn";
		/// <summary>
		/// One static logger is shared by all instances; neither constructor's arguments have any
		/// effect.
		/// </summary>
		private static readonly ILog _logger = LogManager.GetLogger(typeof(LogWriter));

		/// <summary>
		/// Initializes a new instance of the <see cref="LogWriter"/> class.
		/// </summary>
		public LogWriter()
		{
		}

		/// <summary>
		/// Prepares a new log dir and a new log file
		/// </summary>
		/// <param name="path">The directory in which the file is to be stored.</param>
		/// <param name="filename">The filename under which the file is stored.</param>
		/// <param name="loglevel">The desired log level</param>
		[Obsolete("This constructor is obsolete, the parameter are without meaning; use LogWriter() instead")]
		public LogWriter(string path, string filename, string loglevel)
		{
		}


		/// <summary>
		/// Schreibt eine message in die Log-Datei
		/// </summary>
		/// <param name="modus">Kann sein: error, warn, info, debug</param>
		/// <param name="message">Die Meldung</param>
		/// <returns></returns>
		public bool WriteMessage( string modus, string message)
		{
			// Matching against the constants is exact and case-sensitive, so "debug" in lower case
			// goes to the default branch.
			switch (modus)
			{
				case LogLevelDebug:
					_logger.Debug(message);
					break;
				case LogLevelInfo:
					_logger.Info(message);
					break;
				case LogLevelWarn:
					_logger.Warn(message);
					break;
				case LogLevelError:
					_logger.Error(message);
					break;
				default:
					// Unknown levels are still logged, at Error, so the message is not lost. The
					// method always returns true.
					_logger.Error("No defintion for LogLevel:'" + modus + "', LogMessage is:" + message);
					break;
			}
			return true;
		}

		
	}


	/// <summary>
	/// message
	/// </summary>
	public class LogWriterEventArgs : EventArgs
	{
		/// <summary>
		/// Both fields are set only in the constructor, so the arguments cannot change afterwards.
		/// </summary>
		private readonly DateTime _time;
		private readonly string _message;

		/// <summary>
		/// Gets the time.
		/// </summary>
		/// <value>The time.</value>
		[Description("Specifyes the message post time")]
		public DateTime Time
		{
			get { return _time; }
		}

		/// <summary>
		/// Gets the text of the Messagge.
		/// </summary>
		[Description("Specifyes the message")]
		public string Message
		{
			get { return _message; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="LogWriterEventArgs"/> class.
		/// </summary>
		/// <param name="time">The time.</param>
		/// <param name="message">The message.</param>
		public LogWriterEventArgs(DateTime time, string message)
		{
			_time = time;
			_message = message;
		}
	}
}
