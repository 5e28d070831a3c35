/*
 * Drives the simulated USB chip through a file whose path is given in an environment variable, and
 * builds test data files and byte patterns.
 */
using System;
using System.IO;
using Xunit;

namespace GenericHid.Tests
{
    /// <summary>
    /// Plugs the simulated USB chip in (or pulls it out) through its attach file.
    /// </summary>
    static class Chip
    {
        /// <summary>
        /// The GUID makes the attach file name unique to this test run.
        /// </summary>
        static readonly string AttachFile = Path.Combine(Path.GetTempPath(), "sim-hid-chip-" + Guid.NewGuid().ToString("N"));

        public static void PlugIn(string kind)
        {
            // Pulling out first means every plug-in starts from a detached chip, and the check in
            // PullOut confirms it.
            PullOut();
            Environment.SetEnvironmentVariable(SimulatedChip.AttachVariable, AttachFile);
            File.WriteAllText(AttachFile, kind);
        }

        public static void PullOut()
        {
            // The variable is set before deleting, so SimulatedChip.Attached looks at this run's
            // file when the assertion checks that no chip is attached.
            Environment.SetEnvironmentVariable(SimulatedChip.AttachVariable, AttachFile);
            File.Delete(AttachFile);
            Assert.Null(SimulatedChip.Attached);
        }

        public static string TempFile(byte[] content)
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, content);
            return file;
        }

        public static byte[] Pattern(int size, int seed)
        {
            byte[] data = new byte[size];
            // Example for seed 3: bytes are 1, 4, 7, 10 and so on, wrapping modulo 256.
            for (int i = 0; i < size; i++) data[i] = (byte)(i * seed + 1);
            return data;
        }
    }
}
