using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Pridanex.HRSoft.Framework.Common.Utils;
using log4net;

namespace Pridanex.HRSoft.Framework.Common.HRSoftControl
{
	/// <summary>
	/// Used to load a firmware update which is prepared by a tool at factory.
	/// </summary>
	public class PridanexReworkFirmwareUpdate
	{
		/// <summary>
		/// The logger for this class.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// This struct represents a API Flash Block, used in newer update files.
		/// </summary>
		public struct FlashBlockApi
		{
			/// <summary>
			/// Kind of update file (set to <see cref="PridanexReworkFirmwareUpdate.SdType.SdTypeFlashBlockApi"/> or is invalid).
			/// </summary>
			public SdType Type;

			/// <summary>
			/// Size of this block.
			/// </summary>
			public byte Size;

			/// <summary>
			/// API Number (see BoardType) of this update.
			/// </summary>
			public UInt16 Api;

			/// <summary>
			/// Firmware version which is included in this update.
			/// </summary>
			public UInt32 FirmwareVersion;

			/// <summary>
			/// Number of software versions following in this block.
			/// </summary>
			public byte NumberOfSoftwareVersions;

			/// <summary>
			/// Software versions which are compatible with <see cref="FirmwareVersion"/>.
			/// </summary>
			public UInt32[] SoftwareVersions;

			/// <summary>
			/// Number of hardware versions following in this block.
			/// </summary>
			public byte NumberOfHardwareVersions;

			/// <summary>
			/// Hardware version which are compatible with <see cref="FirmwareVersion"/>.
			/// </summary>
			public string[] HardwareVersions;

			/// <summary>
			/// CRC of this flash block info.
			/// </summary>
			public UInt16 Crc;
		}

		/// <summary>
		/// This struct represents the current ident of an update file.
		/// </summary>
		public struct IdentV3
		{
			/// <summary>
			/// Kind of update file (should set to SD_TYPE_IDENT).
			/// </summary>
			public byte Type;

			/// <summary>
			/// Length of update file.
			/// </summary>
			public byte Length;

			/// <summary>
			/// Version number of update file.
			/// </summary>
			public byte Version;

			/// <summary>
			/// Target for this update.
			/// </summary>
			public byte MID;

			/// <summary>
			/// Card ID of card which are allowed to read this update.
			/// </summary>
			public UInt32 CardId;

			/// <summary>
			/// Password used for access.
			/// </summary>
			public byte[] Password;

			/// <summary>
			/// Sector/Block configured for factory.
			/// </summary>
			public byte[] Address;

			/// <summary>
			/// Indicates that more sectors following for update.
			/// </summary>
			public byte MoreSector;

			/// <summary>
			/// Version number of update software to check.
			/// </summary>
			public UInt32 SoftwareVersion;

			/// <summary>
			/// Hardware version to check.
			/// </summary>
			public UInt16 HardwareVersion;

			/// <summary>
			/// If any offset inside a flash block for firmware.
			/// </summary>
			public UInt16 OffsetFirmware;

			/// <summary>
			/// CRC of ident.
			/// </summary>
			public UInt16 Crc;
		}

		/// <summary>
		/// This enum declares all possible type of update (and flash) sectors in a file.
		/// </summary>
		public enum SdType : byte
		{
			/// <summary>
			/// Invalid file.
			/// </summary>
			SdTypeEmpty = 0x00,

			/// <summary>
			/// Update ident section.
			/// </summary>
			SdTypeIdent = 96,

			/// <summary>
			/// System parameters section.
			/// </summary>
			SdTypeSysPar = 97,

			/// <summary>
			/// Tool parameters section.
			/// </summary>
			SdTypeToolPar = 98,

			/// <summary>
			/// Configuration parameters section.
			/// </summary>
			SdTypeCalPar = 99,

			/// <summary>
			/// Selfcheck section.
			/// </summary>
			SdTypeSelfTest = 100,

			/// <summary>
			/// Flash block section.
			/// </summary>
			SdTypeFlashBlock = 101,

			/// <summary>
			/// API Flash Block.
			/// </summary>
			SdTypeFlashBlockApi = 120
		}

