/*
 * Hosts the survey page in a WebView2 control and connects it to the diagnosis logic. Loading the
 * control builds Survey.html from the survey definition through SurveyHtml and then navigates to
 * that file. A successful navigation starts CollectData on a pool thread, which gathers PC,
 * network, security and speed data into transferData and reports progress to the page through
 * Invoke. The page answers with web messages: "SurveyInput" reads the current answers and sends
 * skip flags for conditional questions, while "ShowDiagnosis" stores the final answers in
 * transferData and hands control to the parent MainForm. surveyData and diagnosisProc are shared
 * by all these steps, so answers must be read before conditions are evaluated.
 */
using System.ComponentModel;
using System.Text.Json;
using Microsoft.Web.WebView2.Core;

namespace ICTDiagTool
{
    public class SurveyForm : UserControl
    {
        /// <summary>
        /// Shape of one element of the JSON array returned by the page's GetSurveyAnswer script;
        /// System.Text.Json matches property names case-sensitively by default, so these lowercase
        /// names must stay exactly as the page writes them.
        /// </summary>
        public struct SurveyAnswerJS
        {
            public string questionId { get; set; }
            public string value { get; set; }
            public List<string> answerText { get; set; }

            /// <summary>
            /// Sets every field to a non-null value, so an instance built with new carries an empty
            /// id, an empty value and an empty list rather than nulls.
            /// </summary>
            public SurveyAnswerJS()
            {
                questionId = "";
                value = "";
                answerText = [];
            }
        }

        /// <summary>
        /// Delegates wrapped for Control.Invoke, so work started on pool threads runs its page
        /// scripts and screen changes on the UI thread that owns the WebView2.
        /// </summary>
        delegate void ExecuteScriptDelegate(string script);
        delegate string ExecuteScriptWithRetDelegate(string script);
        delegate void GetSurveyAnswersDelegate();
        delegate void ShowDiagnosisDelegate();

        private Dictionary<uint, GroupBox> surveyGroup;
        private IContainer components;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView2_survey;

        /// <summary>
        /// Holds the collected PC data along with the survey version and answers; CollectData,
        /// InitializeWebView2Async and the ShowDiagnosis message each fill part of it.
        /// </summary>
        [DefaultValue(default(TransferData))]
        public TransferData transferData { get; set; }
        /// <summary>
        /// Is false while CollectData runs and becomes true when it ends, whether all five steps
        /// ran or a step was interrupted.
        /// </summary>
        [DefaultValue(false)]
        public bool CollectDataFin { get; set; }
        [DefaultValue(default(Thread))]
        public Thread DataCollectThread { get; set; }
        /// <summary>
        /// Is replaced with a new source at the start of each CollectData run; only its token is
        /// passed on, to the ARP step.
        /// </summary>
        [DefaultValue(default(CancellationTokenSource))]
        public CancellationTokenSource DataCollectCancelToken { get; set; }
        [DefaultValue(false)]
        public bool CollectSuspend { get; set; }

        /// <summary>
        /// Evaluates question conditions; GetSurveyAnswers feeds it answers through diagDataRef
        /// before SetSurveyCondition asks it for results.
        /// </summary>
        DiagnosisProc diagnosisProc { get; set; }

        private AppSettings appSettings { get; set; }

        /// <summary>
        /// Holds the raw answers from the last GetSurveyAnswers call and is null until the page
        /// first reports.
        /// </summary>
        private List<SurveyAnswerJS> answerJs { get; set; }

        /// <summary>
        /// アンケート設定ファイル
        /// </summary>
        private SurveyData surveyData { get; set; }


        /// <summary>
        /// アンケートフォームクラスコンストラクタ
        /// </summary>
        public SurveyForm()
        {
            string custom_survey_json = "";

            // コマンドラインオプション確認
            int idx = Array.IndexOf(Environment.GetCommandLineArgs(), "-outsideresource");

            InitializeComponent();

            CollectSuspend = false;

            surveyGroup = [];
            transferData = new TransferData();
            CollectDataFin = false;
            DataCollectThread = null;
            DataCollectCancelToken = null;
            diagnosisProc = new DiagnosisProc();
            answerJs = null;
            appSettings = new AppSettings();
            surveyData = new SurveyData();

            // 外部設定を参照しない場合(通常)
            if (idx == -1)
            {
                appSettings.Load("");
                custom_survey_json = "";
            }
            else
            {
                // The -outsideresource switch reads settings and the survey from
                // Config\Config.json and Config\Survey.json beside the executable; trimming the
                // trailing backslash first leaves exactly one separator in the joined path.
                appSettings.Load(AppContext.BaseDirectory.TrimEnd('\\') + "\\Config\\Config.json");
                custom_survey_json = AppContext.BaseDirectory.TrimEnd('\\') + "\\Config\\Survey.json";
            }
            surveyData.Load(custom_survey_json);
            // Sorts by Id by casting the uint difference to int: for Ids 101 and 203 the
            // difference wraps to 4294967194, which casts to -102, so 101 still comes first. This
            // order sets the page order and the progress numbers.
            surveyData.Questions.Sort((a, b) => (int)(a.Id - b.Id));
        }

