/*
 * These tests check the survey three ways: the HTML that SurveyHtml generates from SurveyData,
 * parsed with AngleSharp; the condition that decides whether question 102 appears, evaluated by
 * DiagnosisProc against stored answers; and the live page in a SurveyForm's WebView2. The live
 * test runs scripts inside a modal host form and polls page attributes and the form's private
 * answer list. It asserts only after the form has closed.
 */
using AngleSharp.Html.Parser;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace ICTDiagTool.Tests;

public class SurveyTests
{
    [Fact]
    public void QuestionnairePageHasOnePagePerQuestion()
    {
        // The generated page is read back from the Resource folder under the test output
        // directory.
        Assert.True(new SurveyHtml().CreateHtml(new SurveyData()));

        var page = new HtmlParser().ParseDocument(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resource", "Survey.html")));
        var questions = page.QuerySelectorAll("#SurveyFieldSet > fieldset");
        Assert.Equal(["101", "102", "103", "201", "202", "203"], questions.Select(q => q.GetAttribute("data-js-analysis-question-item")));
        Assert.Equal(["singleselect", "multiselect", "dropdownlist", "singleselect", "dateinput", "textinput"], questions.Select(q => q.GetAttribute("data-inputtype")));
        // Only the first question starts as the current page.
        Assert.Equal(["true", "false", "false", "false", "false", "false"], questions.Select(q => q.GetAttribute("data-current")));
        Assert.All(questions, q => Assert.Equal("false", q.GetAttribute("data-skip")));
        Assert.Equal(6, page.QuerySelectorAll("#SurveyCategorySet > h2").Length);
        Assert.Equal("セキュリティ", page.QuerySelector("#Answer-List-Security .analysis-answer-list-category-title").TextContent);
        Assert.Equal(3, page.QuerySelectorAll("#Answer-List-LAN .analysis-answer-list-category-item").Length);
    }

    [Fact]
    public void ConditionalQuestionIsShownOnlyForWirelessAnswers()
    {
        var survey = new SurveyData();
        Assert.True(survey.Load(""));
        var conditions = survey.Questions.Single(q => q.Id == 102).Conditions;
        var diagnosis = new DiagnosisProc();

        // SurveyForm.SetSurveyCondition shows a question when its conditions give "-".
        Assert.NotEqual("-", diagnosis.ExecLogic(102, conditions));
        // A wired-only answer to 101 still leaves 102 hidden; only the "both" answer yields "-".
        diagnosis.diagDataRef.SetDataRef(101, ["有線LAN"]);
        Assert.NotEqual("-", diagnosis.ExecLogic(102, conditions));
        diagnosis.diagDataRef.SetDataRef(101, ["両方"]);
        Assert.Equal("-", diagnosis.ExecLogic(102, conditions));
    }

    [Fact]
    public void AnswerOnPageSkipsConditionalQuestion()
    {
        using var host = new Form { Width = 1280, Height = 800 };
        var survey = new SurveyForm { Dock = DockStyle.Fill };
        host.Controls.Add(survey);
        // The WebView is private, so it is fetched by reflection.
        var webView = Ui.Private<WebView2>(survey, "webView2_survey");
        string state = null;

        // ShowDialog blocks until the form closes; the action runs once the form is shown, and a
        // one-minute timer closes it if the action stalls.
        Ui.ShowDialog(host, async () =>
        {
            await Ui.RunWhenLoaded(webView, "Survey.html",
                "document.querySelector('#Survey-101 [value=\"0\"]').click(); document.querySelector('#Survey-101 [data-js-analysis-question-item-next-button]').click();");
            // Polls every 100 ms for at most about 10 seconds. ExecuteScriptAsync returns JSON, so
            // "\"true true\"" means 102 is skipped and 103 is current.
            for (int i = 0; i < 100 && state != "\"true true\""; i++)
            {
                await Task.Delay(100);
                state = await webView.CoreWebView2.ExecuteScriptAsync(
                    "document.getElementById('Survey-102').getAttribute('data-skip') + ' ' + document.getElementById('Survey-103').getAttribute('data-current')");
            }
            // A text answer with a backslash and a line break.
            await webView.CoreWebView2.ExecuteScriptAsync("var item = document.getElementById('Survey-203'); item.querySelector('textarea').value = 'C:\\\\temp\\nline2'; record(item);");
            // Waits until both recorded answers have reached the form.
            for (int i = 0; i < 100 && Ui.Private<List<SurveyForm.SurveyAnswerJS>>(survey, "answerJs").Count < 2; i++)
            {
                await Task.Delay(100);
            }
            // Closing the form ends ShowDialog, so the assertions below see the final state.
            host.Close();
        });

        Assert.Equal("\"true true\"", state);
        var answers = Ui.Private<List<SurveyForm.SurveyAnswerJS>>(survey, "answerJs");
        Assert.Equal(("101", "0", "有線LAN"), (answers[0].questionId, answers[0].value, Assert.Single(answers[0].answerText)));
        // The C# literal becomes the JavaScript text 'C:\\temp\nline2'. That sets the value to
        // C:\temp, a line break, then line2, and the answer must arrive unchanged.
        Assert.Equal(("203", "C:\\temp\nline2"), (answers[1].questionId, Assert.Single(answers[1].answerText)));
    }
}
