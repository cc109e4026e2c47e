/*
 * Starts the Windows Forms message loop with the main form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace HISClinic
{
	/// <summary>
	/// 程序入口
	/// </summary>
	public class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new frmMainForm());
		}
	}
}
