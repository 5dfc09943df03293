using System.Diagnostics;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AssemblyFixture(typeof(ICTDiagTool.Tests.ServerFixture))]

namespace ICTDiagTool.Tests;

/// <summary>
/// Runs the local server stand-in on the port Config.json names, on a copy of its data that a
/// test may edit.
/// </summary>
public sealed class ServerFixture : IDisposable
{
    private static readonly string Source = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "stubs", "Server"));
    private readonly Process server;
    public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "ictdiag-server-" + Guid.NewGuid().ToString("N"));

    public ServerFixture()
    {
        if (Listening())
        {
            throw new InvalidOperationException("Port 18080 is already in use; stop the server running there first.");
        }
        Directory.CreateDirectory(DataFolder);
        foreach (string file in Directory.GetFiles(Path.Combine(Source, "data")))
        {
            File.Copy(file, Path.Combine(DataFolder, Path.GetFileName(file)));
        }
        server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Source, "server.py")}\" --port 18080 --data \"{DataFolder}\"") { UseShellExecute = false, RedirectStandardError = true });
        server.BeginErrorReadLine();
        for (int i = 0; i < 100 && !Listening(); i++)
        {
            Thread.Sleep(100);
        }
    }

    public string Information
    {
        get => File.ReadAllText(Path.Combine(DataFolder, "information.json"));
        set => File.WriteAllText(Path.Combine(DataFolder, "information.json"), value);
    }

    private static bool Listening()
    {
        try
        {
            using var client = new TcpClient("127.0.0.1", 18080);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public void Dispose()
    {
        if (!server.HasExited)
        {
            server.Kill();
        }
    }
}

internal static class Commands
{
    /// <summary>Runs the call on another thread; false when it has not returned within 20 seconds.</summary>
    public static bool EndInTime(Func<int> call) => Task.Run(call).Wait(20000);
}

internal static class Ui
{
    public static T Private<T>(object target, string name) =>
        (T)(target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(target)
            ?? target.GetType().GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target));

    /// <summary>Waits until the control shows a loaded page whose URL ends with the name, then runs the script.</summary>
    public static async Task<string> RunWhenLoaded(WebView2 webView, string page, string script)
    {
        for (int i = 0; i < 300; i++)
        {
            if (webView.CoreWebView2 != null && webView.Source != null && webView.Source.ToString().EndsWith(page)
                && await webView.CoreWebView2.ExecuteScriptAsync("document.readyState") == "\"complete\"")
            {
                return await webView.CoreWebView2.ExecuteScriptAsync(script);
            }
            await Task.Delay(100);
        }
        throw new TimeoutException(page + " did not load");
    }

    /// <summary>Shows the form modally; the action runs once it is shown, and the form closes after a minute at most.</summary>
    public static DialogResult ShowDialog(Form form, Func<Task> action)
    {
        form.Shown += async (s, e) =>
        {
            var timeout = new System.Windows.Forms.Timer { Interval = 60000 };
            timeout.Tick += (t, a) => { timeout.Stop(); form.Close(); };
            timeout.Start();
            await action();
        };
        return form.ShowDialog();
    }
}
