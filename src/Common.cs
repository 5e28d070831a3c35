/*
 * Static helpers route result text into one list box taken from the main form, drop mouse clicks
 * queued during blocking work, and report exceptions in a message box. The frm setter must run
 * before any display call, since lstResults starts null and DisplayResultNextLine and
 * DisplayResultSameLine use it without a guard.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace GenericHid
{
    class Common
    {
        static public ListBox lstResults = null;

        /// <summary>
        /// The form whose lstResults receives every display call.
        /// </summary>
        static public frmMain frm
        {
            set { lstResults = value.lstResults; }
        }

        /// <summary>
        /// Swallows mouse messages during one DoEvents.
        /// </summary>
        class MouseMessageFilter : IMessageFilter
        {
            public bool PreFilterMessage(ref Message m)
            {
                // Returning true removes the message from the queue, so DoEvents never dispatches
                // it to a control.
                return m.Msg >= 0x0200 && m.Msg <= 0x020E;   // WM_MOUSEFIRST..WM_MOUSELAST
            }
        }

        /// <summary>
        /// Drops the mouse messages queued while a blocking operation ran, so a click made
        /// meanwhile does not fire a button that is enabled again.
        /// </summary>
        public static void FlushMouseMessages()
        {
            MouseMessageFilter filter = new MouseMessageFilter();
            Application.AddMessageFilter(filter);
            try
            {
                // DoEvents handles the messages already queued while the filter discards the mouse
                // ones; the finally block removes the filter even if a handler throws.
                Application.DoEvents();
            }
            finally
            {
                Application.RemoveMessageFilter(filter);
            }
        }

        public static void HandleException(string moduleName, Exception e)
        {
            try
            {
                // Any failure while building or showing the message is caught below and only
                // written to debug output.
                string message = "Exception: " + e.Message + Environment.NewLine + "Module: " + moduleName + Environment.NewLine + "Method: " + e.TargetSite.Name;
                string caption = "Unexpected Exception";
                MessageBoxButtons buttons = MessageBoxButtons.OK;
                MessageBox.Show(message, caption, buttons);
                Debug.Write(message);
            }
            catch (Exception exc)
            {
                Debug.WriteLine("HandleException: " + exc.Message);
            }
        }

        public static void DisplayResultNextLine(string result)
        {
            lstResults.Items.Add(result);
            lstResults.Refresh();
            // Selecting the newest item scrolls the list so it stays visible.
            lstResults.SelectedIndex = lstResults.Items.Count - 1;
        }

        public static void DisplayResultSameLine(string result)
        {
            // This appends to the last item; on an empty list the index is -1 and the indexer
            // throws, so a DisplayResultNextLine call must come first.
            lstResults.Items[lstResults.Items.Count - 1] += result;
            lstResults.Refresh();
        }

        public static void ScrollToBottomOfResultList()
        {
            try
            {
                // On an empty list the index is -1, which clears the selection; any exception is
                // ignored.
                lstResults.SelectedIndex = lstResults.Items.Count - 1;
            }
            catch (Exception)
            {
            }
        }

        public static void DisplayProgress()
        {
            try
            {
            }
            catch (Exception)
            {
            }
        }
    }
}
