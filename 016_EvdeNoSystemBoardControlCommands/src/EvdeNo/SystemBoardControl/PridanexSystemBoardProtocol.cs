/*
 * Translates system-board commands into register-based protocol frames and parses the replies back
 * into the command objects. Create picks a function code, a register address, a payload length
 * and, for some commands, a destination byte from the command's runtime type, then passes them to
 * the FillProtocol helpers with no payload. SetParameters then writes the payload bytes into the
 * command's own protocol instance. GetResult reads the reply bytes held in Data into the command's
 * properties or lists and returns them. Each of the three overrides walks a chain of type tests
 * and hands any command it does not recognize to the base PridanexProtocol. Temperatures use a raw
 * scale of 16 counts per degree around an offset near 4371, both when profile setpoints are
 * encoded and when readings are decoded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using EvdeNo.Common;
using EvdeNo.Common.Enums;
using EvdeNo.Common.Interfaces;
using EvdeNo.SystemBoardControl.Commands;
using log4net;

namespace EvdeNo.SystemBoardControl
{
    /// <summary>
    /// Adds the system-board command set on top of PridanexProtocol; the overrides here cover the
    /// command-to-frame mapping, payload encoding, reply parsing and cloning.
    /// </summary>
    public class PridanexSystemBoardProtocol : PridanexProtocol
    {
        /// <summary>
        /// One log4net logger for the class, named after the declaring type found through
        /// reflection; parse failures and missing payload objects are reported through it.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region IProtocol Members

        /// <summary>
        /// Returns the frame header for a command, or whatever base.Create returns when no branch
        /// matches. The destination byte passed to FillProtocol is what separates commands that
        /// target the same register, for example GetTemperaturHeaterHead (0x23) and
        /// GetTemperaturBottomHeater (0x22), which both read two units at 0x4B40.
        /// </summary>
        public override IProtocol Create(IPridanexCommand command)
        {
            IProtocol protocol = null;

            // Cast once up front because the SetHeaterConfig branch needs the zone of its
            // HeaterConfig to compute the register address; it is null for every other command
            // type.
            var setHeaterConfig = command as SetHeaterConfig;

            // This test stands outside the else-if chain below, so the chain is still evaluated
            // afterwards, and a later matching branch would replace the protocol built here.
            if (command is SetHeaterValues)
            {
                protocol = FillProtocol(this, 0x11, PridanexProtocolFunctionCodeType.WriteRegister, 0x3080, 5);
            }

            // In this chain the first successful type test wins, and 'is' also matches derived
            // types, so a command type listed after one of its base types would never reach its
            // own branch.
            if (command is SetPositionSwitchInfoState)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.SetOption, 0x4A90, 1);
            }
            else if (command is SetTemperatureInfoState)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.SetOption, 0x4CE0, 1);
            }
            else if (command is SetPyroSensorTemperaturInfoState)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.SetOption, 0x0420, 2);
            }
            else if (command is SetPushButtonInfoState)
            {
                // Same register and length as SetPositionSwitchInfoState, but sent with
                // destination 0x22 instead of the default destination.
                protocol = FillProtocol(this, 0x22, PridanexProtocolFunctionCodeType.SetOption, 0x4A90, 1);
            }
            else if (command is SetTemperaturHeaterHeadInfoState)
            {
                protocol = FillProtocol(this, 0x23, PridanexProtocolFunctionCodeType.SetOption, 0x4B40, 1);
            }
            else if (command is SetTemperaturBottomHeaterInfoState)
            {
                protocol = FillProtocol(this, 0x22, PridanexProtocolFunctionCodeType.SetOption, 0x4B40, 1);
            }
            else if (command is SetHeaterPowerInputInfoState)
            {
                protocol = FillProtocol(this, 0x30, PridanexProtocolFunctionCodeType.SetOption, 0x4B50, 1);
            }
            else if (command is SetSolderInfoState)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.SetOption, 0x4CF0, 1);
            }
            else if (command is SetOnBoardThermoElementInfoState)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.SetOption, 0x4B40, 2);
            }
            else if (command is SetAnalogSensorInfoState)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.SetOption, 0x4B00, 8);
            }
            else if (command is SetLaserPower)
            {
                // Several write commands (SetLaserPower, SetHoldingMagnetPower, SetMotorEnable,
                // SetPumpPower, SetTwoWayValvePower) share register 0x0400 with two units;
                // SetParameters tells them apart by the first payload byte it writes.
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.WriteRegister, 0x0400, 2);
            }
            else if (command is SetCoolerPower)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.WriteRegister, 0x0310, 1);
            }
            else if (command is GetAnalogSensorValues)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.ReadRegister, 0x4B00, 8);
            }
            else if (command is SetScopeValuesInfoState)
            {
                // The three scope blocks start at 0x4400, 0x4420 and 0x4440; each start is 0x20
                // (32) past the previous one, matching the 32 units each block requests.
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.ReadRegister, 0x4400, 32);
            }
            else if (command is SetScopeValuesInfoStateTwo)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.ReadRegister, 0x4420, 32);
            }
            else if (command is SetScopeValuesInfoStateThree)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.ReadRegister, 0x4440, 32);
            }
            else if (command is GetForceSensorLevel)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.ReadRegister, 0x4BA0, 2);
            }
            else if (command is GetMotorEnable)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.ReadRegister, 0x4A96, 1);
            }
            else if (command is GetMotorEnableResult)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.ReadRegister, 0x4A98, 1);
            }
            else if (command is GetPyroSensorTemperatur)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.ReadRegister, 0x0420, 2);
            }
            else if (command is GetPushButton)
            {
                protocol = FillProtocol(this, 0x22, PridanexProtocolFunctionCodeType.ReadRegister, 0x4A90, 1);
            }
            else if (command is GetTemperaturHeaterHead)
            {
                protocol = FillProtocol(this, 0x23, PridanexProtocolFunctionCodeType.ReadRegister, 0x4B40, 2);
            }
            else if (command is GetTemperaturBottomHeater)
            {
                protocol = FillProtocol(this, 0x22, PridanexProtocolFunctionCodeType.ReadRegister, 0x4B40, 2);
            }
            else if (command is GetTypeIdHeaterHead)
            {
                // Head and bottom type ids read the same register 0x2300; only the destination
                // byte differs.
                protocol = FillProtocol(this, 0x23, PridanexProtocolFunctionCodeType.ReadRegister, 0x2300, 1);
            }
            else if (command is GetTypeIdBottomHeater)
            {
                protocol = FillProtocol(this, 0x22, PridanexProtocolFunctionCodeType.ReadRegister, 0x2300, 1);
            }
            else if (command is GetPowerBoardTemperatur)
            {
                protocol = FillProtocol(this, 0x11, PridanexProtocolFunctionCodeType.ReadRegister, 0x4B40, 2);
            }
            else if (command is GetHeaterPowerInput)
            {
                // Five units are requested to match the five bytes GetResult copies into
                // PowerInput.
                protocol = FillProtocol(this, 0x11, PridanexProtocolFunctionCodeType.ReadRegister, 0x4B50, 5);
            }
            else if (command is GetSolderSmokeExhaustionConnected)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.ReadRegister, 0x0419, 1);
            }
            else if (command is GetOnBoardThermoElementValue)
            {
                // Same register and length as GetPowerBoardTemperatur but without the 0x11
                // destination, so it goes to the default destination.
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.ReadRegister, 0x4B40, 2);
            }
            else if (command is GetPositionSwitchState)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.ReadRegister, 0x4A90, 1);
            }
            else if (command is GetSolderState)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.ReadRegister, 0x4CF0, 1);
            }
            else if (command is GetTemperatureState)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.ReadRegister, 0x4CE0, 1);
            }
            else if (command is SetForceSensorLevel)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.WriteRegister, 0x4BA0, 2);
            }
            else if (setHeaterConfig != null)
            {
                // Each heater zone owns a block of 32 starting at 0x4C40: zone 0 writes to 0x4C40,
                // and zone 2 writes to 0x4C40 + 64 = 0x4C80. The sum is narrowed to ushort by the
                // cast. HeaterConfig must already be set when Create is called, because its Zone
                // is read here.
                var address = (ushort)(0x4C40 + setHeaterConfig.HeaterConfig.Zone * 32);
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.WriteRegister, address, 8);
            }
            else if (command is SetHeatingHeadFanPower)
            {
                // Shares register 0x0300 and length 3 with SetLampBrightness; SetParameters writes
                // 0x04 as the first payload byte for the fan and the lamp number for the lamp.
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.WriteRegister, 0x0300, 3);
            }
            else if (command is SetHoldingMagnetPower)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.WriteRegister, 0x0400, 2);
            }
            else if (command is SetLampBrightness)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.WriteRegister, 0x0300, 3);
            }
            else if (command is SetMotorEnable)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.WriteRegister, 0x0400, 2);
            }
            else if (command is SetProfileData)
            {
                // 19 matches the payload SetParameters builds for a profile: nine 16-bit values
                // (18 bytes) plus one sensor byte.
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.WriteRegister, 0x4C20, 19);
            }
            else if (command is SetPumpPower)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.WriteRegister, 0x0400, 2);
            }
            else if (command is SetTwoWayValvePower)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.WriteRegister, 0x0400, 2);
            }
            else if (command is StartSolder)
            {
                // StartSolder and StopSolder send the same one-byte payload 0x01; only the
                // register (0x4C00 or 0x4C10) decides which action is requested.
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.WriteRegister, 0x4C00, 1);
            }
            else if (command is StopSolder)
            {
                protocol = FillProtocol(this, PridanexProtocolFunctionCodeType.WriteRegister, 0x4C10, 1);
            }

            // Commands that matched no branch above are built by the base protocol instead.
            return protocol ?? base.Create(command);
        }

        /// <summary>
        /// Parses the reply payload in Data according to the command type and writes the parsed
        /// values into the command before returning them. Branches that return lists and reject the
        /// payload log an error, raise CouldNotParseResultValue and then continue to
        /// base.GetResult. The single-value branches instead store a fallback value and raise no
        /// error. Multi-byte values are read with BitConverter, so their byte order is the host's.
        /// </summary>
        public override object GetResult(IPridanexCommand command)
        {
            if (command is GetAnalogSensorValues)
            {
                // Needs at least 8 bytes: four 16-bit readings at offsets 0, 2, 4 and 6. Any extra
                // bytes are ignored.
                if (Data != null && Data.Length >= 8)
                {
                    var cmd = command as GetAnalogSensorValues;
                    var values = cmd.Values;
                    var sensorValues = cmd.SensorValues;

                    for (var i = 0; i < 4; i++)
                    {
                        var value = BitConverter.ToUInt16(Data, i * 2);

                        float sensorValue = value;
                        // Only the first three channels are converted to degrees; the fourth keeps
                        // its raw count as a float. For example, a raw 5971 gives (5971 - 4371) /
                        // 16 = 100 °C, and a raw 4371 gives 0 °C.
                        if (i < 3)
                        {
                            sensorValue = (value - 4371) / 16f; // increase counter by 1 => increase temperature by 0.0625 °C
                        }

                        // The command's lists are reused across calls. They grow to four entries
                        // on the first parse and are overwritten in place afterwards, never
                        // shrunk, so callers holding the lists see the new values.
                        if (values.Count <= i)
                        {
                            values.Add(value);
                        }
                        else
                        {
                            values[i] = value;
                        }

                        if (sensorValues.Count <= i)
                        {
                            sensorValues.Add(sensorValue);
                        }
                        else
                        {
                            sensorValues[i] = sensorValue;
                        }
                    }
                    // Returns the command's own two lists, raw counts first and converted values
                    // second.
                    return new object[] { values, sensorValues };
                }

                // Reached when Data is null or shorter than 8 bytes; after the error is raised,
                // control falls out of the if-chain to base.GetResult.
                _logger.Error("Wrong data!");
                OnErrorOccurred(ProtocolErrorType.CouldNotParseResultValue);
            }
            else if (command is GetForceSensorLevel)
            {
                var cmd = command as GetForceSensorLevel;
                // Fewer than two bytes is not treated as an error: Value and Level both become 0,
                // so a zero reading and a missing reply look the same to the caller.
                if (Data != null && Data.Length >= 2)
                {
                    cmd.Value = BitConverter.ToUInt16(Data, 0);
                    cmd.Level = cmd.Value;
                }
                else
                {
                    cmd.Value = 0;
                    cmd.Level = 0;
                }
                return cmd.Level;
            }
            else if (command is GetHeaterPowerInput)
            {
                var cmd = command as GetHeaterPowerInput;
                // Each of the first five bytes is one power input value. A shorter or missing
                // payload empties the list rather than raising an error, so an empty PowerInput
                // marks a failed read.
                if (Data != null && Data.Length >= 5)
                {
                    for (var i = 0; i < 5; i++)
                    {
                        if (cmd.PowerInput.Count > i)
                        {
                            cmd.PowerInput[i] = Data[i];
                        }
                        else
                        {
                            cmd.PowerInput.Add(Data[i]);
                        }
                    }
                }
                else
                {
                    cmd.PowerInput.Clear();
                }
                return cmd.PowerInput;
            }
            else if (command is GetPushButton)
            {
                var cmd = command as GetPushButton;
                // Exactly one byte is required here; a two-byte reply is rejected just like an
                // empty one.
                if (Data != null && Data.Length == 1)
                {
                    // Bit i of the byte becomes entry i of States, least significant bit first;
                    // for example, 0x05 yields true, false, true followed by five false entries.
                    // The list ends with at least eight entries.
                    for (var i = 0; i < 8; i++)
                    {
                        var bit = (byte)(1 << i);
                        var state = (Data[0] & bit) > 0;

                        if (cmd.States.Count <= i)
                        {
                            cmd.States.Add(state);
                        }
                        else
                        {
                            cmd.States[i] = state;
                        }
                    }
                    return cmd.States;
                }

                _logger.Error("Wrong data!");
                OnErrorOccurred(ProtocolErrorType.CouldNotParseResultValue);
            }
            else if (command is GetMotorEnable)
            {
                // Same one-byte bit decoding as GetPushButton, written into this command's Enables
                // list.
                var cmd = command as GetMotorEnable;
                if (Data != null && Data.Length == 1)
                {
                    for (var i = 0; i < 8; i++)
                    {
                        var bit = (byte)(1 << i);
                        var state = (Data[0] & bit) > 0;

                        if (cmd.Enables.Count <= i)
                        {
                            cmd.Enables.Add(state);
                        }
                        else
                        {
                            cmd.Enables[i] = state;
                        }
                    }
                    return cmd.Enables;
                }

                _logger.Error("Wrong data!");
                OnErrorOccurred(ProtocolErrorType.CouldNotParseResultValue);
            }
            else if (command is GetMotorEnableResult)
            {
                // Decodes the motor-enable result register the same way into this command's own
                // Enables list.
                var cmd = command as GetMotorEnableResult;
                if (Data != null && Data.Length == 1)
                {
                    for (var i = 0; i < 8; i++)
                    {
                        var bit = (byte)(1 << i);
                        var state = (Data[0] & bit) > 0;

                        if (cmd.Enables.Count <= i)
                        {
                            cmd.Enables.Add(state);
                        }
                        else
                        {
                            cmd.Enables[i] = state;
                        }
                    }
                    return cmd.Enables;
                }

                _logger.Error("Wrong data!");
                OnErrorOccurred(ProtocolErrorType.CouldNotParseResultValue);
            }
            else if (command is GetOnBoardThermoElementValue)
            {
                var cmd = command as GetOnBoardThermoElementValue;
                // The same raw-to-degree conversion as the analog sensor channels is applied to
                // the first two bytes of the reply.
                if (Data != null && Data.Length >= 2)
                {
                    cmd.Value = BitConverter.ToUInt16(Data, 0);
                    cmd.Temperature = (cmd.Value - 4371) / 16f; // increase counter by 1 => increase temperature by 0.0625 °C
                }
                else
                {
                    cmd.Value = 0;
                    // Fallback when no reading is available: Value 0 with -273.15 °C, which is the
                    // temperature the profile encoding in SetParameters maps to raw 0 (4370.4 -
                    // 273.15 * 16 = 0).
                    cmd.Temperature = -273.15f;
                }
                return cmd.Temperature;
            }
            else if (command is GetPyroSensorTemperatur)
            {
                var cmd = command as GetPyroSensorTemperatur;
                // The pyro sensor, heater head, bottom heater and power board branches that follow
                // all use this same pattern, including the fallback; only the command type
                // differs.
                if (Data != null && Data.Length >= 2)
                {
                    cmd.Value = BitConverter.ToUInt16(Data, 0);
                    cmd.Temperature = (cmd.Value - 4371) / 16f; // increase counter by 1 => increase temperature by 0.0625 °C
                }
                else
                {
                    cmd.Value = 0;
                    cmd.Temperature = -273.15f;
                }
                return cmd.Temperature;
            }
            else if (command is GetTemperaturHeaterHead)
            {
                var cmd = command as GetTemperaturHeaterHead;
                if (Data != null && Data.Length >= 2)
                {
                    cmd.Value = BitConverter.ToUInt16(Data, 0);
                    cmd.Temperature = (cmd.Value - 4371) / 16f; // increase counter by 1 => increase temperature by 0.0625 °C
                }
                else
                {
                    cmd.Value = 0;
                    cmd.Temperature = -273.15f;
                }
                return cmd.Temperature;
            }
            else if (command is GetTemperaturBottomHeater)
            {
                var cmd = command as GetTemperaturBottomHeater;
                if (Data != null && Data.Length >= 2)
                {
                    cmd.Value = BitConverter.ToUInt16(Data, 0);
                    cmd.Temperature = (cmd.Value - 4371) / 16f; // increase counter by 1 => increase temperature by 0.0625 °C
                }
                else
                {
                    cmd.Value = 0;
                    cmd.Temperature = -273.15f;
                }
                return cmd.Temperature;
            }
            else if (command is GetPowerBoardTemperatur)
            {
                var cmd = command as GetPowerBoardTemperatur;
                if (Data != null && Data.Length >= 2)
                {
                    cmd.Value = BitConverter.ToUInt16(Data, 0);
                    cmd.Temperature = (cmd.Value - 4371) / 16f; // increase counter by 1 => increase temperature by 0.0625 °C
                }
                else
                {
                    cmd.Value = 0;
                    cmd.Temperature = -273.15f;
                }
                return cmd.Temperature;
            }
            else if (command is GetTypeIdHeaterHead)
            {
                var cmd = command as GetTypeIdHeaterHead;
                // Only the first byte of the reply is used as the type id; an empty or missing
                // payload yields 0 without an error.
                if (Data != null && Data.Length >= 1)
                {
                    cmd.TypeId = Data[0];
                }
                else
                {
                    cmd.TypeId = 0;
                }
                return cmd.TypeId;
            }
            else if (command is GetTypeIdBottomHeater)
            {
                var cmd = command as GetTypeIdBottomHeater;
                if (Data != null && Data.Length >= 1)
                {
                    cmd.TypeId = Data[0];
                }
                else
                {
                    cmd.TypeId = 0;
                }
                return cmd.TypeId;
            }
            else if (command is GetSolderSmokeExhaustionConnected)
            {
                var cmd = command as GetSolderSmokeExhaustionConnected;
                // Any non-zero first byte counts as connected; a missing payload reads as not
                // connected.
                if (Data != null && Data.Length >= 1)
                {
                    cmd.Connected = Data[0] > 0;
                }
                else
                {
                    cmd.Connected = false;
                }
                return cmd.Connected;
            }
            else if (command is GetPositionSwitchState)
            {
                var cmd = command as GetPositionSwitchState;
                // Position switch, solder and temperature states each decode one byte into eight
                // flags exactly like GetPushButton, and fail the same way on any other length.
                if (Data != null && Data.Length == 1)
                {
                    for (var i = 0; i < 8; i++)
                    {
                        var bit = (byte)(1 << i);
                        var state = (Data[0] & bit) > 0;

                        if (cmd.States.Count <= i)
                        {
                            cmd.States.Add(state);
                        }
                        else
                        {
                            cmd.States[i] = state;
                        }
                    }
                    return cmd.States;
                }

                _logger.Error("Wrong data!");
                OnErrorOccurred(ProtocolErrorType.CouldNotParseResultValue);
            }
            else if (command is GetSolderState)
            {
                var cmd = command as GetSolderState;
                if (Data != null && Data.Length == 1)
                {
                    for (var i = 0; i < 8; i++)
                    {
                        var bit = (byte)(1 << i);
                        var state = (Data[0] & bit) > 0;

                        if (cmd.States.Count <= i)
                        {
                            cmd.States.Add(state);
                        }
                        else
                        {
                            cmd.States[i] = state;
                        }
                    }
                    return cmd.States;
                }

                _logger.Error("Wrong data!");
                OnErrorOccurred(ProtocolErrorType.CouldNotParseResultValue);
            }
            else if (command is GetTemperatureState)
            {
                var cmd = command as GetTemperatureState;
                if (Data != null && Data.Length == 1)
                {
                    for (var i = 0; i < 8; i++)
                    {
                        var bit = (byte)(1 << i);
                        var state = (Data[0] & bit) > 0;

                        if (cmd.States.Count <= i)
                        {
                            cmd.States.Add(state);
                        }
                        else
                        {
                            cmd.States[i] = state;
                        }
                    }
                    return cmd.States;
                }

                _logger.Error("Wrong data!");
                OnErrorOccurred(ProtocolErrorType.CouldNotParseResultValue);
            }

            // Reached for commands not handled above, and also after a rejected payload in the
            // list-returning branches.
            return base.GetResult(command);
        }

        /// <summary>
        /// Encodes the payload for a set command into the command's protocol. Returns true on
        /// success, or false when a required object is missing or the protocol has the wrong type.
        /// For most commands the payload comes from the command's own properties. Values is
        /// consulted only for the info-state switches, where values[0] must be a bool. Values must
        /// not be null, as its Count is read without a check.
        /// </summary>
        public override bool SetParameters(IPridanexCommand command, List<object> values)
        {
            // The payload is written to the command's own protocol instance rather than to this
            // one. A command whose protocol is not an PridanexSystemBoardProtocol fails with a
            // command error.
            var protocol = command.Protocol as PridanexSystemBoardProtocol;
            // The error is raised on this instance, not on the command's protocol.
            if (protocol == null)
            {
                OnErrorOccurred(ProtocolErrorType.WrongProtocol);
                return false;
            }

            // An empty list ends here with success and writes nothing. This includes commands
            // whose payload comes from properties rather than from values, so their payload stays
            // unset.
            if (values.Count == 0)
            {
                _logger.Debug("No values to set.");
                return true;
            }

            // Info-state switches in this group send four bytes whose last byte is 0xFF for true
            // and 0x00 for false. A non-bool first value skips both groups and reaches the chain
            // below, which ends in base.SetParameters for these types.
            if (values[0] is bool)
            {
                if (command is SetPositionSwitchInfoState || command is SetTemperatureInfoState ||
                    command is SetPushButtonInfoState || command is SetSolderInfoState)
                {
                    protocol.Data = new byte[] { 2, 4, 0x00, (bool)values[0] ? (byte)0xFF : (byte)0x00/*0xFF = All, 0x00 = None*/ };
                    return true;
                }
            }

            // The second group uses a different leading byte and 0x04 rather than 0xFF for true.
            // The scope-value commands use this payload even though Create builds them with the
            // ReadRegister function code.
            if (values[0] is bool)
            {
                if (command is SetOnBoardThermoElementInfoState || command is SetScopeValuesInfoState ||
                    command is SetScopeValuesInfoStateTwo || command is SetScopeValuesInfoStateThree ||
                    command is SetPyroSensorTemperaturInfoState || command is SetTemperaturHeaterHeadInfoState ||
                    command is SetTemperaturBottomHeaterInfoState || command is SetHeaterPowerInputInfoState ||
                    command is SetAnalogSensorInfoState)
                {
                    protocol.Data = new byte[] { 1, 4, 0x00, (bool)values[0] ? (byte)0x04 : (byte)0x00/*0x04 = All, 0x00 = None*/ };
                    return true;
                }
            }

            if (command is SetLaserPower)
            {
                var cmd = command as SetLaserPower;
                // Only the first byte of BitConverter's encoding of PowerOn is sent, after a 0x00
                // selector byte; on a little-endian host that is the lowest-order byte.
                var bytes = BitConverter.GetBytes(cmd.PowerOn);
                protocol.Data = new byte[] { 0x00, bytes[0] };
            }
            else if (command is SetCoolerPower)
            {
                var cmd = command as SetCoolerPower;
                var bytes = BitConverter.GetBytes(cmd.PowerOn);
                protocol.Data = new byte[] { 0x00, bytes[0] };
            }
            else if (command is SetForceSensorLevel)
            {
                var cmd = command as SetForceSensorLevel;
                // Level is narrowed to ushort and sent as two bytes in host byte order, the
                // counterpart of GetForceSensorLevel's two-byte read.
                protocol.Data = BitConverter.GetBytes((ushort)cmd.Level);
            }
            else if (command is SetHeaterConfig)
            {
                // A missing HeaterConfig returns false without raising OnErrorOccurred, unlike the
                // wrong-protocol case.
                var heaterConfig = (command as SetHeaterConfig).HeaterConfig;

                if (heaterConfig == null)
                {
                    _logger.Error("Property HeaterConfig is null!");
                    return false;
                }

                var data = new List<byte>();

                // Enable flags are packed one per bit, from bit 0 upward. Each flag adds a
                // distinct power of two, so the sum equals a bitwise OR and stays within 0x7F. For
                // example, BotHeater1Enable and HotAirEnable give 0x01 + 0x20 = 0x21.
                byte heaterBin = 0x00;
                heaterBin += heaterConfig.BotHeater1Enable ? (byte)0x01 : (byte)0x00;
                heaterBin += heaterConfig.BotHeater2Enable ? (byte)0x02 : (byte)0x00;
                heaterBin += heaterConfig.BotHeater3Enable ? (byte)0x04 : (byte)0x00;
                heaterBin += heaterConfig.TopHeater1Enable ? (byte)0x08 : (byte)0x00;
                heaterBin += heaterConfig.TopHeater2Enable ? (byte)0x10 : (byte)0x00;
                heaterBin += heaterConfig.HotAirEnable ? (byte)0x20 : (byte)0x00;
                heaterBin += heaterConfig.PipetteEnable ? (byte)0x40 : (byte)0x00;

                // Fixed flags for the three bottom heaters occupy bits 0 to 2 of a second byte, so
                // it ranges from 0x00 to 0x07.
                byte heaterBin2 = 0x00;
                heaterBin2 += heaterConfig.BotHeater1Fixed ? (byte)0x01 : (byte)0x00;
                heaterBin2 += heaterConfig.BotHeater2Fixed ? (byte)0x02 : (byte)0x00;
                heaterBin2 += heaterConfig.BotHeater3Fixed ? (byte)0x04 : (byte)0x00;

                // The nine payload bytes go out in this order, with each numeric setting narrowed
                // to one byte by its cast.
                data.Add((byte)heaterConfig.FanSpeed);
                data.Add((byte)heaterConfig.IR2FanBalance);
                data.Add((byte)heaterConfig.Balance);
                data.Add(heaterBin);
                data.Add((byte)heaterConfig.BoostBotHeater1);
                data.Add((byte)heaterConfig.BoostBotHeater2);
                data.Add((byte)heaterConfig.BoostBotHeater3);
                data.Add(heaterBin2);
                data.Add((byte)heaterConfig.ContactOffset);
                // DataLength is set to the real payload count, nine, replacing the length of 8
                // that Create passed for this command.
                protocol.DataLength = (byte)data.Count;
                protocol.Data = data.ToArray();
            }
            else if (command is SetHeatingHeadFanPower)
            {
                var cmd = command as SetHeatingHeadFanPower;
                var bytes = BitConverter.GetBytes(cmd.Power);
                // 0x04 leads, followed by the first two bytes of the BitConverter encoding of
                // Power, matching the three units requested for register 0x0300.
                protocol.Data = new byte[] { 0x04, bytes[0], bytes[1] };
            }
            else if (command is SetHeaterValues)
            {
                var cmd = command as SetHeaterValues;
                // One byte per power value, in Hk1 to Hk5 order, giving five bytes to match the
                // length Create uses for SetHeaterValues.
                var data = new byte[]
                           {
                               cmd.PowerHk1,
                               cmd.PowerHk2,
                               cmd.PowerHk3,
                               cmd.PowerHk4,
                               cmd.PowerHk5
                           };
                protocol.Data = data;
            }
            else if (command is SetHoldingMagnetPower)
            {
                var cmd = command as SetHoldingMagnetPower;
                var bytes = BitConverter.GetBytes(cmd.PowerOn);
                // 0x07 is the leading byte that separates this command from the others sharing
                // register 0x0400.
                protocol.Data = new byte[] { 0x07, bytes[0] };
            }
            else if (command is SetLampBrightness)
            {
                var cmd = command as SetLampBrightness;
                var bytes = BitConverter.GetBytes(cmd.Brightness);
                // Lamp number first, then the first two bytes of the brightness encoding.
                protocol.Data = new byte[] { cmd.Number, bytes[0], bytes[1] };
            }
            else if (command is SetMotorEnable)
            {
                var cmd = command as SetMotorEnable;
                var bytes = BitConverter.GetBytes(cmd.Enabled);
                // Motor number first, then the first byte of the Enabled encoding.
                protocol.Data = new byte[] { cmd.Number, bytes[0] };
            }
            else if (command is SetProfileData)
            {
                var cmd = command as SetProfileData;
                var profile = cmd.Profile;
                var useForDesolder = cmd.UseForDesolder;

                if (profile == null)
                {
                    _logger.Error("Property Profile is null!");
                    return false;
                }

                // Setpoints in degrees are converted to raw counts with 4370.4 + T * 16, truncated
                // toward zero by the ushort cast. For example, 200 °C gives 4370.4 + 3200 =
                // 7570.4, which is sent as 7570. Inputs from -273.15 °C (raw 0) up to about 3822
                // °C fit in the 16-bit range.
                var tempInit = (ushort)(4370.4 + profile.TempInit * 16);
                var temp1 = (ushort)(4370.4 + profile.Temp1 * 16);
                var temp2 = (ushort)(4370.4 + profile.Temp2 * 16);
                // UseForDesolder swaps the third temperature and the fourth time for their
                // desolder counterparts; every other field is the same in both cases.
                var temp3 = (ushort)(4370.4 + (useForDesolder ? profile.Temp3Desolder : profile.Temp3) * 16);
                var tempP = (ushort)(4370.4 + profile.TempPipette * 16);

                var data = new List<byte>();
                // Layout: four temperatures, four times and the pipette temperature, each a 16-bit
                // value in host byte order (18 bytes in all), then the sensor byte, for 19 bytes
                // total. Times are narrowed to ushort.
                data.AddRange(BitConverter.GetBytes(tempInit));
                data.AddRange(BitConverter.GetBytes(temp1));
                data.AddRange(BitConverter.GetBytes(temp2));
                data.AddRange(BitConverter.GetBytes(temp3));
                data.AddRange(BitConverter.GetBytes((ushort)profile.Time1));
                data.AddRange(BitConverter.GetBytes((ushort)profile.Time2));
                data.AddRange(BitConverter.GetBytes((ushort)profile.Time3));
                data.AddRange(BitConverter.GetBytes((ushort)(useForDesolder ? profile.Time4Desolder : profile.Time4)));
                data.AddRange(BitConverter.GetBytes(tempP));
                data.Add((byte)profile.Sensor);

                protocol.Data = data.ToArray();
            }
            else if (command is SetPumpPower)
            {
                var cmd = command as SetPumpPower;
                var bytes = BitConverter.GetBytes(cmd.PowerOn);
                // 0x06 here and 0x05 in the next branch are the leading bytes for the pump and the
                // two-way valve on the shared register 0x0400.
                protocol.Data = new byte[] { 0x06, bytes[0] };
            }
            else if (command is SetTwoWayValvePower)
            {
                var cmd = command as SetTwoWayValvePower;
                var bytes = BitConverter.GetBytes(cmd.PowerOn);
                protocol.Data = new byte[] { 0x05, bytes[0] };
            }
            else if (command is StartSolder)
            {
                protocol.Data = new byte[] { 0x01 };
            }
            else if (command is StopSolder)
            {
                protocol.Data = new byte[] { 0x01 };
            }
            else
            {
                // Commands with no branch here, including info-state switches given a non-bool
                // value, are encoded by the base protocol, whose result is returned unchanged.
                return base.SetParameters(command, values);
            }

            // Every branch above that writes a payload ends here with success.
            return true;
        }

        /// <summary>
        /// Builds a new PridanexSystemBoardProtocol from the listed header and payload properties,
        /// so the clone keeps this class's overrides of Create, GetResult and SetParameters.
        /// </summary>
        public override IProtocol Clone()
        {
            return new PridanexSystemBoardProtocol { Version = Version, ReceiveBytes = ReceiveBytes, SourceAddress = SourceAddress, DestinationAddress = DestinationAddress, DeviceId = DeviceId, FunctionCode = FunctionCode, PridanexRegisterAddress = PridanexRegisterAddress, DataLength = DataLength, Data = Data, TicketNumber = TicketNumber, UseTicketNumber = UseTicketNumber };
        }

        #endregion

        #region Private Helper

        /// <summary>
        /// FillProtocol without payload; the data is set later by SetParameters.
        /// </summary>
        private static IProtocol FillProtocol(IProtocol protocol, PridanexProtocolFunctionCodeType functionCode, int registerAdress, byte dataLength)
        {
            return FillProtocol(protocol, functionCode, registerAdress, dataLength, null);
        }

        private static IProtocol FillProtocol(IProtocol protocol, byte destination, PridanexProtocolFunctionCodeType functionCode, int registerAdress, byte dataLength)
        {
            // Same as the overload above with a destination byte added; Create uses it for the
            // commands addressed to 0x11, 0x22, 0x23 or 0x30 and the other overload for the rest.
            return FillProtocol(protocol, destination, functionCode, registerAdress, dataLength, null);
        }

        #endregion
    }
}
