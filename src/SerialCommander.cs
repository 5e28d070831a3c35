/*
 * Drives a device over a serial port. Command packets are written from MessageBuffer, and replies
 * are read into ResponseBuffer and EventBuffer. Abstract members supply the device-specific
 * commands. OpenComPort sets the port to 9600 8N1, sends control parameters taken from
 * SelectedProtocol and I2cSlaveAddress, and clears the cached device info. FindTheHid classifies
 * the reported part number as AppCode or BootCode. The reset methods send a command, then poll
 * FindTheHid up to 20 times at 250 ms intervals until AppType changes. All methods share the port,
 * the buffers and ErrorCode, so each exchange overwrites what the previous one left.
 */
using System;
using System.IO.Ports;
using System.Reflection;
using System.Windows.Forms;
using GenericHid;

namespace GenericHid
{
	internal abstract class SerialCommander
	{
		/// <summary>
		/// ERR_TIMEOUT is set locally when WaitForBytes expires; other nonzero ErrorCode values are
		/// copied from byte 2 of a reply that has no payload.
		/// </summary>
		public const byte ERR_OK = 0x0;
		public const byte ERR_INVALID_COMMAND = 0x1;
		public const byte ERR_WRONG_LENGTH = 0x2;
		public const byte ERR_TIMEOUT = 0x3;
		public const int MAX_PACKET_LENGTH = 256;
		public const int MAX_RESPONSE_TIME = 2000;
		public const int BLOCK_SIZE_UNIT = 8;

		public System.IO.Ports.SerialPort comport = new System.IO.Ports.SerialPort();

		public bool myDeviceDetected;

		/// <summary>
		/// Byte 0 holds the command code and byte 1 the total packet length; AdapterExecute sends
		/// MessageBuffer[1] bytes, not MessageLength.
		/// </summary>
		public byte[] MessageBuffer;
		public int MessageLength;

		public byte[] ResponseBuffer;
		public int ResponseLength;

		/// <summary>
		/// Holds the payload of an interrupt report after its 3-byte header; it is filled by
		/// AdapterExecute or GetEventReport.
		/// </summary>
		public byte[] EventBuffer;
		public int EventLength;

		public byte ErrorCode;

		public ushort PartNumber;
		public int Version;
		public byte Revision;

		public byte AppType;
		public CommunicationProtocol SelectedProtocol;
		public byte I2cSlaveAddress;
		public CommunicationProtocol Protocol;

		public Sk52AppCodeInfo Sk52AppCodeInfo = new Sk52AppCodeInfo();
		public Sk52BootCodeInfo Sk52BootCodeInfo = new Sk52BootCodeInfo();
		public Sk52Response Sk52Response = new Sk52Response();


		/// <summary>
		/// The three buffers are allocated once; later calls clear and reuse them.
		/// </summary>
		public SerialCommander()
		{
			this.MessageBuffer = new byte[MAX_PACKET_LENGTH];
			this.ResponseBuffer = new byte[MAX_PACKET_LENGTH];
			this.EventBuffer = new byte[MAX_PACKET_LENGTH];
		}

		/// <summary>
		/// Open the assigned Com port, or close it if it is already open
		/// </summary>
		public void OpenComPort(string portName)
		{
			// Works as a toggle: an open port is only closed, and if Close throws, the port is
			// disposed instead.
			if (this.comport.IsOpen)
			{
				try
				{
					this.comport.Close();
				}
				catch
				{
					this.comport.Dispose();
				}
			}
			else
			{
				this.comport.BaudRate = 9600;
				this.comport.DataBits = 8;
				this.comport.StopBits = StopBits.One;
				this.comport.Parity = Parity.None;
				this.comport.PortName = portName;
				this.comport.Open();

				// The protocol goes to control parameter 255 before the slave address goes to
				// parameter 0; other protocols send only the address.
				if (this.SelectedProtocol == CommunicationProtocol.HID_OVER_I2C_KEYBOARD)
					this.AdapterCmdSetControlParameter(255, 1);
				else if (this.SelectedProtocol == CommunicationProtocol.SMBUS_KEYBOARD)
					this.AdapterCmdSetControlParameter(255, 0);

				this.AdapterCmdSetControlParameter(0, this.I2cSlaveAddress);
				this.ClearToUnknownDevice();
			}
		}

		/// <summary>
		/// Close the anssigned Com port.
		/// </summary>
		public void CloseComPort()
		{
			try
			{
				this.comport.Close();
			}
			catch
			{
				this.comport.Dispose();
			}
		}

