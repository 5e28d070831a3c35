// Stand-in for the SK6100 USB-serial I2C/SMBus adapter with one SK52 keyboard chip on its I2C bus
// (devices we do not have). It opens a pseudo-terminal, prints the port path to type into
// Serial Updater > Settings, and answers there as the adapter, with the chip behind it speaking
// SMBus (part 0x5220 in app code, 0x5291 in boot code) or HID over I2C (0x5221 / 0x5290).
//
//   mono SerialAdapter.exe smbus|hid [slave address in hex, default 58]
//
// The chip keeps its flash while the program runs, starting from a factory image (an app image
// with its checksum, a default matrix block and manufacturer data). Mono's SerialPort needs
// stubs/ptyfix.c (LD_PRELOAD) to open the printed port.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace SerialAdapter
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1 || (args[0] != "smbus" && args[0] != "hid"))
            {
                Console.Error.WriteLine("usage: SerialAdapter.exe smbus|hid [slave address in hex]");
                return 2;
            }
            byte address = args.Length > 1 ? byte.Parse(args[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture) : (byte)0x58;
            Adapter adapter = new Adapter(args[0] == "hid", address);
            Console.WriteLine(adapter.PortPath);
            Console.Out.Flush();
            adapter.Run();
            return 0;
        }
    }

    class Adapter
    {
        // Adapter commands and answers (emSK6100CmdCode)
        const byte CMD_SET_CONTROL_PARAMETER = 0x86;
        const byte CMD_SMBUS_WRITE_WORD_DATA = 0x9C;
        const byte CMD_SMBUS_READ_BLOCK_DATA = 0xA0;
        const byte CMD_SMBUS_WRITE_BLOCK_DATA = 0xA2;
        const byte CMD_I2C_BLOCK_WRITE = 0xAA;
        const byte CMD_I2C_BLOCK_WRITE_READ = 0xAC;
        const byte CMD_I2C_INTERRUPT_REPORT = 0xAF;
        const byte ERR_OK = 0, ERR_INVALID_COMMAND = 1, ERR_TIMEOUT = 3;

        // SMBus keyboard commands, events and firmware update results (SmbusCommander)
        const byte KBC_CMD_RESET = 0xC0, KBC_CMD_GET_DEV_INFO = 0xC1, KBC_CMD_FWU_INIT = 0x90, KBC_CMD_CALC_CHECKSUM = 0xC2;
        const byte KBC_CMD_FWU_UPDATE = 0x91, KBC_CMD_FWU_DONE = 0x92, KBC_CMD_FWU_SET_ADDR = 0xC3, KBC_CMD_FWU_READ_DATA = 0xC4;
        const byte KBC_EVENT_RESET_COMPLETE = 0x04, KBC_EVENT_FWU_STATUS = 0x06;
        const byte FWU_READY_FOR_UPDATE = 0x01, FWU_PROGRAM_ERROR = 0x03, FWU_INTERNAL_ERROR = 0x04;
        const byte FWU_PROGRAM_DONE = 0x05, FWU_COMPLETE = 0x06, FWU_CHECKSUM = 0x07;

        // HID over I2C feature commands and status codes (HidOverI2cCommander)
        const byte HID_CMD_RESET = 0x80, HID_CMD_GET_DEV_INFO = 0x81, HID_CMD_GET_STATUS = 0x82, HID_CMD_SET_PASSWORD = 0x83;
        const byte HID_CMD_ERASE_PAGE = 0x84, HID_CMD_WRITE_PAGE = 0x85, HID_CMD_READ_PAGE = 0x86, HID_CMD_SET_SIGNATURE = 0x87, HID_CMD_CHECKSUM = 0x88;
        const byte HID_OK = 0x00, HID_INVALID_ADDRESS = 0x01, HID_WRONG_PASSWORD = 0x02, HID_UNKNOWN_CMD = 0x06;
        const byte FeatureReportId = 8;
        const int PageBytes = 64;

        // Flash: 0x2000 words; word addresses.
        const int FlashWords = 0x2000;
        const int PageWords = 0x20;
        const int SmbusAppStart = 0x380, SmbusChecksumWord = SmbusAppStart + 2;         // Sk5291_V100_Settings
        const int SmbusDbStart = 0x800, SmbusDbEnd = 0xD00;                              // Sk5220_V103_Settings
        const int HidMfrStart = 0x380, HidAppStart = 0x3C0;                               // HidOverI2cCommander.GetFlashOpInfo
        const int HidChecksumWord = HidAppStart + 6, HidSignatureWord = HidAppStart + 7;
        const int HidDbStart = 0x1800, HidDbEnd = 0x1D00;
        const ushort Signature = 0xA55A;

        readonly bool hid;
        readonly byte chipAddress;
        readonly byte[] flash = new byte[FlashWords * 2];
        bool inAppCode = true;

        // adapter settings
        byte busMode = 0xFF;

        // SMBus firmware update state
        int fwuWordAddress;

        // HID over I2C state
        readonly byte[] featureResponse = new byte[8];
        bool passwordSet;
        int opStartWord, opEndWord, writeAddr, writeEnd;

        int master, slave;
        public readonly string PortPath;

        public Adapter(bool hid, byte chipAddress)
        {
            this.hid = hid;
            this.chipAddress = chipAddress;
            for (int i = 0; i < flash.Length; i++) flash[i] = (byte)(i * 29 + 5);
            if (hid) HidFactoryImage(); else SmbusFactoryImage();
            PortPath = OpenPseudoTerminal();
        }

        #region Factory images and checksums

        void SmbusFactoryImage()
        {
            for (int i = SmbusDbStart * 2; i < SmbusDbEnd * 2; i++) flash[i] = (byte)((i - SmbusDbStart * 2) % 251);
            byte[] mfr = Encoding.ASCII.GetBytes("SIMULATED SMBUS KBC MFR DATA");  // 16 words at the start of the matrix block
            Array.Copy(mfr, 0, flash, SmbusDbStart * 2, mfr.Length);
            PutWord(SmbusChecksumWord * 2, AppChecksum());
        }

        void HidFactoryImage()
        {
            Header(0, 0x5290, 0x0100, 0, 1);
            for (int i = HidMfrStart * 2; i < HidAppStart * 2; i++) flash[i] = 0xFF;
            byte[] mfr = Encoding.ASCII.GetBytes("SIMULATED HID KBC MFR DATA");
            Array.Copy(mfr, 0, flash, HidMfrStart * 2, mfr.Length);
            Header(HidAppStart * 2, 0x5221, 0x0104, 2, 0);
            PutWord(HidAppStart * 2 + 42, HidDbStart);
            PutWord(HidAppStart * 2 + 44, HidDbEnd);
            for (int i = HidDbStart * 2; i < HidDbEnd * 2; i++) flash[i] = (byte)((i - HidDbStart * 2) % 241);
            PutWord(HidChecksumWord * 2, AppChecksum());
            PutWord(HidSignatureWord * 2, Signature);
        }

        /// <summary>
        /// The info header that HidOverI2cCommander.GetFlashOpInfo reads.
        /// </summary>
        void Header(int at, int partNo, int bcdVersion, byte revision, byte appType)
        {
            Array.Clear(flash, at, PageBytes);
            PutWord(at + 2, partNo);
            PutWord(at + 4, bcdVersion);
            flash[at + 6] = revision;
            flash[at + 7] = appType;
            PutWord(at + 34, HidMfrStart);
            PutWord(at + 36, HidAppStart);
            PutWord(at + 38, PageWords);
        }

        void PutWord(int at, int value)
        {
            flash[at] = (byte)value;
            flash[at + 1] = (byte)(value >> 8);
        }

        int Word(int at)
        {
            return flash[at] | (flash[at + 1] << 8);
        }

        /// <summary>
        /// 16-bit sum of the app area bytes, without the checksum word (and the signature word of
        /// the HID over I2C chip).
        /// </summary>
        ushort AppChecksum()
        {
            int skipFrom = (hid ? HidChecksumWord : SmbusChecksumWord) * 2;
            int skipTo = hid ? HidSignatureWord * 2 + 2 : skipFrom + 2;
            int sum = 0;
            for (int i = (hid ? HidAppStart : SmbusAppStart) * 2; i < flash.Length; i++)
            {
                if (i < skipFrom || i >= skipTo) sum += flash[i];
            }
            return (ushort)sum;
        }

        bool ChecksumMatches
        {
            get { return Word((hid ? HidChecksumWord : SmbusChecksumWord) * 2) == AppChecksum(); }
        }

        bool AppIsValid
        {
            get { return ChecksumMatches && (!hid || Word(HidSignatureWord * 2) == Signature); }
        }

        #endregion

        #region Adapter

        public void Run()
        {
            while (true)
            {
                byte command = ReadByte();
                byte length = ReadByte();
                byte[] frame = new byte[Math.Max((int)length, 2)];
                frame[0] = command;
                frame[1] = length;
                for (int i = 2; i < length; i++) frame[i] = ReadByte();
                Frame(frame);
            }
        }

        void Frame(byte[] frame)
        {
            switch (frame[0])
            {
                case CMD_SET_CONTROL_PARAMETER:
                    if (frame[2] == 255) busMode = frame[3];
                    Reply(frame[0], ERR_OK);
                    break;
                case CMD_SMBUS_WRITE_WORD_DATA:
                case CMD_SMBUS_READ_BLOCK_DATA:
                case CMD_SMBUS_WRITE_BLOCK_DATA:
                    if (hid || busMode != 0 || frame[2] != chipAddress) Reply(frame[0], ERR_TIMEOUT);  // no chip answers
                    else Smbus(frame);
                    break;
                case CMD_I2C_BLOCK_WRITE:
                case CMD_I2C_BLOCK_WRITE_READ:
                    if (!hid || busMode != 1 || frame[2] != chipAddress) Reply(frame[0], ERR_TIMEOUT);
                    else HidOverI2c(frame);
                    break;
                default:
                    Reply(frame[0], ERR_INVALID_COMMAND);
                    break;
            }
        }

        void Reply(byte kind, byte status, params byte[] payload)
        {
            byte[] answer = new byte[3 + payload.Length];
            answer[0] = kind;
            answer[1] = (byte)answer.Length;
            answer[2] = status;
            Array.Copy(payload, 0, answer, 3, payload.Length);
            Send(answer);
        }

        void Event(params byte[] payload)
        {
            Reply(CMD_I2C_INTERRUPT_REPORT, ERR_OK, payload);
        }

        #endregion

        #region SMBus keyboard chip

        void Smbus(byte[] frame)
        {
            byte command = frame[3];
            if (frame[0] == CMD_SMBUS_READ_BLOCK_DATA)
            {
                if (command == KBC_CMD_GET_DEV_INFO)
                {
                    if (inAppCode) Reply(frame[0], ERR_OK, 6, 0x20, 0x52, 0x03, 0x01, 0, 0);
                    else Reply(frame[0], ERR_OK, 6, 0x91, 0x52, 0x00, 0x01, 0, 1);
                }
                else if (command == KBC_CMD_FWU_READ_DATA && !inAppCode)
                {
                    byte[] block = new byte[1 + PageBytes];
                    block[0] = PageBytes;
                    Array.Copy(flash, fwuWordAddress * 2, block, 1, PageBytes);
                    fwuWordAddress += PageWords;
                    Reply(frame[0], ERR_OK, block);
                }
                else Reply(frame[0], ERR_INVALID_COMMAND);
                return;
            }

            if (frame[0] == CMD_SMBUS_WRITE_BLOCK_DATA)
            {
                if (command != KBC_CMD_FWU_UPDATE || inAppCode)
                {
                    Reply(frame[0], ERR_INVALID_COMMAND);
                    return;
                }
                Reply(frame[0], ERR_OK);
                int count = frame[4];
                if (fwuWordAddress < SmbusAppStart || fwuWordAddress * 2 + count > flash.Length)
                {
                    Event(2, KBC_EVENT_FWU_STATUS, FWU_PROGRAM_ERROR);
                    return;
                }
                Array.Copy(frame, 5, flash, fwuWordAddress * 2, count);
                fwuWordAddress += count / 2;
                Event(2, KBC_EVENT_FWU_STATUS, FWU_PROGRAM_DONE);
                return;
            }

            // write word: command, low byte, high byte
            int value = frame[4] | (frame[5] << 8);
            switch (command)
            {
                case KBC_CMD_FWU_INIT:
                    Reply(frame[0], ERR_OK);
                    if (value != 0xC30D)
                    {
                        Event(2, KBC_EVENT_FWU_STATUS, FWU_INTERNAL_ERROR);
                        break;
                    }
                    inAppCode = false;
                    Event(2, KBC_EVENT_FWU_STATUS, FWU_READY_FOR_UPDATE);
                    break;
                case KBC_CMD_RESET:
                    Reply(frame[0], ERR_OK);
                    inAppCode = AppIsValid;
                    if (inAppCode) Event(1, KBC_EVENT_RESET_COMPLETE);
                    else Event(2, KBC_EVENT_FWU_STATUS, FWU_READY_FOR_UPDATE);
                    break;
                case KBC_CMD_FWU_SET_ADDR:
                case KBC_CMD_CALC_CHECKSUM:
                case KBC_CMD_FWU_DONE:
                    if (inAppCode)
                    {
                        Reply(frame[0], ERR_INVALID_COMMAND);
                        break;
                    }
                    Reply(frame[0], ERR_OK);
                    if (command == KBC_CMD_FWU_SET_ADDR)
                        fwuWordAddress = value;
                    else if (command == KBC_CMD_FWU_DONE)
                        Event(2, KBC_EVENT_FWU_STATUS, FWU_COMPLETE);
                    else
                    {
                        ushort sum = AppChecksum();
                        Event(5, KBC_EVENT_FWU_STATUS, FWU_CHECKSUM, (byte)(ChecksumMatches ? 1 : 0), (byte)sum, (byte)(sum >> 8));
                    }
                    break;
                default:
                    Reply(frame[0], ERR_INVALID_COMMAND);
                    break;
            }
        }

        #endregion

        #region HID over I2C keyboard chip

        void HidOverI2c(byte[] frame)
        {
            if (frame[0] == CMD_I2C_BLOCK_WRITE_READ)
            {
                // GET_REPORT of the feature report: 2 length bytes, report ID, 8 bytes
                byte[] report = new byte[11];
                report[0] = 11;
                report[2] = FeatureReportId;
                Array.Copy(featureResponse, 0, report, 3, 8);
                Reply(frame[0], ERR_OK, report);
                return;
            }

            Reply(frame[0], ERR_OK);
            if (frame[3] == 4)
            {
                // output report: 64 data bytes of the page write in progress
                if (writeAddr < writeEnd)
                {
                    Array.Copy(frame, 8, flash, writeAddr, Math.Min(PageBytes, writeEnd - writeAddr));
                    writeAddr += PageBytes;
                }
                return;
            }

            byte[] c = new byte[8];
            Array.Copy(frame, 12, c, 0, 8);
            int startWord = c[1] | (c[2] << 8), endWord = c[3] | (c[4] << 8);
            Array.Clear(featureResponse, 0, featureResponse.Length);
            switch (c[0])
            {
                case HID_CMD_RESET:
                    passwordSet = false;
                    inAppCode = c[1] == 0 && AppIsValid;
                    Event(0, 0);
                    return;
                case HID_CMD_GET_DEV_INFO:
                    int header = inAppCode ? HidAppStart * 2 : 0;
                    Answer(HID_OK, flash[header + 2], flash[header + 3], flash[header + 4], flash[header + 5], flash[header + 6], (byte)(inAppCode ? 0 : 1));
                    return;
                case HID_CMD_SET_PASSWORD:
                    passwordSet = c[1] == 0x0D && c[2] == 0xC3;
                    Answer(passwordSet ? HID_OK : HID_WRONG_PASSWORD);
                    return;
            }
            if (inAppCode)
            {
                Answer(HID_UNKNOWN_CMD);
                return;
            }
            switch (c[0])
            {
                case HID_CMD_GET_STATUS:
                    Answer(HID_OK, 0, 0x52, (byte)opStartWord, (byte)(opStartWord >> 8), (byte)opEndWord, (byte)(opEndWord >> 8));
                    break;
                case HID_CMD_CHECKSUM:
                    ushort sum = AppChecksum();
                    Answer(HID_OK, (byte)(ChecksumMatches ? 1 : 0), (byte)sum, (byte)(sum >> 8));
                    break;
                case HID_CMD_READ_PAGE:
                    for (int at = startWord * 2; at < endWord * 2 && at < flash.Length; at += PageBytes)
                    {
                        byte[] report = new byte[3 + PageBytes];
                        report[0] = 3 + PageBytes;
                        report[2] = FeatureReportId;
                        Array.Copy(flash, at, report, 3, Math.Min(PageBytes, flash.Length - at));
                        Event(report);
                    }
                    break;
                case HID_CMD_ERASE_PAGE:
                case HID_CMD_WRITE_PAGE:
                case HID_CMD_SET_SIGNATURE:
                    if (!passwordSet)
                        Answer(HID_WRONG_PASSWORD);
                    else if (c[0] == HID_CMD_SET_SIGNATURE)
                    {
                        if (c[1] == 1) PutWord(HidChecksumWord * 2, c[2] | (c[3] << 8));
                        PutWord(HidSignatureWord * 2, Signature);
                        Answer(HID_OK);
                    }
                    else if (startWord < HidMfrStart || startWord >= endWord || endWord > FlashWords)
                        Answer(HID_INVALID_ADDRESS);
                    else if (c[0] == HID_CMD_ERASE_PAGE)
                    {
                        int from = startWord / PageWords * PageWords;
                        int to = Math.Min(FlashWords, (endWord + PageWords - 1) / PageWords * PageWords);
                        for (int i = from * 2; i < to * 2; i++) flash[i] = 0xFF;
                        opStartWord = startWord;
                        opEndWord = endWord;
                        Answer(HID_OK);
                    }
                    else
                    {
                        writeAddr = startWord * 2;
                        writeEnd = endWord * 2;
                        opStartWord = startWord;
                        opEndWord = endWord;
                        Answer(HID_OK);
                    }
                    break;
                default:
                    Answer(HID_UNKNOWN_CMD);
                    break;
            }
        }

        void Answer(byte status, params byte[] data)
        {
            featureResponse[0] = status;
            Array.Copy(data, 0, featureResponse, 1, Math.Min(data.Length, featureResponse.Length - 1));
        }

        #endregion

        #region Pseudo-terminal

        const int O_RDWR = 2, O_NOCTTY = 0x100, TCSANOW = 0, EINTR = 4;

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);

        string OpenPseudoTerminal()
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new InvalidOperationException("Cannot open a pseudo-terminal.");
            string path = Marshal.PtrToStringAnsi(ptsname(master));
            // Kept open, so the master sees no hang-up while the program closes and reopens the port.
            slave = open(path, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, TCSANOW, termios);
            return path;
        }

        readonly byte[] one = new byte[1];

        byte ReadByte()
        {
            while (true)
            {
                long n = (long)read(master, one, (IntPtr)1);
                if (n == 1) return one[0];
                if (n < 0 && Marshal.GetLastWin32Error() != EINTR) throw new InvalidOperationException("The pseudo-terminal is gone.");
            }
        }

        void Send(byte[] data)
        {
            write(master, data, (IntPtr)data.Length);
        }

        #endregion
    }
}
