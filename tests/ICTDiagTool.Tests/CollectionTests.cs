using Xunit;

namespace ICTDiagTool.Tests;

public class CollectionTests
{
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
        var adapter = Assert.Single(data.NetAdapter.adapters);
        Assert.Equal(("192.168.10.23", "OFFICE-WLAN", 88, -52, 866700000UL, 12u), (adapter.Ipv4, adapter.Ssid, adapter.signal, adapter.rssi, adapter.SPeed, adapter.Interfaceindex));
        Assert.Equal(new[] { "YAMAHA CORPORATION", "BUFFALO.INC", "Guilin glsun Science and Tech Co. LTD", "SOREDI touch systems GmbH", "" },
            data.NetworkArp.networkDevices.Select(d => d.Vendername));
        Assert.Equal(new[] { "2026/11/13", "2026/12/11" }, data.SecurityInfo.hotFixs.Select(h => h.installedOn));
        Assert.Equal(42, data.SecurityInfo.passPolicy.maximumPasswordAge);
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

        Assert.False(security.GetMailLeakInfo("ha=ExampleShop,2025-04-12,1,1,0,0&x=1&hb=Short,2024-01-01&c1=Other,2024-01-01,1,0,0,0"));

        var leak = Assert.Single(security.MailLeak);
        Assert.Equal(("ExampleShop", "2025/04/12", 1u, 1u), (leak.ServiceName, leak.LeakDate, leak.Email, leak.Password));
    }
}