		/// <summary>
		/// Memory clear of the device info. This function should be called before FindTheHid
		/// </summary>
		public void ClearToUnknownDevice()
		{
			this.myDeviceDetected = false;
			this.ErrorCode = 0x0;
			this.PartNumber = 0;
			this.Version = 0;
			this.Revision = 0;
			this.AppType = 0;
			// Protocol is reset to the user's selection, so a new FindTheHid starts from a blank
			// state.
			this.Protocol = this.SelectedProtocol;

			this.Sk52AppCodeInfo.Clear();
			this.Sk52BootCodeInfo.Clear();
		}

		/// <summary>
		/// Reset the device from AppCode to BootCode mode
		/// </summary>
		/// <returns>A bool value indicating if the device is in BootCode mode</returns>
		public bool ResetToBootCode()
		{
			bool success = true;
			// Returns true without doing anything when AppType is not AppCode.
			if (this.AppType == (byte)SkAppType.AppCode)
			{
				Common.DisplayResultNextLine("Reset the Device to BootCode Mode.");
				success = false;

				// Polls at most 20 times. CmdFwuInit is sent only while the device still answers,
				// and success requires FindTheHid to report BootCode.
				for (int i = 0; i < 20; i++)
				{
					if (this.myDeviceDetected)
					{
						this.CmdFwuInit();
					}

					System.Threading.Thread.Sleep(250);

					this.FindTheHid(true);
					if (this.myDeviceDetected && this.AppType == (byte)SkAppType.BootCode)
					{
						success = true;
						break;
					}
				}
			}

			return success;
		}

		/// <summary>
		/// Reset the device to AppCode mode
		/// </summary>
		/// <returns>A bool value indicating if the device is in AppCode mode</returns>
		public bool ResetToAppCode(bool IsSetChecksum = false)
		{
			bool success = true;
			if (this.AppType == (byte)SkAppType.BootCode)
			{
				// With IsSetChecksum, the signature is written directly. Otherwise the AppCode
				// checksum is computed first, and a FAIL verification aborts before CmdFwuDone.
				if (IsSetChecksum)
				{
					success = this.CmdFwuDone(IsSetChecksum);
					if (!success)
					{
						Common.DisplayResultNextLine("Setting signature word failed.");
						return false;
					}
				}
				else
				{
					success = this.CmdFwuGetAppCodeChecksum();
					if (!success)
					{
						Common.DisplayResultNextLine("Calculate AppCode Checksum Failed.");
						return false;
					}

					if (this.Sk52Response.VerificationStatus == (byte)SK52FlashVerificationStatus.FAIL)
					{
						Common.DisplayResultNextLine("Checksum verification failed.");
						return false;
					}

					success = this.CmdFwuDone(IsSetChecksum);
					if (!success)
					{
						Common.DisplayResultNextLine("Setting signature word failed.");
						return false;
					}
				}
			}

			// The reset phase runs whatever the AppType, and success is decided only by the loop
			// below.
			Common.DisplayResultNextLine("Reset the Device.");
			success = false;

			for (int i = 0; i < 20; i++)
			{
				Common.DisplayResultSameLine(".");
				if (this.myDeviceDetected)
				{
					// A failed CmdReset skips the search and retries after 250 ms; that retry
					// still counts toward the 20 attempts.
					success = this.CmdReset();
					if (!success)
					{
						System.Threading.Thread.Sleep(250);
						continue;
					}
				}

				System.Threading.Thread.Sleep(250);

				this.FindTheHid(true);
				if (this.myDeviceDetected && this.AppType == (byte)SkAppType.AppCode)
				{
					success = true;
					break;
				}
			}

			return success;
		}

		/// <summary>
		/// Find the device. And get the device's appType (AppCode or BootCode)
		/// </summary>
		/// <returns>A bool value indicating if the device is found</returns>
		public bool FindTheHid(bool IsInSearching = false)
		{
			bool success = false;
			try
			{
				// The flag is cleared first, so every failure path leaves the device undetected.
				this.myDeviceDetected = false;
				success = this.CmdGetDeviceInfo();

				if (success)
				{
					// P21024YE and both BootCode parts load flash info through GetFlashOpInfo, but
					// P21025YE does not. For BootCode parts, a failed GetFlashOpInfo undoes
					// detection.
					switch (this.PartNumber)
					{
						case (ushort)SK52PartNumber.P21024YE:
							Common.DisplayResultNextLine("Device AppCode is found. " + this.DeviceInfoToString());
							this.myDeviceDetected = true;

							success = this.GetFlashOpInfo();
							break;
						case (ushort)SK52PartNumber.P21025YE:
							Common.DisplayResultNextLine("Device AppCode is found. " + this.DeviceInfoToString());
							this.myDeviceDetected = true;
							break;
						case (ushort)SK52PartNumber.P21136Bootcode:
						case (ushort)SK52PartNumber.P21137Bootcode:
							Common.DisplayResultNextLine("Device BootCode is found. " + this.DeviceInfoToString());
							this.myDeviceDetected = true;
							success = this.GetFlashOpInfo();
							if (success)
							{
								// A FwPartNo equal to NoPartNoInBootCode means the BootCode
								// reports no AppCode loaded.
								if (this.Sk52AppCodeInfo.FwPartNo != (ushort)SK52PartNumber.NoPartNoInBootCode)
								{
									Common.DisplayResultNextLine("Device AppCode is found. " + this.DeviceAppCodeInfoToString());
								}
								else
								{
									Common.DisplayResultNextLine("Device AppCode is not found. Please load AppCode first.");
								}
							}
							else
							{
								this.myDeviceDetected = false;
							}
							break;
						default:
							// While polling, each miss prints dots on the same line instead of a
							// full message.
							if (IsInSearching)
								Common.DisplayResultSameLine("...");
							else
								Common.DisplayResultNextLine("Device is not found.");
							break;
					}
				}
				else
				{
					if (IsInSearching)
						Common.DisplayResultSameLine("...");
					else
						Common.DisplayResultNextLine("Device is not found.");
				}

				// Returns the detection flag, not success, so a P21024YE whose GetFlashOpInfo
				// fails still counts as found.
				return this.myDeviceDetected;
			}
			catch (System.Exception ex)
			{
				// Logs and rethrows, whereas AdapterExecute turns exceptions into a false result.
				Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
				throw;
			}
		}

