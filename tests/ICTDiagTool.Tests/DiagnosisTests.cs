/*
 * Exercises DiagnosisProc, which ranks survey answers and collected data by rules, and ResultHtml,
 * which turns the ranks into the result page. Rules read their values through diagDataRef. The
 * full path sets the collected data and the survey answers before Diagnose, while the Rule helper
 * plants values for one ID with SetDataRef and calls ExecLogic on hand-built conditions. ExecLogic
 * returns the first rank whose blocks hold, an empty string when none holds, and X when the rule's
 * data is absent. Results are copied into TransferData so that they can be saved, reloaded and
 * rendered.
 */
using System.Text.Json;
using AngleSharp.Html.Parser;
using Xunit;

namespace ICTDiagTool.Tests;

public class DiagnosisTests
{
    /// <summary>
    /// Builds data that reaches each diagnosed item: one adapter with a speed, one ARP device, a
    /// download speed of 12, a hotfix dated a month back, one antivirus product, a minimum password
    /// length of 8 and answers to questions 101, 103, 201 and 202. Dates are computed from
    /// DateTime.Now so that the ranks do not shift as the calendar moves.
    /// </summary>
    private static TransferData SampleData()
    {
        var transfer = new TransferData();
        var data = transfer.Data;
        data.NetAdapter.adapters.Add(new NetworkAdapterInfo.NetworkAdapter { Ipv4 = "192.168.10.23", SPeed = 866700000 });
        data.NetworkArp.networkDevices.Add(new NetworkArpInfo.ArpInfo { Ipaddress = "192.168.10.1", Macaddress = "00-A0-DE-11-22-33", Vendername = "YAMAHA CORPORATION" });
        data.SpeedCheck.DownloadSpeed = 12;
        data.SecurityInfo.hotFixs.Add(new SecurityInfo.WUHotFix { hotFixID = "KB1", installedOn = DateTime.Now.AddMonths(-1).ToString("yyyy/MM/dd") });
        data.SecurityInfo.securityApps.Add(new SecurityInfo.SecurityApp { DisplayName = "Windows Defender", Timestamp = "", ProductState = 397568 });
        data.SecurityInfo.passPolicy = new SecurityInfo.PasswordPolicy { minimumPasswordLength = 8 };
        data.SurveyAnswer.Answers[101] = ["有線LAN"];
        data.SurveyAnswer.Answers[103] = ["3〜5年"];
        data.SurveyAnswer.Answers[201] = ["いいえ"];
        data.SurveyAnswer.Answers[202] = [DateTime.Now.AddYears(1).ToString("yyyy-MM-dd")];
        return transfer;
    }

    private static Dictionary<uint, string> Diagnose(TransferData transfer)
    {
        var diagnosis = new DiagnosisProc();
        // An empty path is accepted and loads a rule set. The assertion stops the test if loading
        // fails.
        Assert.True(diagnosis.Load(""));
        // Joined as MainForm.Diagnosis joins them.
        diagnosis.diagDataRef.SetDiagData(transfer.Data);
        diagnosis.diagDataRef.SetSurveyData(transfer.Data.SurveyAnswer);
        DiagnosisResult result = diagnosis.Diagnose(transfer);
        // Version and results are copied into the TransferData so that a later Save and ResultHtml
        // see the diagnosis.
        transfer.Data.DiagnosisResult.Version = result.Version;
        transfer.Data.DiagnosisResult.results = result.results;
        // Ranks are keyed by item id so that a test can compare the whole set at once.
        // ToDictionary throws if an id appears twice.
        return result.results.ToDictionary(r => r.id, r => r.evaluation);
    }

    [Fact]
    public void DiagnosisRanksAnswersAndCollectedDataAndIsSaved()
    {
        TransferData transfer = SampleData();

        var ranks = Diagnose(transfer);

        Assert.Equal(new Dictionary<uint, string>
        {
            [101] = "A", [102] = "B", [103] = "B", [104] = "A", [105] = "B",
            [201] = "C", [202] = "A", [203] = "A", [204] = "A", [205] = "@", [206] = "A",
        }, ranks);
        // Save and Load with empty paths share one file, the one deleted at TransferData.JSON_PATH
        // at the end, so other tests do not find a saved result.
        Assert.True(transfer.Save(""));
        var loaded = new TransferData();
        Assert.True(loaded.Load(""));
        Assert.Equal(ranks, loaded.Data.DiagnosisResult.results.ToDictionary(r => r.id, r => r.evaluation));
        Assert.Equal(["3〜5年"], loaded.Data.SurveyAnswer.Answers[103]);
        File.Delete(TransferData.JSON_PATH);
    }

