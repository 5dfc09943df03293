extern alias launcher;

using Xunit;

namespace ICTDiagTool.Tests;

public class LauncherTests
{
    [Fact]
    public void ToolThatCannotStartIsReportedAsFailure()
    {
        var process = new launcher::ICTDiagTool.CallProcess();

        // ICTDiagLaunch.Main shows its start-failure box for any non-zero code.
        Assert.Equal(-1, process.ExecCmd(AppContext.BaseDirectory + "Programs/missing.exe", "", 0));
        Assert.NotEqual(0, process.ExecCmd("/bin/sh", "-c \"exit 3\"", 0));
        Assert.Equal(0, process.ExecCmd("/bin/sh", "-c \"echo started\"", 0));
        Assert.Equal("started", process.StandardOutput.Trim());
        // A child that writes more to stderr than a pipe holds before it ends its stdout.
        Assert.True(Commands.EndInTime(() => process.ExecCmd("/bin/sh", "-c \"head -c 200000 /dev/zero >&2; echo started\"", 0)));
        Assert.Equal(200000, process.StandardError.Length);
    }
}
