// Stand-in for the Microsoft.Web.WebView2.Core types that the tool calls (WebView2 needs Windows'
// Edge runtime). A CoreWebView2 drives one Debian Chromium window over the DevTools protocol.
using System.Text.Json;

namespace Microsoft.Web.WebView2.Core
{
    public class CoreWebView2EnvironmentOptions
    {
        public CoreWebView2EnvironmentOptions(string additionalBrowserArguments = null, string language = null,
            string targetCompatibleBrowserVersion = null, bool allowSingleSignOnUsingOSPrimaryAccount = false,
            object customSchemeRegistrations = null)
        {
            // Only the extra browser arguments are kept here; the language and the other arguments
            // are dropped, while WebView2 applies them.
            AdditionalBrowserArguments = additionalBrowserArguments ?? "";
        }

        public string AdditionalBrowserArguments { get; set; }
    }

    public class CoreWebView2Environment
    {
        public string BrowserExecutableFolder { get; private set; }
        public CoreWebView2EnvironmentOptions Options { get; private set; }

        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null,
            string userDataFolder = null, CoreWebView2EnvironmentOptions options = null)
        {
            // The user-data folder is not shared: each control gets a fresh profile of its own.
            return Task.FromResult(new CoreWebView2Environment
            {
                BrowserExecutableFolder = browserExecutableFolder,
                Options = options ?? new CoreWebView2EnvironmentOptions(),
            });
        }
    }

    public class CoreWebView2Settings
    {
        /// <summary>
        /// These switches are only stored in this stub; in WebView2, false turns off the context
        /// menus, the accelerator keys and the status bar.
        /// </summary>
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
        public bool AreBrowserAcceleratorKeysEnabled { get; set; } = true;
        public bool IsStatusBarEnabled { get; set; } = true;
    }

    public class CoreWebView2CreationProperties
    {
    }

    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri) { Uri = uri; }
        public string Uri { get; }
        public bool Cancel { get; set; }
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess) { IsSuccess = isSuccess; }
        public bool IsSuccess { get; }
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string message;
        internal CoreWebView2WebMessageReceivedEventArgs(string source, string message)
        {
            Source = source;
            this.message = message;
        }
        public string Source { get; }
        /// <summary>
        /// Returns the text even when the page posted an object, which arrives as JSON text,
        /// whereas WebView2 throws for a message that was not a string.
        /// </summary>
        public string TryGetWebMessageAsString() => message;
    }

    public class CoreWebView2NewWindowRequestedEventArgs : EventArgs
    {
        internal CoreWebView2NewWindowRequestedEventArgs(string uri) { Uri = uri; }
        public string Uri { get; }
        public bool Handled { get; set; }
    }

    /// <summary>
    /// The page side of a control: script, messages and new windows of one Chromium page target.
    /// </summary>
    public class CoreWebView2
    {
        private readonly DevToolsBrowser browser;

        internal CoreWebView2(DevToolsBrowser browser)
        {
            this.browser = browser;
        }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;
        public event EventHandler<CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;

        /// <summary>
        /// Returns the script's result as JSON text, as WebView2 does ("null" for undefined).
        /// </summary>
        public async Task<string> ExecuteScriptAsync(string javaScript)
        {
            JsonElement reply = await browser.SendToPageAsync("Runtime.evaluate",
                new { expression = javaScript, returnByValue = true });
            if (reply.TryGetProperty("exceptionDetails", out _) || !reply.GetProperty("result").TryGetProperty("value", out JsonElement value))
            {
                return "null";
            }
            return value.GetRawText();
        }

        internal void OnWebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e) => WebMessageReceived?.Invoke(sender, e);

        internal bool OnNewWindowRequested(string uri)
        {
            var e = new CoreWebView2NewWindowRequestedEventArgs(uri);
            NewWindowRequested?.Invoke(this, e);
            return e.Handled;
        }
    }
}
