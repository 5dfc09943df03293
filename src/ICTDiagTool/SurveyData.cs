#pragma warning disable CA1416

using System.Collections.Generic;

namespace ICTDiagTool
{
    public class SurveyData
    {
        public enum QuestionType
        {
            Single_Select,
            Multiple_Select,
            DropDown_List,
            Text_Input,
            Date_Input
        }

        /// <summary>
        /// The parameterless constructor runs only for new ValidCondition(); a default value leaves
        /// Values null.
        /// </summary>
        public struct ValidCondition
        {
            private uint id;

            public uint Id
            {
                readonly get { return id; }
                set { id = value; }
            }

            public List<string> Values { get; set; }

            public ValidCondition()
            {
                id = 0;
                Values = new List<string>();
            }
        }

        public struct Questionnaire
        {
            private uint id;
            private bool required;
            private string title;
            private string description;
            private QuestionType type;
            public List<string> Options { get; set; }
            /// <summary>
            /// Nullable and keyed by string. The constructor gives an empty dictionary, but
            /// deserialized data may leave it null.
            /// </summary>
            public Dictionary<string, DiagnosisProc.Conditions>? Conditions { get; set; }
            public string PopupText { get; set; }
            public string PopupImage { get; set; }

            public uint Id
            {
                readonly get { return id; }
                set { id = value; }
            }

            public bool Required
            {
                readonly get { return required; }
                set { required = value; }
            }

            public string Title
            {
                readonly get { return title; }
                set { title = value; }
            }

            public string Description
            {
                readonly get { return description; }
                set { description = value; }
            }

            public QuestionType Type
            {
                readonly get { return type; }
                set { type = value; }
            }

            /// <summary>
            /// Title and Description start null while PopupText and PopupImage start empty, so
            /// callers must handle null on the first two.
            /// </summary>
            public Questionnaire()
            {
                id = 0;
                required = false;
                title = null;
                description = null;
                type = QuestionType.Single_Select;
                Options = new List<string>();
                Conditions = new Dictionary<string, DiagnosisProc.Conditions>();
                PopupText = "";
                PopupImage = "";
            }
        }

        public struct CategoryData
        {
            public string Name { get; set; }
        }

        public string Version { get; set; }
        public List<Questionnaire> Questions { get; set; }
        public Dictionary<uint, CategoryData> Category { get; set; }

        public SurveyData()
        {
            Version = "";
            Questions = new List<Questionnaire>();
            Category = new Dictionary<uint, CategoryData>();
        }

        /// <summary>
        /// An empty Path selects the built-in name below.
        /// </summary>
        public bool Load(string Path)
        {
            SurveyData sd = new SurveyData();

            // Use in-app default path
            if (Path.Length == 0)
            {
                Path = "ICTDiagTool.Properties.Config.Survey.json";
            }

            if (!JsonParser.Load(ref sd, Path))
            {
                return false;
            }
            else
            {
                this.Version = sd.Version;
                // The lists and dictionary are shared by reference from the temporary sd, which is
                // then discarded.
                this.Questions = sd.Questions;
                this.Category = sd.Category;
            }

            return true;
        }
    }
}