		/// <summary>
		/// Gets the list of hardware versions from the loaded update, which should check.
		/// </summary>
		/// <value>
		/// The compatible hardware.
		/// </value>
		public List<string> CompatibleHardware { get; private set; }

		/// <summary>
		/// Gets the path and name of the update file which are uses for this object.
		/// </summary>
		/// <value>
		/// The name of the file.
		/// </value>
		public string FilePath { get; private set; }

		/// <summary>
		/// Gets the firmware which is included in the loaded update.
		/// </summary>
		/// <value>
		/// The firmware version.
		/// </value>
		public Version FirmwareVersion { get; private set; }

		/// <summary>
		/// Indicates if this object is successfully initialized with an update file.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is update initialized; otherwise, <c>false</c>.
		/// </value>
		public bool IsUpdateInitialized { get; private set; }

		/// <summary>
		/// Gets the target PRIDANEX device, which is defined in the loaded update.
		/// </summary>
		/// <value>
		/// The target board.
		/// </value>
		public BoardType TargetBoard { get; private set; }

		/// <summary>
		/// Gets the whole binary data of the loaded update.
		/// </summary>
		/// <value>
		/// The update data.
		/// </value>
		public byte[] UpdateData { get; private set; }

		/// <summary>
		/// The ident
		/// </summary>
		private IdentV3 _ident;

		/// <summary>
		/// The flash block API
		/// </summary>
		private FlashBlockApi _flashBlockApi;

		/// <summary>
		/// The offset of the firmware inside the update.
		/// </summary>
		private int _firmwareOffset = 512;

		/// <summary>
		/// Load a firmware update which is prepared by a special tool at factory.
		/// </summary>
		/// <param name="filePath">The whole path and filename.</param>
		/// <param name="cancellationToken">A cancellation token.</param>
		/// <returns>
		/// True if update is successfully loaded; false if operation was canceled or file is invalid.
		/// </returns>
		public async Task<bool> LoadUpdate(string filePath, CancellationToken cancellationToken = default)
		{
			if (string.IsNullOrWhiteSpace(filePath))
			{
				throw new ArgumentNullException(nameof(filePath));
			}

			FilePath = filePath;
			await LoadFileAsync(cancellationToken).ConfigureAwait(false);

			if (cancellationToken.IsCancellationRequested)
			{
				return IsUpdateInitialized = false;
			}

			if ((UpdateData == null) || (UpdateData.Length == 0))
			{
				return false;
			}

			try
			{
				await DecodeSectorAsync(UpdateData).ConfigureAwait(false);

				if (cancellationToken.IsCancellationRequested)
				{
					return IsUpdateInitialized = false;
				}
			}
			catch (InvalidDataException ex)
			{
				if (Logger.IsWarnEnabled)
				{
					Logger.Warn("InvalidDataException occurs in LoadUpdate method of PridanexReworkFirmwareUpdate.", ex);
				}

				return IsUpdateInitialized = false;
			}

			if (!ReadIdent(UpdateData))
			{
				return IsUpdateInitialized = false;
			}

			return IsUpdateInitialized = true;
		}

		#region Helper methods

		/// <summary>
		/// Decodes the sector asynchronous.
		/// </summary>
		/// <param name="buffer">The decoded buffer.</param>
		/// <returns>A task.</returns>
		private static async Task DecodeSectorAsync(byte[] buffer)
		{
			if (buffer.Length < 512)
			{
				throw new InvalidDataException("Update data is shorter than one sector.");
			}

			await Task.Run(
					() =>
					{
						try
						{
							const UInt16 keyLength = (2 * 256) - 1;
							UInt16 j = 193;
							UInt16 i = keyLength / 2;
							UInt16 flashData;

							do
							{
								UInt16 h = Convert.ToUInt16(j + 401);
								h &= 511;

								UInt16 l = Convert.ToUInt16(j + 111);
								l &= 511;

								flashData = Convert.ToUInt16(buffer[j] ^ buffer[h] ^ buffer[l]);
								buffer[j] = Convert.ToByte(flashData);

								j = Convert.ToUInt16(h + 401);
								j &= 511;
							}
							while (i-- > 0);

							i = keyLength / 2;

							do
							{
								buffer[i + (keyLength / 2)] = buffer[i];
								i--;
							}
							while (i-- > 0);

							j = 193;
							i = 0;

							do
							{
								if ((j & 256) == 256)
								{
									flashData = buffer[j];
								}
								else
								{
									flashData = buffer[j + (keyLength / 2)];
								}

								buffer[i] = Convert.ToByte(flashData);
								j += (2 * 145) & 511;
								j &= 511;
								i++;
							}
							while (i < ((keyLength + 1) / 2));
						}
						catch (OverflowException ex)
						{
							throw new InvalidDataException(ex.Message, ex);
						}
					})
				.ConfigureAwait(false);
		}

