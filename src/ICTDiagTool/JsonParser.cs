/*
 * Static helpers that turn objects into indented JSON and back. Load reads either an embedded
 * manifest resource or a file, depending on the path prefix. Save and Load report any exception as
 * false instead of throwing.
 */
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

namespace ICTDiagTool
{
    public class JsonParser
    {// JSONデータをクラスにシリアライズ/デシリアライズする

        //JSON文字列化
        public static string GetJSON(object obj)
        {
            JsonSerializerOptions option = new JsonSerializerOptions()
            {
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
                WriteIndented = true
            };
            return JsonSerializer.Serialize(obj, option);
        }

        //JSONファイル保存
        public static bool Save(object obj, string jsonpath)
        {
            bool ret = false;
            string jsonText;

            try
            {
                jsonText = GetJSON(obj);

                //設定保存永続化のファイル保存(上書き)
                var outputfile = new StreamWriter(jsonpath);
                outputfile.WriteLine(jsonText);
                outputfile.Close();

                ret = true;
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        //JSON読込
        public static bool Load<T>(ref T s, string jsonpath) where T : class
        {
            bool ret = false;
            string jsonText;
            StreamReader jsonfile;
            Stream? resource = null;

            try
            {
                // Paths starting with this prefix are treated as manifest resource names in the
                // running assembly; all other paths are opened as files.
                if (jsonpath.StartsWith("ICTDiagTool.Properties."))
                {
                    resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(jsonpath);
                    if (resource == null)
                    {
                        return false;
                    }
                    jsonfile = new StreamReader(resource);
                }
                else
                {
                    jsonfile = new StreamReader(jsonpath);
                }
                jsonText = jsonfile.ReadToEnd();
                jsonfile.Close();
                if (resource != null)
                {
                    resource.Close();
                }

                // s is replaced only here, after the text has been read, so a failed read leaves
                // the caller's object unchanged.
                s = JsonSerializer.Deserialize<T>(jsonText);
                ret = true;
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

    }
}
