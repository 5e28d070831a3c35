/*
 * Tests SerialUpdater against the adapter program over SMBus and HID-over-I2C. The helpers mirror
 * the menu actions: each one opens the port, finds the chip, does one operation and closes the
 * port. A typical test saves the chip's current data to files, changes them, loads them back, then
 * programs, verifies and saves again to compare. Other tests cover a wrong address, a wrong-size
 * file, a changed byte and the first step of an update.
 */
using System.IO;
using Xunit;

namespace GenericHid.Tests
{
    public class SerialTests
    {
        /// <summary>
        /// Each test gets a fresh log list box, so Log.Text holds only that test's messages.
        /// </summary>
        public SerialTests()
        {
            Log.Start();
        }

        static string NewDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        /// <summary>
        /// Ctrl+F11 and Save from IC to Files: opens the port, finds the chip, reads and saves.
        /// </summary>
        static bool Save(SerialUpdater updater, string baseName, bool saveCode)
        {
            updater.Commander.OpenComPort(updater.ComPortName);
            // The && means Read is not called when FindDevice fails, and saved is then false.
            bool saved = updater.FindDevice() && updater.Read(true, saveCode);
            // When saveCode is false, an empty code file name is passed, so only the manufacturer
            // and matrix files are written.
            if (saved) updater.Save(saveCode ? baseName + "_Code.bin" : "", "pw", baseName + "_MfrData.bin", baseName + "_MatrixData.bin");
            updater.Commander.CloseComPort();
            return saved;
        }

        static bool Program(SerialUpdater updater)
        {
            updater.Commander.OpenComPort(updater.ComPortName);
            bool programmed = updater.FindDevice() && updater.Program(false);
            updater.Commander.CloseComPort();
            return programmed;
        }

        static bool Verify(SerialUpdater updater)
        {
            updater.Commander.OpenComPort(updater.ComPortName);
            bool verified = updater.FindDevice() && updater.Verify(true, false);
            updater.Commander.CloseComPort();
            return verified;
        }

        static void ProgramVerifySave(string protocol, CommunicationProtocol communicationProtocol)
        {
            using (Adapter adapter = new Adapter(protocol, "58"))
            {
                SerialUpdater updater = adapter.Updater(0x58, communicationProtocol);
                string dir = NewDir(), factory = Path.Combine(dir, "factory"), after = Path.Combine(dir, "after");
                Assert.True(Save(updater, factory, true), Log.Text);

                byte[] matrix = File.ReadAllBytes(factory + "_MatrixData.bin");
                // Rewrites every matrix byte from offset 64 on as i * 3 modulo 256. For example, i
                // = 64 gives 192 and i = 100 gives 44, so the programmed image differs from the
                // factory one.
                for (int i = 64; i < matrix.Length; i++) matrix[i] = (byte)(i * 3);
                File.WriteAllBytes(factory + "_MatrixData.bin", matrix);
                updater.SetFiles(factory + "_Code.bin", "pw", factory + "_MfrData.bin", factory + "_MatrixData.bin");
                Assert.True(updater.Load());

                Assert.True(Program(updater), Log.Text);
                Assert.Equal(1, SerialUpdater.ProgramCounter);
                // After programming, the adapter reports that the chip is back in application
                // code.
                Assert.Equal((byte)SkAppType.AppCode, updater.Commander.AppType);
                Assert.True(Verify(updater), Log.Text);
                Assert.True(Save(updater, after, false), Log.Text);
                // Reading back after programming must give the changed matrix, while the
                // manufacturer data stays as it was at the factory save.
                Assert.Equal(matrix, File.ReadAllBytes(after + "_MatrixData.bin"));
                Assert.Equal(File.ReadAllBytes(factory + "_MfrData.bin"), File.ReadAllBytes(after + "_MfrData.bin"));
            }
        }

        [Fact]
        public void SmbusProgramThenVerifyThenSave()
        {
            ProgramVerifySave("smbus", CommunicationProtocol.SMBUS_KEYBOARD);
        }

