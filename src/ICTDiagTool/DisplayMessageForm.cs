/*
 * Shows one of the Error_*.html pages in a WebView2 control and closes with DialogResult.OK once
 * the page posts an unsigned number, which the caller reads from Response. Unless the command line
 * has -outsideresource, the constructor passes each of the four embedded page names to
 * ResourceUtils.CopyResourceFile. ShowMessage has to set the page before the form is shown,
 * because the Shown handler loads HtmlPath. WebView2 is set up on the first showing only and its
 * task is kept, so later showings just navigate.
 */
using System.ComponentModel;
using Microsoft.Web.WebView2.Core;

namespace ICTDiagTool
{
    /// <summary>
    /// メッセージ画面. エラーページ(Error_*.html)を表示し、ページの選択結果を Response に返す
    /// （1:終了・閉じる、2:ページのもう一方の操作）
    /// </summary>
    public partial class DisplayMessageForm : Form
    {
        [DefaultValue(0)]
        public uint Response { get; set; }

        private string HtmlPath { get; set; }
        private Task initializeTask;
        private delegate void CloseDelegate();

        public DisplayMessageForm()
        {
            string[] resourceFileName = {"ICTDiagTool.Properties.Resources.Error_Internet.html",
                                         "ICTDiagTool.Properties.Resources.Error_Server.html",
                                         "ICTDiagTool.Properties.Resources.Error_Version.html",
                                         "ICTDiagTool.Properties.Resources.Error_Service.html"};
            Response = 0;
            HtmlPath = "";
            initializeTask = null;
            InitializeComponent();

            //外部リソース使用のオプションが無いと、内蔵リソース使用
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "-outsideresource") == -1)
            {
                foreach (string name in resourceFileName)
                {
                    if (!ResourceUtils.CopyResourceFile("", name, ""))
                    {
                        DialogResult = DialogResult.Abort;
                    }
                }
            }
        }

        /// <summary>
        /// 表示するページを指定する
        /// </summary>
        public void ShowMessage(string path)
        {
            HtmlPath = path;
            // Clearing Response keeps a reused form from reporting the previous page's choice.
            Response = 0;
        }

        private async Task InitializeWebView2Async()
        {
            var env = await CoreWebView2Environment.CreateAsync(null, Environment.ExpandEnvironmentVariables(@"%windir%\temp\webview2cache"), new CoreWebView2EnvironmentOptions());
            await webView2_Message.EnsureCoreWebView2Async(env);
            webView2_Message.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webView2_Message.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            webView2_Message.CoreWebView2.Settings.IsStatusBarEnabled = false;
        }

        // 表示のたびに指定されたページを読み込む
        private async void DisplayMessageForm_Shown(object sender, EventArgs e)
        {
            // Only the first showing starts initialization; later ones await the finished task.
            initializeTask ??= InitializeWebView2Async();
            await initializeTask;
            // new Uri throws on the empty path the constructor sets, so ShowMessage must be called
            // first.
            webView2_Message.Source = new Uri(HtmlPath);
        }

        // ページからの応答（"1" または "2"）を受け取って画面を閉じる
        private void webView2_Message_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Text that is not an unsigned number, such as "abc" or "-1", is ignored and the form
            // stays open.
            if (uint.TryParse(e.TryGetWebMessageAsString(), out uint response))
            {
                Response = response;
                // Invoke from a worker thread runs CloseWithOK on the UI thread once this handler
                // has returned.
                Task.Run(() =>
                {
                    Invoke(new CloseDelegate(CloseWithOK));
                });
            }
        }

        private void CloseWithOK()
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
