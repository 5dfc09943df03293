/*
 * Measures download speed by fetching one URL several times, timing only the body read and
 * averaging the samples into mebibits per second. DownloadCheck blocks on the async worker and
 * returns the Download field. That field keeps its previous value when no sample succeeds. The
 * retry limit counts failures only, and every attempt, successful or not, is followed by a
 * blocking pause.
 */
using System.Diagnostics;

namespace ICTDiagTool
{
    public class InternetSpeedCheck
    {// インターネット通信速度計測クラス
        /// <summary>
        /// The pause follows every attempt. Three good samples therefore take at least 15 seconds
        /// beyond the download time.
        /// </summary>
        private static int WaitSec = 5000;      // インターネット計測間隔(ミリ秒)
        /// <summary>
        /// The number of failures allowed; the second failure ends the loop whatever samples were
        /// taken.
        /// </summary>
        private static int RetryNum = 2;        // 試行回数

        private int TrialNum = 3;               // 最大計測回数

        private ulong Download;
 
        private HttpClient client;

        public ulong DownloadSpeed
        { 
            get { return Download; }
            set { Download = value; }
        }

        public InternetSpeedCheck()
        {
        }

        // インターネットの実効ダウンロードスピードを計測する
        public ulong DownloadCheck(string Server, int Trials)
        {
            // A zero or negative count still takes one sample.
            if(Trials <= 0)
            {
                TrialNum = 1;
            }
            else
            {
                TrialNum = Trials;
            }
            // Blocks the caller until the measurement finishes. The success flag is not used; the
            // returned Download value tells the result.
            bool ret= GetDownloadTime(Server).Result;

            return Download;
        }

        // インターネットの実効ダウンロードスピードを求める
        private async Task<bool> GetDownloadTime(string server)
        {
            bool ret = false;
            int Count = 0;
            int TrialCount = 1;
            Logger logger = new();
            string result = "";
            List<ulong> bps = new List<ulong>();
            ulong bits = 0;

            //インターネット速度計測用サーバーからの応答を得る
            client = new HttpClient();
            //Stopwatchクラスをインスタンス化
            Stopwatch stopWatch = new Stopwatch();

            while(Count < RetryNum)
            {
                // Ends the loop after TrialNum successful samples, because TrialCount only
                // advances on success.
                if (TrialCount > TrialNum)
                {
                    break;
                }
                try
                {
                    // タイマー停止
                    stopWatch.Reset();

                    // インターネット速度計測用サーバー応答取得
                    using HttpResponseMessage res = await client.GetAsync(server, HttpCompletionOption.ResponseHeadersRead);
                    if (res.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        //取得に失敗した場合は、５秒おきに２回 応答取得リトライ
                        Count++;
                        result = string.Format("インターネット速度計測用サーバーに接続できませんでした [試行回数:{0}/{1}]", Count, RetryNum);
                        logger.WriteLog(result, Logger.LogLevel.Warn);
                        result = string.Format("StatusCode = {0}", res.StatusCode);
                        logger.WriteLog(result, Logger.LogLevel.Warn);
                        System.Threading.Thread.Sleep(WaitSec);
                        continue;
                    }
                    //インターネット速度計測用サーバーからの応答時間
                    stopWatch.Start();
                    var reads = await res.Content.ReadAsByteArrayAsync();
                    stopWatch.Stop();

                    bits = Calcbps(stopWatch.Elapsed.TotalSeconds, reads.Length);

                    bps.Add(bits);

                    TrialCount++;
                    //５秒間隔で再度計測
                    System.Threading.Thread.Sleep(WaitSec);
                    ret = true;
                }
                catch (Exception ex)
                {
                    //取得に失敗した場合は、５秒おきに２回 応答取得リトライ
                    Count++;

                    result = string.Format("インターネット速度計測で例外が発生しました [試行回数:{0}/{1}]", Count, RetryNum);
                    logger.WriteLog(result, Logger.LogLevel.Warn);
                    logger.WriteLog(ex.ToString(), Logger.LogLevel.Warn);
                    System.Threading.Thread.Sleep(WaitSec);
                }
            }
            client.Dispose();
            if(bps.Count > 0)
            {
                // A result of an earlier call is not part of this average.
                Download = 0;
                foreach (var bit in bps)
                {
                    Download += bit;
                }
                // Averages bits per second, then divides by 1,048,576. For example, 10,485,760
                // bytes read in 2 s gives 41,943,040 bps, which becomes 40.
                Download = Download / (ulong)bps.Count;

                Download = Download / 1024 / 1024;
            }
           
            return ret;
        }

        private ulong Calcbps(double seconds, long filesize)
        {
            double bits = 0;

            // Bytes become bits by multiplying by 8, then are divided by elapsed seconds. The
            // result is truncated when cast to ulong.
            bits = (filesize * 8) / seconds;

            return (ulong)bits;
        }
    }

}
