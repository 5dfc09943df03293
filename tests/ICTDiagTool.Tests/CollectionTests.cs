/*
 * Checks the collectors that fill diagnosis data from the host (PC, network adapter, ARP neighbour
 * and security information) and the command runner beneath them. Each collector is filled by
 * GetInfo. Three empty strings stand for the local host, and the remote test shows that the three
 * arguments are a host, a user and a password. The ARP collector reads the adapter collector
 * handed to it by SetNetworkAdapterInfo, so adapters are collected first. Assertions compare
 * against the fixed host values of the test run, and one test empties PATH to see what remains
 * when commands cannot start.
 */
using Xunit;

namespace ICTDiagTool.Tests;

public class CollectionTests
{
    /// <summary>
    /// Returns an adapter collector filled from the host. The assertion stops the test if
    /// collection fails, so edits to adapter 0 start from known data.
    /// </summary>
    private static NetworkAdapterInfo SampleAdapters()
    {
        var adapters = new NetworkAdapterInfo();
        Assert.True(adapters.GetInfo("", "", ""));
        return adapters;
    }

    [Fact]
    public void CollectionFillsDataFromHost()
    {
        var data = new TransferData().Data;

        // The system drive is unknown under Mono, so the storage query reports failure.
        data.PcInfo.GetInfo("", "", "");
        // Adapters must be collected before they are handed to the ARP collector, because its scan
        // works from their subnet and gateway.
        data.NetAdapter.GetInfo("", "", "");
        data.NetworkArp.SetNetworkAdapterInfo(data.NetAdapter, CancellationToken.None);
        Assert.True(data.NetworkArp.GetInfo("", "", ""));
        Assert.True(data.SecurityInfo.GetInfo("", "", ""));

        Assert.Equal("OFFICE-PC01", data.PcInfo.ComputerName);
        Assert.Equal("Microsoft Windows 11 Pro", data.PcInfo.OS);
        Assert.Equal(17061916672UL, data.PcInfo.Memory);
        Assert.Equal("KXG60ZNV256G TOSHIBA", Assert.Single(data.PcInfo.diskinfo).FriendlyName);
        Assert.Equal(2, data.PcInfo.prinerinfo.Count);
        Assert.Equal(84UL, data.PcInfo.batteryinfo.FullChargecapacityRatio);
        Assert.Equal(2, data.NetAdapter.adapters.Count);
        var adapter = data.NetAdapter.adapters[0];
        Assert.Equal(("192.168.10.23", "OFFICE-WLAN", 88, -52, 866700000UL, 12u), (adapter.Ipv4, adapter.Ssid, adapter.signal, adapter.rssi, adapter.SPeed, adapter.Interfaceindex));
        // The VPN adapter has no MAC, IPv6, DHCP server or DNS list of its own.
        var vpn = data.NetAdapter.adapters[1];
        Assert.Equal(("10.8.0.6", "", "", "", null, 0UL, ""), (vpn.Ipv4, vpn.Ipv6, vpn.Macaddress, vpn.DHCPserver, vpn.DNSserver, vpn.SPeed, vpn.Ssid));
        // Devices keep their order, and a device with no known vendor is kept with an empty name
        // rather than dropped.
        Assert.Equal(new[] { "YAMAHA CORPORATION", "BUFFALO.INC", "Guilin glsun Science and Tech Co. LTD", "SOREDI touch systems GmbH", "" },
            data.NetworkArp.networkDevices.Select(d => d.Vendername));
        Assert.Equal(new[] { "2026/11/13", "2026/12/11", "" }, data.SecurityInfo.hotFixs.Select(h => h.installedOn));
        Assert.Equal(42, data.SecurityInfo.passPolicy.maximumPasswordAge);
    }