    [Fact]
    public void MissingDataGivesX()
    {
        var transfer = new TransferData();

        var ranks = Diagnose(transfer);

        // With no data at all, items based on answers and items based on collected data both rank
        // X.
        Assert.Equal(("X", "X", "X"), (ranks[101], ranks[103], ranks[104]));
        // A speed of 0 is data: measured as too slow.
        Assert.Equal("C", ranks[105]);
    }

    /// <summary>
    /// Wraps a single comparison in a one-block rule for rank A. Data is planted for the id only
    /// when values are passed, so a call with no values tests the case of absent data.
    /// </summary>
    private static string Rule(uint id, string op, object value, DiagnosisProc.ValueType type, params object[] data)
    {
        var diagnosis = new DiagnosisProc();
        if (data.Length > 0)
        {
            diagnosis.diagDataRef.SetDataRef(id, [.. data]);
        }
        var conditions = new Dictionary<string, DiagnosisProc.Conditions>
        {
            ["A"] = new DiagnosisProc.Conditions
            {
                diagProcBlocks = [new DiagnosisProc.DiagProcBlock { diagProcs = [new DiagnosisProc.DiagProc { boolOperator = "or", ID = id, CompOperator = op, CompValue = [value], Type = type }] }],
            },
        };
        return diagnosis.ExecLogic(1, conditions);
    }

    [Fact]
    public void RuleComparesEachValueType()
    {
        // The compare value may be a JsonElement, as parsed from a rules file, or a plain object.
        // With two planted values, == holds because one of them matches.
        Assert.Equal("A", Rule(1, "==", JsonDocument.Parse("\"はい\"").RootElement, DiagnosisProc.ValueType.type_string, "いいえ", "はい"));
        Assert.Equal("", Rule(1, "!=", "はい", DiagnosisProc.ValueType.type_string, "はい"));
        // A ulong value of 100 compares with an int of 100, and the bool true compares with the
        // string "true".
        Assert.Equal("A", Rule(1, ">=", 100, DiagnosisProc.ValueType.type_number, 100UL));
        Assert.Equal("", Rule(1, ">", 100, DiagnosisProc.ValueType.type_number, 5));
        Assert.Equal("A", Rule(1, "==", "true", DiagnosisProc.ValueType.type_bool, true));
        // Element count compares the number of planted values: 2 values pass >= 2, and 1 value
        // does not.
        Assert.Equal("A", Rule(1, ">=", 2, DiagnosisProc.ValueType.type_element_count, "a", "b"));
        Assert.Equal("", Rule(1, ">=", 2, DiagnosisProc.ValueType.type_element_count, "a"));
        // ID 2 has no planted data, so the result is X rather than an empty string.
        Assert.Equal("X", Rule(2, "==", "a", DiagnosisProc.ValueType.type_string));
    }

    [Fact]
    public void RuleComparesDates()
    {
        string past = DateTime.Now.AddMonths(-2).ToString("yyyy-MM-dd");
        string future = DateTime.Now.AddMonths(2).ToString("yyyy-MM-dd");

        // Against a keyword, == tests the state of the date: the past date matches the first
        // keyword, the future date the second, and an empty value the third.
        Assert.Equal("A", Rule(1, "==", "満了", DiagnosisProc.ValueType.type_date, past));
        Assert.Equal("A", Rule(1, "==", "未満了", DiagnosisProc.ValueType.type_date, future));
        Assert.Equal("A", Rule(1, "==", "未記載", DiagnosisProc.ValueType.type_date, ""));
        // A signed number is an offset in months from today. A date two months back is >= -3
        // months but not >= -1 month, which is why the next line expects an empty result.
        Assert.Equal("A", Rule(1, ">=", "-3", DiagnosisProc.ValueType.type_date, past));
        Assert.Equal("", Rule(1, ">=", "-1", DiagnosisProc.ValueType.type_date, past));
        // A year and month on either side is compared by month.
        Assert.Equal("A", Rule(1, "==", "2026-03-15", DiagnosisProc.ValueType.type_date, "2026-03"));
        // 2026-01-31 falls in January, before the month 2026-02, so < holds.
        Assert.Equal("A", Rule(1, "<", "2026-02", DiagnosisProc.ValueType.type_date, "2026-01-31"));
    }

