/*
 * Runs the parts that talk to the local server held by ServerFixture: notices and tool version,
 * the initial screen built from them, the error pages of the start check, the speed download, and
 * the upload of results started through the custom URL scheme. Tests change server.Information,
 * the JSON the server answers with, and those that change it put the original back in a finally
 * block so that other tests see the fixture's data. Private form members are reached by
 * reflection, and Ui helpers wait for WebView2 pages to load before scripts run.
 */
using System.Diagnostics;
using System.Text.Json;
using System.Text.RegularExpressions;
using AngleSharp.Html.Parser;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace ICTDiagTool.Tests;

public class ServerTests(ServerFixture server)
{
    /// <summary>
    /// The running executable's own version, used to write a notice that matches it exactly.
    /// </summary>
    private static readonly string CurrentVersion = FileVersionInfo.GetVersionInfo(Application.ExecutablePath).FileVersion;

    private uint VersionAnswer(string toolInfo)
    {
        string original = server.Information;
        // The pattern takes Tool_Info from its opening brace up to the first closing brace, so it
        // replaces the whole object only while that object holds nothing nested.
        server.Information = Regex.Replace(original, "\"Tool_Info\": \\{[^}]*\\}", "\"Tool_Info\": " + toolInfo);
        try
        {
            var info = new ServiceInfo();
            Assert.True(info.GetInformation());
            return info.CheckVersionInfo();
        }
        finally
        {
            server.Information = original;
        }
    }

    [Fact]
    public void VersionCheckAnswersFromNoticesServer()
    {
        // Traced answers: the same version gives 0 and a higher version gives 1. An empty version
        // gives 2. Reserve 1 or a version that is not numeric gives 3.
        Assert.Equal(0u, VersionAnswer($"{{\"Version\": \"{CurrentVersion}\", \"Release_Date\": \"\", \"Download_Url\": \"\", \"Reserve\": \"0\"}}"));
        Assert.Equal(1u, VersionAnswer("{\"Version\": \"99.0.0\", \"Release_Date\": \"\", \"Download_Url\": \"\", \"Reserve\": \"0\"}"));
        Assert.Equal(2u, VersionAnswer("{\"Version\": \"\", \"Release_Date\": \"\", \"Download_Url\": \"\", \"Reserve\": \"0\"}"));
        Assert.Equal(3u, VersionAnswer("{\"Version\": \"99.0.0\", \"Release_Date\": \"\", \"Download_Url\": \"\", \"Reserve\": \"1\"}"));
        Assert.Equal(3u, VersionAnswer("{\"Version\": \"x.y\", \"Release_Date\": \"\", \"Download_Url\": \"\", \"Reserve\": \"0\"}"));
    }

    [Fact]
    public void NoticeWithEmptyFieldStopsVersionCheck()
    {
        string original = server.Information;
        // A notice with an empty Category makes the whole answer count as unusable, giving 3.
        server.Information = original.Replace("\"Category\": \"お知らせ\"", "\"Category\": \"\"");
        try
        {
            var info = new ServiceInfo();
            Assert.True(info.GetInformation());
            Assert.Equal(3u, info.CheckVersionInfo());
        }
        finally
        {
            server.Information = original;
        }
    }

