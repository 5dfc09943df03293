// Stand-in for the Microsoft.Web.WebView2.WinForms control (WebView2 needs Windows' Edge runtime):
// the page is shown in a Debian Chromium window kept over the control's screen bounds, hidden with
// the control and closed with it.
using System.ComponentModel;
using System.Drawing;
using System.Text.Json;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control, ISupportInitialize
    {
        private DevToolsBrowser browser;
        private Uri source;
        private Uri pendingSource;
        private Rectangle shownBounds;
        private bool shown;
        private readonly System.Windows.Forms.Timer placementTimer = new System.Windows.Forms.Timer { Interval = 250 };

        public WebView2()
        {
            placementTimer.Tick += (s, e) => PlaceWindow();
        }

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        [Browsable(false)]
        public CoreWebView2 CoreWebView2 { get; private set; }
        /// <summary>
        /// AllowExternalDrop, DefaultBackgroundColor and ZoomFactor are only stored in this stub;
        /// WebView2 applies them to the page.
        /// </summary>
        public bool AllowExternalDrop { get; set; }
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        public Color DefaultBackgroundColor { get; set; }
        public double ZoomFactor { get; set; } = 1D;

        /// <summary>
        /// Setting it raises NavigationStarting, then navigates; before the control is ready the
        /// navigation waits for EnsureCoreWebView2Async.
        /// </summary>
        public Uri Source
        {
            get => source;
            set
            {
                // Before initialization the URI is only held here; WebView2 instead starts
                // initializing with default settings when Source is set.
                if (CoreWebView2 == null)
                {
                    pendingSource = value;
                    return;
                }
                Navigate(value);
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public async Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (CoreWebView2 != null)
            {
                return;
            }
            environment ??= await CoreWebView2Environment.CreateAsync();
            var started = new DevToolsBrowser();
            shownBounds = ScreenBounds();
            shown = IsShown();
            await started.StartAsync(shown ? shownBounds : new Rectangle(-32000, -32000, shownBounds.Width, shownBounds.Height),
                environment.Options.AdditionalBrowserArguments);
            browser = started;
            CoreWebView2 = new CoreWebView2(browser);
            browser.PageEvent += OnPageEvent;
            browser.WindowOpened = url => (bool)Invoke(new Func<bool>(() => CoreWebView2.OnNewWindowRequested(url)));
            placementTimer.Start();
            if (pendingSource != null)
            {
                Navigate(pendingSource);
                pendingSource = null;
            }
        }

        private void Navigate(Uri uri)
        {
            var starting = new CoreWebView2NavigationStartingEventArgs(uri.ToString());
            // NavigationStarting is raised only for navigations set through Source, whereas
            // WebView2 also raises it for navigations the page starts itself, such as a followed
            // link.
            NavigationStarting?.Invoke(this, starting);
            if (starting.Cancel)
            {
                return;
            }
            source = uri;
            _ = NavigateAsync(uri);
        }

        private async Task NavigateAsync(Uri uri)
        {
            // A file path built with backslashes is opened as the file Mono's path mapping gives.
            string url = uri.IsFile ? "file://" + uri.LocalPath.Replace('\\', '/').Replace("//", "/") : uri.AbsoluteUri;
            bool success;
            try
            {
                JsonElement reply = await browser.SendToPageAsync("Page.navigate", new { url });
                success = !reply.TryGetProperty("errorText", out _);
            }
            catch (Exception)
            {
                success = false;
            }
            if (!success)
            {
                NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(false));
            }
        }

        private void OnPageEvent(string method, JsonElement parameters)
        {
            if (IsDisposed || !IsHandleCreated)
            {
                return;
            }
            if (method == "Page.frameNavigated" && !parameters.GetProperty("frame").TryGetProperty("parentId", out _))
            {
                string url = parameters.GetProperty("frame").GetProperty("url").GetString();
                BeginInvoke(new Action(() => source = new Uri(url)));
            }
            else if (method == "Page.loadEventFired")
            {
                BeginInvoke(new Action(() => NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(true))));
            }
            else if (method == "Runtime.bindingCalled" && parameters.GetProperty("name").GetString() == "__webviewPostMessage")
            {
                string message = parameters.GetProperty("payload").GetString();
                BeginInvoke(new Action(() =>
                {
                    var e = new CoreWebView2WebMessageReceivedEventArgs(source?.ToString() ?? "", message);
                    WebMessageReceived?.Invoke(this, e);
                    CoreWebView2?.OnWebMessageReceived(CoreWebView2, e);
                }));
            }
        }

        private bool IsShown()
        {
            Form form = FindForm();
            return Visible && form != null && form.Visible && form.WindowState != FormWindowState.Minimized && IsHandleCreated;
        }

        private Rectangle ScreenBounds() => IsHandleCreated ? RectangleToScreen(ClientRectangle) : new Rectangle(0, 0, Width, Height);

        private void PlaceWindow()
        {
            bool nowShown = IsShown();
            Rectangle bounds = ScreenBounds();
            if (browser == null || (nowShown == shown && bounds == shownBounds))
            {
                return;
            }
            shown = nowShown;
            shownBounds = bounds;
            _ = browser.SetBoundsAsync(bounds, nowShown).ContinueWith(t => t.Exception);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                placementTimer.Dispose();
                browser?.Dispose();
                browser = null;
            }
            base.Dispose(disposing);
        }
    }
}
