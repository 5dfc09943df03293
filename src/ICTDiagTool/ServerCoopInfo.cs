/*
 * Fetches a JSON document over HTTP and copies its five fields into this instance.
 * GetServerCoopInfo sends one GET with a fresh HttpClient. It requires status 200 and a URL ending
 * in ".json", then deserializes into a new ServerCoopInfo and copies the fields across. hibp
 * reuses SecurityInfo.DataBreachInfo, so JSON properties map onto that struct's public properties.
 * Exceptions are printed and logged, and false is returned.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace ICTDiagTool
{
    public  class ServerCoopInfo
    {
        public string presigned { get; set; }
        public string uid { get; set; }
        public string timestamp { get; set; }
        public string hibpErrorFlg { get; set; }
        public List<SecurityInfo.DataBreachInfo> hibp { get; set; }

        public ServerCoopInfo()
        {
            presigned = "";
            uid = "";
            timestamp = "";
            hibpErrorFlg = "";
            hibp = new List<SecurityInfo.DataBreachInfo>();
        }
        /// <summary>
        /// When the result is false, every field keeps its previous value.
        /// </summary>
        public async Task<bool> GetServerCoopInfo(string jsonurl)
        {
            bool ret = true;

            HttpClient client = new HttpClient();

            Console.WriteLine("CoopInfo Json = " + jsonurl);

            try
            {
                HttpResponseMessage response = await client.GetAsync(jsonurl);
                Console.WriteLine("CoopInfo Json Status = " + response.StatusCode);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The check is on the URL text, not the response content type, so a URL with
                    // anything after ".json" is rejected.
                    if (jsonurl.EndsWith(".json"))
                    {
                        // ReadFromJsonAsync uses the web serializer defaults, which match property
                        // names case-insensitively. A JSON null body gives null here, and the next
                        // line's exception is caught below.
                        ServerCoopInfo sci = await response.Content.ReadFromJsonAsync<ServerCoopInfo>();
                        this.presigned = sci.presigned;
                        this.uid = sci.uid;
                        this.timestamp = sci.timestamp;
                        this.hibpErrorFlg = sci.hibpErrorFlg;
                        this.hibp = sci.hibp;
                    }
                    else
                    {
                        ret = false;
                    }
                }
                else
                {
                    ret = false;
                }
            }
            catch (Exception e)
            {
                Logger log = new Logger();
                Console.WriteLine(e.ToString());
                log.WriteLog(e.ToString(), Logger.LogLevel.Error);
                ret = false;
            }
            // Runs after both success and a caught failure, so the client is released either way.
            client.Dispose();
            return ret;
        }
    }
}
