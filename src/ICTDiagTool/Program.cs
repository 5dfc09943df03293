using System;
using System.IO;
using System.Windows.Forms;

namespace ICTDiagTool
{
    internal static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.SetHighDpiMode(HighDpiMode.PerMonitorV2);

            // Mutex名とその所有権
            string mutexName = "ICTDiagTool";
            bool createdNew = false;
            // Stays null if creation throws; createdNew then stays false, so the local flow below
            // exits as if another instance were running.
            System.Threading.Mutex mutex = null;

            try
            {
                // 初期の所有権を与えてNamedMutexクラスを作る
                mutex = new System.Threading.Mutex(true, mutexName, out createdNew);
            }
            catch (System.Exception ex)
            {
                if (ex.HResult != unchecked((int)0x80070005))
                {
                    // アクセスできない場合（HResultが0x80070005）を除いて例外内容を出力する
                    Console.WriteLine(ex.ToString());
                }
            }

            // ユーザープロトコルの登録
            CustomUrlSchemeProc customUrlScheme = new CustomUrlSchemeProc();

            if (args.Length > 0 && args[0].StartsWith("ict-shindan://"))
            {
                // ブラウザからの診断ツール起動引数あり　：　診断結果送信
                // サーバーからデータ受信
                if (customUrlScheme.RecvDataFromServer(args[0]) == false)
                {
                    // サーバーからデータを受信できない場合はデータ送信処理を行わない
                    _ = MessageBox.Show("サーバーからデータを受信できませんでした。", "おまかせICT診断　セルフ診断ツール", MessageBoxButtons.OK);
                    return;
                }

                // データ処理後にサーバーへ送信
                if (customUrlScheme.SendDataToServer() == false)
                {
                    // サーバーへ送信できない場合は以降の処理を行わない
                    _ = MessageBox.Show("診断結果をサーバーへ送信できませんでした。", "おまかせICT診断　セルフ診断ツール", MessageBoxButtons.OK);
                    return;
                }

                // URLプロトコル削除
                customUrlScheme.SetCustomUrlScheme(false);
                DisplayGeolocationOff();
                ResourceUtils.DeleteResource();
                return;
            }

            // URLスキーマの削除：前回キャンセル時に削除が処理されず残っている時があるのでアプリケーション起動時に削除する
            customUrlScheme.SetCustomUrlScheme(false);

            if (createdNew == false)
            {
                // 既にアプリケーションが実行されている場合はここに来る
                return;
            }

            // アプリケーションの起動
            // ブラウザからの診断ツール起動引数なし　：　ローカルインストール機能
            MainProc();

            if (mutex != null)
            {
                mutex.Close();
            }

            ResourceUtils.DeleteResource();
        }

        private static void MainProc()
        {
            MainForm mainForm = new MainForm();

            // アプリケーションの設定ファイルを読み込めない場合（読込が必須なので異常終了する）
            if (mainForm.appSettings.AuthServer.Length == 0)
            {
                _ = MessageBox.Show("アプリケーション設定ファイルを読み込みできませんでした。\nアプリケーションを終了します。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // 診断結果データを読み込む
            if (mainForm.LoadDiagnosisData() == false)
            {
                // 診断結果データが存在しない場合は利用規約を表示する
                ToSForm fmToS = new ToSForm();
                fmToS.TopMost = true;

                if (fmToS.ShowDialog() != DialogResult.OK)
                {
                    // アプリケーションの終了処理（なにもせず終了する）
                    return;
                }
            }

            // アプリケーションの初期画面
            if (mainForm.ShowInitialScreen() == false)
            {
                return;
            }

            // メインフォーム表示
            mainForm.ShowDialog();

            // 画面表示コントロールから指示された場合は位置情報を取得する権限をオフにする
            if (mainForm.DelCustomUrlScheme == true)
            {
                DisplayGeolocationOff();
            }
        }

        /// <summary>
        /// Windows 11で位置情報の権限をオフにする案内画面を表示する
        /// （フラグファイルが存在し、位置情報サービスが有効な場合のみ）
        /// </summary>
        private static void DisplayGeolocationOff()
        {
            string flagFilePath = System.AppContext.BaseDirectory.TrimEnd('\\');
            flagFilePath += "\\Log\\GeolocationOff.log";

            if (OSSettings.IsWindows11() == false)
            {
                return;
            }

            if (File.Exists(flagFilePath) == false)
            {
                return;
            }

            try
            {
                // The flag file is deleted before the service check, so the guide is offered at
                // most once per flag file; a failed delete is logged and the method carries on.
                File.Delete(flagFilePath);
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }

            if (OSSettings.CheckGeolocationService() == false)
            {
                return;
            }

            // The page and its stylesheet, image and script are copied out of the embedded
            // resources so the viewer can load them from the Resource folder; the copy results are
            // discarded.
            _ = ResourceUtils.CopyResourceFile("", "ICTDiagTool.Properties.Resources.GeolocationOff.html", "");
            _ = ResourceUtils.CopyResourceFile("", "ICTDiagTool.Properties.Resources.styles.geolocation.css", "");
            _ = ResourceUtils.CopyResourceFile("", "ICTDiagTool.Properties.Resources.images.geolocationoff.jpg", "");
            _ = ResourceUtils.CopyResourceFile("", "ICTDiagTool.Properties.Resources.scripts.06-errormsg.js", "");

            HtmlViewer viewer = new HtmlViewer
            {
                HeaderTitle = "",
                HtmlPath = System.AppContext.BaseDirectory.TrimEnd('\\') + "\\Resource\\GeolocationOff.html",
                CloseButtonPlace = HtmlViewer.ButtonPlace.Top,
            };
            // The close button and the inquiry link are both hidden, so the viewer shows only the
            // page.
            viewer.CloseButton.Visible = false;
            viewer.InquiryButtonPlace = HtmlViewer.ButtonPlace.Top;
            viewer.InquiryLink.Visible = false;
            viewer.closeMode = HtmlViewer.CloseMode.WindowClose;
            viewer.ShowDialog();
        }
    }
}