        /// <summary>
        /// Is async void because the Load handler starts it. CreateHtml must write the page file
        /// before Source is set, because the control then loads Survey.html from disk.
        /// </summary>
        private async void InitializeWebView2Async()
        {

            string RelPath = "";
            // Stores WebView2 cache and profile data under the Windows temp folder instead of
            // beside the executable.
            string userDataFolder = Environment.ExpandEnvironmentVariables(@"%windir%\temp\webview2cache");

            CoreWebView2Environment webView2Env = await CoreWebView2Environment.CreateAsync(null, userDataFolder, new CoreWebView2EnvironmentOptions(null, null, null, false, null));
            await webView2_survey.EnsureCoreWebView2Async(webView2Env);
            // Turns off context menus, browser shortcut keys and the status bar, so the page acts
            // as part of the form.
            webView2_survey.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webView2_survey.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            webView2_survey.CoreWebView2.Settings.IsStatusBarEnabled = false;
            try
            {
                SurveyHtml html = new SurveyHtml();
                if (!html.CreateHtml(surveyData))
                {
                    throw new FileNotFoundException();
                }
                // Records the survey version only after the HTML has been built successfully.
                transferData.Data.SurveyAnswer.Version = surveyData.Version;
            }
            catch (Exception)
            {
                MessageBox.Show("アンケート項目を構築できませんでした。\nアプリケーションを終了します。", "エラー", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Any failure while building the page, including a false return from CreateHtml,
                // aborts and closes the parent dialog before any navigation takes place.
                ParentForm.DialogResult = DialogResult.Abort;
                ParentForm.Close();
                return;
            }
            RelPath = AppContext.BaseDirectory.TrimEnd('\\') + @"\Resource\Survey.html";
            webView2_survey.Source = new Uri(RelPath);
        }

        private void FormLoaded(object sender, EventArgs e)
        {
            InitializeWebView2Async();
        }

        /// <summary>
        /// Sends one SetSurveyDataProperty call per question without awaiting it. A question with
        /// no conditions always gets data-skip 'false'. For the others, an ExecLogic result of "-"
        /// maps to 'false' and any other string maps to 'true'. Call this after GetSurveyAnswers so
        /// diagnosisProc sees the current answers.
        /// </summary>
        void SetSurveyCondition()
        {
            string diagResult;
            string modifyText;

            foreach (var questionnaire in surveyData.Questions)
            {
                if (questionnaire.Conditions.Count > 0)
                {
                    diagResult = diagnosisProc.ExecLogic(questionnaire.Id, questionnaire.Conditions);
                }
                else
                {
                    diagResult = "-";
                }
                if (diagResult == "-")
                {
                    diagResult = "false";
                }
                else
                {
                    diagResult = "true";
                }
                modifyText = string.Format("SetSurveyDataProperty('{0}', 'data-skip', '{1}');", questionnaire.Id, diagResult);
                webView2_survey.CoreWebView2.ExecuteScriptAsync(modifyText);
            }
        }

        private void ExecuteScript(string script)
        {
            webView2_survey.CoreWebView2.ExecuteScriptAsync(script);
        }

        /// <summary>
        /// Runs five collection steps in order, each in its own try block. An ordinary failure is
        /// logged and the next step still runs, while ThreadInterruptedException ends the run and
        /// returns false. Each step's finally sleeps one second, even on that early return. The
        /// method runs off the UI thread, which is why progress scripts go through Invoke.
        /// </summary>
        private async Task<bool> CollectData()
        {
            string debugMes = "";
            string script;
            Logger logger = new Logger();

            CollectDataFin = false;
            DataCollectCancelToken = new CancellationTokenSource();
            logger.WriteLog("CollectData() Start...", Logger.LogLevel.Info);
            script = "SetProgressStatus('progress');";
            Invoke(new ExecuteScriptDelegate(ExecuteScript), script);
            try
            {
                debugMes = "[1/5] PC情報取得中...";
                logger.WriteLog(debugMes, Logger.LogLevel.Info);
                // Turns a false return into an exception, so it follows the same logging path as a
                // thrown error.
                if (!transferData.Data.PcInfo.GetInfo("", "", ""))
                {
                    throw new Exception();
                }
            }
            catch (ThreadInterruptedException e)
            {
                // ユーザの[中断する]操作
                Console.WriteLine(e.ToString());
                CollectDataFin = true;
                return false;
            }
            catch (Exception e)
            {
                debugMes += "取得エラー";
                logger.WriteLog("PC情報が取得できませんでした。", Logger.LogLevel.Error);
                logger.WriteLog(e.ToString(), Logger.LogLevel.Error);
                Console.WriteLine(e.ToString());
            }
            finally
            {
                Thread.Sleep(1000);
            }

            try
            {
                debugMes = "[2/5] ネットワークアダプタ情報取得中...";
                logger.WriteLog(debugMes, Logger.LogLevel.Info);
                if (!transferData.Data.NetAdapter.GetInfo("", "", ""))
                {
                    throw new Exception();
                }
            }
            catch (ThreadInterruptedException e)
            {
                // ユーザの[中断する]操作
                Console.WriteLine(e.ToString());
                CollectDataFin = true;
                return false;
            }
            catch (Exception e)
            {
                debugMes += "取得エラー";
                logger.WriteLog(debugMes, Logger.LogLevel.Info);
                logger.WriteLog("ネットワークアダプタ情報が取得できませんでした。", Logger.LogLevel.Error);
                logger.WriteLog(e.ToString(), Logger.LogLevel.Error);
                Console.WriteLine(e.ToString());
            }
            finally
            {
                Thread.Sleep(1000);
            }

            try
            {
                // Starting the tool with -noarp skips this step entirely, so no ARP data is
                // gathered.
                if (Array.IndexOf(Environment.GetCommandLineArgs(), "-noarp") == -1)
                {
                    debugMes = "[3/5] ネットワーク構成(arp)情報取得中...";
                    logger.WriteLog(debugMes, Logger.LogLevel.Info);
                    // Seeds ARP gathering with the adapter data from the previous step, so the two
                    // steps must stay in this order.
                    transferData.Data.NetworkArp.SetNetworkAdapterInfo(transferData.Data.NetAdapter, DataCollectCancelToken.Token);
                    if (!transferData.Data.NetworkArp.GetInfo("", "", ""))
                    {
                        throw new Exception();
                    }
                }
            }
            catch (ThreadInterruptedException e)
            {
                // ユーザの[中断する]操作
                Console.WriteLine(e.ToString());
                CollectDataFin = true;
                return false;
            }
            catch (Exception e)
            {
                debugMes += "取得エラー";
                logger.WriteLog("ネットワーク構成(arp)情報が取得できませんでした。", Logger.LogLevel.Error);
                logger.WriteLog(e.ToString(), Logger.LogLevel.Error);
                Console.WriteLine(e.ToString());
            }
            finally
            {
                Thread.Sleep(1000);
            }

            try
            {
                debugMes = "[4/5] セキュリティ情報取得中...";
                logger.WriteLog(debugMes, Logger.LogLevel.Info);
                if (!transferData.Data.SecurityInfo.GetInfo("", "", ""))
                {
                    throw new Exception();
                }
            }
            catch (ThreadInterruptedException e)
            {
                // ユーザの[中断する]操作
                Console.WriteLine(e.ToString());
                CollectDataFin = true;
                return false;
            }
            catch (Exception e)
            {
                debugMes += "取得エラー";
                logger.WriteLog("セキュリティ情報が取得できませんでした。", Logger.LogLevel.Error);
                logger.WriteLog(e.ToString(), Logger.LogLevel.Error);
                Console.WriteLine(e.ToString());
            }
            finally
            {
                Thread.Sleep(1000);
            }

            try
            {
                debugMes = "[5/5] インターネット速度計測中...";
                logger.WriteLog(debugMes, Logger.LogLevel.Info);
                transferData.Data.SpeedCheck.DownloadCheck(appSettings.SpeedCheckURL, 3);
            }
            catch (ThreadInterruptedException e)
            {
                // ユーザの[中断する]操作
                Console.WriteLine(e.ToString());
                CollectDataFin = true;
                return false;
            }
            catch (Exception e)
            {
                debugMes += "取得エラー";
                logger.WriteLog("インターネット速度が取得できませんでした。", Logger.LogLevel.Error);
                logger.WriteLog(e.ToString(), Logger.LogLevel.Error);
                Console.WriteLine(e.ToString());
            }
            finally
            {
                Thread.Sleep(1000);
            }

            // Is reached only when no step was interrupted; the page's progress then switches to
            // complete.
            CollectDataFin = true;
            script = "SetProgressStatus('complete');";
            Invoke(new ExecuteScriptDelegate(ExecuteScript), script);

            debugMes = "自動データ収集完了";
            logger.WriteLog(debugMes, Logger.LogLevel.Info);

            return true;
        }

        /// <summary>
        /// Asks the page for its answers and returns them keyed by numeric question id, also
        /// copying each list into diagnosisProc. Convert.ToUInt32 throws on a non-numeric id, and
        /// Dictionary.Add throws if an id appears twice.
        /// </summary>
        private async Task<Dictionary<uint, List<string>>> GetSurveyAnswers()
        {
            string SynchronyScript = "GetSurveyAnswer();";
            string json;
            Dictionary<uint, List<string>> ans = new Dictionary<uint, List<string>>();

            json = await webView2_survey.CoreWebView2.ExecuteScriptAsync(SynchronyScript);
            // ExecuteScriptAsync returns the script result JSON-encoded, so a returned string
            // arrives quoted and escaped; reading it as a JSON string gives back the array text.
            json = JsonSerializer.Deserialize<string>(json);

            answerJs = JsonSerializer.Deserialize<List<SurveyAnswerJS>>(json);
            foreach (var item in answerJs)
            {
                ans.Add(Convert.ToUInt32(item.questionId), item.answerText);
                // Copies the answer strings into a separate List<object>, which is handed to
                // SetDataRef for the same question id.
                List<object> answers = [];
                foreach (var val in item.answerText)
                {
                    answers.Add(val);
                }
                diagnosisProc.diagDataRef.SetDataRef(Convert.ToUInt32(item.questionId), answers);
            }

            return ans;
        }

        /// <summary>
        /// The cast assumes the parent form is a MainForm; any other parent throws
        /// InvalidCastException.
        /// </summary>
        private void ShowDiagnosis()
        {
            // 診断画面へ遷移
            ((MainForm)ParentForm).ShowDiagnosis();
        }

        /// <summary>
        /// Acts on only the two plain string messages; for a message that is not a string,
        /// TryGetWebMessageAsString gives null, which matches neither.
        /// </summary>
        private async void webView2_survey_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            Task? TaskPtr;
            string? strData = e.TryGetWebMessageAsString();

            if (String.Compare(strData, "ShowDiagnosis") == 0)
            {
                // 全てのアンケート項目に対する回答がそろったので診断を実行する
                transferData.Data.SurveyAnswer.Answers.Clear();
                // The awaited result replaces the cleared dictionary, so these answers never mix
                // with those of an earlier submission.
                transferData.Data.SurveyAnswer.Answers = await GetSurveyAnswers();

                // Switches screens through a pool thread and Invoke, so this handler returns
                // without waiting for the diagnosis screen.
                TaskPtr = Task.Run(() =>
                {
                    Invoke(new ShowDiagnosisDelegate(ShowDiagnosis));
                }
                );
            }
            else if (String.Compare(strData, "SurveyInput") == 0)
            {
                // アンケート入力のたびに回答結果を取得して、アンケートの分岐をを該当の質問項目に設定
                await GetSurveyAnswers();

                // Runs after the answers are read, so the conditions see the latest input.
                SetSurveyCondition();
            }
        }

