/*
 * Flattens collected diagnosis data and survey answers into one map from a numeric ID to a list of
 * values, so a caller can fetch any item by ID as a single space-joined string. SetDiagData
 * spreads the collected data across five Add methods, each inserting a fixed set of IDs from
 * IDList. SetDataRef and SetSurveyData insert or replace single entries. Lists built from
 * collections are parallel: the n-th element under each ID of a group belongs to the same disk,
 * adapter, device, update or app. GetData is the read side, and it turns a missing or empty entry
 * into an empty string.
 */
namespace ICTDiagTool;

public class CDiagRefData
{
    /// <summary>
    /// IDs are grouped by the method that fills them: 1101 to 1307 by AddPCInfo, 21xx by
    /// AddNetworkInfo, 31xx by AddNetworkArpInfo, 4101 by AddInternetSpeed, and 51xx to 54xx by
    /// AddSecurityInfo. Members are cast to uint for use as keys, so a new member needs a matching
    /// Add call. If a survey key equals one of these IDs and the survey is set before SetDiagData,
    /// SetDiagData throws.
    /// </summary>
    public enum IDList : uint
    {
        ID_ComputerName = 1101,
        ID_Model = 1102,
        ID_Manufacturer = 1103,
        ID_CPU = 1104,
        ID_Memory = 1105,
        ID_SerialNo = 1106,
        ID_DiskInfo_DeviceID = 1107,
        ID_FriendlyName = 1108,
        ID_MediaType = 1109,
        ID_HealthStatus = 1110,
        ID_StorageInfo_DeviceName = 1111,
        ID_StorageInfo_DeviceId = 1112,
        ID_Size = 1113,
        ID_FreeSpace = 1114,
        ID_FreeSpaceRatio = 1115,
        ID_DesignCapacity = 1116,
        ID_FullChargeCapacity = 1117,
        ID_FullChargeCapacityRatio = 1118,
        ID_OS = 1201,
        ID_Version = 1202,
        ID_BuildNumber = 1203,
        ID_GroupName = 1204,
        ID_PartOfDomain = 1205,
        ID_APP_DisplayName = 1301,
        ID_DisplayVersion = 1302,
        ID_Publisher = 1303,
        ID_InstallDate = 1304,
        ID_PrinterName = 1305,
        ID_DriverName = 1306,
        ID_PortName = 1307,
        ID_AdapterName = 2101,
        ID_AdapterType = 2102,
        ID_IPv4 = 2103,
        ID_IPv6 = 2104,
        ID_IPConnectionMetric = 2105,
        ID_Subnet = 2106,
        ID_DefaultGateway = 2107,
        ID_MACAddress = 2108,
        ID_DHCPEnabled = 2109,
        ID_DHCPServer = 2110,
        ID_DNSServer = 2111,
        ID_Speed = 2112,
        ID_SSID = 2113,
        ID_RadioType = 2114,
        ID_Authentication = 2115,
        ID_Cipher = 2116,
        ID_InterfaceIndex = 2117,
        ID_Signal = 2118,
        ID_Rssi = 2119,
        ID_Arp_IPAddress = 3101,
        ID_Arp_MacAddress = 3102,
        ID_VenderName = 3103,
        ID_Arp_ComputerName = 3104,
        ID_DownloadSpeed = 4101,
        ID_HotFixID = 5101,
        ID_InstalledOn = 5102,
        ID_DisplayName = 5201,
        ID_TimeStamp = 5202,
        ID_ProductState = 5203,
        ID_MinimumPasswordLengthAudit = 5301,
        ID_RelaxMinimumPasswordLengthLimits = 5302,
        ID_MinimumPasswordLength = 5303,
        ID_MinimumPasswordAge = 5304,
        ID_MaximumPasswordAge = 5305,
        ID_PasswordHisorySize = 5306,
        ID_ClearTextPassword = 5307,
        ID_PasswordComplexity = 5308,
        ID_HibpErrorFlg = 5401,
        ID_HibpServiceName = 5402,
        ID_HibpLeakDate = 5403,
        ID_HibpEmail = 5404,
        ID_HibpPassword = 5405,
        ID_HibpPasswordHints = 5406,
        ID_HibpUsername = 5407,
    }
    
