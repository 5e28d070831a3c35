/*
 * Runs the main form as a Windows Forms application and keeps it reachable through a static field.
 */
using System.IO.Ports;
using System.Security.Permissions;
using System.Windows.Forms;
using GenericHid;

namespace GenericHid
{
	public class GenericHid
	{
		internal static frmMain FrmMy;
		[System.STAThread]
		public static void Main()
		{
			FrmMy = new frmMain();
			System.Windows.Forms.Application.Run(FrmMy);
		}
	}
}
