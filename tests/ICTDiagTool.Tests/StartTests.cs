/*
 * Covers start-up steps: loading settings, unpacking embedded resources, logging by level, the
 * start-check message form, the URL scheme in the registry, the terms pages and loading a saved
 * result into the main form. Tests work in the binaries' own folder, so several of them delete or
 * create the Resource folder or the saved JSON. WebView2 tests open forms through Ui helpers and
 * drive the pages with scripts.
 */
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Win32;
using Xunit;

namespace ICTDiagTool.Tests;

public class StartTests
{
    [Fact]
    public void SettingsLoadFromEmbeddedFileAndFailWithoutOne()
    {
        var settings = new AppSettings();

        // An empty path loads the embedded settings, while a path to a file that does not exist
        // fails.
        Assert.True(settings.Load(""));
        Assert.Equal("http://127.0.0.1:18080/coop/", settings.CoopJsonURL);
        Assert.Equal(50, settings.SendArpThreadNum);
        Assert.False(new AppSettings().Load(Path.Combine(AppContext.BaseDirectory, "Config", "missing.json")));
    }

    [Fact]
    public void ResourcesAreUnpackedWithoutPages()
    {
        // Starting with no Resource folder shows what CopyResourceFileAll unpacks: images, styles
        // and scripts, but no HTML, which other tests unpack one page at a time with
        // CopyResourceFile.
        ResourceUtils.DeleteResource();

        Assert.True(ResourceUtils.CopyResourceFileAll("", ""));

        string resource = Path.Combine(AppContext.BaseDirectory, "Resource");
        Assert.True(File.Exists(Path.Combine(resource, "images", "common", "icon_warning.svg")));
        Assert.True(File.Exists(Path.Combine(resource, "styles", "geolocation.css")));
        Assert.True(File.Exists(Path.Combine(resource, "scripts", "06-errormsg.js")));
        Assert.Empty(Directory.GetFiles(resource, "*.html"));

        // Only the extension is restored from the name, not a folder that begins like one.
        Assert.True(ResourceUtils.CopyResourceFile("", "ICTDiagTool.Properties.Resources.scripts.06-errormsg.js", resource + @"\jsdata"));
        Assert.True(File.Exists(Path.Combine(resource, "jsdata", "scripts", "06-errormsg.js")));
    }

    [Fact]
    public void LogKeepsMessagesAtOrAboveItsLevel()
    {
        string folder = Path.Combine(Path.GetTempPath(), "ictdiag-log-" + Guid.NewGuid().ToString("N"));
        // Level Error keeps Error and above, so the Fatal line is written and the Info line is
        // dropped. A GUID-named folder keeps runs from sharing a log.
        var logger = new Logger(Logger.LogLevel.Error, folder, "test.log");

        logger.WriteLog("stopped", Logger.LogLevel.Fatal);
        logger.WriteLog("collecting", Logger.LogLevel.Info);

        string text = File.ReadAllText(Path.Combine(folder, "test.log"));
        Assert.Contains("[Fatal] : stopped", text);
        Assert.DoesNotContain("collecting", text);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void MessagePagesThatCannotBeUnpackedAbortStartCheck()
    {
        ResourceUtils.DeleteResource();
        string resource = Path.Combine(AppContext.BaseDirectory, "Resource");
        // A plain file named Resource takes the folder's place, so the form cannot unpack its
        // pages and is already set to Abort once constructed.
        File.WriteAllText(resource, "");
        try
        {
            using var messageForm = new DisplayMessageForm();
            Assert.Equal(DialogResult.Abort, messageForm.DialogResult);
        }
        finally
        {
            File.Delete(resource);
        }
        // With the file gone, a new form unpacks its pages and leaves DialogResult as None.
        using var unpacked = new DisplayMessageForm();
        Assert.Equal(DialogResult.None, unpacked.DialogResult);
        Assert.True(File.Exists(Path.Combine(resource, "Error_Server.html")));
    }

    [Fact]
    public void UrlSchemeIsRegisteredAndRemoved()
    {
        var scheme = new CustomUrlSchemeProc();

        // The open command must end with the %1 placeholder, which stands for the URL being
        // opened.
        Assert.True(scheme.SetCustomUrlScheme(true));
        using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(@"ict-shindan\shell\open\command"))
        {
            Assert.EndsWith(" %1", (string)command.GetValue(null));
        }
        // Removal deletes the whole ict-shindan key, not just the command.
        Assert.True(scheme.SetCustomUrlScheme(false));
        Assert.Null(Registry.ClassesRoot.OpenSubKey("ict-shindan"));
    }

    [Fact]
    public void TermsVersionIsReadFromEmbeddedPage()
    {
        Assert.Equal("1.0.0", new TransferData().AppInfo.TosVer);
    }

    [Fact]
    public void SavedResultIsLoadedAtStart()
    {
        var saved = new TransferData();
        saved.Data.DiagnosisResult.results.Add(new DiagnosisResult.DiagnosisData { id = 101, evaluation = "A", appendix = "" });
        Assert.True(saved.Save(""));
        using (var mainForm = new MainForm())
        {
            Assert.True(mainForm.LoadDiagnosisData());
        }

        // A saved TransferData with no results makes LoadDiagnosisData return false.
        Assert.True(new TransferData().Save(""));
        using (var mainForm = new MainForm())
        {
            Assert.False(mainForm.LoadDiagnosisData());
        }
        File.Delete(TransferData.JSON_PATH);
    }

    [Fact]
    public void AgreeingToTermsClosesThemWithOK()
    {
        using var terms = new ToSForm();
        var webView = Ui.Private<WebView2>(terms, "webView2_Terms");

        // Clicking Agreement inside the page must close the dialog with OK.
        DialogResult result = Ui.ShowDialog(terms, () => Ui.RunWhenLoaded(webView, "ToS.html", "document.getElementById('Agreement').click()"));

        Assert.Equal(DialogResult.OK, result);
    }

    [Fact]
    public void TermsFromVersionDialogHideAgreement()
    {
        using var version = new VersionInfoForm();
        // The terms form is shown modally from the link handler, which blocks the code that
        // follows. A WinForms timer on the UI thread therefore finds the terms form and checks it
        // while it is open.
        var poll = new System.Windows.Forms.Timer { Interval = 200 };
        string hidden = null;
        poll.Tick += async (s, e) =>
        {
            ToSForm terms = Application.OpenForms.OfType<ToSForm>().FirstOrDefault();
            if (terms == null)
            {
                return;
            }
            poll.Stop();
            var webView = Ui.Private<WebView2>(terms, "webView2_Terms");
            await Ui.RunWhenLoaded(webView, "ToS.html", "1");
            // Checks up to 50 times, 100 ms apart, because the page may hide Agreement only after
            // it reports being loaded. offsetParent is null for an element that is not rendered.
            for (int i = 0; i < 50 && hidden != "true"; i++)
            {
                await Task.Delay(100);
                hidden = await webView.CoreWebView2.ExecuteScriptAsync("document.getElementById('Agreement').offsetParent === null");
            }
            // Closing the terms returns control to the link handler, so the version dialog can
            // close next.
            terms.Close();
        };

        Ui.ShowDialog(version, () =>
        {
            poll.Start();
            // The terms link of the version dialog; it shows the terms modally.
            typeof(VersionInfoForm).GetMethod("linkLabel_ToS_LinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(version, [null, null]);
            version.Close();
            return Task.CompletedTask;
        });

        Assert.Equal("true", hidden);
    }
}