    /// <summary>
    /// 診断用の個別データ参照格納用DICTIONARY
    /// </summary>
    public Dictionary<uint, List<object>> DiagRefData { get; set; }
    public CDiagRefData()
    {
        DiagRefData = new Dictionary<uint, List<object>>();
    }
    /// <summary>
    /// Joins every value stored under Id with single spaces, formatting each through string.Format.
    /// An unknown Id and an ID holding an empty list both give an empty string. Example: a list
    /// holding "Intel" and 8 builds "Intel 8 ", and TrimEnd turns it into "Intel 8".
    /// </summary>
    public string GetData(uint Id)
    {
        string retData = "";
        if (DiagRefData.ContainsKey(Id))
        {
            // ContainsKey guards the indexer, which would throw KeyNotFoundException for an
            // unknown Id.
            if (DiagRefData[Id].Count > 0)
            {
                foreach (var item in DiagRefData[Id])
                {
                    // A null item formats as an empty string. So "a", null, "b" builds "a  b "
                    // with two spaces in the middle, which TrimEnd makes "a  b". Trailing
                    // whitespace inside the last value is removed as well.
                    retData += string.Format("{0} ", item);
                }
                retData = retData.TrimEnd();
            }
            else
            {
                retData = "";
            }
        }
        return retData;
    }
    /// <summary>
    /// Inserts or replaces the list for Id. The list object itself is stored, not a copy, so later
    /// changes the caller makes to it show up through GetData.
    /// </summary>
    public void SetDataRef(uint Id, List<object> Data)
    {
        if(DiagRefData.ContainsKey(Id))
        {
            DiagRefData[Id] = Data;
        }
        else
        {
            DiagRefData.Add(Id, Data);
        }
    }
    
    /// <summary>
    /// アンケートの回答データを設定する
    /// </summary>
    /// <param name="surveyAnswer"></param>
    public void SetSurveyData(SurveyAnswer surveyAnswer)
    {
        // Each answer's values are copied element by element into a fresh List<object> and stored
        // through SetDataRef. An existing key with the same number is overwritten, and the
        // survey's own collections are not kept.
        foreach (var item in surveyAnswer.Answers)
        {
            List<object> temp = new List<object>();
            foreach (var item2 in item.Value)
            {
                temp.Add(item2);
            }
            SetDataRef(item.Key, temp);
        }
    }
    
    /// <summary>
    /// Runs the five Add methods in a fixed order. Each uses Dictionary.Add, which throws on a key
    /// already present, so this must run once per instance and before any SetDataRef or
    /// SetSurveyData call that uses one of the same IDs. An exception in one step stops the rest
    /// and leaves the entries added so far in place. The bool results of the Add methods are not
    /// checked.
    /// </summary>
    public void SetDiagData(TransferData.CollectedData diagData)
    {
        
        AddPCInfo(diagData);
        AddNetworkInfo(diagData);
        AddNetworkArpInfo(diagData);
        AddInternetSpeed(diagData);
        AddSecurityInfo(diagData);
    }

