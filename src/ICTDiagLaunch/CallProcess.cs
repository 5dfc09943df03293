using System;
using System.Diagnostics;

namespace ICTDiagTool
{
	//プロセス起動に関する機能群
	public class CallProcess
	{
		public CallProcess()
		{
			StandardOutput = "";
			StandardError = "";
		}

		public string StandardOutput { get; set; }
		public string StandardError { get; set; }

		//外部コマンド実行(終了コードで成功可否判定する場合は、ReturnCode 0=成功、外＝失敗)
		public int ExecCmd(string cmd, string arg, int waitsec)
		{
			var pStartInfo = new ProcessStartInfo();
			var ReturnCode = 0;

			try
			{
				StandardOutput = "";
				StandardError = "";

				//プロセスのスタート情報を設定
				pStartInfo.FileName = cmd;
				pStartInfo.Arguments = arg;
				pStartInfo.CreateNoWindow = true;

				//必要パラメータ
				pStartInfo.UseShellExecute = false;
				pStartInfo.RedirectStandardOutput = true;
				pStartInfo.RedirectStandardError = true;

				//PG起動
				using var ExeProcess = Process.Start(pStartInfo);
				// Both outputs are read while the child runs, so neither pipe can fill up and stall it.
				var OutputTask = ExeProcess.StandardOutput.ReadToEndAsync();
				var ErrorTask = ExeProcess.StandardError.ReadToEndAsync();

				// Zero skips waiting; negative waits with no limit (-1); positive is seconds, e.g.
				// 5 becomes 5000 ms.
				if (waitsec != 0)
				{
					if (waitsec < 0)
					{
						waitsec = -1; //終了まで待つ
					}
					else
					{
						waitsec = waitsec * 1000; //ms指定
					}
					ExeProcess.WaitForExit(waitsec);
				}

				// The reads end when the child closes its output; the child may not have exited yet
				// then, so it is waited for before ExitCode is read.
				StandardOutput = OutputTask.Result; //標準出力を記録する場合
				StandardError = ErrorTask.Result; //標準エラー出力を記録する場合
				ExeProcess.WaitForExit();
				ReturnCode = ExeProcess.ExitCode;
			}
			catch (Exception)
			{
				// Any failure to start, read or get the exit code yields -1, indistinguishable
				// from a child exiting with -1.
				ReturnCode = -1;
			}

			return ReturnCode;
		}

		public void PrintStdout()
		{
			Console.WriteLine(StandardOutput);
		}
		public void PrintStderr()
		{
			Console.WriteLine(StandardError);
		}

	}
}
