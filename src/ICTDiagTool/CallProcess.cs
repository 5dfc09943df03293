using System.Diagnostics;


namespace ICTDiagTool;

/// <summary>
/// プロセスの起動を行うためのクラスです。<br />
/// 起動したプロセスの標準出力を取得したい場合は、StandardOutputを参照してください。<br />
/// 起動したプロセスの標準エラーを取得したい場合は、StandardErrorを参照してください。
/// </summary>
public class CallProcess
{
    /// <summary>
    /// 起動した子プロセスの標準出力
    /// </summary>
    public string StandardOutput { get; set; }
    /// <summary>
    /// 起動した子プロセスの標準エラー
    /// </summary>
    public string StandardError { get; set; }
    /// <summary>
    /// Holds the running child only during ExecCmd; it is null at all other times.
    /// </summary>
    public Process? hProcess { get; set; }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public CallProcess()
    {
        StandardOutput = "";
        StandardError = "";
    }

    /// <summary>
    /// コマンドラインを起動するための関数
    /// </summary>
    /// <param name="cmd">実行コマンド</param>
    /// <param name="arg">コマンドラインの引数</param>
    /// <param name="waitsec">起動したコマンドラインの終了を待つ時間[秒]<br />
    /// 0を指定すると、起動した子プロセスの終了を待たない<br />
    /// 負の値を設定すると、起動した子プロセスが終了するまで待つ</param>
    /// <returns>起動したプロセスの終了コード</returns>
    public int ExecCmd(string cmd, string arg, int waitsec)
    {
        ProcessStartInfo proc = new ProcessStartInfo();
        int exitCode = 0;

        try
        {
            StandardOutput = "";
            StandardError = "";
            proc.FileName = cmd;
            proc.Arguments = arg;
            proc.CreateNoWindow = true;
            proc.UseShellExecute = false;
            proc.RedirectStandardOutput = true;
            proc.RedirectStandardError = true;
            
            // Output is redirected; both streams are read while the child runs, so neither pipe
            // can fill up and stall it.
            hProcess = Process.Start(proc);
            Task<string> stdout = hProcess!.StandardOutput.ReadToEndAsync();
            Task<string> stderr = hProcess!.StandardError.ReadToEndAsync();

            if (waitsec != 0)
            {
                // 終了時間を決定
                if (waitsec < 0)
                {
                    // WaitForExit(-1) waits with no time limit.
                    waitsec = -1;
                }
                else
                {
                    // Seconds are converted to the milliseconds WaitForExit expects; 10 becomes
                    // 10000.
                    waitsec = waitsec * 1000;
                }

                if (hProcess != null)
                {
                    // 起動したプロセスの終了を待つ
                    hProcess.WaitForExit(waitsec);
                }
            }
            
            // プロセスの標準出力、標準エラーの値を取得する
            // If it was not waited for, or the wait timed out, the child is still running: its
            // output is left unread, and ExitCode throws so the result becomes -1.
            if (hProcess!.HasExited)
            {
                StandardOutput = stdout.Result;
                StandardError = stderr.Result;
            }
            exitCode = hProcess!.ExitCode;
        }
        catch (Exception)
        {
            // -1 covers both a failed start and an error while reading, so a child that itself
            // returns -1 looks the same.
            exitCode = -1;
        }

        // Runs on both success and failure so the handle is never kept after the call. An exited
        // child has no window to close (Mono throws for it instead of returning false).
        if (hProcess != null)
        {
            if (!hProcess.HasExited)
            {
                hProcess.CloseMainWindow();
            }
            hProcess.Close();
        }

        // Clearing it lets Cancel tell that no process is running any more.
        hProcess = null;

        return exitCode;
    }

    /// <summary>
    /// 標準出力の値を印刷する
    /// </summary>
    public void PrintStdout()
    {
        Console.WriteLine(StandardOutput);
    }

    /// <summary>
    /// 標準エラーの値を印刷する
    /// </summary>
    public void PrintStderr()
    {
        Console.WriteLine(StandardError);
    }
    
    /// <summary>
    /// 起動したプロセスをキャンセルするための関数
    /// </summary>
    public void Cancel()
    {
        // A child without a window is killed; ExecCmd, which is waiting for it, then releases the
        // handle.
        Process? running = hProcess;
        if (running != null && !running.HasExited && !running.CloseMainWindow())
        {
            running.Kill();
        }
    }

}
