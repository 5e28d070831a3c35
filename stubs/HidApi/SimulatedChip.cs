// Stand-in for the USB HID keyboard controller chips (a device we do not have): a simulated SK51
// (data area only) or SK52 (boot code + app code) chip behind the HID API replacement in
// HidApi.cs. It answers the feature reports that Commander sends, and for SK52 moves page data
// through input and output reports over a pseudo-terminal, so that Commander's FileStream works.
//
// The environment variable SIM_HID_CHIP_FILE names a file; while that file exists the chip is
// attached, and its content ("SK51" or "SK52") names the kind. A newly attached chip starts from
// its factory flash, which it keeps until it is pulled out (the file is deleted).
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace GenericHid
{
    internal sealed class SimulatedChip
    {
        public const string AttachVariable = "SIM_HID_CHIP_FILE";

        // SK51: 16 KiB flash, data area 0x3600..0x3FFF in 64-byte blocks (Programmer.SelectProduct).
        const int Sk51BlockSize = 64;
        const int Sk51DataStart = 0x3600;
        const int Sk51DataSize = 2560;

        // SK52: 0x2000 words of flash; word addresses.
        const int FlashWords = 0x2000;
        const int PageWords = 0x20;
        const int MfrStart = 0x380;             // boot code keeps words 0..0x37F
        const int AppStart = 0x3C0;
        const int DbStart = 0x1800;             // matrix block, 1280 words
        const int DbEnd = 0x1D00;               // exclusive
        const int ChecksumWord = AppStart + 6;  // Sk52BootCodeInfo.AppChecksumAddr
        const int SignatureWord = AppStart + 7;
        const ushort Signature = 0xA55A;
        const ushort BootPartNo = 0x5293;
        const ushort AppPartNo = 0x5211;
        const int ReportDataLength = 64;

        static readonly object attachLock = new object();
        static SimulatedChip attached;

        public readonly string Kind;
        public readonly string DevicePath;
        public readonly bool Sk52;
        public bool InAppCode = true;

        readonly byte[] flash;
        readonly byte[] response = new byte[8];
        readonly object chipLock = new object();

        // SK51 temp buffer
        readonly byte[] temp = new byte[Sk51BlockSize];
        int tempWritePointer;

        // SK52 flash operation state
        bool passwordSet;
        int opStartWord, opEndWord;
        int writeAddr, writeEnd, pendingReports;

        // Pseudo-terminal: the chip holds the master; the host opens the slave path.
        int master = -1, slave = -1;
        public string SlavePath;
        volatile bool pulledOut;

        /// <summary>
        /// The chip now attached, or null. Looks at the attach file each time it is asked.
        /// </summary>
        public static SimulatedChip Attached
        {
            get
            {
                string file = Environment.GetEnvironmentVariable(AttachVariable);
                string kind = null;
                try
                {
                    if (!string.IsNullOrEmpty(file) && File.Exists(file)) kind = File.ReadAllText(file).Trim().ToUpperInvariant();
                }
                catch (IOException)
                {
                }
                lock (attachLock)
                {
                    if (kind != "SK51" && kind != "SK52") kind = null;
                    if (attached != null && attached.Kind != kind)
                    {
                        attached.PullOut();
                        attached = null;
                    }
                    if (attached == null && kind != null)
                    {
                        attached = new SimulatedChip(kind, @"\\?\hid#vid_1c40&pid_04d0&" + kind.ToLowerInvariant() + "#" + file);
                    }
                    return attached;
                }
            }
        }

        SimulatedChip(string kind, string devicePath)
        {
            Kind = kind;
            DevicePath = devicePath;
            Sk52 = kind == "SK52";
            flash = Sk52 ? Sk52FactoryFlash() : Sk51FactoryFlash();
            OpenPseudoTerminal();
        }

        #region Factory flash

        static byte[] Sk51FactoryFlash()
        {
            byte[] f = new byte[0x4000];
            for (int i = 0; i < f.Length; i++) f[i] = (byte)(i * 13 + 7);
            for (int i = 0; i < Sk51DataSize; i++) f[Sk51DataStart + i] = (byte)(i % 251);
            return f;
        }

        static byte[] Sk52FactoryFlash()
        {
            byte[] f = new byte[FlashWords * 2];
            for (int i = 0; i < f.Length; i++) f[i] = (byte)(i * 31 + 3);  // boot and app code
            WriteHeader(f, 0, BootPartNo, 0x0100, 0, 1);
            for (int i = MfrStart * 2; i < AppStart * 2; i++) f[i] = 0xFF;
            byte[] mfr = Encoding.ASCII.GetBytes("SIMULATED SK52 MFR DATA");
            Array.Copy(mfr, 0, f, MfrStart * 2, mfr.Length);
            WriteHeader(f, AppStart * 2, AppPartNo, 0x0102, 1, 0);
            PutWord(f, AppStart * 2 + 42, DbStart);
            PutWord(f, AppStart * 2 + 44, DbEnd);
            for (int i = DbStart * 2; i < DbEnd * 2; i++) f[i] = (byte)((i - DbStart * 2) % 253);
            PutWord(f, ChecksumWord * 2, AppChecksum(f));
            PutWord(f, SignatureWord * 2, Signature);
            return f;
        }

        static void WriteHeader(byte[] f, int at, ushort partNo, ushort bcdVersion, byte revision, byte appType)
        {
            Array.Clear(f, at, 64);
            PutWord(f, at + 2, partNo);
            PutWord(f, at + 4, bcdVersion);
            f[at + 6] = revision;
            f[at + 7] = appType;
            PutWord(f, at + 34, MfrStart);
            PutWord(f, at + 36, AppStart);
            PutWord(f, at + 38, PageWords);
        }

        static void PutWord(byte[] f, int at, int value)
        {
            f[at] = (byte)value;
            f[at + 1] = (byte)(value >> 8);
        }

        static int Word(byte[] f, int at)
        {
            return f[at] | (f[at + 1] << 8);
        }

        /// <summary>
        /// 16-bit sum of the app area bytes, without the checksum and signature words.
        /// </summary>
        static ushort AppChecksum(byte[] f)
        {
            int sum = 0;
            for (int i = AppStart * 2; i < f.Length; i++)
            {
                if (i >= ChecksumWord * 2 && i < SignatureWord * 2 + 2) continue;
                sum += f[i];
            }
            return (ushort)sum;
        }

        bool AppIsValid
        {
            get { return Word(flash, SignatureWord * 2) == Signature && Word(flash, ChecksumWord * 2) == AppChecksum(flash); }
        }

        #endregion

        #region HID side

        public short InputReportByteLength { get { return (short)(Sk52 ? ReportDataLength + 1 : 0); } }
        public short OutputReportByteLength { get { return (short)(Sk52 ? ReportDataLength + 1 : 0); } }
        public short FeatureReportByteLength { get { return 9; } }
        public ushort ProductID { get { return (ushort)(Sk52 ? 0x0520 : 0x04D0); } }

        /// <summary>
        /// A feature report from the host: byte 0 is the report ID, then the command.
        /// </summary>
        public bool SetFeature(byte[] report)
        {
            lock (chipLock)
            {
                // Output reports of an earlier page write are taken before the next command.
                DateTime start = DateTime.Now;
                while (pendingReports > 0 && (DateTime.Now - start).TotalMilliseconds < 1000) Monitor.Wait(chipLock, 50);
                pendingReports = 0;

                byte[] cmd = new byte[8];
                Array.Copy(report, 1, cmd, 0, Math.Min(8, report.Length - 1));
                Array.Clear(response, 0, response.Length);
                if (Sk52) Sk52Command(cmd); else Sk51Command(cmd);
            }
            return true;
        }

        public void GetFeature(byte[] report)
        {
            lock (chipLock)
            {
                Array.Copy(response, 0, report, 1, Math.Min(response.Length, report.Length - 1));
            }
        }

        void Answer(byte status, params byte[] data)
        {
            response[0] = status;
            Array.Copy(data, 0, response, 1, Math.Min(data.Length, response.Length - 1));
        }

        void Sk51Command(byte[] cmd)
        {
            switch (cmd[0])
            {
                case Commander.CMD_RESET:
                    break;
                case Commander.CMD_GET_DEVICE_INFO:
                    Answer(Commander.ERR_OK, 0x00, 0x51, 100, 1);
                    break;
                case Commander.CMD_FLASH_BLOCK_OPERATION:
                    int block = cmd[3];
                    if (cmd[1] != 'S' || cmd[2] != 'k' || cmd[5] > (byte)Commander.FlashOperation.Read)
                        Answer(Commander.ERR_INVALID_PARAMETER);
                    else if (cmd[5] == (byte)Commander.FlashOperation.GetInfo)
                        Answer(Commander.ERR_OK, Sk51BlockSize / 8, Sk51DataStart / Sk51BlockSize, 0, Sk51DataSize / Sk51BlockSize);
                    else if (cmd[5] == (byte)Commander.FlashOperation.Read)
                    {
                        Array.Copy(flash, block * Sk51BlockSize, temp, 0, Sk51BlockSize);
                        Answer(Commander.ERR_OK);
                    }
                    else if (block * Sk51BlockSize < Sk51DataStart)
                        Answer(Commander.ERR_INVALID_ADDRESS);
                    else
                    {
                        Array.Copy(temp, 0, flash, block * Sk51BlockSize, Sk51BlockSize);
                        Answer(Commander.ERR_OK);
                    }
                    break;
                case Commander.CMD_SET_GET_TEMPBUF_WRITE_ADDRESS:
                    tempWritePointer = Math.Min((int)cmd[1], Sk51BlockSize);
                    Answer(Commander.ERR_OK, (byte)tempWritePointer);
                    break;
                case Commander.CMD_TEMPBUF_SEQUENTIAL_WRITE:
                    for (int i = 0; i < cmd[1] && i < 6 && tempWritePointer < Sk51BlockSize; i++) temp[tempWritePointer++] = cmd[2 + i];
                    Answer(Commander.ERR_OK, (byte)tempWritePointer);
                    break;
                case Commander.CMD_TEMPBUF_SEQUENTIAL_READ:
                    byte[] data = new byte[Math.Min((int)cmd[1], 7)];
                    for (int i = 0; i < data.Length && cmd[2] + i < Sk51BlockSize; i++) data[i] = temp[cmd[2] + i];
                    Answer(Commander.ERR_OK, data);
                    break;
                default:
                    Answer(Commander.ERR_UNKNOWN_COMMAND);
                    break;
            }
        }

        void Sk52Command(byte[] cmd)
        {
            int startWord = cmd[1] | (cmd[2] << 8);
            int endWord = cmd[3] | (cmd[4] << 8);
            switch (cmd[0])
            {
                case Commander.CMD_RESET:
                    // The chip re-enumerates: into boot code, or into app code when the app is valid.
                    passwordSet = false;
                    InAppCode = cmd[1] == 0 && AppIsValid;
                    return;
                case Commander.CMD_GET_DEVICE_INFO:
                    int header = InAppCode ? AppStart * 2 : 0;
                    Answer(Commander.ERR_OK, flash[header + 2], flash[header + 3], flash[header + 4], flash[header + 5], flash[header + 6], (byte)(InAppCode ? 0 : 1));
                    return;
                case Commander.SK52CMD_FLASHOP_SET_PASSWORD:
                    passwordSet = cmd[1] == 0x0D && cmd[2] == 0xC3;
                    Answer(passwordSet ? Commander.ERR_OK : Commander.ERR_WRONG_PASSWORD);
                    return;
            }
            if (InAppCode)
            {
                Answer(Commander.ERR_UNKNOWN_COMMAND);
                return;
            }
            switch (cmd[0])
            {
                case Commander.SK52CMD_FLASHOP_GET_STATUS:
                    Answer(Commander.ERR_OK, 0, 0x52, (byte)opStartWord, (byte)(opStartWord >> 8), (byte)opEndWord, (byte)(opEndWord >> 8));
                    break;
                case Commander.SK52CMD_FLASHOP_CALC_APPCODE_CHECKSUM:
                    ushort sum = AppChecksum(flash);
                    Answer(Commander.ERR_OK, (byte)(Word(flash, ChecksumWord * 2) == sum ? 1 : 0), (byte)sum, (byte)(sum >> 8));
                    break;
                case Commander.SK52CMD_FLASHOP_READ_PAGE:
                    if (startWord >= endWord || endWord > FlashWords)
                    {
                        Answer(Commander.ERR_INVALID_ADDRESS);
                        break;
                    }
                    Answer(Commander.ERR_OK);
                    for (int at = startWord * 2; at < endWord * 2; at += ReportDataLength)
                    {
                        byte[] report = new byte[ReportDataLength + 1];
                        Array.Copy(flash, at, report, 1, Math.Min(ReportDataLength, endWord * 2 - at));
                        WriteToHost(report);
                    }
                    break;
                case Commander.SK52CMD_FLASHOP_ERASE_PAGE:
                case Commander.SK52CMD_FLASHOP_WRITE_PAGE:
                case Commander.SK52CMD_FLASHOP_SET_SIGNATURE:
                    if (!passwordSet)
                        Answer(Commander.ERR_WRONG_PASSWORD);
                    else if (cmd[0] == Commander.SK52CMD_FLASHOP_SET_SIGNATURE)
                    {
                        if (cmd[1] == 1) PutWord(flash, ChecksumWord * 2, cmd[2] | (cmd[3] << 8));
                        PutWord(flash, SignatureWord * 2, Signature);
                        Answer(Commander.ERR_OK);
                    }
                    else if (startWord < MfrStart || startWord >= endWord || endWord > FlashWords)
                        Answer(Commander.ERR_INVALID_ADDRESS);
                    else if (cmd[0] == Commander.SK52CMD_FLASHOP_ERASE_PAGE)
                    {
                        int from = startWord / PageWords * PageWords;
                        int to = Math.Min(FlashWords, (endWord + PageWords - 1) / PageWords * PageWords);
                        for (int i = from * 2; i < to * 2; i++) flash[i] = 0xFF;
                        opStartWord = startWord;
                        opEndWord = endWord;
                        Answer(Commander.ERR_OK);
                    }
                    else
                    {
                        writeAddr = startWord * 2;
                        writeEnd = endWord * 2;
                        pendingReports = (writeEnd - writeAddr + ReportDataLength - 1) / ReportDataLength;
                        opStartWord = startWord;
                        opEndWord = endWord;
                        Answer(Commander.ERR_OK);
                    }
                    break;
                default:
                    Answer(Commander.ERR_UNKNOWN_COMMAND);
                    break;
            }
        }

        /// <summary>
        /// An output report from the host: 64 data bytes of the page write in progress.
        /// </summary>
        void OutputReport(byte[] report)
        {
            lock (chipLock)
            {
                if (pendingReports <= 0) return;
                Array.Copy(report, 1, flash, writeAddr, Math.Min(ReportDataLength, writeEnd - writeAddr));
                writeAddr += ReportDataLength;
                pendingReports--;
                Monitor.PulseAll(chipLock);
            }
        }

        #endregion

        #region Pseudo-terminal

        const int O_RDWR = 2;
        const int O_NOCTTY = 0x100;
        const int TCSANOW = 0;
        const int TCIFLUSH = 0;
        const int EINTR = 4;
        const short POLLIN = 1;

        [StructLayout(LayoutKind.Sequential)]
        struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int tcflush(int fd, int queue);
        [DllImport("libc", SetLastError = true)] static extern int poll(ref PollFd fds, UIntPtr nfds, int timeout);

        void OpenPseudoTerminal()
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new IOException("Cannot open a pseudo-terminal for the simulated chip.");
            SlavePath = Marshal.PtrToStringAnsi(ptsname(master));
            // The chip keeps the slave open too, so the master never sees a hang-up between the
            // host's opens, and the host's input queue can be flushed through it.
            slave = open(SlavePath, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, TCSANOW, termios);
            new Thread(ReadFromHost) { IsBackground = true, Name = "Simulated chip" }.Start();
        }

        /// <summary>
        /// Takes the host's output reports until the chip is pulled out; only this thread closes
        /// the chip's descriptors, so no other thread can read from a reused descriptor number.
        /// </summary>
        void ReadFromHost()
        {
            byte[] chunk = new byte[ReportDataLength + 1];
            byte[] report = new byte[ReportDataLength + 1];
            int have = 0;
            PollFd ready = new PollFd { fd = master, events = POLLIN };
            while (!pulledOut)
            {
                if (poll(ref ready, (UIntPtr)1, 100) <= 0) continue;
                int n = (int)read(master, chunk, (IntPtr)(report.Length - have));
                if (n < 0 && Marshal.GetLastWin32Error() == EINTR) continue;
                if (n <= 0) break;
                Array.Copy(chunk, 0, report, have, n);
                have += n;
                if (have == report.Length)
                {
                    OutputReport(report);
                    have = 0;
                }
            }
            close(master);
            close(slave);
        }

        void WriteToHost(byte[] report)
        {
            write(master, report, (IntPtr)report.Length);
        }

        /// <summary>
        /// Drops the input reports the host has not read yet.
        /// </summary>
        public void FlushInput()
        {
            tcflush(slave, TCIFLUSH);
        }

        void PullOut()
        {
            pulledOut = true;
        }

        #endregion
    }
}
