/*
 * Test fixture that runs the serial adapter program under mono and hands out SerialUpdater objects
 * aimed at its port. The constructor starts the process and blocks until it prints the port name.
 * Each test wraps it in using, so Dispose ends the process before the next test starts its own.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace GenericHid.Tests
{
    /// <summary>
    /// Runs the serial adapter stand-in (stubs/SerialAdapter) with one keyboard chip behind it.
    /// </summary>
    sealed class Adapter : IDisposable
    {
        readonly Process process;
        public readonly string PortName;

        public Adapter(string protocol, string address)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            string exe = Path.Combine(dir, "stubs", "SerialAdapter", "bin", "Debug", "net48", "SerialAdapter.exe");
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + protocol + " " + address)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The adapter's first line of standard output is its port name, and this read waits
            // for it.
            PortName = process.StandardOutput.ReadLine();
        }

        /// <summary>
        /// A SerialUpdater set up as Serial Updater > Settings leaves it.
        /// </summary>
        public SerialUpdater Updater(byte address, CommunicationProtocol protocol)
        {
            SerialUpdater updater = new SerialUpdater();
            updater.SetSettings(PortName, address, protocol);
            return updater;
        }

        /// <summary>
        /// Kills the process and then waits for it to exit, so it has ended before the next adapter
        /// starts.
        /// </summary>
        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