    [Fact]
    public void CollectionGoesOnWhenHostCommandsCannotStart()
    {
        string log = Path.Combine(AppContext.BaseDirectory, "Log");
        Directory.CreateDirectory(log);
        // A battery report left from an earlier run.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "hostdata", "battery.xml"), Path.Combine(log, "BatteryInfo.xml"), true);
        string path = Environment.GetEnvironmentVariable("PATH");
        // With PATH pointing nowhere, no command started by name can start. The finally block
        // restores PATH so that later tests in the same process run normally.
        Environment.SetEnvironmentVariable("PATH", "/nonexistent");
        try
        {
            var adapters = new NetworkAdapterInfo();
            // Failure is reported, yet the IPv4 address is still filled while the SSID stays
            // empty, so partial data survives.
            Assert.False(adapters.GetInfo("", "", ""));
            Assert.Equal(("192.168.10.23", ""), (adapters.adapters[0].Ipv4, adapters.adapters[0].Ssid));

            var pc = new PCInfo();
            pc.GetInfo("", "", "");
            Assert.Equal("OFFICE-PC01", pc.ComputerName);
            // Zero shows that the stale BatteryInfo.xml was not read as if it were a fresh report.
            Assert.Equal(0UL, pc.batteryinfo.FullChargecapacityRatio);
        }
        finally
        {
            Environment.SetEnvironmentVariable("PATH", path);
        }
    }

    [Fact]
    public void CommandOutputOfAnySizeIsReadAndWaitEndsAtTimeout()
    {
        var process = new CallProcess();

        // More output than a pipe holds: on stdout with no time limit, and on stderr before stdout.
        Assert.True(Commands.EndInTime(() => process.ExecCmd("/bin/sh", "-c \"head -c 200000 /dev/zero\"", -1)));
        Assert.Equal(200000, process.StandardOutput.Length);
        Assert.True(Commands.EndInTime(() => process.ExecCmd("/bin/sh", "-c \"head -c 200000 /dev/zero >&2; echo done\"", 30)));
        Assert.Equal(("done", 200000), (process.StandardOutput.Trim(), process.StandardError.Length));

        var watch = System.Diagnostics.Stopwatch.StartNew();
        // With a limit of 1, the call gives up on a 20 second sleep and returns -1. The 10 second
        // bound shows that it did not wait for the child to finish.
        Assert.Equal(-1, process.ExecCmd("sleep", "20", 1));
        Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void UnreachableRemoteHostGivesFailure()
    {
        Assert.False(new SecurityInfo().GetInfo("office-pc02", "admin", "password"));
    }

    [Fact]
    public void NewestAntivirusEntryWinsAndMissingProductIsLeftOut()
    {
        var security = new SecurityInfo();
        security.GetInfo("", "", "");

        var product = Assert.Single(security.securityApps);
        Assert.Equal(("Windows Defender", "Sun, 14 Dec 2026 08:30:00 GMT", 397568u), (product.DisplayName, product.Timestamp, product.ProductState));
    }

    [Theory]
    [InlineData("255.255.0.0", "192.168.10.1")]
    [InlineData("255.255.255.0", "")]
    public void AdapterLargerThan24BitsOrWithoutGatewayIsNotScanned(string subnet, string gateway)
    {
        var adapters = SampleAdapters();
        var adapter = adapters.adapters[0];
        // Adapter 0 is edited and stored back. The first case has a /16 mask, wider than 24 bits,
        // and the second has a /24 mask but no gateway. Either one makes GetInfo return false and
        // find no devices.
        adapter.Subnet = subnet;
        adapter.Defaultgateway = gateway;
        adapters.adapters[0] = adapter;
        var arp = new NetworkArpInfo();
        arp.SetNetworkAdapterInfo(adapters, CancellationToken.None);

        Assert.False(arp.GetInfo("", "", ""));
        Assert.Empty(arp.networkDevices);
    }

    [Fact]
    public void MailLeakRecordsAreParsed()
    {
        var security = new SecurityInfo();

        // Of the four parts, only the ha record is kept: x=1 is not a record, hb has only a name
        // and a date, and c1 is dropped as well. The call still returns false, and the kept
        // record's date comes back with slashes.
        Assert.False(security.GetMailLeakInfo("ha=ExampleShop,2025-04-12,1,1,0,0&x=1&hb=Short,2024-01-01&c1=Other,2024-01-01,1,0,0,0"));

        var leak = Assert.Single(security.MailLeak);
        Assert.Equal(("ExampleShop", "2025/04/12", 1u, 1u), (leak.ServiceName, leak.LeakDate, leak.Email, leak.Password));
    }
}
