using System.IO;
using Xunit;

namespace GenericHid.Tests
{
    public class UsbChipTests
    {
        public UsbChipTests()
        {
            Log.Start();
        }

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

            matrix[0x123] ^= 0xFF;
            programmer.Load(Chip.TempFile(matrix));

            Assert.False(programmer.Verify(true));
            Assert.Contains("not matched at address 0x123 ", Log.Text);
        }

        [Fact]
        public void Sk51IsRefusedByTheUpdater()
        {
            Chip.PlugIn("SK51");

            Assert.False(new Bootloader().FindDevice());
            Assert.Contains("SK51xx Device doesn't support code upgrade!", Log.Text);
        }

        [Fact]
        public void NoDeviceIsFound()
        {
            Chip.PullOut();
            Programmer programmer = NewProgrammer();
            programmer.Load(Chip.TempFile(Chip.Pattern(2560, 1)));

            Assert.False(programmer.Program());
            Assert.False(new Bootloader().FindDevice());
            Assert.Contains("Device is not found.", Log.Text);
        }
    }
}