    /// <summary>
    /// Adds the PC, disk, storage, battery, application, printer and OS IDs. It returns true in
    /// every case, as retBool is never changed.
    /// </summary>
    private bool AddPCInfo(TransferData.CollectedData diagData)
    {
        bool retBool = true;

        // Each single-valued field gets its own one-element list. data is reassigned to a new list
        // before each Add, so no two IDs share a list object.
        var data = new List<object>();
        data.Add(diagData.PcInfo.ComputerName);
        DiagRefData.Add((uint)IDList.ID_ComputerName, data);
        data = new List<object>();
        data.Add(diagData.PcInfo.Model);
        DiagRefData.Add((uint)IDList.ID_Model, data);
        data = new List<object>();
        data.Add(diagData.PcInfo.Manufacturer);
        DiagRefData.Add((uint)IDList.ID_Manufacturer, data);
        data = new List<object>();
        data.Add(diagData.PcInfo.CPU);
        DiagRefData.Add((uint)IDList.ID_CPU, data);
        data = new List<object>();
        data.Add(diagData.PcInfo.Memory);
        DiagRefData.Add((uint)IDList.ID_Memory, data);
        data = new List<object>();
        data.Add(diagData.PcInfo.IdentifyingNumber);
        DiagRefData.Add((uint)IDList.ID_SerialNo, data);

        /* diskinfo */
        List<object> DeviceID = new List<object>();
        List<object> FriendlyName = new List<object>();
        List<object> MediaType = new List<object>();
        List<object> HealthStatus = new List<object>();
        // One pass over the disks fills four parallel lists, so element n of 1107, 1108, 1109 and
        // 1110 describes the same disk. With no disks, all four keys still get empty lists, which
        // GetData reads as empty strings.
        foreach (var item in diagData.PcInfo.diskinfo)
        {
            DeviceID.Add(item.DeviceId);
            FriendlyName.Add(item.FriendlyName);
            MediaType.Add(item.MediaType);
            HealthStatus.Add(item.HealthStatus);
        }
        DiagRefData.Add((uint)IDList.ID_DiskInfo_DeviceID, DeviceID);
        DiagRefData.Add((uint)IDList.ID_FriendlyName, FriendlyName);
        DiagRefData.Add((uint)IDList.ID_MediaType, MediaType);
        DiagRefData.Add((uint)IDList.ID_HealthStatus, HealthStatus);

        /* storageinfo */
        data = new List<object>();
        // storageinfo is a single object, not a collection, so each of its fields becomes a
        // one-element list.
        data.Add(diagData.PcInfo.storageinfo.DeviceName);
        DiagRefData.Add((uint)IDList.ID_StorageInfo_DeviceName, data);
        data = new List<object>();
        data.Add(diagData.PcInfo.storageinfo.DeviceId);
        DiagRefData.Add((uint)IDList.ID_StorageInfo_DeviceId, data);
        data = new List<object>();
        data.Add(diagData.PcInfo.storageinfo.Size);
        DiagRefData.Add((uint)IDList.ID_Size, data);
        data = new List<object>();
        data.Add(diagData.PcInfo.storageinfo.FreeSpace);
        DiagRefData.Add((uint)IDList.ID_FreeSpace, data);
        data = new List<object>();
        data.Add(diagData.PcInfo.storageinfo.FreeSpaceRatio);
        DiagRefData.Add((uint)IDList.ID_FreeSpaceRatio, data);

        /* batteryinfo */
        data = new List<object>();
        // batteryinfo is read the same way as storageinfo, with one element per ID.
        data.Add(diagData.PcInfo.batteryinfo.Designcapacity);
        DiagRefData.Add((uint)IDList.ID_DesignCapacity, data);
        data = new List<object>();
        data.Add(diagData.PcInfo.batteryinfo.FullChargecapacity);
        DiagRefData.Add((uint)IDList.ID_FullChargeCapacity, data);
        data = new List<object>();
        data.Add(diagData.PcInfo.batteryinfo.FullChargecapacityRatio);
        DiagRefData.Add((uint)IDList.ID_FullChargeCapacityRatio, data);

        /* applicationinfo */
        List<object> DisplayName = new List<object>();
        List<object> DisplayVersion = new List<object>();
        List<object> Publisher = new List<object>();
        List<object> InstallDate = new List<object>();
        // Installed applications map to 1301 to 1304. They are kept apart from the security
        // products that AddSecurityInfo stores under 5201, even though both carry a DisplayName
        // field.
        foreach (var item in diagData.PcInfo.applicationinfo)
        {
            DisplayName.Add(item.DisplayName);
            DisplayVersion.Add(item.DisplayVersion);
            Publisher.Add(item.Publisher);
            InstallDate.Add(item.InstallDate);
        }
        DiagRefData.Add((uint)IDList.ID_APP_DisplayName, DisplayName);
        DiagRefData.Add((uint)IDList.ID_DisplayVersion, DisplayVersion);
        DiagRefData.Add((uint)IDList.ID_Publisher, Publisher);
        DiagRefData.Add((uint)IDList.ID_InstallDate, InstallDate);

        /* prinerinfo */
        List<object> Name = new List<object>();
        List<object> DriverName = new List<object>();
        List<object> PortName = new List<object>();
        // Printers fill three parallel lists under 1305, 1306 and 1307, one element per printer.
        foreach (var item in diagData.PcInfo.prinerinfo)
        {
            Name.Add(item.Name);
            DriverName.Add(item.DriverName);
            PortName.Add(item.PortName);
        }
        DiagRefData.Add((uint)IDList.ID_PrinterName, Name);
        DiagRefData.Add((uint)IDList.ID_DriverName, DriverName);
        DiagRefData.Add((uint)IDList.ID_PortName, PortName);

        /* OSInfo */
        data = new List<object>();
        // OS fields are read directly from PcInfo, not from a nested object, and go into the 1201
        // to 1205 range.
        data.Add(diagData.PcInfo.OS);
        DiagRefData.Add((uint)IDList.ID_OS, data);
        data = new List<object>();
        data.Add(diagData.PcInfo.Version);
        DiagRefData.Add((uint)IDList.ID_Version, data);
        data = new List<object>();
        data.Add(diagData.PcInfo.BuildNumber);
        DiagRefData.Add((uint)IDList.ID_BuildNumber, data);
        data = new List<object>();
        data.Add(diagData.PcInfo.GroupName);
        DiagRefData.Add((uint)IDList.ID_GroupName, data);
        data = new List<object>();
        data.Add(diagData.PcInfo.PartOfDomain);
        DiagRefData.Add((uint)IDList.ID_PartOfDomain, data);

        return retBool;
    }


