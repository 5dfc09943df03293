/*
 * Appends timestamped lines to a log file, writing only entries at or above a threshold level. The
 * default constructor logs Error and Fatal to Log\ICTDiagTool.log under the base directory; the
 * other constructor takes any level, folder and name. Each write opens the file in append mode and
 * closes it again. Directory and write failures go to the console and are never thrown.
 */
namespace ICTDiagTool
{
    public class Logger
    {// ログ保存クラス : logファイルに	保存
#pragma warning disable CA1069 // 列挙型の値は一意でなければなりません
        /// <summary>
        /// The order matters: WriteLog compares levels numerically, so Info &lt; Warn &lt; Error
        /// &lt; Fatal.
        /// </summary>
        public enum LogLevel
        {
            Info = 0,
            Warn = 1,
            Error = 2,
            Fatal = 3
        }
#pragma warning restore CA1069 // 列挙型の値は一意でなければなりません

        private readonly LogLevel Level;// 保存するログレベル(エラーレベルのログ出力ならERRORに)
        private readonly string SavePath;// 保存先
        private readonly string LogName;// 保存ファイル名

        // コンストラクタ
        public Logger()
        {
            Level = LogLevel.Error;
            SavePath = AppContext.BaseDirectory.TrimEnd('\\') + "\\Log";
            LogName = "ICTDiagTool.log";
            CreateLog();
        }

        // コンストラクタ
        public Logger(LogLevel level, string savePath, string logName)
        {
            Level = level;
            // Trimming the trailing backslash here and the leading one from the name lets WriteLog
            // join them with exactly one separator. For example, Log\ and \a.log give Log\a.log.
            SavePath = savePath.TrimEnd('\\');
            LogName = logName.TrimStart('\\');
            CreateLog();
        }

        // ログ保存先のディレクトリ作成
        private void CreateLog()
        {
            try
            {
                // ディレクトリがなければ生成する
                if (!Directory.Exists(SavePath))
                {
                    Directory.CreateDirectory(SavePath);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        // log出力
        public void WriteLog(string message, LogLevel level)
        {

            string createdDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            string logContent = "";

            // With the default Error threshold, Info and Warn messages are dropped without writing
            // anything.
            if (level >= Level)
            {
                logContent = string.Format("{0} [{1}] : {2}", createdDate, level.ToString(), message);

                try
                {
                    //ログファイルを保存先に追記で書き込み
                    StreamWriter outputfile = new StreamWriter((SavePath + "\\" + LogName), true, System.Text.Encoding.UTF8);
                    outputfile.WriteLine(logContent);
                    outputfile.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

    }
}
