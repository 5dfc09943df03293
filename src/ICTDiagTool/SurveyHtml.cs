/*
 * Builds Resource\Survey.html from the survey definition and an HTML template, using AngleSharp to
 * edit the template's DOM. CreateHtml loads the definition if the caller's list is empty, reads
 * the template and names the two answer-list categories. For each question it then adds a title
 * heading, a question fieldset from CreateSurveyFieldTag and an answer-list row from
 * CreateSurveyAnswerListTag. Questions fall into two groups by the hundreds of their Id, 100s for
 * LAN and 200s for security, and any other range stops the build. The finished document is
 * serialized over the output file, and the bool result tells the caller whether to navigate to it.
 */
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using AngleSharp.Html.Dom;
using Microsoft.VisualBasic.FileIO;

namespace ICTDiagTool
{
    public class SurveyHtml
    {
        Logger logger;
        private string SavePath { get; set; }
        private SurveyData surveyData { get; set; }
        public SurveyHtml()
        {
            logger = new Logger();
            SavePath = "";
            surveyData = new SurveyData();
        }

        /// <summary>
        /// Returns false without writing anything if no questions can be loaded, no categories
        /// exist, the template cannot be read, a select-type question has no options, or an Id
        /// falls outside 100–299.
        /// </summary>
        public bool CreateHtml(SurveyData survey)
        {
            bool ret = false;
            bool active = false;
            uint survey_total;
            uint survey_cnt;
            string custom_survey_json = "";
            string html_data = "";
            string html_new_path = "";
            IElement elm, span, set;
            IElement field_elm, answerlist_elm, answerlist2_elm;
            IHtmlCollection<IElement> category_elm;
            IHtmlDocument document;
            StringWriter htmlStringWriter = new StringWriter();
            StreamWriter? html_writer = null;
            HtmlParser parser = new HtmlParser();

            int idx = Array.IndexOf(Environment.GetCommandLineArgs(), "-outsideresource");

            // 設問定義項目が設定されているかどうか
            surveyData = survey;
            // A non-empty question list from the caller is used as is. Only an empty list triggers
            // loading here, from Config\Survey.json with -outsideresource or from an empty path
            // otherwise, followed by the same Id sort the form uses.
            if (surveyData.Questions.Count == 0)
            {
                //外部設定参照しない場合（通常）
                if (idx == -1)
                {
                    custom_survey_json = "";
                }
                else
                {
                    custom_survey_json = AppContext.BaseDirectory.TrimEnd('\\') + "\\Config\\Survey.json";
                }
                ret = surveyData.Load(custom_survey_json);
                if(!ret || surveyData.Questions.Count == 0)
                {
                    return false;
                }
                surveyData.Questions.Sort((a, b) => (int)(a.Id - b.Id));
            }
            else
            {
                ret = true;
            }

            // 設問カテゴリ定義項目が正常かどうか
            if (surveyData.Category.Count == 0)
            {
                // Category names feed the headings and the answer-list titles, so an empty
                // category table stops the build.
                return false;
            }

            // HTML生成結果ファイルパス
            html_new_path = AppContext.BaseDirectory.TrimEnd('\\') + @"\Resource\" + "Survey.html";

            // HTML項目作成
            try
            {
                // テンプレートのHTMLデータ取得
                if (idx == -1)
                {
                    // Without -outsideresource the template comes from the embedded resource; with
                    // it, from Resource\SurveyTemplate.html read as UTF-8. A missing embedded
                    // resource makes the StreamReader constructor throw, and the catch turns that
                    // into false.
                    using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("ICTDiagTool.Properties.Resources.SurveyTemplate.html"))
                    using (var reader = new StreamReader(stream))
                        html_data = reader.ReadToEnd();
                }
                else
                {
                    html_data = System.IO.File.ReadAllText(AppContext.BaseDirectory.TrimEnd('\\') + @"\Resource\" + "SurveyTemplate.html", System.Text.Encoding.UTF8);
                }
            }
            catch (Exception)
            {
                return false;
            }

            document = parser.ParseDocument(html_data);

            // ベースとなる要素を取得
            field_elm = document.GetElementById("SurveyFieldSet");
            // The template must contain elements with the ids SurveyFieldSet, SurveyCategorySet,
            // Answer-List-LAN and Answer-List-Security, because everything below is attached to
            // them.
            set = document.GetElementById("SurveyCategorySet");
            answerlist_elm = document.GetElementById("Answer-List-LAN");
            answerlist2_elm = document.GetElementById("Answer-List-Security");
            category_elm = answerlist_elm.GetElementsByClassName("analysis-answer-list-category-title");
            // Category 100 names the LAN list and category 200 names the security list; a title is
            // replaced only when its list holds exactly one title element.
            if (category_elm.Length == 1 && surveyData.Category.ContainsKey(100))
            {
                category_elm[0].InnerHtml = surveyData.Category[100].Name;
            }
            category_elm = answerlist2_elm.GetElementsByClassName("analysis-answer-list-category-title");
            if (category_elm.Length == 1 && surveyData.Category.ContainsKey(200))
            {
                category_elm[0].InnerHtml = surveyData.Category[200].Name;
            }

            // survey_cnt is the 1-based position in sorted order and is shown as the question
            // number; survey_total is the count used for the progress ring.
            survey_cnt = 1;
            survey_total = (uint)surveyData.Questions.Count;
            html_data = "";
            foreach (var item in surveyData.Questions)
            {
                // Only the first question starts with data-current true, so the generated page
                // opens on that question.
                if (survey_cnt == 1)
                {
                    active = true;
                }
                else
                {
                    active = false;
                }
                // Select-type questions need at least one option; Text_Input and Date_Input
                // questions take none.
                if (item.Type == SurveyData.QuestionType.Single_Select || item.Type == SurveyData.QuestionType.Multiple_Select || item.Type == SurveyData.QuestionType.DropDown_List)
                {
                    if (item.Options.Count == 0)
                    {
                        return false;
                    }
                }

                elm = document.CreateElement("h2");
                span = document.CreateElement("span");

                elm.SetAttribute("class", "analysis-question-forms-title");
                elm.SetAttribute("data-js-analysis-question-item-title", "true");
                // Integer division keeps only the hundreds: Id 123 gives 100 (LAN), 250 gives 200
                // (security), and 305 gives 300, which fails the whole build.
                if (item.Id / 100 * 100 == 100)
                {
                    elm.SetAttribute("data-type", "LAN");
                    span.SetAttribute("class", "analysis-question-forms-title-text-LAN");
                }
                else if (item.Id / 100 * 100 == 200)
                {
                    elm.SetAttribute("data-type", "security");
                    span.SetAttribute("class", "analysis-question-forms-title-text-security");
                }
                else
                {
                    return false;
                }
                // bool.ToString gives "True" or "False", so ToLower is needed for lowercase
                // attribute values.
                elm.SetAttribute("data-current", active.ToString().ToLower());
                if (surveyData.Category.ContainsKey(item.Id / 100 * 100))
                {
                    span.InnerHtml = surveyData.Category[item.Id / 100 * 100].Name;
                }
                // Sets data-skip to false in the file; SurveyForm's SetSurveyCondition later sends
                // skip values to the page by question Id.
                elm.SetAttribute("data-skip", "false");
                if (surveyData.Category.ContainsKey(item.Id / 100 * 100))
                {
                    span.InnerHtml = surveyData.Category[item.Id / 100 * 100].Name;
                }
                // Adds one heading per question to SurveyCategorySet in question order, in step
                // with the fieldsets added to SurveyFieldSet.
                elm.AppendChild(span);
                set.AppendChild(elm);
                html_data = CreateSurveyFieldTag(item, active, survey_cnt, survey_total);
                // Appending through InnerHtml parses the generated string as markup inside the
                // fieldset container.
                field_elm.InnerHtml += html_data;

                html_data = CreateSurveyAnswerListTag(item, survey_cnt);
                // Points category_elm at the items list of the question's group; because Ids
                // outside both ranges already returned false above, one of these branches always
                // applies.
                if (item.Id / 100 * 100 == 100)
                {
                    category_elm = answerlist_elm.GetElementsByClassName("analysis-answer-list-category-items");
                }
                else if (item.Id / 100 * 100 == 200)
                {
                    category_elm = answerlist2_elm.GetElementsByClassName("analysis-answer-list-category-items");
                }
                // Adds the row only when the group holds exactly one items element; otherwise the
                // row is dropped without an error.
                if (category_elm.Length == 1)
                {
                    category_elm[0].InnerHtml += html_data;
                }
                survey_cnt++;
            }

            // Serializing and opening the output file share one try. If either fails the method
            // returns false, and the finally writes only when the writer was actually created.
            try
            {
                // HTMLファイル再構築
                // DOMモデルデータを構築した項目をstream化しておく（ファイルへの書き込み前のキャッシュ的な保存先）
                document.ToHtml(htmlStringWriter);
                // HTMLファイル書き込み用ストリーム生成
                html_writer = new StreamWriter(html_new_path, false, System.Text.Encoding.UTF8);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // DOM→Stream分を書き込み
                if (html_writer != null)
                {
                    // WriteLine on a StringWriter writes its accumulated text followed by a line
                    // break.
                    html_writer.WriteLine(htmlStringWriter);
                    // ファイルクローズ
                    html_writer.Close();
                }
                // DOMモデルデータを開放
                document.Close();
            }

            // ret is always true here: it was set either by a successful load or for a
            // caller-supplied list.
            return ret;
        }

