/*
 * Gathers IP settings for every IP-enabled network adapter through WMI, locally or on a remote
 * host with credentials, and appends one NetworkAdapter per adapter to the list exposed by the
 * adapters property. GetInfo reads Win32_NetworkAdapterConfiguration for addresses and
 * Win32_NetworkAdapter for speed, type and interface index, matching the two by MAC address. For
 * local queries it also runs "netsh wlan show interface" and parses its Japanese-labelled lines
 * for Wi-Fi details, falling back to a derived RSSI. A failed WMI query returns false before
 * anything is added. Each call appends without clearing the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;

namespace ICTDiagTool
{
    public class NetworkAdapterInfo : ICTEnvInfo
    {
        /// <summary>
        /// The backing list for the adapters property. Entries are only ever appended, in WMI
        /// enumeration order.
        /// </summary>
        List<NetworkAdapter> Adapters = new List<NetworkAdapter>();

        /// <summary>
        /// NetworkInterface変数の参照(JSON出力向け)
        /// </summary>
        public List<NetworkAdapter> adapters { get { return Adapters; } set { Adapters = value; } }

        /// <summary>
        /// A value type, so Adapters.Add stores a copy. Each adapter's data is filled into a fresh
        /// instance before being added.
        /// </summary>
        public struct NetworkAdapter
        {
            private string AdapterName;
            private string AdapterType;
            private string IPv4;
            private string IPv6;
            private UInt32 IPConnectionMetric;
            private string SubNet;
            private string DefaultGateway;
            private string MACAddress;
            private bool DHCPEnabled;
            private string DHCPServer;
            private string[] DNSServer;
            private UInt64 Speed;
            private string SSID;
            private string RadioType;
            private string authentication;
            private string cipher;
            private UInt32 InterfaceIndex;
            private int Signal;
            private int Rssi;

            public string Adaptername { get { return AdapterName; } set { AdapterName = value; } }
            public string Adaptertype { get { return AdapterType; }  set { AdapterType = value; } }
            public string Ipv4 { get { return IPv4; } set { IPv4 = value; } }
            public string Ipv6 { get { return IPv6; } set { IPv6 = value; } }
            public UInt32 IPConnectionmetric { get { return IPConnectionMetric; } set { IPConnectionMetric = value; } }
            public string Subnet { get { return SubNet; } set { SubNet = value; } }
            public string Defaultgateway { get { return DefaultGateway; } set { DefaultGateway = value; } }
            public string Macaddress { get { return MACAddress; } set { MACAddress = value; } }
            public bool DhcpEnabled { get { return DHCPEnabled; } set { DHCPEnabled = value; } }
            public string DHCPserver { get { return DHCPServer; } set { DHCPServer = value; } }
            public string[] DNSserver { get { return DNSServer; } set { DNSServer = value; } }
            public UInt64 SPeed { get { return Speed; } set { Speed = value; } }
            public string Ssid { get { return SSID; } set { SSID = value; } }
            public string Radiotype { get { return RadioType; } set { RadioType = value; } }
            public string Authentication { get { return authentication; } set { authentication = value; } }
            public string Cipher { get { return cipher; } set { cipher = value; } }
            public UInt32 Interfaceindex { get { return InterfaceIndex; } set { InterfaceIndex = value; } }
            public int signal { get { return Signal; } set { Signal = value; } }
            public int rssi { get { return Rssi; } set { Rssi = value; } }
            /// <summary>
            /// The defaults are "" for strings, null for DNSServer, and 0 for numbers.
            /// </summary>
            public NetworkAdapter()
            {
                // Every field has to be assigned in this struct constructor; DNSServer alone
                // starts as null.
                AdapterName = "";
                AdapterType = "";
                IPv4 = "";
                IPv6 = "";
                IPConnectionmetric = 0;
                Subnet = "";
                DefaultGateway = "";
                MACAddress = "";
                DHCPEnabled = false;
                DHCPServer = "";
                DNSServer = null;
                Speed = 0;
                SSID = "";
                RadioType = "";
                authentication = "";
                cipher = "";
                InterfaceIndex = 0;
                Signal = 0;
                Rssi = 0;
            }
        }

        /// <summary>
        /// リモートで参照する場合は接続先IP、Username、Passwordを指定すること
        /// （空白の時はローカルを参照する）
        /// </summary>
        /// <returns>true:正常終了, false:異常終了</returns>
        public override bool GetInfo(string IPAddress, string Username, string Password)
        {
            // strArray is reused for each WMI array property and later for the netsh output lines.
            // index remembers where the current netsh block starts.
            string[] strArray;
            bool retVal = true;
            int index = 0;
            Logger logger = new Logger();
            // A new instance is taken for each adapter, so a value the adapter lacks stays empty
            // instead of keeping the previous adapter's.
            NetworkAdapter information = new NetworkAdapter();
            ManagementObjectSearcher mosConfig;
            ManagementObjectSearcher mosAdapter;
            ManagementObjectCollection adapters;
            ManagementObjectCollection adapter_collection;
            // Each query returns every instance of its class; filtering to IP-enabled adapters
            // happens in the loop below.
            string query_config = "SELECT * FROM Win32_NetworkAdapterConfiguration";
            string query_adapter = "SELECT * FROM Win32_NetworkAdapter";
            // An empty IPAddress means the local root/CIMV2 namespace; Username and Password are
            // ignored in that case.
            if (IPAddress.Length == 0)
            {
                string scope = "root/CIMV2";
                mosConfig = new ManagementObjectSearcher(scope, query_config);
                mosAdapter = new ManagementObjectSearcher(scope, query_adapter);
                try
                {
                    // A failed query is logged as an error and returns false, leaving Adapters
                    // unchanged.
                    adapters = mosConfig.Get();
                }
                catch (Exception ex)
                {
                    logger.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                    return false;
                }
                try
                {

                    adapter_collection = mosAdapter.Get();
                }
                catch (Exception ex)
                {
                    logger.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                    return false;
                }

            }
            else
            {
                //接続先設定
                ObjectQuery query = new ObjectQuery(query_config);
                // For a remote host, the credentials travel in ConnectionOptions, and both queries
                // share one scope whose server is IPAddress.
                ConnectionOptions options = new ConnectionOptions();
                options.Username = Username;
                options.Password = Password;
                ManagementScope scope = new ManagementScope();
                scope.Path.Server = IPAddress;      //HostName = RemoteMachineName
                scope.Options = options;
                mosConfig = new ManagementObjectSearcher(scope, query);
                try
                {
                    adapters = mosConfig.Get();
                }
                catch (Exception ex)
                {
                    logger.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                    return false;
                }
                query = new ObjectQuery(query_adapter);
                mosAdapter = new ManagementObjectSearcher(scope, query);
                try
                {
                    adapter_collection = mosAdapter.Get();
                }
                catch (Exception ex)
                {
                    logger.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                    return false;
                }
            }

            // Only configurations whose IPEnabled is true produce an entry.
            foreach (ManagementObject adapter in adapters)
            {
                if ((bool)adapter["IPEnabled"])
                {
                    information = new NetworkAdapter();
                    if (adapter["Description"] != null)
                    {
                        information.Adaptername = (string)adapter["Description"];
                    }
                    if (adapter["IPConnectionMetric"] != null)
                    {
                        // The metric defaults to 0 when WMI reports none.
                        information.IPConnectionmetric = (UInt32)adapter["IPConnectionMetric"];
                    }
                    else
                    {
                        information.IPConnectionmetric = 0;
                    }
                    // The address array is read by position only: element 0 becomes Ipv4 and
                    // element 1 becomes Ipv6. With a single address, Ipv6 stays "".
                    strArray = (string[])adapter["IPAddress"];
                    if (strArray != null)
                    {
                        if (strArray.Length >= 1)
                        {
                            information.Ipv4 = strArray[0];
                        }
                        if (strArray.Length >= 2)
                        {
                            information.Ipv6 = strArray[1];
                        }
                    }
                    // Only the first subnet is kept.
                    strArray = (string[])adapter["IPSubnet"];
                    if (strArray != null)
                    {
                        if (strArray.Length >= 1)
                        {
                            information.Subnet = strArray[0];
                        }
                    }
                    // Only the first gateway is kept; with no gateways the field is set to "".
                    strArray = (string[])adapter["DefaultIPGateway"];
                    if (strArray != null)
                    {
                        if (strArray.Length >= 1)
                        {
                            information.Defaultgateway = strArray[0];
                        }
                    }
                    else
                    {
                        information.Defaultgateway = "";
                    }
                    if (adapter["MACAddress"] != null)
                    {
                        information.Macaddress = (string)adapter["MACAddress"];
                    }
                    if (adapter["DHCPEnabled"] != null)
                    {
                        information.DhcpEnabled = (bool)adapter["DHCPEnabled"];
                    }
                    if (adapter["DHCPServer"] != null)
                    {
                        information.DHCPserver = (string)adapter["DHCPServer"];
                    }
                    // The whole DNS search order array is stored; without one, the field stays
                    // null.
                    strArray = (string[])adapter["DNSServerSearchOrder"];
                    if (strArray != null)
                    {
                        information.DNSserver = strArray;
                    }
                    // Joins the two WMI classes by exact MAC string equality. The first match
                    // supplies speed, type and interface index; with no match, these keep their
                    // defaults of 0 and "".
                    foreach (ManagementObject adapter_obj in adapter_collection)
                    {
                        if (information.Macaddress == (string)adapter_obj["MACAddress"])
                        {
                            if (adapter_obj["Speed"] != null)
                            {
                                information.SPeed = (UInt64)adapter_obj["Speed"];
                            }
                            else
                            {
                                information.SPeed = 0;
                            }
                            if (adapter_obj["AdapterType"] != null)
                            {
                                information.Adaptertype = (string)adapter_obj["AdapterType"];
                            }
                            if (adapter_obj["InterfaceIndex"] != null)
                            {
                                information.Interfaceindex = (UInt32)adapter_obj["InterfaceIndex"];
                            }
                            break;
                        }
                    }
                    // The Wi-Fi fields are reset for each adapter. signal = -1 marks "no signal
                    // read", which the RSSI fallback below relies on.
                    information.Ssid = "";
                    information.Radiotype = "";
                    information.Authentication = "";
                    information.Cipher = "";
                    information.signal = -1;
                    information.rssi = 0;
                    // Wi-Fi details are read only for local queries; remote adapters keep the
                    // empty values and signal −1.
                    if (IPAddress.Length == 0)
                    {
                        //wifi接続情報はローカルのネットワーク情報のみ参照する
                        //netshコマンドを実行
                        ProcessStartInfo startInfo = new ProcessStartInfo();
                        // netsh is started by its full path in the system folder.
                        string sys32Folder = Environment.GetFolderPath(Environment.SpecialFolder.System);
                        startInfo.FileName = $"{sys32Folder}\\netsh.exe";
                        startInfo.Arguments = "wlan show interface";
                        Process process = new Process();
                        string stdOutput = "";
                        try
                        {
                            var fileVersionInfo = FileVersionInfo.GetVersionInfo(startInfo.FileName);
                            startInfo.RedirectStandardOutput = true;
                            startInfo.RedirectStandardError = true;
                            // For netsh builds of 26100 and above, both output streams are decoded
                            // as UTF-8; otherwise the Process default encoding applies.
                            if (fileVersionInfo.FileBuildPart >= 26100)
                            {
                                startInfo.StandardOutputEncoding = System.Text.Encoding.UTF8;
                                startInfo.StandardErrorEncoding = System.Text.Encoding.UTF8;
                            }
                            startInfo.CreateNoWindow = true;
                            startInfo.UseShellExecute = false;
                            // If netsh cannot be run, the adapter is kept without Wi-Fi details and
                            // the result is false.
                            process = Process.Start(startInfo);
                            // Standard output is read to the end first, and the wait for exit is
                            // capped at 3000 ms.
                            stdOutput = process.StandardOutput.ReadToEnd();
                            string stdErr = process.StandardError.ReadToEnd();
                            //プロセスの終了を待つ
                            process.WaitForExit(3000);
                        }
                        catch (Exception)
                        {
                            retVal = false;
                        }
                        finally
                        {
                            // The Process object is disposed whether or not the run succeeded.
                            process.Dispose();
                        }
                        // The output is split on CRLF. After a failure it is empty, so nothing
                        // below matches and the Wi-Fi fields keep their reset values.
                        strArray = stdOutput.Split("\r\n");
                        // The WMI MAC is lowercased before comparing, so "AA:BB:…" can match
                        // "aa:bb:…" in the netsh output.
                        string macAddr = information.Macaddress.ToLower();   //netsh結果がすべて小文字表示のためIPConfigと同様に小文字に変換する
                        bool inBlock = false;
                        for (int j = 0; j < strArray.Length; j++)
                        {
                            // Each line containing the name label starts a new interface block and
                            // records its index. Lines before the first block are skipped.
                            if (strArray[j].Contains("名前"))
                            {
                                index = j;
                                inBlock = true;
                            }
                            if (!inBlock) continue;
                            // A block matches when its physical-address line contains this
                            // adapter's MAC; an adapter without a MAC never matches. The labels
                            // are Japanese, so output in another language matches nothing.
                            if (macAddr.Length > 0 && strArray[j].Contains("物理アドレス") && strArray[j].Contains(macAddr) == true)
                            {
                                // Rescans from the line after the block's name line up to the next
                                // name line, so the fields are read from the whole block,
                                // including lines above the address. Setting j = k makes the outer
                                // loop resume after the block.
                                for (int k = index + 1; k < strArray.Length; k++)
                                {
                                    if (strArray[k].Contains("名前"))
                                    {
                                        j = k;
                                        inBlock = false;
                                        break;
                                    }
                                    // The surrounding spaces keep the BSSID line from matching,
                                    // because "BSSID" has no space before "SSID".
                                    if (strArray[k].Contains(" SSID "))
                                    {
                                        // Each value is the text after the first colon, trimmed,
                                        // so values that contain colons stay whole.
                                        int start = strArray[k].IndexOf(':');
                                        information.Ssid = strArray[k][(start + 1)..(strArray[k].Length)];
                                        information.Ssid = information.Ssid.Trim();
                                    }
                                    if (strArray[k].Contains("無線の種類"))
                                    {
                                        int start = strArray[k].IndexOf(':');
                                        information.Radiotype = strArray[k][(start + 1)..(strArray[k].Length)];
                                        information.Radiotype = information.Radiotype.Trim();
                                    }
                                    if (strArray[k].Contains("認証"))
                                    {
                                        int start = strArray[k].IndexOf(':');
                                        information.Authentication = strArray[k][(start + 1)..(strArray[k].Length)];
                                        information.Authentication = information.Authentication.Trim();
                                    }
                                    if (strArray[k].Contains("暗号"))
                                    {
                                        int start = strArray[k].IndexOf(':');
                                        information.Cipher = strArray[k][(start + 1)..(strArray[k].Length)];
                                        information.Cipher = information.Cipher.Trim();
                                    }
                                    // The signal is a percentage: " 80%" becomes "80%" after
                                    // trimming, then 80 once the '%' is removed.
                                    if (strArray[k].Contains("シグナル"))
                                    {
                                        int start = strArray[k].IndexOf(':');
                                        var signalText = strArray[k][(start + 1)..(strArray[k].Length)];
                                        signalText = signalText.Trim();
                                        signalText = signalText.TrimEnd('%');
                                        information.signal = Convert.ToInt32(signalText);
                                    }
                                    if (strArray[k].Contains("Rssi"))
                                    {
                                        int start = strArray[k].IndexOf(':');
                                        // Convert.ToInt32 accepts the surrounding whitespace left
                                        // after the colon, so " -60" parses as −60.
                                        information.rssi = Convert.ToInt32(strArray[k][(start + 1)..(strArray[k].Length)]);
                                    }
                                }
                            }
                        }
                    }
                    // When no RSSI was read but a signal was, it is estimated as signal/2 − 100
                    // using integer division. For example, 80% gives −60, 75% gives 37 − 100 =
                    // −63, and the 0–100 range maps to −100 to −50.
                    if (information.rssi == 0 && information.signal != -1)
                    {
                        information.rssi = (information.signal / 2) - 100;
                    }
                    // A copy of the filled struct is appended for this adapter.
                    Adapters.Add(information);
                }
            }
            // A false result here comes only from a failed netsh run; the adapters collected so
            // far are still kept.
            return retVal;
        }
    }
}
