// Stand-in helper for the WebView2 control: one Debian Chromium process driven over the DevTools
// protocol (--remote-debugging-port=0, its DevToolsActivePort file, a browser-level WebSocket with a
// flattened session on the page target).
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace Microsoft.Web.WebView2.Core
{
    internal class DevToolsBrowser : IDisposable
    {
        private static readonly ConcurrentDictionary<DevToolsBrowser, bool> running = new ConcurrentDictionary<DevToolsBrowser, bool>();

        private readonly ConcurrentDictionary<int, TaskCompletionSource<JsonElement>> pending = new ConcurrentDictionary<int, TaskCompletionSource<JsonElement>>();
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
        private readonly HashSet<string> announcedWindows = new HashSet<string>();
        private Process process;
        private string profileFolder;
        private string targetId;
        private string sessionId;
        private int windowId;
        private int lastId;

        /// <summary>Raised on the receive thread with the method name and its params.</summary>
        public event Action<string, JsonElement> PageEvent;
        /// <summary>Raised on the receive thread when the page opens a window; true closes it.</summary>
        public Func<string, bool> WindowOpened;

        static DevToolsBrowser()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) => CloseAll();
            AppDomain.CurrentDomain.UnhandledException += (s, e) => CloseAll();
        }

        private static void CloseAll()
        {
            foreach (var browser in running.Keys)
            {
                browser.Dispose();
            }
        }

        public async Task StartAsync(Rectangle bounds, string extraArguments)
        {
            profileFolder = Path.Combine(Path.GetTempPath(), "webview2-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(profileFolder, "Default"));
            File.WriteAllText(Path.Combine(profileFolder, "Default", "Preferences"), "{\"translate\":{\"enabled\":false}}");
            var startInfo = new ProcessStartInfo("chromium")
            {
                Arguments = "--no-sandbox --no-first-run --no-default-browser-check --disable-gpu --disable-quic"
                    + " --disable-background-networking --disable-component-update --disable-sync --disable-features=Translate,TranslateUI --test-type --lang=ja"
                    + " --remote-debugging-port=0 --user-data-dir=\"" + profileFolder + "\""
                    + $" --window-position={bounds.X},{bounds.Y} --window-size={Math.Max(bounds.Width, 100)},{Math.Max(bounds.Height, 100)}"
                    + " " + extraArguments + " --app=data:text/html,",
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            };
            process = Process.Start(startInfo);
            running[this] = true;
            process.ErrorDataReceived += (s, e) => { };
            process.OutputDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            process.BeginOutputReadLine();

            string portFile = Path.Combine(profileFolder, "DevToolsActivePort");
            string[] lines = null;
            for (int i = 0; i < 300 && (lines == null || lines.Length < 2); i++)
            {
                await Task.Delay(100);
                if (File.Exists(portFile))
                {
                    lines = File.ReadAllLines(portFile);
                }
            }
            if (lines == null || lines.Length < 2)
            {
                throw new InvalidOperationException("Chromium did not open its DevTools port.");
            }
            await socket.ConnectAsync(new Uri("ws://127.0.0.1:" + lines[0].Trim() + lines[1].Trim()), CancellationToken.None);
            _ = Task.Run(ReceiveLoop);

            await SendAsync("Target.setDiscoverTargets", new { discover = true }, null);
            JsonElement targets = await SendAsync("Target.getTargets", new { }, null);
            foreach (JsonElement info in targets.GetProperty("targetInfos").EnumerateArray())
            {
                if (info.GetProperty("type").GetString() == "page")
                {
                    targetId = info.GetProperty("targetId").GetString();
                    break;
                }
            }
            JsonElement attached = await SendAsync("Target.attachToTarget", new { targetId, flatten = true }, null);
            sessionId = attached.GetProperty("sessionId").GetString();
            windowId = (await SendAsync("Browser.getWindowForTarget", new { targetId }, null)).GetProperty("windowId").GetInt32();
            await SendToPageAsync("Page.enable", new { });
            await SendToPageAsync("Runtime.enable", new { });
            await SendToPageAsync("Runtime.addBinding", new { name = "__webviewPostMessage" });
            await SendToPageAsync("Page.addScriptToEvaluateOnNewDocument", new
            {
                source = "window.chrome = window.chrome || {}; window.chrome.webview = { postMessage: function (m) {"
                    + " window.__webviewPostMessage(typeof m === 'string' ? m : JSON.stringify(m)); } };"
            });
        }

        public Task<JsonElement> SendToPageAsync(string method, object parameters) => SendAsync(method, parameters, sessionId);

        public Task SetBoundsAsync(Rectangle bounds, bool visible)
        {
            // A window manager may be missing (Xvfb): a hidden control's window is also moved off screen.
            object windowBounds = visible
                ? new { left = bounds.X, top = bounds.Y, width = Math.Max(bounds.Width, 100), height = Math.Max(bounds.Height, 100), windowState = "normal" }
                : new { left = -32000, top = -32000, width = Math.Max(bounds.Width, 100), height = Math.Max(bounds.Height, 100), windowState = "normal" };
            return SendAsync("Browser.setWindowBounds", new { windowId, bounds = windowBounds }, null);
        }

        private async Task<JsonElement> SendAsync(string method, object parameters, string session)
        {
            int id = Interlocked.Increment(ref lastId);
            var reply = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[id] = reply;
            string text = session == null
                ? JsonSerializer.Serialize(new { id, method, @params = parameters })
                : JsonSerializer.Serialize(new { id, method, @params = parameters, sessionId = session });
            await sendLock.WaitAsync();
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                sendLock.Release();
            }
            return await reply.Task;
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[65536];
            var message = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage)
                    {
                        continue;
                    }
                    JsonElement root = JsonDocument.Parse(message.ToArray()).RootElement;
                    message.SetLength(0);
                    Dispatch(root);
                }
            }
            catch (Exception)
            {
                // The browser went away: pending calls fail below.
            }
            foreach (var reply in pending.Values)
            {
                reply.TrySetException(new InvalidOperationException("Chromium closed."));
            }
        }

        private void Dispatch(JsonElement root)
        {
            if (root.TryGetProperty("id", out JsonElement idElement))
            {
                if (pending.TryRemove(idElement.GetInt32(), out var reply))
                {
                    if (root.TryGetProperty("error", out JsonElement error))
                    {
                        reply.TrySetException(new InvalidOperationException(error.GetRawText()));
                    }
                    else
                    {
                        reply.TrySetResult(root.GetProperty("result"));
                    }
                }
                return;
            }
            string method = root.GetProperty("method").GetString();
            JsonElement parameters = root.TryGetProperty("params", out JsonElement p) ? p : default;
            if (method == "Target.targetCreated" || method == "Target.targetInfoChanged")
            {
                JsonElement info = parameters.GetProperty("targetInfo");
                string url = info.GetProperty("url").GetString();
                string id = info.GetProperty("targetId").GetString();
                if (info.GetProperty("type").GetString() == "page" && id != targetId
                    && info.TryGetProperty("openerId", out JsonElement opener) && opener.GetString() == targetId
                    && url.Length > 0 && url != "about:blank" && announcedWindows.Add(id))
                {
                    if (WindowOpened?.Invoke(url) == true)
                    {
                        _ = SendAsync("Target.closeTarget", new { targetId = id }, null);
                    }
                }
            }
            else if (root.TryGetProperty("sessionId", out JsonElement session) && session.GetString() == sessionId)
            {
                PageEvent?.Invoke(method, parameters);
            }
        }

        public void Dispose()
        {
            if (!running.TryRemove(this, out _))
            {
                return;
            }
            try
            {
                if (socket.State == WebSocketState.Open)
                {
                    SendAsync("Browser.close", new { }, null).Wait(2000);
                }
            }
            catch (Exception)
            {
                // Closing anyway below.
            }
            try
            {
                if (!process.WaitForExit(3000))
                {
                    process.Kill();
                    process.WaitForExit(3000);
                }
            }
            catch (Exception)
            {
                // Already gone.
            }
            try
            {
                Directory.Delete(profileFolder, true);
            }
            catch (Exception)
            {
                // A profile left in the temp folder does no harm.
            }
        }
    }
}
