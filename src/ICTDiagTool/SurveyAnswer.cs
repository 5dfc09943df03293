/*
 * Holds a version string and a map from uint id to answer strings, both initialized empty.
 */
#pragma warning disable CA1416

using System.Collections.Generic;

namespace ICTDiagTool
{
    public class SurveyAnswer
    {
        public string Version { get; set; }
        public Dictionary<uint, List<string>> Answers { get; set; }

        public SurveyAnswer()
        {
            Version = "";
            Answers = new Dictionary<uint, List<string>>();
        }
    }
}