        /// <summary>
        /// Builds the markup for one question as a string. The result holds a fieldset with state
        /// attributes and help text and image, a progress ring, the title and description, input
        /// controls for the question type, and the back, next and edit-complete buttons.
        /// </summary>
        private string CreateSurveyFieldTag(SurveyData.Questionnaire survey, bool active, uint SurveyCount, uint SurveyCountMax)
        {
            string html = "";
            string r = "";
            uint n;
            // The numeric value of the Type enum indexes this array, so the enum order must match
            // these five names; a value outside 0–4 throws IndexOutOfRangeException.
            string[] type =
            {
                "singleselect",
                "multiselect",
                "dropdownlist",
                "textinput",
                "dateinput"

            };

            // Places the same Id in data-js-analysis-question-item and in the element id, so
            // question 104 gets id Survey-104.
            r = String.Format("<fieldset class=\"analysis-question-forms-item\" data-current=\"{0}\" data-edit=\"false\" data-skip=\"false\" data-inputtype=\"{1}\" data-js-analysis-question-item=\"{2}\" data-js-analysis-help-text=\"{3}\" data-js-analysis-help-image=\"{4}\" id=\"Survey-{2}\">" + "\r\n",
                                active.ToString().ToLower(), type[(int)(survey.Type)], survey.Id, survey.PopupText, survey.PopupImage);
            html += r;
            // アンケート項目
            html += "<div class=\"analysis-question-forms-item-question\">\r\n";
            // CSS custom properties carry the position for the ring: the third of twelve questions
            // yields --max-steps:12;--current-step:3, and the text below reads 3 / 12.
            r =    "<div class=\"analysis-question-item-process\" style=\"--max-steps:"+SurveyCountMax+";--current-step:"+SurveyCount+"\" data-completed=\"false\">\r\n";
                   html+=r;
                   html += "<svg class=\"analysis-question-item-process-circle\" viewBox=\"0 0 64 64\" aria-hidden=\"true\">\r\n";
            r = "<circle class=\"analysis-question-item-process-circle-bg\" cx=\"32\" cy=\"32\" r=\"30\" stroke-width=\"4\"></circle>\r\n";
            r +="<circle class=\"analysis-question-item-process-circle-progress\" cx=\"32\" cy=\"32\" r=\"30\" stroke-width=\"4\"></circle>\r\n";
            r +="</svg>\r\n";
            r +="<p class=\"analysis-question-item-process-text-container\">\r\n";
            r +="<span class=\"analysis-question-item-process-text\">"+SurveyCount+ "</span>\r\n" + "<span class=\"analysis-question-item-process-text-total\">"+ "/" + " "+SurveyCountMax+"</span>\r\n";
            r +="</p>\r\n";
            r +="<span class=\"analysis-question-item-process-complete\"></span>\r\n";
            r +="</div>\r\n";
            html +=r;
            r = "<p class=\"analysis-question-forms-item-question-text\">" + survey.Title + "</p>" + "\r\n";
            html += r;
            html += "</div>\r\n";
            r = "<div class=\"analysis-question-forms-item-question-description\">" + survey.Description + "</div>" + "\r\n";
            html += r;

            // 回答選択肢
            if (survey.Type == SurveyData.QuestionType.Single_Select)
            {
                // シングルセレクト
                html += "<ul class=\"analysis-question-forms-item-options\">\r\n";
                n = 0;
                foreach (var item in survey.Options)
                {
                    html += "<li class=\"analysis-question-forms-item-option\">\r\n";
                    // Single-select buttons carry the option's 0-based index as their value, not
                    // its text.
                    r = "<button type=\"button\" class=\"analysis-question-forms-item-option-button\" data-js-analysis-question-item-option=\"true\" value=\"" + n + "\">" + item + "</button>" + "\r\n";
                    html += r;
                    html += "</li>\r\n";
                    n++;
                }
                html += "</ul>\r\n";
            }
            // チェックボックス形式
            else if (survey.Type == SurveyData.QuestionType.Multiple_Select)
            {
                html += "<div class=\"analysis-question-forms-item-options\">\r\n";
                html += "<fieldset class=\"analysis-question-forms-item-checkfield\">\r\n";
                html += "<legend></legend>\r\n";
                n = 0;
                foreach (var item in survey.Options)
                {
                    html += "<div class=\"analysis-question-forms-item-checkbox\">\r\n";
                    // Checkboxes carry the option text as their value. The id
                    // CheckBox-{Id}-{index} ties each label to its box, and the shared name groups
                    // one question's boxes.
                    r = "<input type=\"checkbox\" id=\"CheckBox-" + survey.Id + "-" + n + "\" name=\"CheckBox-" + survey.Id + "\" value=\"" + item + "\" />\r\n";
                    html += r;
                    r = "<label for=\"CheckBox-" + survey.Id + "-" + n + "\">" + item + "</label>\r\n";
                    html += r;
                    html += "</div>\r\n";
                    n++;
                }
                html += "</fieldset>\r\n";
                html += "</div>\r\n";
            }
            // ドロップリストテンプレート
            else if (survey.Type == SurveyData.QuestionType.DropDown_List)
            {
                html += "<div class=\"analysis-question-forms-item-options\">\r\n";
                html += "<select class=\"analysis-question-forms-item-list\" required>\r\n";
                n = 0;
                foreach (var item in survey.Options)
                {
                    // Preselects the first option; as with single select, values are 0-based
                    // indexes.
                    if (n == 0)
                    {
                        r = "<option value=\"" + n + "\" selected>" + item + "</option>\r\n";
                    }
                    else
                    {
                        r = "<option value=\"" + n + "\">" + item + "</option>\r\n";
                    }
                    html += r;
                    n++;
                }
                html += "</select>\r\n";
                html += "</div>\r\n";
            }
            // 日付形式
            else if (survey.Type == SurveyData.QuestionType.Date_Input)
            {
                html += "<div class=\"analysis-question-forms-item-options\">\r\n";
                html += "<input class=\"analysis-question-forms-item-dateinput\" type=\"date\"></input>\r\n";
                html += "</div>\r\n";
            }
            // テキスト入力
            else if (survey.Type == SurveyData.QuestionType.Text_Input)
            {
                html += "<div class=\"analysis-question-forms-item-options\">\r\n";
                // The 256-character limit comes from the textarea's maxlength in the page; no
                // length check happens here.
                html += "<textarea class=\"analysis-question-forms-item-textarea\" maxlength=\"256\" rows=\"6\" placeholder=\"最大256文字まで入力可能です。具体的な場所・時間帯・内容を書くと診断精度が上がります。\"></textarea>\r\n";
                html += "</div>\r\n";
            }
            // Every question type gets the same three buttons.
            html += "<div class=\"analysis-question-forms-item-button-container\">\r\n";
            html += "<button type=\"button\" class=\"analysis-question-forms-item-button analysis-question-forms-item-button--back\" data-js-analysis-question-item-back-button=\"true\">戻る</button>\r\n";
            html += "<button type=\"button\" class=\"analysis-question-forms-item-button analysis-question-forms-item-button--next\" data-js-analysis-question-item-next-button=\"true\">次へ</button>\r\n";
            html += "<button type=\"button\" class=\"analysis-question-forms-item-button analysis-question-forms-item-button--edit\" data-js-analysis-question-item-edit-complete-button=\"true\">編集を完了する</button>\r\n";
            html += "</div>\r\n";
            html += "</fieldset>\r\n";
            html += "\r\n";

            return html;
        }

