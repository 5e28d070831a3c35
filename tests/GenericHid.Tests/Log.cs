using System.Linq;
using System.Windows.Forms;

namespace GenericHid.Tests
{
    /// <summary>
    /// Points the program's log (Common.lstResults) at a fresh list box and reads it back.
    /// </summary>
    static class Log
    {
        public static void Start()
        {
            Common.lstResults = new ListBox();
        }

        public static string Text
        {
            get { return string.Join("\n", Common.lstResults.Items.Cast<object>()); }
        }
    }
}