        [Fact]
        public void HidOverI2cProgramThenVerifyThenSave()
        {
            ProgramVerifySave("hid", CommunicationProtocol.HID_OVER_I2C_KEYBOARD);
        }
    
        [Fact]
        public void ChipAtAnotherAddressIsNotFound()
        {
            using (Adapter adapter = new Adapter("smbus", "58"))
            {
                // The adapter answers only at 0x58, so an updater set to 0x5A finds nothing.
                SerialUpdater updater = adapter.Updater(0x5A, CommunicationProtocol.SMBUS_KEYBOARD);
                updater.Commander.OpenComPort(updater.ComPortName);

                Assert.False(updater.FindDevice());
                // Program and Read both fail as well while no device is found at that address.
                Assert.False(updater.Program(false));
                Assert.False(updater.Read(true, true));
                updater.Commander.CloseComPort();
                Assert.Contains("Device is not found.", Log.Text);
            }
        }

        [Fact]
        public void FileOfWrongSizeIsRefusedAndChangedDataFailsVerification()
        {
            using (Adapter adapter = new Adapter("smbus", "58"))
            {
                SerialUpdater updater = adapter.Updater(0x58, CommunicationProtocol.SMBUS_KEYBOARD);
                string chip = Path.Combine(NewDir(), "chip");
                Assert.True(Save(updater, chip, false), Log.Text);

                byte[] matrix = File.ReadAllBytes(chip + "_MatrixData.bin");
                // The correctly sized image is kept in memory, and a 100-byte file replaces it on
                // disk to trigger the size check.
                File.WriteAllBytes(chip + "_MatrixData.bin", new byte[100]);
                updater.SetFiles("", "", "", chip + "_MatrixData.bin");
                // Load's result is not checked here, because the refusal comes from Program
                // comparing sizes.
                updater.Load();
                Assert.False(Program(updater));
                Assert.Contains("Matrix Data File: Size is not matched", Log.Text);

                // Flipping bits in one byte at 0x234 keeps the size right, so Verify must report
                // that exact address.
                matrix[0x234] ^= 0x5A;
                File.WriteAllBytes(chip + "_MatrixData.bin", matrix);
                // Load reads the same file names again, which SetFiles set earlier.
                updater.Load();
                Assert.False(Verify(updater));
                Assert.Contains("Matrix Data File: not matched at address 0x234 ", Log.Text);
            }
        }
    
        [Fact]
        public void MfrFileAloneProgramsAndVerifies()
        {
            using (Adapter adapter = new Adapter("smbus", "58"))
            {
                SerialUpdater updater = adapter.Updater(0x58, CommunicationProtocol.SMBUS_KEYBOARD);
                string chip = Path.Combine(NewDir(), "chip");
                Assert.True(Save(updater, chip, false), Log.Text);
                // A 32-byte pattern replaces the manufacturer data, and with empty code and matrix
                // names only that file is programmed and verified.
                File.WriteAllBytes(chip + "_MfrData.bin", Chip.Pattern(32, 5));
                updater.SetFiles("", "", chip + "_MfrData.bin", "");
                Assert.True(updater.Load());

                Assert.True(Program(updater), Log.Text);
                Assert.True(Verify(updater), Log.Text);
            }
        }

        [Fact]
        public void SmbusChipConfirmsTheStartOfAnUpdate()
        {
            using (Adapter adapter = new Adapter("smbus", "58"))
            {
                SerialUpdater updater = adapter.Updater(0x58, CommunicationProtocol.SMBUS_KEYBOARD);
                updater.Commander.OpenComPort(updater.ComPortName);
                Assert.True(updater.FindDevice());

                // CmdFwuInit is reached through SCommander once the port is open and the device is
                // found.
                Assert.True(updater.SCommander.CmdFwuInit());
                updater.Commander.CloseComPort();
            }
        }
    }
}