        /// <summary>
        /// Builds one answer-summary row holding the question's position number, its title, an edit
        /// button and an answer paragraph, each keyed to the question Id through data attributes.
        /// </summary>
        private string CreateSurveyAnswerListTag(SurveyData.Questionnaire survey, uint SurveyCount)
        {
            string html = "";
            string r;
            r = String.Format("<li class=\"analysis-answer-list-category-item\" data-js-analysis-answer-item=\"{0}\">" + "\r\n",
                                survey.Id);
            html += r;
            html += "<div class=\"analysis-answer-list-category-item-question\">\r\n";
            r = String.Format("<span class=\"analysis-answer-list-category-item-question-number\">{0}</span>\r\n", SurveyCount);
            html += r;
            r = String.Format("<p class=\"analysis-answer-list-category-item-question-text\">{0}</p>\r\n", survey.Title);
            html += r;
            r = String.Format("<button type=\"button\" class=\"analysis-answer-list-category-item-question-edit-button\" data-js-analysis-answer-item-edit-button=\"{0}\">編集する</button>\r\n",
                                survey.Id);
            html += r;
            html += "</div>\r\n";
            // Leaves the answer paragraph empty in the generated file; only the Id attribute links
            // it to its question.
            r = String.Format("<p class=\"analysis-answer-list-category-item-answer-text\" data-js-analysis-answer-item-text=\"{0}\"></p>\r\n",
                                survey.Id);
            html += r;
            html += "</li>\r\n";
            html += "\r\n";
            return html;
        }
    }
}
