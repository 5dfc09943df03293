/*
 * Runs Programs\Self-Shindan-Tool.exe beside the application through CallProcess.ExecCmd and shows
 * a message box when the returned code is nonzero.
 */
using System;
using System.Windows.Forms;

namespace ICTDiagTool
{
	internal static class ICTDiagLaunch
	{
		/// <summary>
		///  The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main()
		{
			var LocalPath = "";
			var ProcessManage = new CallProcess();

			LocalPath = AppContext.BaseDirectory.TrimEnd('\\') + "\\";

			LocalPath += "Programs\\Self-Shindan-Tool.exe";

			//セルフ診断ツールの起動
			var RtnCode = ProcessManage.ExecCmd(LocalPath, "", 0);

			// ExecCmd still waits for the tool to exit, so nonzero means a failed start (-1) or
			// the tool's own nonzero exit code.
			if (RtnCode != 0)
			{
				MessageBox.Show("セルフ診断ツールを起動できませんでした。");
			}
		}
	}
}