		/// <summary>
		/// Creates the flash block API from the decoded buffer.
		/// </summary>
		/// <param name="decodedBuffer">The decoded buffer.</param>
		/// <returns>The flash block API.</returns>
		private FlashBlockApi CreateFlashBlockApi(byte[] decodedBuffer)
		{
			FlashBlockApi flashBlockApiStruct;
			int index;
			string versionNumber;
			int i;

			try
			{
				//// Read first struct - Flash block App
				index = _ident.Length;

				FlashBlockApi flashBlockApi = default(FlashBlockApi);
				flashBlockApi.Type = (SdType)Enum.Parse(typeof(SdType), Convert.ToString(decodedBuffer[index]));
				flashBlockApi.Size = decodedBuffer[index + 1];
				flashBlockApi.Api = BitConverter.ToUInt16(decodedBuffer, index + 2);
				flashBlockApi.FirmwareVersion = BitConverter.ToUInt32(decodedBuffer, index + 4);
				flashBlockApi.NumberOfSoftwareVersions = decodedBuffer[index + 8];
				flashBlockApiStruct = flashBlockApi;

				//// Read default Version-Nr.
				versionNumber = Convert.ToString(Convert.ToChar(decodedBuffer[index + 7]) + "." +
												 Convert.ToChar(decodedBuffer[index + 6]) + "." +
												 Convert.ToChar(decodedBuffer[index + 5]) + "." +
												 Convert.ToChar(decodedBuffer[index + 4]));
				FirmwareVersion = Version.Parse(versionNumber);
				TargetBoard = (BoardType)flashBlockApiStruct.Api;

				// get sw-versions from ident
				flashBlockApiStruct.SoftwareVersions = new UInt32[flashBlockApiStruct.NumberOfSoftwareVersions];
				index += 9;

				for (i = 0; i < flashBlockApiStruct.NumberOfSoftwareVersions; i++)
				{
					flashBlockApiStruct.SoftwareVersions[i] = BitConverter.ToUInt32(decodedBuffer, index + (i * 4));
				}

				index += i * 4;
				flashBlockApiStruct.NumberOfHardwareVersions = decodedBuffer[index];
				if (flashBlockApiStruct.Type != SdType.SdTypeFlashBlockApi)
				{
					return flashBlockApiStruct;
				}
				else
				{
					TargetBoard = (BoardType)flashBlockApiStruct.Api;

					//// get hw-versions from ident
					flashBlockApiStruct.HardwareVersions = new string[flashBlockApiStruct.NumberOfHardwareVersions];

					for (int j = 0; j < flashBlockApiStruct.NumberOfHardwareVersions; j++)
					{
						int stringIndex = index + 1;
						string hardwareVersion = string.Empty;

						byte hardwareVersionFromUpdateFile = 0;
						do
						{
							hardwareVersionFromUpdateFile = decodedBuffer[stringIndex];
							if (hardwareVersionFromUpdateFile == 0)
							{
								break;
							}

							stringIndex++;
							hardwareVersion += Convert.ToChar(hardwareVersionFromUpdateFile);
						}
						while (hardwareVersionFromUpdateFile != 0);

						index = stringIndex;
						flashBlockApiStruct.HardwareVersions[j] = hardwareVersion;
					}

					CompatibleHardware = new List<string>(flashBlockApiStruct.HardwareVersions);
					return flashBlockApiStruct;
				}
			}
			catch(Exception ex) when (ex is ArgumentException || ex is OverflowException || ex is IndexOutOfRangeException || ex is FormatException)
			{
				throw new InvalidDataException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Creates an IdentV3 instance from decodedBuffer.
		/// </summary>
		/// <param name="decodedBuffer">The decoded buffer.</param>
		private IdentV3 CreateIdentV3(byte[] decodedBuffer)
		{
			IdentV3 updateHeader, updateIdent;

			try
			{
				updateIdent = default(IdentV3);
				updateIdent.Type = decodedBuffer[0];
				updateIdent.Length = decodedBuffer[1];
				updateIdent.Version = decodedBuffer[2];
				updateIdent.MID = decodedBuffer[3];
				updateIdent.CardId = BitConverter.ToUInt32(decodedBuffer, 4);
				updateIdent.Password = new byte[16];
				updateHeader = updateIdent;

				Buffer.BlockCopy(decodedBuffer, 8, updateHeader.Password, 0, 16);
				updateHeader.Address = new byte[16];
				Buffer.BlockCopy(decodedBuffer, 24, updateHeader.Address, 0, 16);
				updateHeader.MoreSector = decodedBuffer[40];
				updateHeader.SoftwareVersion = BitConverter.ToUInt32(decodedBuffer, 41);
				updateHeader.HardwareVersion = BitConverter.ToUInt16(decodedBuffer, 45);
				updateHeader.OffsetFirmware = BitConverter.ToUInt16(decodedBuffer, 47);
				updateHeader.Crc = BitConverter.ToUInt16(decodedBuffer, 49);

				updateIdent = updateHeader;
				return updateIdent;
			}
			catch (Exception ex) when (ex is ArgumentException || ex is IndexOutOfRangeException)
			{
				throw new InvalidDataException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Loads the file asynchronous.
		/// </summary>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <returns>A task</returns>
		private async Task LoadFileAsync(CancellationToken cancellationToken)
		{
			if (!File.Exists(FilePath))
			{
				throw new FileNotFoundException("UpdateFile not found", FilePath);
			}

			using (FileStream fStream = new FileStream(FilePath, FileMode.Open, FileAccess.Read))
			{
				fStream.Position = 0;

				byte[] buffer = new byte[fStream.Length];
				await fStream.ReadAsync(buffer, 0, (int)fStream.Length, cancellationToken).ConfigureAwait(false);

				UpdateData = buffer;
			}
		}

		/// <summary>
		/// Reads the ident.
		/// </summary>
		/// <param name="decodedBuffer">The decoded buffer.</param>
		/// <returns>True if cards ident was read.</returns>
		private bool ReadIdent(byte[] decodedBuffer)
		{
			try
			{
				_ident = this.CreateIdentV3(decodedBuffer);
			}
			catch (InvalidDataException ex)
			{
				if (Logger.IsWarnEnabled)
				{
					Logger.Warn("InvalidDataException occurs in ReadIdent method of PridanexReworkFirmwareUpdate.", ex);
				}

				return false;
			}

			// Check received CRC
			UInt16 newCrc = (UInt16)Crc16.CreateCrc16(decodedBuffer, _ident.Length - 2);
			if (newCrc != _ident.Crc)
			{
				return false;
			}

			if (_ident.MoreSector > 0)
			{
				// if struct is to large increment offset
				_firmwareOffset += 512;
			}

			// continue read ident informations
			return this.ReadVersion(decodedBuffer);
		}

		/// <summary>
		/// Reads the version.
		/// </summary>
		/// <param name="decodedBuffer">The decoded buffer.</param>
		/// <returns>True if the version information was read.</returns>
		private bool ReadVersion(byte[] decodedBuffer)
		{
			try
			{
				CreateFlashBlockApi(decodedBuffer);
			}
			catch (InvalidDataException ex)
			{
				if (Logger.IsWarnEnabled)
				{
					Logger.Warn("InvalidDataException occurs in ReadIdent method of PridanexReworkFirmwareUpdate.", ex);
				}

				return false;
			}

			return true;
		}

		#endregion
	}
}
