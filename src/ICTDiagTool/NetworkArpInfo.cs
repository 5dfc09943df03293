/*
 * Scans the IPv4 subnet of the best local adapter with ARP requests and builds a device list of
 * IP, MAC, vendor name from three vendor CSV tables and an optional host name.
 * SetNetworkAdapterInfo must be called before GetInfo, because it supplies the adapter list and
 * the cancellation token. GetInfo loads the CSVs, picks one adapter by metric, and calls
 * SendArpRequest, which probes every host address in parallel through SendARP. It then matches
 * each MAC prefix against the tables and may run tracert for a name. Results go into
 * NetworkDevices, which skips IPs already present and is sorted by address at the end.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.VisualBasic.FileIO;

namespace ICTDiagTool {
    public class NetworkArpInfo : ICTEnvInfo {

        /// <summary>
        /// One discovered device. A default instance has all fields null, and GetInfo relies on
        /// that to tell a real match from List.Find's no-match result.
        /// </summary>
        public struct ArpInfo {
            private string IPAddress;
            private string MACAddress;
            private string VendorName;
            private string ComputerName;

            public string Ipaddress {
                get { return IPAddress; }
                set { IPAddress = value; }
            }

            public string Macaddress {
                get { return MACAddress; }
                set { MACAddress = value; }
            }

            public string Vendername {
                get { return VendorName; }
                set { VendorName = value; }
            }

            public string Computername {
                get { return ComputerName; }
                set { ComputerName = value; }
            }
        }

        // ネットワークデバイス情報
        List<ArpInfo> NetworkDevices = new List<ArpInfo>();

        // Adapter情報
        NetworkAdapterInfo netAdapter = new NetworkAdapterInfo();

        // キャンセルトークン
        private CancellationToken cancelToken;

        // ----------------------------------------------------------------------
        /// <summary>
        /// ARP要求を送信します。
        /// </summary>
        /// <param name="destIP">送信先IPアドレス</param>
        /// <param name="srcIP">送信元IPアドレス</param>
        /// <param name="macAddr">MACアドレス格納バッファ</param>
        /// <param name="macAddLen">MACアドレス長</param>
        /// <returns>0:成功</returns>
        // ----------------------------------------------------------------------
        [DllImport("iphlpapi.dll", EntryPoint = "SendARP", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int SendARP(int destIP, int srcIP, byte[] macAddr, ref int macAddLen);

        /// <summary>
        /// Exposes the device list itself, so callers see later additions; setting it replaces the
        /// list GetInfo appends to.
        /// </summary>
        public List<ArpInfo> networkDevices {
            get { return NetworkDevices; }
            set { NetworkDevices = value; }
        }

        // ----------------------------------------------------------------------
        /// <summary>
        /// Adapterの値を保存します。
        /// </summary>
        /// <param name="adapter">adapter</param>
        /// <param name="token">キャンセルトークン</param>
        /// <returns>なし</returns>
        // ----------------------------------------------------------------------
        public void SetNetworkAdapterInfo(NetworkAdapterInfo adapter, CancellationToken token) {
            // Both values are read later by GetInfo and SendArpRequest, so this must run first;
            // without a token the parallel scan cannot be cancelled.
            netAdapter = adapter;
            cancelToken = token;
        }

        // ----------------------------------------------------------------------
        /// <summary>
        /// Vendor情報読み込み
        /// </summary>
        /// <param name="csvPath">CSVファイルのパス</param>
        /// <param name="list">情報格納リスト</param>
        /// <param name="header">取得するカラム</param>
        /// <returns>true:正常終了、false:異常終了</returns>
        // ----------------------------------------------------------------------
        public bool ReadCsvFile(string csvPath, List<string> list, string header) {
            bool bResult = true;
            int intIndex = -1;
            string[] Fields;

            // Returns false for a missing file, an empty file or an empty header name; otherwise
            // the first row is taken as the header row.
            if (!File.Exists(csvPath)) {
                return false;
            }

            using (TextFieldParser parser = new TextFieldParser(csvPath, Encoding.UTF8)) {
                parser.Delimiters = new string[] { "," };
                parser.HasFieldsEnclosedInQuotes = true;
                Fields = parser.ReadFields();

                if (Fields == null) {
                    parser.Close();
                    return false;
                }

                if (header.Length > 0) {
                    for (int i = 0; i < Fields.Length; i++) {
                        if (Fields[i] == header) {
                            intIndex = i;
                            break;
                        }
                    }

                    // Each data row appends exactly one value and the list is never cleared, so
                    // two lists filled from the same file stay row-aligned. GetInfo depends on
                    // this to map an Assignment index to the Organization Name at the same index.
                    while (!parser.EndOfData) {
                        Fields = parser.ReadFields();
                        list.Add(Fields[intIndex]);
                    }
                }
                else {
                    parser.Close();
                    return false;
                }
            }

            return bResult;
        }

        // ----------------------------------------------------------------------
        /// <summary>
        /// ネットワーク情報を取得します。
        /// </summary>
        /// <returns>成功/失敗</returns>
        // ----------------------------------------------------------------------
        public override bool GetInfo(string IPAddress, string Username, string Password) {
            bool bResult = true;
            bool bSkip = false;
            Logger logger = new Logger();
            string strPath = "";
            string configPath = "";
            // The flag selects the resource source: absent (-1) means the CSVs are copied out of
            // embedded resources into the oui folder and deleted after reading. Present means CSVs
            // already in the oui folder and Config\Config.json are used.
            string[] args = Environment.GetCommandLineArgs();
            int index = Array.IndexOf(args, "-outsideresource");

            List<string> ouiLists = new List<string>();
            List<string> ouiData = new List<string>();
            List<string> micLists = new List<string>();
            List<string> micData = new List<string>();
            List<string> ocsLists = new List<string>();
            List<string> ocsData = new List<string>();

            string strSendMAC = "";
            int iFind = -1;
            // Starting at MaxValue guarantees the first eligible adapter is always taken, and
            // later ones replace it only with a lower metric or, on equal metric, a lower
            // interface index.
            UInt32 IPConnectionMetricTmp = UInt32.MaxValue;
            UInt32 InterfaceIndexTmp = UInt32.MaxValue;
            ArpInfo arpTmp = new ArpInfo();
            ArpInfo? arpResult;
            string resultIpAddress = "";
            string resultIpAddressSubnet = "";
            string strForceSubnet = "";

            AppSettings AppSettings = new AppSettings();
            if (index == -1) {
                // An empty path is passed to Load when -outsideresource is absent.
                configPath = "";
            }
            else {
                configPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\Config\\Config.json";
            }

            AppSettings.Load(configPath);

            // oui.csv 読み込み
            if (index == -1) {
                // Folder into which the embedded CSV is copied before being read from the full
                // file path below.
                strPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\oui";

                try {
                    ResourceUtils.CopyResourceFile("ICTDiagTool.Properties.oui.", "ICTDiagTool.Properties.oui.oui.csv", strPath);
                }
                catch (Exception e) {
                    logger.WriteLog("oui.csv の読み込みエラー", Logger.LogLevel.Error);
                    logger.WriteLog(e.ToString(), Logger.LogLevel.Error);
                }
            }

            // Each CSV is read twice, once per column, and then deleted unless it came from the
            // oui folder (-outsideresource); a failed read leaves the lists empty and sets the
            // result to false, but the scan still runs.
            strPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\oui\\oui.csv";
            if (ReadCsvFile(strPath, ouiLists, "Organization Name") == false) {
                bResult = false;
            }

            if (ReadCsvFile(strPath, ouiData, "Assignment") == false) {
                bResult = false;
            }

            try {
                if (index == -1) {
                    File.Delete(strPath);
                }
            }
            catch {

            }


            // mam.csv 読み込み
            if (index == -1) {
                strPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\oui";

                try {
                    ResourceUtils.CopyResourceFile("ICTDiagTool.Properties.oui.", "ICTDiagTool.Properties.oui.mam.csv", strPath);
                }
                catch (Exception e) {
                    logger.WriteLog("mam.csv の読み込みエラー", Logger.LogLevel.Error);
                    logger.WriteLog(e.ToString(), Logger.LogLevel.Error);
                }
            }

            strPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\oui\\mam.csv";
            if (ReadCsvFile(strPath, micLists, "Organization Name") == false) {
                bResult = false;
            }

            if (ReadCsvFile(strPath, micData, "Assignment") == false) {
                bResult = false;
            }

            try {
                if (index == -1) {
                    File.Delete(strPath);
                }
            }
            catch {

            }

            // oui36.csv 読み込み
            if (index == -1) {
                strPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\oui";

                try {
                    ResourceUtils.CopyResourceFile("ICTDiagTool.Properties.oui.", "ICTDiagTool.Properties.oui.oui36.csv", strPath);
                }
                catch (Exception e) {
                    logger.WriteLog("oui36.csv の読み込みエラー", Logger.LogLevel.Error);
                    logger.WriteLog(e.ToString(), Logger.LogLevel.Error);
                }
            }

            strPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\oui\\oui36.csv";
            if (ReadCsvFile(strPath, ocsLists, "Organization Name") == false) {
                bResult = false;
            }

            if (ReadCsvFile(strPath, ocsData, "Assignment") == false) {
                bResult = false;
            }

            try {
                if (index == -1) {
                    File.Delete(strPath);
                }
            }
            catch {

            }

            // サブネット指定
            index = Array.IndexOf(args, "-subnet");
            // The value must follow -subnet; if -subnet is the last argument it is ignored.
            if (index != -1) {
                if (args.Length > index + 1) {
                    strForceSubnet = args[index + 1];
                }
            }

            foreach (var adapter in netAdapter.adapters) {
                // 「IP_Address」が設定されていて、「Default gateway」が設定されている行は有効データ
                if ((adapter.Subnet.Length > 0) && (adapter.Defaultgateway.Length > 0)) {
                    string[] arAddress;
                    if (strForceSubnet.Length > 0) {
                        // A forced mask replaces each adapter's own mask in the /24 test below, so
                        // it decides eligibility for every adapter.
                        arAddress = strForceSubnet.Split(".");
                    }
                    else {
                        arAddress = adapter.Subnet.Split(".");
                    }

                    if (arAddress.Length == 4) {
                        if ((arAddress[2].Length > 0) && (Convert.ToInt32(arAddress[2]) < 255)) {
                            // サブネット /24 以上なので処理をスキップするフラグを立てる
                            bSkip = true;
                        }
                        else if (IPConnectionMetricTmp > adapter.IPConnectionmetric) {
                            // 優先度の一番高い IPアドレスを保持
                            resultIpAddress = adapter.Ipv4;
                            // Lowest IP connection metric wins; for example, adapters with metrics
                            // 35 and 25 leave the one with 25.
                            resultIpAddressSubnet = adapter.Subnet;
                            IPConnectionMetricTmp = adapter.IPConnectionmetric;
                            InterfaceIndexTmp = adapter.Interfaceindex;
                        }
                        else if ((IPConnectionMetricTmp == adapter.IPConnectionmetric) && (InterfaceIndexTmp > adapter.Interfaceindex)) {
                            // 優先度の一番高い IPアドレスを保持
                            resultIpAddress = adapter.Ipv4;
                            // On a metric tie the lower interface index wins.
                            resultIpAddressSubnet = adapter.Subnet;
                            IPConnectionMetricTmp = adapter.IPConnectionmetric;
                            InterfaceIndexTmp = adapter.Interfaceindex;
                        }
                    }
                }
            }

            if (resultIpAddress.Length == 0) {
                // No adapter was chosen; bSkip only selects which reason is logged, and the scan
                // is not run.
                if (bSkip) {
                    logger.WriteLog("サブネットマスクが /24 よりも小さいため、ネットワーク構成(arp)情報の取得はスキップします。", Logger.LogLevel.Warn);
                }
                else {
                    logger.WriteLog("有効なネットワークが検出できなかったため、ネットワーク構成(arp)情報の取得はスキップします。", Logger.LogLevel.Error);
                }
                return false;
            }

            // 指定されたサブネットマスクを優先
            if (strForceSubnet.Length > 0) {
                // The forced mask overrides the chosen adapter's mask for the scan, while the
                // address stays the adapter's.
                resultIpAddressSubnet = strForceSubnet;
            }

            // The thread count from settings caps how many SendARP calls run at once.
            foreach (var address in SendArpRequest(resultIpAddress, resultIpAddressSubnet, AppSettings.SendArpThreadNum)) {
                arpTmp.Ipaddress = address.Item1;
                arpTmp.Macaddress = address.Item2;

                // Find returns a default ArpInfo on no match, and wrapping it in a nullable makes
                // HasValue always true. The non-null Ipaddress check is what actually detects an
                // IP already in the list.
                arpResult = NetworkDevices.Find(arpinfo => arpinfo.Ipaddress == arpTmp.Ipaddress);
                if (arpResult.HasValue) {
                    if (arpResult.Value.Ipaddress != null) {
                        continue;
                    }
                }

                // BitConverter formats MACs as "AA-BB-CC-DD-EE-FF". Taking 8, 10 and 13 characters
                // and removing dashes gives "AABBCC", "AABBCCD" and "AABBCCDDE", the 24, 28 and
                // 36-bit prefixes tried in that order against the three tables.
                strSendMAC = arpTmp.Macaddress.Substring(0, 8);
                strSendMAC = strSendMAC.Replace("-", "");
                iFind = ouiData.IndexOf(strSendMAC);
                if (iFind == -1) {
                    strSendMAC = arpTmp.Macaddress.Substring(0, 10);
                    strSendMAC = strSendMAC.Replace("-", "");
                    iFind = micData.IndexOf(strSendMAC);
                    if (iFind == -1) {
                        strSendMAC = arpTmp.Macaddress.Substring(0, 13);
                        strSendMAC = strSendMAC.Replace("-", "");
                        iFind = ocsData.IndexOf(strSendMAC);
                        if (iFind == -1) {
                            // No table matched, so the vendor is left empty.
                            strSendMAC = "";
                        }
                        else {
                            strSendMAC = ocsLists[iFind];
                        }
                    }
                    else {
                        strSendMAC = micLists[iFind];
                    }
                }
                else {
                    strSendMAC = ouiLists[iFind];
                }
                arpTmp.Vendername = strSendMAC;

                // コンピュータ名取得を行うか
                if (AppSettings.GetComputerName) {
                    // コンピュータ名取得
                    ProcessStartInfo psi = new ProcessStartInfo();
                    // tracert is limited to one hop with a 1000 ms wait and runs synchronously for
                    // each device, so enabling names slows the loop accordingly.
                    psi.FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\tracert.exe";
                    psi.Arguments = "-h 1 -w 1000 " + arpTmp.Ipaddress;
                    psi.RedirectStandardOutput = true;
                    psi.RedirectStandardError = true;
                    psi.CreateNoWindow = true;
                    psi.UseShellExecute = false;

                    Process proc = new Process();
                    string stdOut;
                    string stdErr;
                    string[] lines;

                    try {
                        proc = Process.Start(psi);
                        stdOut = proc.StandardOutput.ReadToEnd();
                        stdErr = proc.StandardError.ReadToEnd();

                        lines = stdOut.Split("\r\n");
                        strSendMAC = lines[1];
                        iFind = strSendMAC.IndexOf(arpTmp.Ipaddress);
                        if (iFind > 0) {
                            arpTmp.Computername = strSendMAC.Substring(0, iFind - 2);
                        }
                        else {
                            arpTmp.Computername = "";
                        }
                    }
                    catch {
                        // A failure here clears the name and marks the whole result false, but the
                        // device is still added.
                        arpTmp.Computername = "";
                        bResult = false;
                    }
                    finally {
                        proc.Dispose();
                    }
                }
                else {
                    arpTmp.Computername = "";
                }

                // ArpInfo is a struct, so Add stores a copy and reusing arpTmp in the next
                // iteration does not change entries already stored.
                NetworkDevices.Add(arpTmp);
            }

            // IPアドレスの小さいものから並び替え
            NetworkDevices.Sort((a, b) => {
                int cmp = a.Ipaddress.Length - b.Ipaddress.Length;
                if (cmp == 0) {
                    return a.Ipaddress.CompareTo(b.Ipaddress);
                }
                return cmp;
            });

            return bResult;
        }

        /// <summary>
        /// ARPリクエストを送信して、デバイス情報を取得
        /// </summary>
        /// <param name="Address">IPアドレス指定</param>
        /// <param name="Subnet">サブネットマスク指定</param>
        /// <param name="ThreadNum">スレッド数指定</param>
        /// <returns>デバイス情報のリスト</returns>
        // ----------------------------------------------------------------------
        public ConcurrentBag<Tuple<string, string>> SendArpRequest(string Address, string Subnet, int ThreadNum) {
            int ipBroadcast = -1;
            int intSubnet = 0;
            var ipaddr = System.Net.IPAddress.Parse(Address);
            var subnet = System.Net.IPAddress.Parse(Subnet);

            ConcurrentBag<Tuple<string, string>> addressList = new ConcurrentBag<Tuple<string, string>>();

            byte[] intSourceIp;
            byte[] intSubnetIp;

            Int32 networkIpInt;

            // Reversing the network-order bytes on a little-endian host puts the first octet in
            // the most significant byte, so masking and incrementing the integer walk addresses in
            // order.
            intSourceIp = ipaddr.GetAddressBytes();
            Array.Reverse(intSourceIp);
            networkIpInt = BitConverter.ToInt32(intSourceIp, 0);

            intSubnetIp = subnet.GetAddressBytes();
            Array.Reverse(intSubnetIp);
            intSubnet = BitConverter.ToInt32(intSubnetIp, 0);

            // IP同士で&
            Int32 networkAddressInt = networkIpInt & intSubnet;

            // --------
            // ARP送信
            // --------
            ipBroadcast ^= intSubnet;
            ipBroadcast = networkAddressInt | ipBroadcast;
            // Cancelling the token makes Parallel.For throw OperationCanceledException, which is
            // not caught here and leaves SendArpRequest.
            ParallelOptions pOptions = new ParallelOptions { MaxDegreeOfParallelism = ThreadNum , CancellationToken = cancelToken };

            // The lower bound is inclusive and the upper bound exclusive, so the network and
            // broadcast addresses are skipped; the /24 example probes .1 to .254.
            Parallel.For(networkAddressInt + 1, ipBroadcast, pOptions, IpAddress => {
                try {
                    byte[] ip = BitConverter.GetBytes(IpAddress);
                    // Reversing back to network order serves both the dotted string and the
                    // integer passed to SendARP.
                    Array.Reverse(ip);

                    string resultAddress = String.Format("{0}.{1}.{2}.{3}", ip[0], ip[1], ip[2], ip[3]);

                    Int32 DestAddress = BitConverter.ToInt32(ip, 0);

                    byte[] macPair = new byte[6];
                    int macLength = macPair.Length;
                    int retval = SendARP(DestAddress, 0, macPair, ref macLength);

                    // A nonzero return means no reply or an error, and the address is simply left
                    // out.
                    if (retval != 0) {
                        return;
                    }

                    // macLength is the length written by SendARP, and the dash-separated format is
                    // what GetInfo's prefix slicing expects.
                    string strMAC = BitConverter.ToString(macPair, 0, macLength);

                    // A ConcurrentBag is used because workers add concurrently; its order is
                    // unspecified, which is why GetInfo sorts afterwards.
                    addressList.Add(new Tuple<string, string>(resultAddress, strMAC));
                }
                catch (Exception e) {
                    // A failure for one address is logged as a warning and does not stop the other
                    // probes.
                    Logger logger = new Logger();
                    logger.WriteLog("MACアドレスが取得できませんでした。", Logger.LogLevel.Warn);
                    logger.WriteLog(e.ToString(), Logger.LogLevel.Warn);
                }
            });

            return addressList;
        }
    }
}
