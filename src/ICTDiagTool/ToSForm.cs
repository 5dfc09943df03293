/*
 * Shows the terms-of-use HTML in a WebView2 and reports the user's agreement as DialogResult.OK. A
 * load or navigation failure, like the cancel button, ends the form with Cancel. The constructor
 * starts browser setup without waiting for it. That setup finds or writes out ToS.html in the
 * Resource folder beside the executable, navigates to it, and only then listens for page messages.
 * An "Agreement" message from the page is passed back to the UI thread to close the form.
 * View-only mode, set through SetViewOnly before showing, reaches the page by script once
 * navigation succeeds.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ICTDiagTool
{
    public partial class ToSForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Full path of the terms file, empty until browser setup reaches it. FormClosed checks it
        /// before deleting, and File.Exists on an empty path is false, so a form closed before
        /// setup deletes nothing.
        /// </summary>
        private string TosPath; 

        /// <summary>
        /// 閲覧のみ（同意操作なし）で表示するか
        /// </summary>
        private bool ViewOnly;

        /// <summary>
        /// Lets the pool-thread task in the message handler call Tos_Agreement through Invoke.
        /// </summary>
        private delegate void AgreementDelegate();

        public ToSForm()
        {
            TosPath = "";
            ViewOnly = false;
            InitializeComponent();
            InitializeWebView2Async();
        }
        // ダイアログ結果選択 ではなく あくまでも利用規約同意を検知させる関数
        private void Tos_Agreement()
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK; // 利用規約に同意する
            Close();
            return;
        }
        private void button_Cancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            Close();

            return;
        }
        /// <summary>
        /// Takes effect only if called before navigation completes, since NavigationCompleted reads
        /// the flag once. VersionInfoForm calls it before ShowDialog.
        /// </summary>
        public void SetViewOnly(bool Enable)
        {
            ViewOnly = Enable;
            return;
        }


        /// <summary>
        /// Because this is async void, it runs on after the constructor returns. If the browser
        /// cannot start or the terms file cannot be found, it shows an error and closes the form
        /// with Cancel.
        /// </summary>
        async void InitializeWebView2Async()
        {
            // Goes on once the form is shown, so that a failure below can close it.
            await Task.Yield();
            try
            {
                //　AND-186修正対応。　アプリケーションユーザー名が日本語だと動かない対応
                var userDataFolder = System.Environment.ExpandEnvironmentVariables(@"%windir%\temp\webview2cache");

                // CoreWe2Environment 生成.
                var env = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync( userDataFolder:userDataFolder, options: new Microsoft.Web.WebView2.Core.CoreWebView2EnvironmentOptions());

                // CoreWebViewを生成し WebVirw2 にセットし、環境を設定する。
                await webView2_Terms.EnsureCoreWebView2Async(env);
                // コンテキストメニューを抑制する
                webView2_Terms.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                // ブラウザ用ショートカットを抑制する
                webView2_Terms.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
                webView2_Terms.CoreWebView2.Settings.IsStatusBarEnabled = false;

                // With -outsideresource on the command line, the terms file is expected to be in
                // place already. Without it, the embedded ToS.html resource is handed to
                // ResourceUtils.CopyResourceFile first. Either way the file must then exist at
                // TosPath, or the exception below closes the form.
                int pos = Array.IndexOf(Environment.GetCommandLineArgs(), "-outsideresource");// コマンドライン引数から文字列を取得
                TosPath = System.AppContext.BaseDirectory.TrimEnd('\\') + @"\Resource\ToS.html";
                if (pos == -1)
                {
                    ResourceUtils.CopyResourceFile("", "ICTDiagTool.Properties.Resources.ToS.html", "");
                }

                if (System.IO.File.Exists(TosPath) == true)
                {
                    webView2_Terms.Source = new Uri(TosPath);
                }
                else
                {
                    throw new FileNotFoundException();
                }
            }
            catch (System.Exception)
            {
                System.Windows.Forms.MessageBox.Show("利用規約ファイルが読み込みできませんでした。\n" + "アプリケーションを終了します。", "エラー", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                Close();
                return;
            }

            // Subscribed only after the file was found and navigation started. The catch returns
            // before this line, so a failed setup never listens for agreement.
            webView2_Terms.CoreWebView2.WebMessageReceived += webView2_Terms_WebMessageReceived;
        }

        /// <summary>
        /// Also fires for failed loads. A failure closes the form with Cancel, the same as the
        /// setup catch.
        /// </summary>
        private void webView2_Terms_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess == false)
            {
                System.Windows.Forms.MessageBox.Show("利用規約が表示できませんでした。\n" + "アプリケーションを終了します。", "エラー", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                Close();
                return;
            }
            // 閲覧のみの場合は同意操作を隠す
            if (ViewOnly)
            {
                // Calls a SetViewOnly function expected in the page's script. The returned task is
                // discarded, so a script error is not reported here.
                _ = webView2_Terms.CoreWebView2.ExecuteScriptAsync("SetViewOnly(true);");
            }
        }

        private void webView2_Terms_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // Acts only on the exact string "Agreement"; any other message is ignored.
            if (String.Compare(e.TryGetWebMessageAsString(), "Agreement") == 0)
            {
                // Invoke from a pool thread waits until the UI thread is free, so the form closes
                // after this handler has returned rather than inside the WebView2 event.
                System.Threading.Tasks.Task.Run(() =>
                {
                    Invoke(new AgreementDelegate(Tos_Agreement));
                });
            }
        }
        /// <summary>
        /// A file supplied through "-outsideresource" was not unpacked here, so it is kept.
        /// </summary>
        private void ToSForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // 展開した規約ファイルを削除する
            if (System.IO.File.Exists(TosPath) == true && Array.IndexOf(Environment.GetCommandLineArgs(), "-outsideresource") == -1)
            {
                System.IO.File.Delete(TosPath);
            }
        }
    }
}
