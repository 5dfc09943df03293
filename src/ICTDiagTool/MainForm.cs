/*
 * Hosts the tool's screens in one window and drives the flow between them. The constructor loads
 * settings, clears resources, builds the hidden initial and survey child forms, and adds a version
 * item to the system menu; FormLoaded then docks the child forms into panel_main. Callers move
 * between screens with ShowInitialScreen, ShowTos, ShowSurvey and ShowDiagnosis. The survey form's
 * transferData is the shared record: LoadDiagnosisData fills it, Diagnosis writes results into it
 * and saves it, and ShowDiagnosis renders it as HTML. The -outsideresource flag switches config
 * and definition files to the Config folder, and -diagtest forces a fresh diagnosis.
 */
using System.ComponentModel;
using System.ServiceProcess;
using System.Runtime.InteropServices;

namespace ICTDiagTool
{
    public partial class MainForm : Form
    {

        /// <summary>
        /// User32 imports for editing the window's system menu; InitSystemMenu uses GetSystemMenu
        /// and InsertMenuItem.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        private static extern bool InsertMenuItem(IntPtr hMenu, uint uItem, bool fByPosition, [In] ref MENUITEMINFO lpmii);
        [DllImport("user32.dll")]
        private static extern bool DeleteMenu(IntPtr hMenu, uint uPosition, uint uFlags);
        [DllImport("user32.dll")]
        private static extern int GetMenuItemCount(IntPtr hMenu);
        /// <summary>
        /// Command ID of the added version item. WndProc compares it with the low 16 bits of
        /// WM_SYSCOMMAND's WParam, so it has to fit in 16 bits and differ from the other
        /// system-menu commands.
        /// </summary>
        private const uint MENU_ID_VERSION = 0x1111;
        private const uint MFT_BITMAP = 0x00000004;
        private const uint MFT_MENUBARBREAK = 0x00000020;
        private const uint MFT_MENUBREAK = 0x00000040;
        private const uint MFT_OWNERDRAW = 0x00000100;
        private const uint MFT_RADIOCHECK = 0x00000200;
        private const uint MFT_RIGHTJUSTIFY = 0x00004000;
        private const uint MFT_RIGHTORDER = 0x00002000;
        private const uint MFT_SEPARATOR = 0x00000800;
        private const uint MFT_STRING = 0x00000000;
        /// <summary>
        /// The MIIM_* values are fMask flags that tell InsertMenuItem which MENUITEMINFO fields to
        /// read; InitSystemMenu sets only the ID and string flags.
        /// </summary>
        private const uint MIIM_FTYPE = 0x00000100;
        private const uint MIIM_STRING = 0x00000040;
        private const uint MIIM_ID = 0x00000002;
        private const uint WM_SYSCOMMAND = 0x112;
        private const uint MF_BYCOMMAND = 0x00000000;
        private const uint MF_BYPOSITION = 0x00000400;

        /// <summary>
        /// Replaced by a new AppSettings in the constructor and filled by LoadAppSettings.
        /// </summary>
        [DefaultValue(null)]
        public AppSettings appSettings { get; set; }
        [DefaultValue(true)]
        public bool DelCustomUrlScheme { get; set; }   //Custom URL schemeを削除するかどうか
        [DefaultValue("")]
        public string SpeedCheckURL { get; set; }      //スピードテスト用のURL
        [DefaultValue("")]
        public string DataSendURL { get; set; }        //情報送信先のURL

        /// <summary>
        /// Managed copy of the Win32 MENUITEMINFO layout, passed by reference to InsertMenuItem, so
        /// the field order and types must match the native struct. cbSize must hold the marshalled
        /// size. The LPStr string matches the ANSI entry point that DllImport binds by default.
        /// </summary>
        private struct MENUITEMINFO
        {
            public uint cbSize;
            public uint fMask;
            public uint fType;
            public uint fState;
            public uint wID;
            public IntPtr hSubMenu;
            public IntPtr hbmpChecked;
            public IntPtr hbmpUnchecked;
            public IntPtr dwItemData;
            [MarshalAs(UnmanagedType.LPStr)] public string dwTypeData;
            public uint cch;
            public IntPtr hbmpItem;
            public static uint sizeOf { get { return (uint)Marshal.SizeOf(typeof(MENUITEMINFO)); } }
        }