        /// <summary>
        /// Every successful navigation, including a reload, starts a new collection run on a pool
        /// thread; the task is not awaited.
        /// </summary>
        private void webView2_survey_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // WebView2が初期表示終わった場合
            if (e.IsSuccess)
            {
                Task TaskPtr = Task.Run(async () =>
                {
                    await CollectData();
                }
                );
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires NavigationCompleted and WebMessageReceived to the WebView2 and Load to FormLoaded;
        /// these three handlers start all the other work in this control.
        /// </summary>
        private void InitializeComponent()
        {
            webView2_survey = new Microsoft.Web.WebView2.WinForms.WebView2();
            ((ISupportInitialize)webView2_survey).BeginInit();
            SuspendLayout();
            // 
            // webView2_survey
            // 
            webView2_survey.AllowExternalDrop = true;
            webView2_survey.CreationProperties = null;
            webView2_survey.DefaultBackgroundColor = Color.White;
            webView2_survey.Dock = DockStyle.Fill;
            webView2_survey.Location = new Point(0, 0);
            webView2_survey.Name = "webView2_survey";
            webView2_survey.Size = new Size(1280, 768);
            webView2_survey.TabIndex = 0;
            webView2_survey.ZoomFactor = 1D;
            webView2_survey.NavigationCompleted += webView2_survey_NavigationCompleted;
            webView2_survey.WebMessageReceived += webView2_survey_WebMessageReceived;
            // 
            // SurveyForm
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = Color.White;
            Controls.Add(webView2_survey);
            MinimumSize = new Size(1024, 600);
            Name = "SurveyForm";
            Size = new Size(1280, 768);
            Load += FormLoaded;
            ((ISupportInitialize)webView2_survey).EndInit();
            ResumeLayout(false);
        }
    }
}
