/*
 * Parses one line of motor-controller text into a ParsedMotorCommand and compares two parsed
 * commands. ParseMotorCommand removes the pieces in a fixed order: an optional '#' send flag, the
 * special Java replies, an optional '*', a motor id of one to four digits, and then either the ':'
 * form (name=value, name+value, or bare name) or the classic form (optional 'Z', name, numeric
 * value). Names are mapped to EnMotorCommand through
 * MotorParameterNanoTec.GetMotorCommandFromChar. Callers can then match a reply to a sent command
 * with ParsedMotorCommandEquals or ParsedMotorCommandIsResponse.
 */
#region

using System;
using System.Threading;
using PRIDANEX.Profile;
using EvdeNo.MotionControl.Enums;
using DorviTro.Core.Diagnostics;

#endregion

namespace COM {
	public class ParsedMotorCommand {
		/// <summary>
		/// True when a 'Z' prefix came before the name, or when a ':' command carried a bare name
		/// with no value.
		/// </summary>
		public bool Request;
		/// <summary>
		/// Set when the trimmed line started with '#'.
		/// </summary>
		public bool Send;
		public int MotorId = -1;
		public EnMotorCommand Command = EnMotorCommand.Unknown;
		public string Value = "";

		/// <summary>
		/// Set when the text after the motor id began with ':'.
		/// </summary>
		public bool NewCommand;
		/// <summary>
		/// Set when the text after the motor id began with '('.
		/// </summary>
		public bool JavaCommand;

		public bool JavaResponse;
		public bool JavaERROR;

		/// <summary>
		/// Set only for null-free input that is empty after trimming.
		/// </summary>
		public bool Nothing;

		public ParsedMotorCommand() {}

		public ParsedMotorCommand(bool send, bool request, int motorId,
		                          bool newCommand, bool javaCommand, bool javaResponse, bool javaERROR, bool nothing,
		                          EnMotorCommand command, string value)
			: base() {
			Request = request;
			Send = send;
			MotorId = motorId;
			NewCommand = newCommand;
			JavaCommand = javaCommand;
			JavaResponse = javaResponse;
			JavaERROR = javaERROR;
			Command = command;
			Value = value;
			Nothing = nothing;
		}