    [Fact]
    public void InitialScreenListsCategoriesAndNotices()
    {
        var serviceInfo = new ServiceInfo();
        Assert.True(serviceInfo.GetInformation());
        using var initialScreen = new InitialScreenForm();
        // serviceInfo is non-public, so it is set by reflection to give the form the notices
        // fetched above.
        typeof(InitialScreenForm).GetProperty("serviceInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(initialScreen, serviceInfo);
        // Unpacks the embedded page into Resource under the test binaries, which is where the next
        // line looks for it.
        Assert.True(ResourceUtils.CopyResourceFile("", "ICTDiagTool.Properties.Resources.InitialScreen.html", ""));
        string page = Path.Combine(AppContext.BaseDirectory, "Resource", "InitialScreen.html");

        var createHtml = typeof(InitialScreenForm).GetMethod("CreateHtml", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        var createInfoList = typeof(InitialScreenForm).GetMethod("CreateInfoListHtml", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Assert.True(ResourceUtils.CopyResourceFile("", "ICTDiagTool.Properties.Resources.Information.html", ""));
        string infoList = Path.Combine(AppContext.BaseDirectory, "Resource", "Information.html");

        // With -outsideresource the pages are not unpacked again: the next start makes them from the pages written before.
        for (int start = 0; start < 2; start++)
        {
            // The second pass builds from the pages the first pass wrote. The later assertions of
            // exactly two categories and two notices show that nothing is doubled.
            Assert.True((bool)createHtml.Invoke(initialScreen, [page]));
            Assert.True((bool)createInfoList.Invoke(initialScreen, [infoList]));
        }

        var document = new HtmlParser().ParseDocument(File.ReadAllText(page));
        Assert.Equal(["LAN環境", "セキュリティ"], document.QuerySelectorAll("#CategoryList p").Select(p => p.TextContent));
        Assert.Equal(["N0003", "N0002"], document.QuerySelectorAll("#Information li").Select(li => li.Id));
        Assert.Equal("2026年12月10日", document.QuerySelector("#N0003 .common-news-list-item-date").TextContent);
        Assert.Equal("年末年始のサポート窓口について", document.QuerySelector("#N0003 .common-news-list-item-title").TextContent);
        Assert.Equal(["N0003", "N0002"], new HtmlParser().ParseDocument(File.ReadAllText(infoList)).QuerySelectorAll("#Information li").Select(li => li.Id));
    }

    [Fact]
    public void ClosingFaqViewerKeepsFaqPage()
    {
        using var host = new Form();
        using var viewer = new HtmlViewer { InquiryURL = "FAQ.html" };

        Ui.ShowDialog(host, async () =>
        {
            // The inquiry link of a viewer whose address is not a web page opens the FAQ in a viewer of its own.
            typeof(HtmlViewer).GetMethod("linkLabel_Clicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(viewer, [null, null]);
            // The viewer under test is never shown, so Single holds only if the link opened
            // exactly one new viewer.
            HtmlViewer faq = Application.OpenForms.OfType<HtmlViewer>().Single();
            // Script "1" does nothing; the call only waits for FAQ.html to load.
            await Ui.RunWhenLoaded(Ui.Private<WebView2>(faq, "webView2_Contents"), "FAQ.html", "1");
            faq.Close();
            host.Close();
        });

        Assert.True(File.Exists(Path.Combine(AppContext.BaseDirectory, "Resource", "FAQ.html")));
    }

    [Theory]
    [InlineData("down", 1, true, 2u)]
    [InlineData("down", 0, false, 0u)]
    [InlineData("newer", 0, false, 0u)]
    [InlineData("reserved", 0, false, 0u)]
    [InlineData("current", -1, true, 0u)]
    public void ErrorPageAnswerDecidesStartCheck(string serverState, int button, bool expected, uint safeMode)
    {
        // button is the index clicked on the error page, and -1 marks the case where no page is
        // due. expected is the result of VersionCheck, and safeMode is the mode it should leave.
        string original = server.Information;
        if (serverState == "down")
        {
            // Without information.json the server cannot answer with notices, which leads to the
            // server error page.
            File.Delete(Path.Combine(server.DataFolder, "information.json"));
        }
        else
        {
            // The fixture's version 2.0.0 becomes the running version for current and 99.0.0
            // otherwise. Reserve becomes 1 only for reserved.
            server.Information = original.Replace("\"2.0.0\"", serverState == "current" ? $"\"{CurrentVersion}\"" : "\"99.0.0\"")
                .Replace("\"Reserve\": \"0\"", serverState == "reserved" ? "\"Reserve\": \"1\"" : "\"Reserve\": \"0\"");
        }
        try
        {
            using var initialScreen = new InitialScreenForm();
            var messageForm = Ui.Private<DisplayMessageForm>(initialScreen, "displayMessageForm");
            var webView = Ui.Private<WebView2>(messageForm, "webView2_Message");
            string shownPage = null;
            // Waits until an Error_ page is loaded, records its file name and clicks the chosen
            // button. A button of -1 is clicked as 0.
            messageForm.Shown += async (s, e) =>
            {
                while (webView.Source == null || !webView.Source.ToString().Contains("Error_"))
                {
                    await Task.Delay(100);
                }
                shownPage = Path.GetFileName(webView.Source.LocalPath);
                await Ui.RunWhenLoaded(webView, shownPage, $"document.querySelectorAll('button')[{Math.Max(button, 0)}].click()");
            };

            // For down, button 1 makes VersionCheck return true with safe mode 2, and the internet
            // page halves that to 1.
            Assert.Equal(expected, initialScreen.VersionCheck());

            // Without a network interface the internet page comes first; its safe mode is 1.
            Assert.Equal(shownPage == "Error_Internet.html" ? safeMode / 2 : safeMode, initialScreen.SafeMode);
            string expectedPage = serverState switch { "down" => "Error_Server.html", "newer" => "Error_Version.html", "reserved" => "Error_Service.html", _ => null };
            // expectedPage is null for current, and a shownPage that was never set is null as
            // well, so Contains also passes when no page appeared.
            Assert.Contains(shownPage, new[] { expectedPage, "Error_Internet.html" });
        }
        finally
        {
            server.Information = original;
        }
    }

    [Fact]
    public void SpeedIsMeasuredFromDownload()
    {
        var speed = new InternetSpeedCheck();

        Assert.True(speed.DownloadCheck(new AppSettings { SpeedCheckURL = "http://127.0.0.1:18080/speedtest.bin" }.SpeedCheckURL, 1) > 0);
    }

    [Fact]
    public void BrowserStartMergesLeaksAndUploadsResult()
    {
        var collected = new TransferData();
        // Item 205 is saved as @ before the scheme starts. The upload must carry it as C once leak
        // data has been merged.
        collected.Data.DiagnosisResult.results.Add(new DiagnosisResult.DiagnosisData { id = 205, evaluation = "@", appendix = "" });
        Assert.True(collected.Save(""));
        var scheme = new CustomUrlSchemeProc();

        // An rnd the server does not know fails, while abc123 is answered.
        Assert.False(new CustomUrlSchemeProc().RecvDataFromServer("ict-shindan://open?rnd=unknown"));
        Assert.True(scheme.RecvDataFromServer("ict-shindan://open?rnd=abc123"));
        // The upload goes through; only the browser for the result page cannot start here.
        scheme.SendDataToServer();

        // The server stores each upload as uid_timestamp.json, using the values the scheme kept in
        // serverCoopInfo.
        string uploaded = Path.Combine(server.DataFolder, "uploads", $"{scheme.serverCoopInfo.uid}_{scheme.serverCoopInfo.timestamp}.json");
        // TrimStart removes a leading byte order mark, if there is one, before parsing.
        var upload = JsonDocument.Parse(File.ReadAllText(uploaded).TrimStart('\uFEFF')).RootElement.GetProperty("Data");
        Assert.Equal(2, upload.GetProperty("SecurityInfo").GetProperty("MailLeak").GetArrayLength());
        Assert.Equal("C", upload.GetProperty("DiagnosisResult").GetProperty("results").EnumerateArray().Single(r => r.GetProperty("id").GetUInt32() == 205).GetProperty("evaluation").GetString());
        var saved = new TransferData();
        Assert.True(saved.Load(""));
        // The merged data is also saved locally, with hibpErrorFlg set to "0".
        Assert.Equal("0", saved.Data.SecurityInfo.hibpErrorFlg);
        File.Delete(TransferData.JSON_PATH);
    }
}
