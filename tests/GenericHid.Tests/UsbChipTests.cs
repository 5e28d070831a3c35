/*
 * Tests the USB programming paths against the simulated chip through Programmer, CMLProgrammer and
 * Bootloader. They cover program, verify, read and save round trips on SK51 and SK52 kinds,
 * refusal of wrong sizes and unsupported kinds, and the absence of a device. They also check that
 * partial-block reads and writes touch nothing past their length, and that reads fail after the
 * chip is pulled out. Each test plugs in the chip kind it needs first.
 */
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace GenericHid.Tests
{
    public class UsbChipTests
    {
        public UsbChipTests()
        {
            Log.Start();
        }

        /// <summary>
        /// One for all tests: each CMLCommander holds its two report files open.
        /// </summary>
        internal static readonly CMLProgrammer Cml = new CMLProgrammer();

        /// <summary>
        /// Every Programmer here is set to the SK5100 product before use.
        /// </summary>
        static Programmer NewProgrammer()
        {
            Programmer programmer = new Programmer();
            programmer.SelectProduct(Programmer.SkProduct.SK5100);
            return programmer;
        }

        [Fact]
        public void Sk51ProgramThenVerifyThenReadBack()
        {
            Chip.PlugIn("SK51");
            byte[] matrix = Chip.Pattern(2560, 7);
            Programmer programmer = NewProgrammer();
            programmer.Load(Chip.TempFile(matrix));

            Assert.True(programmer.Program());
            Assert.Equal(1, programmer.ProgramCounter);
            Assert.True(programmer.Verify(true));
            Assert.True(programmer.Read());
            string saved = Path.GetTempFileName();
            // The saved read-back must equal the 2560-byte pattern that was programmed.
            programmer.Save(saved);
            Assert.Equal(matrix, File.ReadAllBytes(saved));
        }
    
        [Fact]
        public void Sk52MatrixProgramThroughProgrammer()
        {
            Chip.PlugIn("SK52");
            byte[] matrix = Chip.Pattern(2560, 3);
            Programmer programmer = NewProgrammer();
            programmer.Load(Chip.TempFile(matrix));

            Assert.True(programmer.Program(), Log.Text);
            // After programming an SK52, the simulated chip reports that it is running application
            // code.
            Assert.True(SimulatedChip.Attached.InAppCode);
            Assert.True(programmer.Verify(true));
        }

        [Fact]
        public void BootloaderSaveWithCodeReloadProgramVerify()
        {
            Chip.PlugIn("SK52");
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string code = Path.Combine(dir, "chip_Code.bin"), mfr = Path.Combine(dir, "chip_MfrData.bin"), matrix = Path.Combine(dir, "chip_MatrixData.bin");
            Bootloader saver = new Bootloader();
            // Reading with code first gives the files that the second Bootloader then loads and
            // programs back.
            Assert.True(saver.Read(true, true));
            saver.Save(code, "pw", mfr, matrix);

            Bootloader bootloader = new Bootloader();
            bootloader.SetFiles(code, "pw", mfr, matrix);
            Assert.True(bootloader.Load());
            Assert.True(bootloader.Program(false));
            Assert.True(SimulatedChip.Attached.InAppCode);
            Assert.True(bootloader.Verify(true, false));
        }
    
        [Fact]
        public void FileOfWrongSizeIsRefused()
        {
            Chip.PlugIn("SK51");
            Programmer programmer = NewProgrammer();
            programmer.Load(Chip.TempFile(Chip.Pattern(100, 1)));

            Assert.False(programmer.Program());
            Assert.Contains("Size is not matched", Log.Text);
        }

        [Fact]
        public void ChangedByteFailsVerificationAtItsAddress()
        {
            Chip.PlugIn("SK51");
            byte[] matrix = Chip.Pattern(2560, 5);
            Programmer programmer = NewProgrammer();
            programmer.Load(Chip.TempFile(matrix));
            Assert.True(programmer.Program());

            // Flips one byte of the pattern on disk only. With seed 5, byte 0x123 is 291 * 5 + 1 =
            // 1456, which is 0xB0, and it becomes 0x4F, while the chip still holds the original.
            matrix[0x123] ^= 0xFF;
            programmer.Load(Chip.TempFile(matrix));

            // Verify compares the loaded file with the chip, so it fails and logs the address
            // 0x123.
            Assert.False(programmer.Verify(true));
            Assert.Contains("not matched at address 0x123 ", Log.Text);
        }

        [Fact]
        public void Sk51IsRefusedByTheUpdater()
        {
            Chip.PlugIn("SK51");

            // Bootloader.FindDevice sees an SK51 chip but refuses it and logs why.
            Assert.False(new Bootloader().FindDevice());
            Assert.Contains("SK51xx Device doesn't support code upgrade!", Log.Text);
        }

        [Fact]
        public void NoDeviceIsFound()
        {
            Chip.PullOut();
            Programmer programmer = NewProgrammer();
            programmer.Load(Chip.TempFile(Chip.Pattern(2560, 1)));

            // With no chip attached, each entry point returns false instead of throwing.
            Assert.False(programmer.Program());
            Assert.False(new Bootloader().FindDevice());
            Assert.Contains("Device is not found.", Log.Text);
            Assert.False(new Bootloader().Program(false));
            Assert.False(new Bootloader().Read(true, true));
        }

        [Fact]
        public void WritesAndReadsEndingInsideABlockOrReportStayInTheirRange()
        {
            Chip.PlugIn("SK51");
            byte[] data = Chip.Pattern(10, 9), back = new byte[10], next = new byte[11];
            Commander commander = NewProgrammer().Commander;
            Assert.True(commander.FindTheHid());
            // Reads 11 bytes before writing, to record byte 10, which the 10-byte write must not
            // touch.
            Assert.True(commander.Read(commander.DataStartAddress, 11, next, 0));
            Assert.True(commander.Write(commander.DataStartAddress, 10, data, 0));
            Assert.True(commander.Read(commander.DataStartAddress, 10, back, 0));
            Assert.Equal(data, back);
            Assert.True(commander.Read(commander.DataStartAddress, 11, back = new byte[11], 0));
            // Byte 10 unchanged proves that the write stopped inside its block or report.
            Assert.Equal(next[10], back[10]);

            CMLProgrammer cml = Cml;
            cml.SelectProduct(CMLProgrammer.SkProduct.SK5100);
            Assert.True(cml.FindDevice());
            data = Chip.Pattern(10, 11);
            // The same 10-byte round trip is repeated through the shared CMLCommander.
            Assert.True(cml.cMLCommander.Write(cml.cMLCommander.DataStartAddress, 10, data, 0));
            Assert.True(cml.cMLCommander.Read(cml.cMLCommander.DataStartAddress, 10, back = new byte[10], 0));
            Assert.Equal(data, back);

            Chip.PlugIn("SK52");
            Bootloader bootloader = new Bootloader();
            Assert.True(bootloader.FindDevice());
            // The bootloader commander is switched to boot code before its reads and writes.
            Assert.True(bootloader.Commander.ResetToBootCodeIfNeeded());
            data = Chip.Pattern(100, 5);
            Assert.True(bootloader.Commander.Write(bootloader.Commander.DataStartAddress, 100, data, 0));
            Assert.True(bootloader.Commander.Read(bootloader.Commander.DataStartAddress, 100, back = new byte[100], 0));
            Assert.Equal(data, back);
        }

        [Fact]
        public void ReadsFromAPulledOutChipFail()
        {
            Chip.PlugIn("SK51");
            Commander commander = NewProgrammer().Commander;
            Assert.True(commander.FindTheHid());
            CMLProgrammer cml = Cml;
            cml.SelectProduct(CMLProgrammer.SkProduct.SK5100);
            Assert.True(cml.FindDevice());
            Chip.PullOut();
            // After the chip is pulled out, both the Programmer's and the CML commanders' reads
            // return false.
            Assert.False(commander.Read(commander.DataStartAddress, 64, new byte[64], 0));
            Assert.False(cml.cMLCommander.Read(cml.cMLCommander.DataStartAddress, 64, new byte[64], 0));

            Chip.PlugIn("SK52");
            Bootloader bootloader = new Bootloader();
            Assert.True(bootloader.FindDevice());
            Assert.True(bootloader.Commander.ResetToBootCodeIfNeeded());
            Chip.PullOut();
            // The read runs on a task with a 20-second limit, so if it hangs the test fails
            // instead of blocking.
            Task<bool> read = Task.Run(() => bootloader.Commander.Read(bootloader.Commander.DataStartAddress, 256, new byte[256], 0));
            Assert.True(read.Wait(20000));
            Assert.False(read.Result);
        }
    }
}