    [Fact]
    public void RuleBlocksCombineWithAndOr()
    {
        var diagnosis = new DiagnosisProc();
        diagnosis.diagDataRef.SetDataRef(1, ["x"]);
        diagnosis.diagDataRef.SetDataRef(2, ["y"]);
        DiagnosisProc.DiagProc Equal(uint id, string value) => new DiagnosisProc.DiagProc { boolOperator = "or", ID = id, CompOperator = "==", CompValue = [value] };
        DiagnosisProc.Conditions Block(string op, params DiagnosisProc.DiagProc[] procs) => new DiagnosisProc.Conditions { diagProcBlocks = [new DiagnosisProc.DiagProcBlock { boolOperator = op, diagProcs = [.. procs] }] };

        // Block A joins its checks with and, and ID 2 is y rather than z, so A fails. Block B
        // joins them with or and ID 2 equals y, so B is returned.
        Assert.Equal("B", diagnosis.ExecLogic(1, new() { ["A"] = Block("and", Equal(1, "x"), Equal(2, "z")), ["B"] = Block("or", Equal(1, "z"), Equal(2, "y")) }));
        Assert.Equal("A", diagnosis.ExecLogic(1, new() { ["A"] = Block("and", Equal(1, "x"), Equal(2, "y")) }));
        // A rank with no blocks is the rank when none before it holds.
        Assert.Equal("@", diagnosis.ExecLogic(1, new() { ["A"] = Block("and", Equal(1, "z")), ["@"] = new DiagnosisProc.Conditions() }));
    }

    [Fact]
    public void RulesFileIsCheckedBeforeUse()
    {
        string path = Path.Combine(Path.GetTempPath(), "diagnosis-test.json");
        File.WriteAllText(path, "{\"Version\":\"1\",\"dlpath\":\"\",\"Logics\":[{\"Id\":101,\"Classification\":\"other\",\"Enable\":true,\"Title\":\"t\",\"Conditions\":{}}]}");
        var diagnosis = new DiagnosisProc();

        // Load returns false for this file and keeps none of its logics.
        Assert.False(diagnosis.Load(path));
        Assert.Empty(diagnosis.Logics);
        File.Delete(path);
    }

    private static AngleSharp.Html.Dom.IHtmlDocument ResultPage(TransferData transfer, uint safeMode)
    {
        // DiagResult.html is written into SavePath, which is created first. The page is parsed
        // back with AngleSharp so that tests can query it by CSS selector.
        var html = new ResultHtml { SavePath = Path.Combine(AppContext.BaseDirectory, "Resource") };
        Directory.CreateDirectory(html.SavePath);
        Assert.True(html.CreateHtml(transfer, safeMode));
        return new HtmlParser().ParseDocument(File.ReadAllText(Path.Combine(html.SavePath, "DiagResult.html")));
    }

    [Fact]
    public void ResultPageShowsScoresRanksAndMessage()
    {
        TransferData transfer = SampleData();
        Diagnose(transfer);

        var page = ResultPage(transfer, 0);

        Assert.Equal("12", page.QuerySelector("#result-category-1 .common-score-value").TextContent);
        Assert.Equal("点/15点中", page.QuerySelector("#result-category-1 .common-score-unit").TextContent);
        // Category 2 lists items 201 to 206. Rank @ for item 205 is shown as "-" with a login
        // prompt in place of a rank.
        Assert.Equal(["C", "A", "A", "A", "-", "A"], page.QuerySelectorAll("#result-category-2 .common-result").Select(e => e.GetAttribute("data-rank")));
        Assert.Equal("ログインして確認", page.QuerySelectorAll("#result-category-2 .common-result-rank")[4].TextContent);
        Assert.StartsWith("改善が必要な項目", page.QuerySelector("#result-message .analysis-simple-highlighted-text").TextContent);
        Assert.EndsWith("icon_warning.svg", page.QuerySelector(".analysis-simple-highlighted-icon").GetAttribute("src"));
        // At safe mode 0, the action button has no disabled attribute.
        Assert.Null(page.QuerySelector(".analysis-simple-actions-button").GetAttribute("disabled"));
    }

    [Fact]
    public void SafeModeResultDisablesServerButtons()
    {
        TransferData transfer = SampleData();
        // Changing the answer that ranked C switches the message shown at safe mode 0 from the
        // warning to the information one.
        transfer.Data.SurveyAnswer.Answers[201] = ["はい"];
        Diagnose(transfer);

        // Safe mode 2 replaces the message with a request to wait and disables the result button.
        var page = ResultPage(transfer, 2);
        Assert.Contains("しばらく時間を空けてから", page.QuerySelector(".analysis-simple-highlighted-text").TextContent);
        Assert.NotNull(page.QuerySelector(".analysis-simple-result-button").GetAttribute("disabled"));

        page = ResultPage(transfer, 0);
        Assert.Equal("マイページで診断結果やアドバイスを確認してください。", page.QuerySelector(".analysis-simple-highlighted-text").TextContent);
        Assert.EndsWith("icon_information.svg", page.QuerySelector(".analysis-simple-highlighted-icon").GetAttribute("src"));
    }
}
