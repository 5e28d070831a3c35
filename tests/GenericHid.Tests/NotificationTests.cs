/*
 * Runs the real main form and drives its device notifications by plugging the simulated chip in
 * and out. It pumps Windows messages on the test thread until expected log lines appear. It checks
 * that each plug-in programs the chip while chkAutoincrement is checked and stops once it is
 * cleared.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GenericHid.Tests
{
    public class NotificationTests
    {
        /// <summary>
        /// Runs the form's messages until its log holds the text count times.
        /// </summary>
        static void PumpUntil(string text, int count = 1)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (Occurrences(text) < count && watch.ElapsedMilliseconds < 20000)
            {
                // DoEvents runs the form's queued messages, including its device notifications, on
                // this thread, and PumpUntil gives up after 20 seconds.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(Occurrences(text) >= count, text + " not logged:\n" + Log.Text);
        }

        static int Occurrences(string text)
        {
            return Common.lstResults.Items.Cast<object>().Count(line => line.ToString().Contains(text));
        }

        [Fact]
        public void ChipsPluggedInAreProgrammedWhileAutomaticProgramIsChecked()
        {
            Chip.PullOut();
            frmMain form = new frmMain();
            form.Show();
            try
            {
                // MyProgrammer is a private field of frmMain, so it is read through reflection to
                // load a matrix image before the chip appears.
                Programmer programmer = (Programmer)typeof(frmMain).GetField("MyProgrammer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                programmer.Load(Chip.TempFile(Chip.Pattern(2560, 11)));

                Chip.PlugIn("SK51");
                PumpUntil("Program --- OK (1)");
                Chip.PullOut();
                PumpUntil("FlexMatrix device is removed.");
                Chip.PlugIn("SK51");
                PumpUntil("Program --- OK (2)");
                Assert.Contains("My device attached.\nDevice is found.", Log.Text);

                // Once chkAutoincrement is cleared, the next plug-in is reported but must not
                // start a third programming run.
                form.chkAutoincrement.Checked = false;
                Chip.PullOut();
                PumpUntil("FlexMatrix device is removed.", 2);
                Chip.PlugIn("SK51");
                PumpUntil("My device attached.", 2);
                // About one extra second of pumping gives a late programming run time to appear
                // before the negative checks.
                for (int i = 0; i < 50; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Assert.DoesNotContain("Program --- OK (3)", Log.Text);
                Assert.Equal(2, programmer.ProgramCounter);
            }
            finally
            {
                // Pulling the chip out in finally leaves later tests with no chip attached, even
                // when an assertion fails.
                form.Close();
                Chip.PullOut();
            }
        }
    }
}