    /// <summary>
    /// Walks the adapters by index and fills nineteen lists, one per adapter field, adding them
    /// under 2101 to 2119 after the loop. It returns true in every case.
    /// </summary>
    private bool AddNetworkInfo(TransferData.CollectedData diagData)
    {
        bool retBool = true;

        int i = 0;

        List<object> AdapterName = new List<object>();
        List<object> AdapterType = new List<object>();
        List<object> IPv4 = new List<object>();
        List<object> IPv6 = new List<object>();
        List<object> IPConnectionMetric = new List<object>();
        List<object> Subnet = new List<object>();
        List<object> DefaultGateway = new List<object>();
        List<object> MACAddress = new List<object>();
        List<object> DHCPEnabled = new List<object>();
        List<object> DHCPServer = new List<object>();
        List<object> DNSServer = new List<object>();
        List<object> Speed = new List<object>();
        List<object> Ssid = new List<object>();
        List<object> RadioType = new List<object>();
        List<object> Authentication = new List<object>();
        List<object> Cipher = new List<object>();
        List<object> Interfaceindex = new List<object>();
        List<object> signal = new List<object>();
        List<object> rssi = new List<object>();

        // Eighteen of the lists gain exactly one element per adapter, which keeps them
        // index-aligned: element n of each belongs to adapter n.
        for (; i < diagData.NetAdapter.adapters.Count; i++)
        {
            AdapterName.Add(diagData.NetAdapter.adapters[i].Adaptername);
            AdapterType.Add(diagData.NetAdapter.adapters[i].Adaptertype);
            IPv4.Add(diagData.NetAdapter.adapters[i].Ipv4);
            IPv6.Add(diagData.NetAdapter.adapters[i].Ipv6);
            IPConnectionMetric.Add(diagData.NetAdapter.adapters[i].IPConnectionmetric);
            Subnet.Add(diagData.NetAdapter.adapters[i].Subnet);
            DefaultGateway.Add(diagData.NetAdapter.adapters[i].Defaultgateway);
            MACAddress.Add(diagData.NetAdapter.adapters[i].Macaddress);
            DHCPEnabled.Add(diagData.NetAdapter.adapters[i].DhcpEnabled);
            DHCPServer.Add(diagData.NetAdapter.adapters[i].DHCPserver);
            // DNS servers are flattened across all adapters, and a null list adds nothing, so ID
            // 2111 does not line up with the other adapter lists. Example: adapter A with two DNS
            // servers and adapter B with one give three DNS entries but two adapter names.
            if (diagData.NetAdapter.adapters[i].DNSserver != null)
            {
                foreach (var dnsserver in diagData.NetAdapter.adapters[i].DNSserver)
                {
                    DNSServer.Add(dnsserver);
                }
            }
            Speed.Add(diagData.NetAdapter.adapters[i].SPeed);
            Ssid.Add(diagData.NetAdapter.adapters[i].Ssid);
            RadioType.Add(diagData.NetAdapter.adapters[i].Radiotype);
            Authentication.Add(diagData.NetAdapter.adapters[i].Authentication);
            Cipher.Add(diagData.NetAdapter.adapters[i].Cipher);
            Interfaceindex.Add(diagData.NetAdapter.adapters[i].Interfaceindex);
            signal.Add(diagData.NetAdapter.adapters[i].signal);
            rssi.Add(diagData.NetAdapter.adapters[i].rssi);
        }
        // Keys are added only after the loop, so with no adapters every ID still exists and holds
        // an empty list.
        DiagRefData.Add((uint)IDList.ID_AdapterName, AdapterName);
        DiagRefData.Add((uint)IDList.ID_AdapterType, AdapterType);
        DiagRefData.Add((uint)IDList.ID_IPv4, IPv4);
        DiagRefData.Add((uint)IDList.ID_IPv6, IPv6);
        DiagRefData.Add((uint)IDList.ID_IPConnectionMetric, IPConnectionMetric);
        DiagRefData.Add((uint)IDList.ID_Subnet, Subnet);
        DiagRefData.Add((uint)IDList.ID_DefaultGateway, DefaultGateway);
        DiagRefData.Add((uint)IDList.ID_MACAddress, MACAddress);
        DiagRefData.Add((uint)IDList.ID_DHCPEnabled, DHCPEnabled);
        DiagRefData.Add((uint)IDList.ID_DHCPServer, DHCPServer);
        DiagRefData.Add((uint)IDList.ID_DNSServer, DNSServer);
        DiagRefData.Add((uint)IDList.ID_Speed, Speed);
        DiagRefData.Add((uint)IDList.ID_SSID, Ssid);
        DiagRefData.Add((uint)IDList.ID_RadioType, RadioType);
        DiagRefData.Add((uint)IDList.ID_Authentication, Authentication);
        DiagRefData.Add((uint)IDList.ID_Cipher, Cipher);
        DiagRefData.Add((uint)IDList.ID_InterfaceIndex, Interfaceindex);
        DiagRefData.Add((uint)IDList.ID_Signal, signal);
        DiagRefData.Add((uint)IDList.ID_Rssi, rssi);
        return retBool;
    }


