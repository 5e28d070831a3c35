using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace HID_Test_Application
{
    class Common
    {
        /// <summary>
        /// Must be assigned before any display call; these methods never check for null.
        /// </summary>
        static public ListBox lstResults = null;

        public static void HandleException(string moduleName, Exception e)
        {
            // A null TargetSite or failed dialog lands in the catch, so reporting never throws
            // itself.
            try
            {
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
            lstResults.SelectedIndex = lstResults.Items.Count - 1;
        }

        public static void DisplayResultSameLine(string result)
        {
            // Needs at least one line already in the list; on an empty list the index is -1 and
            // this throws.
            lstResults.Items[lstResults.Items.Count - 1] += result;
            lstResults.Refresh();
        }

        public static void ScrollToBottomOfResultList()
        {
            try
            {
                // Selecting the last entry scrolls it into view; an empty list gives -1, clearing
                // the selection.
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