        /// <summary>
        /// Has the same signature as ShowMessageBox, so Diagnosis and ShowDiagnosis can show the
        /// box through Control.Invoke on the form's UI thread.
        /// </summary>
        private delegate DialogResult MessageDelegate(string Msg, string Title, MessageBoxButtons buttons, MessageBoxIcon icon);  //プロセス間送信用デリゲート

        /// <summary>
        /// Becomes true only when LoadDiagnosisData finds saved results with at least one entry.
        /// ShowSurvey resets it, and ShowDiagnosis reads it to decide whether to diagnose first and
        /// whether to close afterwards.
        /// </summary>
        private bool DiagDataLoaded = false;
        private InitialScreenForm? initialScreenForm = null;
        private SurveyForm? surveyForm = null;
        private VersionInfoForm? versionInfoForm = null;
        private Logger logger;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            logger = new Logger();
            appSettings = new AppSettings();

            // If the settings fail to load, or AuthServer is empty, the constructor stops here.
            // The child forms stay null and the system-menu item is not added.
            if (LoadAppSettings() == false)
            {
                //アプリケーションを終了する
                return;
            }
            //Resourceを起動時にクリアする
            ResourceUtils.CopyResourceFileAll("", "");

            //子フォームを作成
            initialScreenForm = new InitialScreenForm();
            // The child forms start hidden and fill the panel. They are added to panel_main later,
            // in FormLoaded.
            initialScreenForm.Visible = false;
            initialScreenForm.Dock = DockStyle.Fill;

            surveyForm = new SurveyForm();
            surveyForm.Visible = false;
            surveyForm.Dock = DockStyle.Fill;

            versionInfoForm = new VersionInfoForm();
            SpeedCheckURL = "";
            DataSendURL = "";
            DelCustomUrlScheme = true;
            // Reading this.Handle inside InitSystemMenu creates the window handle here, before the
            // form is first shown.
            InitSystemMenu();
        }

        /// <summary>
        /// 親フォームロード処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormLoaded(object sender, EventArgs e)
        {
            //子フォームを登録
            panel_main.Controls.Add(initialScreenForm);
            // Both child forms and the panel are sized to the client area at load time; after
            // that, MainForm_SizeChanged keeps panel_main in step.
            panel_main.Controls.Add(surveyForm);
            panel_main.Size = ClientRectangle.Size;
            initialScreenForm.Size = ClientRectangle.Size;
            surveyForm.Size = ClientRectangle.Size;
        }

        /// <summary>
        /// 初期画面表示(バージョンチェック付き)
        /// </summary>
        public bool ShowInitialScreen()
        {
            // A failed version check closes the main form and reports false to the caller; the
            // screens are left untouched.
            if (initialScreenForm.VersionCheck() == false)
            {
                Close();
                return false;
            }
            initialScreenForm.Show();
            surveyForm.Hide();

            return true;
        }

        /// <summary>
        /// 利用規約画面表示
        /// </summary>
        public void ShowTos()
        {
            // Only hides both child screens. Nothing is added to the panel by this method.
            initialScreenForm.Hide();
            surveyForm.Hide();
        }

        /// <summary>
        /// アンケート画面表示
        /// </summary>
        public void ShowSurvey()
        {
            //WindowStateを保存
            FormWindowState windowState = WindowState;
            //一度非表示にする
            Hide();
            // The form is hidden and minimized while the screens swap, then shown again with the
            // saved state at the end. A fresh TransferData discards any previous answers, and
            // clearing DiagDataLoaded makes ShowDiagnosis run a new diagnosis.
            WindowState = FormWindowState.Minimized;
            DiagDataLoaded = false;
            surveyForm.transferData = new TransferData();
            initialScreenForm.Hide();
            surveyForm.Show();
            //元に戻す
            Show();
            WindowState = windowState;
        }

