/*
 * Fetches tool version data and notices over HTTP and compares them with the running build.
 * GetInformation picks a config path from the command line, loads AppSettings, and fetches its
 * InformationURL. When that URL ends in .json, GetHttpContent deserializes a ServiceInfo and
 * copies its tool info and notice list into this instance. CheckVersionInfo reads only this stored
 * state, so it needs GetInformation to have run first. Without that, the empty notice list and
 * null Tool_Info.Version make it return 2.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;
using System.Windows.Forms;

namespace ICTDiagTool
{
    /// <summary>
    /// Holds tool version information and notices, deserialized from JSON by property name. The
    /// notices list is mapped from the "notices" key.
    /// </summary>
    public class ServiceInfo
    {
        public struct ToolInfo
        {
            private string version;
            private string release_date;
            private string download_url;
            private string reserve;

            public string Version
            {
                readonly get { return version; }
                set { version = value; }
            }

            public string Release_Date
            {
                readonly get { return release_date; }
                set { release_date = value; }
            }

            public string Download_Url
            {
                readonly get { return download_url; }
                set { download_url = value; }
            }

            public string Reserve
            {
                readonly get { return reserve; }
                set { reserve = value; }
            }
        }

        public struct Notices
        {
            private string id;
            private string title;
            private string summary;
            private string date;
            private string category;
            private string importance;
            private string detail;

            public string Id
            {
                readonly get { return id; }
                set { id = value; }
            }

            public string Title
            {
                readonly get { return title; }
                set { title = value; }
            }

            public string Summary
            {
                readonly get { return summary; }
                set { summary = value; }
            }

            public string Date
            {
                readonly get { return date; }
                set { date = value; }
            }

            public string Category
            {
                readonly get { return category; }
                set { category = value; }
            }

            public string Importance
            {
                readonly get { return importance; }
                set { importance = value; }
            }

            public string Detail
            {
                readonly get { return detail; }
                set { detail = value; }
            }
        }

        /// <summary>
        /// ToolInfo is a struct, so the Tool_Info getter returns a copy. To change a field, assign
        /// a whole new ToolInfo through the setter.
        /// </summary>
        private ToolInfo tool_info;
        private List<Notices> notices;

        public ToolInfo Tool_Info
        {
            get { return tool_info; }
            set { tool_info = value; }
        }

        [JsonPropertyName("notices")]
        public List<Notices> Notice_List
        {
            get { return notices; }
            set { notices = value; }
        }

        public ServiceInfo()
        {
            // Starting with an empty list lets CheckVersionInfo loop over notices safely even when
            // nothing has been fetched.
            tool_info = new ToolInfo();
            notices = new List<Notices>();
        }

        /// <summary>
        /// Loads settings and fetches the information URL. Without -outsideresource, an empty path
        /// is passed to AppSettings.Load.
        /// </summary>
        public bool GetInformation()
        {
            bool bRet = false;
            string strConfigFile = "";

            // Check existence of -outsideresource parameter
            int index = Array.IndexOf(Environment.GetCommandLineArgs(), "-outsideresource");

            AppSettings Configurations = new AppSettings();
            if (index == -1)
            {
                strConfigFile = "";
            }
            else
            {
                // TrimEnd stops a doubled backslash. For example, a base directory of C:\App\
                // gives C:\App\Config\Config.json.
                strConfigFile = AppContext.BaseDirectory.TrimEnd('\\') + "\\Config\\Config.json";
            }

            if (Configurations.Load(strConfigFile))
            {
                string url = Configurations.InformationURL;

                // Runs on the thread pool and blocks on Result, so a UI caller waits for the
                // request to finish.
                bRet = Task.Run(async () =>
                {
                    // The lambda runs on the thread pool, so its awaits do not try to resume on a
                    // UI thread that is blocked waiting on Result.
                    return await GetHttpContent(url);
                }).Result;
            }
            else
            {
                bRet = false;
            }
            return bRet;
        }

        /// <summary>
        /// Return codes: 0 means this build is current, 1 means a newer version exists, 2 means no
        /// version was published, and 3 means a notice field is empty, the version cannot be
        /// parsed, or Reserve is not "0".
        /// </summary>
        public uint CheckVersionInfo()
        {
            uint uiRet = 0; // 0:latest, 1:New version is available

            // Only an empty string counts as missing here. With no notices at all, the loop does
            // nothing and the version check decides the result.
            foreach (Notices notice in Notice_List)
            {
                // Notice does not have one of the data, so set unchecked value
                if (notice.Id == "" || notice.Title == "" || notice.Summary == "" ||
                                    notice.Date == "" || notice.Category == "" || notice.Importance == "" ||
                                    notice.Detail == "")
                {
                    return 3;
                }
            }

            // Tool_Info does not have one of the data
            if (!string.IsNullOrEmpty(Tool_Info.Version))
            {
                // This is outside the try, so if the executable's FileVersion cannot be turned
                // into a Version, the exception goes up to the caller instead of giving 3.
                Version curVer = new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileVersion);

                try
                {
                    // A published version such as "1.2.x" throws here, and the catch turns it into
                    // 3.
                    Version newVer = new Version(Tool_Info.Version);

                    if (Tool_Info.Reserve == "0")
                    {
                        if (curVer >= newVer)
                        {
                            uiRet = 0;
                        }
                        else if (curVer < newVer)
                        {
                            uiRet = 1;
                        }
                    }
                    else
                    {
                        uiRet = 3;
                    }
                }
                catch (Exception)
                {
                    uiRet = 3;
                }
            }
            else
            {
                uiRet = 2;
            }

            return uiRet;
        }

        /// <summary>
        /// A JSON parse error is logged but still returns true, keeping the previous data. A
        /// non-.json URL returns true without storing anything.
        /// </summary>
        async Task<bool> GetHttpContent(string url)
        {
            using HttpClient client = new HttpClient();

            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                // Only 200 counts as success. Any other status, including other 2xx codes, is
                // logged and returns false.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    if (url.EndsWith(".json"))
                    {
                        // A JSON body that is the literal null gives a null info, so nothing is
                        // stored but the method still returns true.
                        ServiceInfo? info = await response.Content.ReadFromJsonAsync<ServiceInfo>();
                        if (info != null)
                        {
                            // The notice list is taken by reference from the temporary object, not
                            // copied item by item.
                            this.tool_info = info.tool_info;
                            this.notices = info.notices;
                        }
                    }
                    else
                    {
                        // The text body is read and then dropped, so nothing from a non-.json URL
                        // reaches tool_info or notices.
                        string rettxt = await response.Content.ReadAsStringAsync();
                    }
                }
                else
                {
                    Logger log = new Logger();
                    log.WriteLog("お知らせ情報の取得でエラー : StatusCode = " + response.StatusCode.ToString(), Logger.LogLevel.Error);
                    return false;
                }
            }
            catch (HttpRequestException e)
            {
                Logger log = new Logger();
                log.WriteLog("お知らせ情報の取得でエラー :", Logger.LogLevel.Error);
                log.WriteLog(e.ToString(), Logger.LogLevel.Error);
                return false;
            }
            catch (JsonException e)
            {
                Logger log = new Logger();
                log.WriteLog("お知らせ情報のJSON読み込みでエラー :", Logger.LogLevel.Error);
                log.WriteLog(e.ToString(), Logger.LogLevel.Error);
                return true;
            }
            catch (Exception e)
            {
                Logger log = new Logger();
                log.WriteLog("お知らせ情報の取得でエラー :", Logger.LogLevel.Error);
                log.WriteLog(e.ToString(), Logger.LogLevel.Error);
                return false;
            }

            return true;
        }
    }
}