		public string DeviceInfoToString()
		{
			// Version is stored in hundredths, so 123 prints as 1.23; the part number prints as
			// hex and the revision as decimal.
			string text = "PartNo = " + this.PartNumber.ToString("X") + ", Version = " + (this.Version / 100.0f).ToString("F") + ", Revision = " + this.Revision.ToString("D");

			if (this.AppType == (byte)SkAppType.BootCode)
			{
				text += ", AppType = BootCode";
			}
			else
			{
				text += ", AppType = AppCode";
			}

			return text;
		}

		public string DeviceAppCodeInfoToString()
		{
			string text = "PartNo = " + this.Sk52AppCodeInfo.FwPartNo.ToString("X") + ", Version = " + (this.Sk52AppCodeInfo.FwVersion / 100.0f).ToString("F") + ", Revision = " + this.Sk52AppCodeInfo.FwRevision.ToString("D");
			text += ", AppType = AppCode";

			return text;
		}

		public static int BcdToInt(ushort bcd)
		{
			// Each nibble becomes one decimal digit, e.g. 0x0123 gives 0*1000 + 1*100 + 2*10 + 3 =
			// 123.
			return ((bcd & 0xf000) >> 12) * 1000 + ((bcd & 0x0f00) >> 8) * 100 + ((bcd & 0x00f0) >> 4) * 10 + (bcd & 0x000f);
		}

		public bool AdapterCmdSetControlParameter( byte parameterIndex, byte parameterValue )
		{
			// Builds a four-byte packet (command, length 4, index, value) in a zeroed buffer so no
			// stale bytes remain.
			System.Array.Clear(this.MessageBuffer, 0, this.MessageBuffer.Length);
			this.MessageBuffer[0] = (byte)emSK6100CmdCode.CMD_SET_CONTROL_PARAMETER;
			this.MessageBuffer[1] = 4;
			this.MessageBuffer[2] = parameterIndex;
			this.MessageBuffer[3] = parameterValue;
			this.MessageLength = 4;

			var success = this.AdapterExecute(CommunicationType.ADAPTER_DIRECT, false);
			return success;
		}