        /// <summary>
        /// メッセージボックスの表示
        /// </summary>
        /// <param name="Msg"></param>
        /// <param name="Title"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        public DialogResult ShowMessageBox(string Msg, string Title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(Msg, Title, buttons, icon);
        }

        /// <summary>
        /// 診断処理
        /// </summary>
        public bool Diagnosis()
        {
            DiagnosisProc diag = new DiagnosisProc();
            string DiagnosisPath = "";
            // With -outsideresource, the definition is read from Config\Diagnosis.json under the
            // app folder; otherwise an empty path goes to diag.Load. TrimEnd keeps the path to a
            // single separator: a base of "C:\App\" gives "C:\App\Config\Diagnosis.json".
            string[] args = Environment.GetCommandLineArgs();
            if (Array.IndexOf(args, "-outsideresource") == -1)
            {
                DiagnosisPath = "";
            }
            else
            {
                DiagnosisPath = AppContext.BaseDirectory.TrimEnd('\\') + @"\Config\Diagnosis.json";
            }
            //診断定義情報を読み込む
            if (diag.Load(DiagnosisPath) == false)
            {
                Invoke(new MessageDelegate(ShowMessageBox), "診断処理を行うためのデータが読み込みできませんでした。\n"
                            + "アプリケーションを終了します。",
                            "エラー",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                // Abort is not Cancel, so MainForm_FormClosing skips its exit confirmation for
                // this outcome.
                DialogResult = DialogResult.Abort;
                return false;
            }
            //診断ロジッククラスにアンケート結果と環境情報を登録
            diag.diagDataRef.SetDiagData(surveyForm.transferData.Data);
            diag.diagDataRef.SetSurveyData(surveyForm.transferData.Data.SurveyAnswer);
            //診断ロジッククラスを実行
            DiagnosisResult result = diag.Diagnose(surveyForm.transferData);
            //診断結果を記録
            surveyForm.transferData.Data.DiagnosisResult.Version = result.Version;
            surveyForm.transferData.Data.DiagnosisResult.dlpath = result.dlpath;
            surveyForm.transferData.Data.DiagnosisResult.Date = result.Date;
            surveyForm.transferData.Data.DiagnosisResult.results = result.results;
            if (surveyForm.transferData.Save("") == false)
            {
                logger.WriteLog("エラーのため診断結果を保存することができませんでした。", Logger.LogLevel.Warn);
                Invoke(new MessageDelegate(ShowMessageBox), "エラーのため診断結果を保存することができませんでした。\n"
                            + "診断結果画面は表示されますが、マイページから結果を参照できません。",
                            "エラー",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
            }
            return true;
        }

        /// <summary>
        /// 診断結果画面表示
        /// </summary>
        public void ShowDiagnosis()
        {
            DPIManager dPIManager = new DPIManager();

            // -diagtest anywhere on the command line forces a new diagnosis even when saved
            // results were loaded.
            int index = Array.IndexOf(Environment.GetCommandLineArgs(), "-diagtest");
            if (DiagDataLoaded == false || index != -1)    //-diagtestオプション指定時は常に診断を実行
            {
                //アンケート結果及び環境情報を参照し診断を実行し内容を記録しておく
                if (Diagnosis() == false)
                {
                    Close();
                    return;
                }
            }

            try
            {
                ResultHtml html = new ResultHtml();
                // The HTML is written to the Resource folder under the app base. The viewer opens
                // DiagResult.html from there, and DeleteHtml removes it once the dialog closes.
                html.SavePath = AppContext.BaseDirectory.TrimEnd('\\') + @"\Resource";
                if (html.CreateHtml(surveyForm.transferData, initialScreenForm.SafeMode) == false)
                {
                    Invoke(new MessageDelegate(ShowMessageBox), "診断結果を生成できませんでした。\n"
                            + "アプリケーションを終了します。",
                            "エラー",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    DialogResult = DialogResult.Abort;
                    Close();
                    return;
                }
                HtmlViewer resultForm = new HtmlViewer();
                resultForm.HeaderTitle = "";
                resultForm.HtmlPath = html.SavePath + @"\DiagResult.html";
                resultForm.CloseButtonPlace = HtmlViewer.ButtonPlace.Top;
                resultForm.CloseButton.Visible = false;
                resultForm.InquiryButtonPlace = HtmlViewer.ButtonPlace.Top;
                resultForm.InquiryLink.Visible = false;
                resultForm.closeMode = HtmlViewer.CloseMode.WindowClose;
                // An OK result from the viewer clears DelCustomUrlScheme, so closing the main form
                // leaves the custom URL scheme registered.
                if (resultForm.ShowDialog(this) == DialogResult.OK)
                {
                    DelCustomUrlScheme = false;
                }
                html.DeleteHtml();
            }
            catch (Exception)
            {
                // Any exception while building or showing the result only warns and returns; the
                // form is not closed.
                Invoke(new MessageDelegate(ShowMessageBox), "エラーが発生したため診断結果を表示できませんでした。",
                            "エラー",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                return;
            }
            //最初に診断を行った場合はここへ
            if (DiagDataLoaded == false)
            {
                // After a first-time diagnosis the app closes once the viewer is dismissed. When
                // saved results were loaded, the form stays open.
                Close();
            }
        }

        /// <summary>
        /// アンケート結果読み込み
        /// </summary>
        public bool LoadDiagnosisData()
        {
            string path = "";
            string[] args = Environment.GetCommandLineArgs();
            // The argument after -diagtest is used as the data file path. If -diagtest is last,
            // the path stays empty.
            var index = Array.IndexOf(args, "-diagtest");
            if (index != -1)                //-diagtestオプション指定時はアンケート以外の
            {                               //診断実行に必要な情報を読み込む
                if (args.Length > index + 1)
                {
                    path = args[index + 1];
                }
            }
            // Load's success is overridden when the record has no results, so a file with an empty
            // result list counts as not loaded.
            DiagDataLoaded = surveyForm.transferData.Load(path);     //起動時に結果ファイルを読み込む（ファイルなしの場合は未読込状態）
            if (surveyForm.transferData.Data.DiagnosisResult.results.Count == 0) DiagDataLoaded = false;
            return DiagDataLoaded;
        }

        /// <summary>
        /// 各種設定読み込み
        /// </summary>
        /// <returns></returns>
        public bool LoadAppSettings()
        {
            bool retVal = false;
            string path = "";
            string[] args = Environment.GetCommandLineArgs();

            // Same flag as in Diagnosis: Config\Config.json under the app folder, or an empty path
            // otherwise.
            if (Array.IndexOf(args, "-outsideresource") == -1)
            {
                path = "";
            }
            else
            {
                path = AppContext.BaseDirectory.TrimEnd('\\') + @"\Config\Config.json";
            }
            retVal = appSettings.Load(path);
            // An empty AuthServer counts as a failure even when Load returned true; the
            // constructor then stops early.
            if (appSettings.AuthServer.Length == 0)
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// システムメニュー初期化
        /// システムメニューに「バージョン情報」を追加する。
        /// </summary>
        public void InitSystemMenu()
        {
            try
            {
                // GetSystemMenu with false returns the window's own modifiable menu. Only the ID
                // and text are set, and exceptions are swallowed, so a failure just leaves the
                // item out.
                IntPtr hMenu = GetSystemMenu(this.Handle, false);
                MENUITEMINFO mii = new MENUITEMINFO();
                mii.cbSize = (uint)Marshal.SizeOf(mii);
                mii.fMask = MIIM_ID | MIIM_STRING;
                mii.wID = MENU_ID_VERSION;
                mii.dwTypeData = "バージョン情報(&A)";
                // fByPosition is true, so 5 is a zero-based slot: the new item goes before
                // whatever currently sits at index 5.
                InsertMenuItem(hMenu, 5, true, ref mii);

            }
            catch (Exception)
            {
                //nop
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // The base handler runs first, so the standard system commands behave as usual before
            // the custom ID is checked. The low 16 bits are masked, so a WParam of 0x1111 matches.
            base.WndProc(ref m);

            if (m.Msg == WM_SYSCOMMAND)
            {
                if ((m.WParam.ToInt32() & 0xFFFF) == MENU_ID_VERSION)
                {
                    // Centers the dialog on the main form. For example, X=100, Width=1264 and a
                    // dialog width of 400 give 100 + 632 − 200 = 532.
                    versionInfoForm!.InitPos = new Point
                        (
                            Location.X + (Width / 2) - (versionInfoForm.Width / 2),
                            Location.Y + (Height / 2) - (versionInfoForm.Height / 2)
                        );
                    versionInfoForm.ShowDialog();
                }
            }
        }

        /// <summary>
        /// メインフォームクローズ時
        /// CustomUrlSchemeを削除して終了する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Confirmation is asked only when DialogResult is Cancel and the survey is visible,
            // and "No" cancels the close. On "Yes", any unfinished collection is stopped: the
            // suspend flag is set, the token is cancelled, the PcInfo process is cancelled and the
            // thread is interrupted.
            if (DialogResult == DialogResult.Cancel && surveyForm!.Visible == true)
            {
                if (MessageBox.Show("セルフ診断ツールを終了しますか？",
                                    "確認",
                                    MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
                else
                {
                    if (surveyForm.CollectDataFin == false)
                    {
                        surveyForm.CollectSuspend = true;  //各種収集処理中止指示
                        try
                        {
                            if (surveyForm.DataCollectCancelToken != null)
                            {
                                surveyForm.DataCollectCancelToken.Cancel();
                            }
                            if (surveyForm.DataCollectThread != null)
                            {
                                if (surveyForm.transferData.Data.PcInfo.process != null)
                                {
                                    surveyForm.transferData.Data.PcInfo.process.Cancel();
                                }
                                surveyForm.DataCollectThread.Interrupt();
                                // This is a fixed one-second pause for the interrupted thread, not
                                // a join. Exceptions from the shutdown steps go only to the
                                // console.
                                Thread.Sleep(1000);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.ToString());
                        }
                    }
                    // The suspend flag is reset whether or not collection was running.
                    surveyForm.CollectSuspend = false;
                }
            }
            else if (initialScreenForm!.Visible == true && DialogResult == DialogResult.Cancel)
            {
                // The same confirmation applies while the initial screen is visible.
                if (MessageBox.Show("セルフ診断ツールを終了しますか？",
                                    "確認",
                                    MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }
            // Runs on every close that was not cancelled above, including Abort closes.
            if (DelCustomUrlScheme == true)
            {
                //終了時にシステムにCustomURLSchemeが登録されていれば削除する
                CustomUrlSchemeProc custom = new CustomUrlSchemeProc();
                custom.SetCustomUrlScheme(false);
            }
        }

        /// <summary>
        /// ウィンドウサイズ変更
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainForm_SizeChanged(object sender, EventArgs e)
        {
            int W = ClientRectangle.Width;
            int H = ClientRectangle.Height;
            // A zero-sized client area, as happens while minimized, is ignored, so the panel keeps
            // its last size.
            if (W <= 0) return;
            if (H <= 0) return;
            // panel_main has a minimum size of 1264×728. When the client area is smaller, the
            // panel is undocked so the form's AutoScroll shows scrollbars. For example, a 1000×700
            // client area keeps the panel at 1264×728.
            if (panel_main.Width > W || panel_main.Height > H)
            {
                panel_main.Dock = DockStyle.None;
            }
            else
            {
                panel_main.Dock = DockStyle.Fill;
            }
            // Setting the size still respects MinimumSize, so a smaller client area leaves the
            // panel at its minimum.
            panel_main.Size = ClientRectangle.Size;
        }

        /// <summary>
        /// 指定したサービスが稼働しているかを確認する
        /// </summary>
        /// <returns></returns>
        private bool CheckService(string ServiceName, bool beRun)
        {
            // 指定したServiceを取得する
            using ServiceController scService = new ServiceController(ServiceName);
            // When beRun is set and the service is stopped, it is started and given one second.
            // WaitForStatus throws on timeout, which is caught, logged, and turned into false. The
            // method returns true only if the status is Running.
            try
            {
                if (beRun)
                {
                    if (scService.Status == ServiceControllerStatus.Stopped)
                    {
                        // サービスを開始する
                        scService.Start();
                        scService.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(1));
                    }
                }
                if (scService.Status == ServiceControllerStatus.Running)
                {
                    return true;
                }
                else return false;
            }
            catch (Exception ex)
            {
                logger.WriteLog(ex.ToString(), Logger.LogLevel.Warn);
                return false;
            }
        }
    }
}