    /// <summary>
    /// Fills four parallel lists from the ARP device list, so element n of 3101 to 3104 describes
    /// device n. The lists are added even when the device list is empty, and the method returns
    /// true in every case.
    /// </summary>
    private bool AddNetworkArpInfo(TransferData.CollectedData diagData)
    {
        bool retBool = true;

        int i = 0;

        List<object> IpAddress = new List<object>();
        List<object> MacAddress = new List<object>();
        List<object> VendorName = new List<object>();
        List<object> ComputerName = new List<object>();

        for (; i < diagData.NetworkArp.networkDevices.Count; i++)
        {
            IpAddress.Add(diagData.NetworkArp.networkDevices[i].Ipaddress);
            MacAddress.Add(diagData.NetworkArp.networkDevices[i].Macaddress);
            VendorName.Add(diagData.NetworkArp.networkDevices[i].Vendername);
            ComputerName.Add(diagData.NetworkArp.networkDevices[i].Computername);
        }
        DiagRefData.Add((uint)IDList.ID_Arp_IPAddress, IpAddress);
        DiagRefData.Add((uint)IDList.ID_Arp_MacAddress, MacAddress);
        DiagRefData.Add((uint)IDList.ID_VenderName, VendorName);
        DiagRefData.Add((uint)IDList.ID_Arp_ComputerName, ComputerName);
        return retBool;
    }
    private bool AddInternetSpeed(TransferData.CollectedData diagData)
    {
        bool retBool = true;
        List<object> Download = new List<object>();
        // Download speed is a single value, stored as a one-element list under 4101.
        Download.Add(diagData.SpeedCheck.DownloadSpeed);
        DiagRefData.Add((uint)IDList.ID_DownloadSpeed, Download);
        return retBool;
    }
    /// <summary>
    /// Adds the update, security product, password policy and Hibp IDs from SecurityInfo, in that
    /// order. It returns true in every case.
    /// </summary>
    private bool AddSecurityInfo(TransferData.CollectedData diagData)
    {
        bool retBool = true;

        int i = 0;
        List<object> HotFixID = new List<object>();
        List<object> InstalledOn = new List<object>();
        // Updates fill 5101 and 5102 in parallel, one element per entry.
        for (; i < diagData.SecurityInfo.hotFixs.Count; i++)
        {
            HotFixID.Add(diagData.SecurityInfo.hotFixs[i].hotFixID);
            InstalledOn.Add(diagData.SecurityInfo.hotFixs[i].installedOn);
        }
        DiagRefData.Add((uint)IDList.ID_HotFixID, HotFixID);
        DiagRefData.Add((uint)IDList.ID_InstalledOn, InstalledOn);

        // i is reset because the same counter drives the next loop, over the security products.
        i = 0;
        List<object> DisplayName = new List<object>();
        List<object> TimeStamp = new List<object>();
        List<object> ProductState = new List<object>();
        for (; i < diagData.SecurityInfo.securityApps.Count; i++)
        {
            DisplayName.Add(diagData.SecurityInfo.securityApps[i].DisplayName);
            TimeStamp.Add(diagData.SecurityInfo.securityApps[i].Timestamp);
            ProductState.Add(diagData.SecurityInfo.securityApps[i].ProductState);
        }
        DiagRefData.Add((uint)IDList.ID_DisplayName, DisplayName);
        DiagRefData.Add((uint)IDList.ID_TimeStamp, TimeStamp);
        DiagRefData.Add((uint)IDList.ID_ProductState, ProductState);

        /* passPolicy */
        List<object> MinimumPasswordLengthAudit = new List<object>();
        // Each password policy field becomes its own one-element list under 5301 to 5308.
        MinimumPasswordLengthAudit.Add(diagData.SecurityInfo.passPolicy.minimumPasswordLengthAudit);
        DiagRefData.Add((uint)IDList.ID_MinimumPasswordLengthAudit, MinimumPasswordLengthAudit);
        List<object> RelaxMinimumPasswordLengthLimits = new List<object>();
        RelaxMinimumPasswordLengthLimits.Add(diagData.SecurityInfo.passPolicy.relaxMinimumPasswordLengthLimits);
        DiagRefData.Add((uint)IDList.ID_RelaxMinimumPasswordLengthLimits, RelaxMinimumPasswordLengthLimits);
        List<object> MinimumPasswordLength = new List<object>();
        MinimumPasswordLength.Add(diagData.SecurityInfo.passPolicy.minimumPasswordLength);
        DiagRefData.Add((uint)IDList.ID_MinimumPasswordLength, MinimumPasswordLength);
        List<object> MinimumPasswordAge = new List<object>();
        MinimumPasswordAge.Add(diagData.SecurityInfo.passPolicy.minimumPasswordAge);
        DiagRefData.Add((uint)IDList.ID_MinimumPasswordAge, MinimumPasswordAge);
        List<object> MaximumPasswordAge = new List<object>();
        MaximumPasswordAge.Add(diagData.SecurityInfo.passPolicy.maximumPasswordAge);
        DiagRefData.Add((uint)IDList.ID_MaximumPasswordAge, MaximumPasswordAge);
        List<object> PasswordHisorySize = new List<object>();
        PasswordHisorySize.Add(diagData.SecurityInfo.passPolicy.passwordHistorySize);
        DiagRefData.Add((uint)IDList.ID_PasswordHisorySize, PasswordHisorySize);
        List<object> ClearTextPassword = new List<object>();
        ClearTextPassword.Add(diagData.SecurityInfo.passPolicy.clearTextPassword);
        DiagRefData.Add((uint)IDList.ID_ClearTextPassword, ClearTextPassword);
        List<object> PasswordComplexity = new List<object>();
        PasswordComplexity.Add(diagData.SecurityInfo.passPolicy.passwordComplexity);
        DiagRefData.Add((uint)IDList.ID_PasswordComplexity, PasswordComplexity);

        // hibpErrorFlg is stored under 5401 as a single value, however many leak entries follow.
        List<object> HibpErrorFlg = new List<object>();
        HibpErrorFlg.Add(diagData.SecurityInfo.hibpErrorFlg);
        DiagRefData.Add((uint)IDList.ID_HibpErrorFlg, HibpErrorFlg);


        List<object> ServiceName = new List<object>();
        List<object> LeakDate = new List<object>();
        List<object> Email = new List<object>();
        List<object> Password = new List<object>();
        List<object> PasswordHints = new List<object>();
        List<object> Username = new List<object>();
        // Each MailLeak entry adds one element to six parallel lists under 5402 to 5407.
        // SendDataToServer replaces MailLeak and hibpErrorFlg with server values before it calls
        // SetDiagData.
        foreach (var item in diagData.SecurityInfo.MailLeak)
        {
            ServiceName.Add(item.ServiceName);
            LeakDate.Add(item.LeakDate);
            Email.Add(item.Email);
            Password.Add(item.Password);
            PasswordHints.Add(item.PasswordHints);
            Username.Add(item.Username);
        }
        DiagRefData.Add((uint)IDList.ID_HibpServiceName, ServiceName);
        DiagRefData.Add((uint)IDList.ID_HibpLeakDate, LeakDate);
        DiagRefData.Add((uint)IDList.ID_HibpEmail, Email);
        DiagRefData.Add((uint)IDList.ID_HibpPassword, Password);
        DiagRefData.Add((uint)IDList.ID_HibpPasswordHints, PasswordHints);
        DiagRefData.Add((uint)IDList.ID_HibpUsername, Username);

        return retBool;
    }
}
