/*
 * Program entry: enables visual styles and runs the fMain form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace galvovia
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new fMain());
		}
	}
}