		public bool AdapterExecute(CommunicationType cmdType, bool isWaitEvent)
		{
			try
			{
				this.ErrorCode = 0x0;
				// Discarding both port buffers keeps leftovers from an earlier exchange from being
				// read as this reply.
				this.comport.DiscardInBuffer();
				this.comport.DiscardOutBuffer();

				System.Array.Clear(this.ResponseBuffer, 0, this.ResponseBuffer.Length);
				System.Array.Clear(this.EventBuffer, 0, this.EventBuffer.Length);

				this.comport.Write(this.MessageBuffer, 0, this.MessageBuffer[1]);

				// Every reply starts with a 3-byte header: code, total length including the
				// header, and a byte that is treated as an error code only when there is no
				// payload.
				var success = this.WaitForBytes(3, 500);
				if (!success)
				{
					this.ErrorCode = ERR_TIMEOUT;
					return false; // fail;
				}

				var responseHead = new byte[3];
				this.comport.Read(responseHead, 0, 3);         

				this.ResponseLength = 0;

				// An interrupt report arriving in place of the reply skips reply handling and is
				// parsed as an event below.
				if (responseHead[0] != (byte)emSK6100CmdCode.CMD_I2C_INTERRUPT_REPORT)
				{
					if (responseHead[1] > 3)
					{
						// The payload length is the header length minus 3, e.g. a length byte of
						// 10 reads 7 bytes into ResponseBuffer.
						int size = responseHead[1] - 3;

						success = this.WaitForBytes(size, 500);
						if (!success)
						{
							this.ErrorCode = ERR_TIMEOUT;
							return false; // fail;
						}

						this.comport.Read(this.ResponseBuffer, 0, size);
						this.ResponseLength = size;
					}
					else // responseHead[1] <= 3
					{
						if (responseHead[2] != 0x0)
						{
							this.ErrorCode = responseHead[2];
							return false;
						}
					}
				}

				if (responseHead[0] != (byte)emSK6100CmdCode.CMD_I2C_INTERRUPT_REPORT)
				{
					// The event header is read into the same array, so the check below sees the
					// event's code rather than the reply's.
					if (isWaitEvent)
					{
						success = this.WaitForBytes(3, 500);
						if (!success)
						{
							this.ErrorCode = ERR_TIMEOUT;
							return false; // fail;
						}

						this.comport.Read(responseHead, 0, 3);
					}
				}

				this.EventLength = 0;
				if (responseHead[0] == (byte)emSK6100CmdCode.CMD_I2C_INTERRUPT_REPORT)
				{
					// A length of 3 or less gives a size of zero or less, which leaves EventLength
					// at 0.
					int size = responseHead[1] - 3;
					if (size > 0)
					{
						success = this.WaitForBytes(size, 500);
						if (!success)
						{
							this.ErrorCode = ERR_TIMEOUT;
							return false; // fail;
						}

						this.comport.Read(this.EventBuffer, 0, size);
						this.EventLength = size;
					}
				}
				return true;
			}
			catch (System.Exception excep)
			{
				Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), excep);
				return false;
			}
		}

		/// <summary>
		/// Reads an unsolicited header without sending anything. A header that is not an interrupt
		/// report is consumed and ignored, and the method still returns true.
		/// </summary>
		public bool GetEventReport()
		{
			try
			{
				this.ErrorCode = 0x0;

				var success = this.WaitForBytes(3, 500);
				if (!success)
				{
					this.ErrorCode = ERR_TIMEOUT;
					return false; // fail;
				}

				var responseHead = new byte[3];
				this.comport.Read(responseHead, 0, 3);

				this.EventLength = 0;
				if (responseHead[0] == (byte)emSK6100CmdCode.CMD_I2C_INTERRUPT_REPORT)
				{
					int size = responseHead[1] - 3;
					if (size > 0)
					{
						success = this.WaitForBytes(size, 500);
						if (!success)
						{
							this.ErrorCode = ERR_TIMEOUT;
							return false; // fail;
						}

						this.comport.Read(this.EventBuffer, 0, size);
						this.EventLength = size;
					}
				}

				return true;
			}
			catch (System.Exception excep)
			{
				Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), excep);
				return false;
			}
		}

		public bool WaitForBytes(int numberOfBytes, int timeoutInMs = 500)
		{
			// Checks BytesToRead every 10 ms until enough bytes arrive or the timeout passes. The
			// final check also counts bytes that land right at the deadline.
			System.DateTime startTime = System.DateTime.Now;
			while ((System.DateTime.Now - startTime).TotalMilliseconds < timeoutInMs)
			{
				if (this.comport.BytesToRead >= numberOfBytes)
					break;

				System.Threading.Thread.Sleep(10);
			}

			return (this.comport.BytesToRead >= numberOfBytes);
		}

		public bool IsMfrInMatrixData()
		{
			// True when the Mfr range lies inside the AppCode database block, with both ends
			// inclusive; e.g. Mfr 0x100–0x1FF fits a block 0x000–0x1FF.
			return (this.Sk52BootCodeInfo.MfrFlashStartAddr >= this.Sk52AppCodeInfo.DbFlashBlockStartAddr && !(this.Sk52BootCodeInfo.MfrFlashEndAddr > this.Sk52AppCodeInfo.DbFlashBlockEndAddr));
		}

		/// <summary>
		/// FindTheHid reads PartNumber, AppType and Sk52AppCodeInfo after CmdGetDeviceInfo and
		/// GetFlashOpInfo. ResetToAppCode reads Sk52Response.VerificationStatus after
		/// CmdFwuGetAppCodeChecksum.
		/// </summary>
		public abstract bool Read(long startAddr, long length, byte[] buffer, long index = 0);
		public abstract bool Write(long startAddr, long length, byte[] buffer, long index = 0);
		public abstract bool GetFlashOpInfo();
		public abstract bool CmdGetDeviceInfo();
		public abstract bool CmdReset();
		public abstract bool CmdFwuInit();
		public abstract bool CmdFwuDone(bool IsSetChecksum);
		public abstract bool CmdFwuGetAppCodeChecksum();
		public abstract bool Execute(CommunicationType cmdType, bool isWaitEvent);
	}
}