		/// <summary>
		/// Compares every field except Nothing. Value is compared only when both sides are not
		/// requests, so two requests for the same motor and command match whatever their values.
		/// </summary>
		public bool ParsedMotorCommandEquals(ParsedMotorCommand pmc) {
			bool rt = false;
			if (pmc != null) {
				if (MotorId == pmc.MotorId) {
					if (Command == pmc.Command) {
						if (Send == pmc.Send) {
							if (NewCommand == pmc.NewCommand) {
								if (JavaCommand == pmc.JavaCommand) {
									if (JavaResponse == pmc.JavaResponse) {
										if (JavaERROR == pmc.JavaERROR) {
											if (Request == pmc.Request) {
												if (Request) {
													rt = true;
												} else {
													if (Value == pmc.Value) {
														rt = true;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return rt;
		}

		/// <summary>
		/// Matches on MotorId, Command and NewCommand. If pmc is a Java response, it waits 10 ms
		/// and returns true even when those fields differ.
		/// </summary>
		public bool ParsedMotorCommandIsResponse(ParsedMotorCommand pmc) {
			bool rt = false;
			if (pmc != null) {
				if (MotorId == pmc.MotorId) {
					if (Command == pmc.Command) {
						if (NewCommand == pmc.NewCommand) {
							rt = true;
						}
					}
				}
			}
			if (pmc != null && pmc.JavaResponse) {
				Thread.Sleep(10);
				Trace.Write(TraceTypes.Debug, string.Format("Waiting for JavaResponse: [{0}] ]", pmc.Command));
				rt = true;
			}
			return rt;
		}

		public static ParsedMotorCommand ParseMotorCommand(string command) {
			ParsedMotorCommand rt = new ParsedMotorCommand();
			try {
				if (command == null) {
					return null;
				}
				// 1. remove whitespace
				command = command.Trim();
				if (command.Length == 0) {
					rt.Nothing = true;
					return rt;
				}

				// 2. send flag
				if (command[0] == '#') {
					rt.Send = true;
					command = command.Substring(1);
				}
				else {
					rt.Send = false;
				}
				// This traces and raises the error but does not return, so parsing goes on with
				// the empty string.
				if (command.Length == 0) {
					Trace.Write(TraceTypes.Error, string.Format("Command is not parseable: [{0}]", command));
					ExceptionHandling.OnCallError(ControlError.CommandNotParseable, ErrorState.Error, false);
				}

				if (command.Length > 4) {
					if (String.CompareOrdinal(command.Remove(4), "ECAF") == 0) {
						rt.JavaResponse = true;
						rt.Command = EnMotorCommand.StartJavaScript;
					}
					if (String.CompareOrdinal(command.Remove(4), "ERRO") == 0) {
						rt.JavaERROR = true;
						Trace.Write(TraceTypes.Error, string.Format("Java ERROR: [{0}]", command));
						return rt;
					}
					if (String.CompareOrdinal(command, "DECAFBAD") == 0) {
						rt.JavaERROR = true;
						rt.JavaResponse = true;
						rt.Command = EnMotorCommand.StartJavaScript;
						Trace.Write(TraceTypes.Error, string.Format("Java ERROR: [{0}]", command));
						return rt;
					}
				}

				if (String.CompareOrdinal(command, "J161") == 0) {
					rt.JavaResponse = true;
					rt.Command = EnMotorCommand.StartJavaScript;
					Trace.Write(TraceTypes.Error, string.Format("Java ERROR: [{0}]", command));
					return rt;
				}

				// 3. * id
				if (command[0] == '*') {
					rt.MotorId = -1;
					command = command.Substring(1);
				}

				// A command already marked StartJavaScript by an "ECAF" prefix skips the id parse
				// and keeps MotorId at -1.
				if (rt.Command == EnMotorCommand.StartJavaScript) {
					rt.MotorId = -1;
				}

				else
				{
					
					// Reads up to four leading digits as the id. For "12:abc=5" the third
					// character ':' stops the scan, so MotorId becomes 12 and command becomes
					// ":abc=5".
					if ((command.Length > 0 && command[0] >= '0' && command.Length > 0 && command[0] <= '9'))
					{
						if (command.Length > 1 && command[1] >= '0' && command.Length > 1 && command[1] <= '9')
						{
							if (command.Length > 2 && command[2] >= '0' && command.Length > 2 && command[2] <= '9')
							{
								if (command.Length > 3 && command[3] >= '0' && command.Length > 3 && command[3] <= '9')
								{
									rt.MotorId = int.Parse(command.Substring(0, 4));
									command = command.Substring(4);
								}
								else
								{
									rt.MotorId = int.Parse(command.Substring(0, 3));
									command = command.Substring(3);
								}
							}
							else
							{
								rt.MotorId = int.Parse(command.Substring(0, 2));
								command = command.Substring(2);
							}
						}
						else
						{
							rt.MotorId = int.Parse(command.Substring(0, 1));
							command = command.Substring(1);
						}
					}
					else
					{
						Trace.Write(TraceTypes.Error, string.Format("Command is not parseable: [{0}]", command));
						rt.Command = EnMotorCommand.Unknown;
						rt.JavaCommand = false;
						rt.JavaERROR = false;
						rt.JavaResponse = false;
						rt.MotorId = -1;
						rt.NewCommand = false;
						rt.Nothing = false;
						rt.Request = false;
						rt.Send = false;
						rt.Value = "";
						return rt;
					}
				}

				// An id with nothing after it, such as "7", gives the reset result.
				if (command.Length == 0) {
					Trace.Write(TraceTypes.Error, string.Format("Command is not parseable: [{0}]", command));
					rt.Command = EnMotorCommand.Unknown;
					rt.JavaCommand = false;
					rt.JavaERROR = false;
					rt.JavaResponse = false;
					rt.MotorId = -1;
					rt.NewCommand = false;
					rt.Nothing = false;
					rt.Request = false;
					rt.Send = false;
					rt.Value = "";
					return rt;
				}

				// 4. (
				if ((command.Length > 0) && (command[0] == '(')) {
					rt.JavaCommand = true;
					if ((command.Length > 0) && (command[1] == 'J')) {
						rt.Command = EnMotorCommand.LoadJavaPrg;
					}
					if ((command.Length > 0) && (command[2] == 'i'))
					{
						rt.Command = EnMotorCommand.Unknown;
					}
				}

				// 5. :
				int i;
				string[] split;
				if (command.Length > 0 && command[0] == ':') {
					rt.NewCommand = true;
					command = command.Substring(1);
					
					// Any '?' query in the ':' form is reported as Unknown.
					if (command[0] == '?') {
						rt.Command = EnMotorCommand.Unknown;
					}
					else if (command.IndexOf('=') != -1) {
						// "abc=5" splits into "abc" and "5". The name is looked up as ":abc" and
						// Value becomes "5". A second '=' makes the method return null.
						split = command.Split('=');
						if (split.Length != 2) {
							return null;
						}
						rt.Request = false;
						rt.Command = MotorParameterNanoTec.GetMotorCommandFromChar(":" + split[0]);
						rt.Value = split[1];
					}
					else {
						// index ends at the first character that is not a letter or '_', or stays
						// at Length when the name fills the text. The +1 below covers the ':'
						// added to aux. For "abc5", index is 3, ":abc" is looked up, and Value is
						// "5".
						int index = command.Length;
						for (i = 0; i < command.Length; i++) {
							if (command[i] >= 'A' && command[i] <= 'Z' || command[i] == '_' ||
							    (command[i] >= 'a' && command[i] <= 'z')) {
							}
							else {
								if (index == command.Length) {
									index = i;
								}
							}
						}
						var aux = ":" + command;
						rt.Command = MotorParameterNanoTec.GetMotorCommandFromChar(aux.Substring(0, index + 1));
						if (index == command.Length) {
							rt.Request = true;
						}
						else {
							rt.Request = false;
							rt.Value = command.Substring(index);
						}
					}
					return rt;
				}
				else {
					rt.NewCommand = false;

					// 6. Z
					if ((command.Length > 0) && (command[0] == 'Z')) {
						rt.Request = true;
						command = command.Substring(1);
					}
					else {
						rt.Request = false;
					}

					// The i == 0 test always keeps the first character in the name. For "A100",
					// index becomes 1, so the name is "A" and the remainder is "100".
					int index = command.Length;
					for (i = 0; i < command.Length; i++) {
						if (i == 0 || command[i] >= 'A' && command[i] <= 'Z' || command[i] == '_' ||
								(command[i] >= 'a' && command[i] <= 'z')) {
						}
						else {
							if (index == command.Length) {
								index = i;
							}
						}
					}

					if (rt.Command != EnMotorCommand.StartJavaScript) {
						rt.Command =
							MotorParameterNanoTec.GetMotorCommandFromChar(command.Length == index
							                                              	? command
							                                              	: command.Remove(index));
						command = command.Substring(index);

						if (command.Length != 0) {
							if (command[0] == '?') {
								rt.Command = EnMotorCommand.Unknown;
							}
							if (command[0] == '/') {
								rt.Command = EnMotorCommand.Unknown;
							}
							// A remainder containing "SMCP33" is treated as a version reply. It
							// becomes a GetVersion request whose Value holds the whole remainder.
							if (command.Contains("SMCP33")) {
								rt.Command = EnMotorCommand.GetVersion;
								rt.Request = true;
								rt.Value = command;
							}
							else if (rt.Command != EnMotorCommand.Unknown) {
								rt.Value = command;
							}
						}

						// Any character other than a digit, '+' or '-' turns the command into
						// UnknownCmd but leaves Value as it is. A version reply keeps its text.
						for (i = 0; rt.Command != EnMotorCommand.GetVersion && i < rt.Value.Length; i++) {
							if (rt.Value.ToCharArray()[i].CompareTo('-') != 0 &&
							    rt.Value.ToCharArray()[i].CompareTo('+') != 0 &&
							    !Char.IsDigit(rt.Value.ToCharArray()[i]))
								rt.Command = EnMotorCommand.Unknown;
						}
					}

				}
			}
			catch (Exception) {
				// The command logged here is the partly consumed string, not the original input.
				// Any exception resets every field, giving the same result as the explicit parse
				// failures above.
				Trace.Write(TraceTypes.Error, string.Format("Command is not parseable: [{0}]", command));
				rt.Command = EnMotorCommand.Unknown;
				rt.JavaCommand = false;
				rt.JavaERROR = false;
				rt.JavaResponse = false;
				rt.MotorId = -1;
				rt.NewCommand = false;
				rt.Nothing = false;
				rt.Request = false;
				rt.Send = false;
				rt.Value = "";
			}
			return rt;
		}
	}
}
