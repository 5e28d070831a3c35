/*
 * Tests how code, matrix and image files are saved and loaded without any chip. This covers a
 * password-protected code file, the size and byte sum of a loaded matrix file, Save truncating a
 * longer file, and an empty file being refused. Every test writes its files to fresh temporary
 * paths.
 */
using System.IO;
using Xunit;

namespace GenericHid.Tests
{
    public class FileTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test reads only its own log.
        /// </summary>
        public FileTests()
        {
            Log.Start();
        }

        [Fact]
        public void CodeFileSavedWithPasswordLoadsBackOnlyWithThatPassword()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string code = Path.Combine(dir, "chip_Code.bin");
            Bootloader saver = new Bootloader();
            saver.ReadCodeSize = 300;
            for (int i = 0; i < 300; i++) saver.ReadCodeBuffer[i] = (byte)(i * 7);
            saver.Save(code, "secret", Path.Combine(dir, "chip_MfrData.bin"), Path.Combine(dir, "chip_MatrixData.bin"));
            // The saved code file differs in length from the 300 raw bytes, so the code is not
            // stored as a plain copy.
            Assert.NotEqual(300, new FileInfo(code).Length);

            Bootloader loader = new Bootloader();
            loader.SetFiles(code, "secret", "", "");
            Assert.True(loader.Load());
            Assert.Equal(300, loader.LoadedCodeSize);
            Assert.Equal(saver.CalculateChecksum(saver.ReadCodeBuffer, 300), loader.LoadedCodeChecksum);

            // A different password makes Load fail and reset LoadedCodeSize to 0.
            loader.SetFiles(code, "other", "", "");
            Assert.False(loader.Load());
            Assert.Equal(0, loader.LoadedCodeSize);
            Assert.Contains("wrong password or wrong code file", Log.Text);
        }

        [Fact]
        public void MatrixFileLoadGivesSizeAndByteSum()
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 0x01, 0xFF, 0x10 });
            Programmer programmer = new Programmer();

            programmer.Load(file);

            Assert.Equal(3, programmer.LoadedDataSize);
            // The checksum is the plain byte sum: 0x01 + 0xFF + 0x10 = 0x110.
            Assert.Equal(0x110, programmer.LoadedChecksum);
            Assert.Equal(file, programmer.MatrixDataFileName);
        }

        [Fact]
        public void SaveOverALongerFileLeavesOnlyTheImage()
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[100]);
            CMLProgrammer programmer = UsbChipTests.Cml;
            programmer.Load(Chip.TempFile(Chip.Pattern(10, 3)));

            // The 100-byte file must end up exactly 10 bytes long, so Save truncates any old
            // content past the image.
            Assert.True(programmer.Save(file));
            Assert.Equal(Chip.Pattern(10, 3), File.ReadAllBytes(file));
        }

        [Fact]
        public void EmptyMatrixFileIsRefused()
        {
            string file = Path.GetTempFileName();
            Programmer programmer = new Programmer();

            // GetTempFileName creates a file of zero bytes, which Load refuses and leaves the file
            // name empty.
            programmer.Load(file);

            Assert.Equal(0, programmer.LoadedDataSize);
            Assert.Equal("", programmer.MatrixDataFileName);
            Assert.Contains("empty file", Log.Text);
        }
    }
}
