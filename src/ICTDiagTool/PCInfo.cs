/*
 * Builds a snapshot of a Windows PC: hardware, operating system, system drive, battery, physical
 * disks, printers and installed software, held in properties shaped for System.Text.Json output.
 * GetInfo drives the whole run. It sends WMI queries either to the local machine or, when given an
 * address, to a remote one, then reads the registry uninstall keys and starts powercfg and
 * PowerShell on this machine for battery, disk and printer details. The storage step finds the
 * system drive's physical disk number, and the later disk step keeps only that disk, so storage
 * must run first. Most helpers catch exceptions, log them and return false rather than throw. List
 * results are appended to the instance and never cleared, so a second GetInfo call on the same
 * object adds the entries again.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Text;
using System.Text.Json.Serialization;
using System.Xml;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace ICTDiagTool
{
    /// <summary>
    /// Implements ICTEnvInfo's GetInfo and holds what it collects. The lowercase wrapper properties
    /// carry JsonPropertyName attributes, so their serialized keys are DiskInfo, StorageInfo,
    /// BatteryInfo, ApplicationInfo and PrinterInfo.
    /// </summary>
    public class PCInfo : ICTEnvInfo
    {
        /// <summary>
        /// One entry from a registry uninstall key. The parameterless constructor starts every
        /// field as an empty string rather than null, so the Length checks and equality comparisons
        /// made while collecting apps work on a fresh value.
        /// </summary>
        public struct ApplicationInfo
        {
            public string DisplayName { get; set; }
            public string DisplayVersion { get; set; }
            public string Publisher { get; set; }
            public string InstallDate { get; set; }

            public ApplicationInfo()
            {
                DisplayName = "";
                DisplayVersion = "";
                Publisher = "";
                InstallDate = "";
            }
        };

        /// <summary>
        /// Describes the system drive. DeviceName is the Win32_LogicalDisk id such as "C:", and
        /// Size and FreeSpace are that class's byte counts. FreeSpaceRatio is the whole percent
        /// free, and DeviceId is the physical disk number taken from MSFT_Partition.
        /// </summary>
        public struct StorageInfo
        {
            public string DeviceName { get; set; }
            public uint DeviceId { get; set; }
            public ulong Size { get; set; }
            public ulong FreeSpace { get; set; }
            public ulong FreeSpaceRatio { get; set; }

            public StorageInfo()
            {
                this.DeviceName = "";
                this.DeviceId = 0;
                this.Size = 0;
                this.FreeSpace = 0;
                this.FreeSpaceRatio = 0;
            }
        };

        /// <summary>
        /// Capacities read from the powercfg battery report. System.Text.Json serializes only the
        /// public properties, not the private fields, so the JSON keys keep the property casing
        /// Designcapacity, FullChargecapacity and FullChargecapacityRatio.
        /// </summary>
        public struct BatteryInfo
        {
            private ulong DesignCapacity;
            private ulong FullChargeCapacity;
            private ulong FullChargeCapacityRatio;

            public ulong Designcapacity {
                get => this.DesignCapacity;
                set => this.DesignCapacity = value;
            }
            public ulong FullChargecapacity {
                get => this.FullChargeCapacity;
                set => this.FullChargeCapacity = value;
            }
            public ulong FullChargecapacityRatio {
                get => this.FullChargeCapacityRatio;
                set => this.FullChargeCapacityRatio = value;
            }

            public BatteryInfo()
            {
                this.DesignCapacity = 0;
                this.FullChargeCapacity = 0;
                this.FullChargeCapacityRatio = 0;
            }
        };

        /// <summary>
        /// One physical disk reported by Get-PhysicalDisk. DeviceId is the number compared against
        /// StorageInfo.DeviceId when the list is filtered.
        /// </summary>
        public struct DiskInfo
        {
            public uint DeviceId { get; set; }
            public string FriendlyName { get; set; }
            public string MediaType { get; set; }
            public string HealthStatus { get; set; }

            public DiskInfo()
            {
                this.DeviceId = 0;
                this.FriendlyName = "";
                this.MediaType = "";
                this.HealthStatus = "";
            }
        }

        /// <summary>
        /// One printer reported by Get-Printer, with its name, driver and port as strings.
        /// </summary>
        public struct PrinterInfo
        {
            public string Name { get; set; }
            public string DriverName { get; set; }
            public string PortName { get; set; }

            public PrinterInfo()
            {
                this.Name = "";
                this.DriverName = "";
                this.PortName = "";
            }
        }

        public string ComputerName { get; set; }

        public string Model { get; set; }

        public string Manufacturer { get; set; }

        public string CPU { get; set; }

        /// <summary>
        /// TotalPhysicalMemory from Win32_ComputerSystem, in bytes.
        /// </summary>
        public ulong Memory { get; set; }

        /// <summary>
        /// Serial number from Win32_ComputerSystemProduct.IdentifyingNumber.
        /// </summary>
        public string IdentifyingNumber { get; set; }

        private List<DiskInfo> diskInfoList;

        /// <summary>
        /// The C# name stays lowercase while the JSON key becomes DiskInfo. The storage, battery,
        /// application and printer wrappers below follow the same pattern.
        /// </summary>
        [JsonPropertyName("DiskInfo")]
        public List<DiskInfo> diskinfo {
            get => this.diskInfoList;
            set => this.diskInfoList = value;
        }


        private StorageInfo storageInfo;

        [JsonPropertyName("StorageInfo")]
        public StorageInfo storageinfo {
            get => this.storageInfo;
            set => this.storageInfo = value;
        }


        private BatteryInfo batteryInfo;

        [JsonPropertyName("BatteryInfo")]
        public BatteryInfo batteryinfo {
            get => this.batteryInfo;
            set => this.batteryInfo = value;
        }

        public string OS { get; set; }

        public string Version { get; set; }

        public string BuildNumber { get; set; }

        /// <summary>
        /// Decides whether GroupName holds the domain name or the workgroup name.
        /// </summary>
        public bool PartOfDomain { get; set; }

        public string GroupName { get; set; }


        private List<ApplicationInfo> applicationInfo;

        [JsonPropertyName("ApplicationInfo")]
        public List<ApplicationInfo> applicationinfo {
            get => this.applicationInfo;
            set => this.applicationInfo = value;
        }


        private List<PrinterInfo> printerInfo;

        /// <summary>
        /// Serialized as PrinterInfo. Inside GetPrinterInfo the backing field is reached as
        /// this.printerInfo because a local variable there uses the same name.
        /// </summary>
        [JsonPropertyName("PrinterInfo")]
        public List<PrinterInfo> prinerinfo {
            get => this.printerInfo;
            set => this.printerInfo = value;
        }

        /// <summary>
        /// Excluded from JSON. The battery, disk and printer steps each assign a new CallProcess
        /// here to run their external command.
        /// </summary>
        [JsonIgnore]
        public CallProcess process { get; set; }

        //クラスのコンストラクタ
        public PCInfo()
        {
            // Strings start empty and collections start empty before GetInfo runs, so anything a
            // failed step never touches serializes as an empty value instead of null.
            ComputerName = "";
            Model = "";
            Manufacturer = "";
            CPU = "";
            Memory = 0;
            IdentifyingNumber = "";

            storageInfo = new PCInfo.StorageInfo();
            
            OS = "";
            Version = "";
            BuildNumber = "";

            PartOfDomain = false;
            GroupName = "";

            applicationInfo = new List<ApplicationInfo>();

            batteryInfo = new BatteryInfo();

            diskInfoList = new List<DiskInfo>();
            printerInfo = new List<PrinterInfo>();

            process = null;
        }

        // ICTEnvInfoに定義されているGetInfo()のオーバーライド
        public override bool GetInfo(string IPAddress, string Username, string Password)
        {
            // Starts true, and every failed WMI or registry step clears it. A failure does not
            // skip the steps after it, so one bad query still leaves the other properties filled.
            bool ret = true;

            ManagementObjectSearcher mgmtObjSearcher;

            // Shared by both branches by index: 0 computer system, 1 processor, 2 operating
            // system.
            string[] query = new string[]
                {
                "SELECT * FROM Win32_ComputerSystem",
                "SELECT * FROM Win32_Processor",
                "SELECT * FROM Win32_OperatingSystem",
            };

            // An empty string selects the local branch. Any other value, null included, is used as
            // the remote server name.
            if (IPAddress != "")
            {
                //リモートマシンから収集
                ManagementScope scope;
                ObjectQuery objectQuery = new ObjectQuery(query[0]);

                // The credentials sit in one ManagementScope that all five remote searchers share.
                // A connection or logon error shows up as an exception at the first Get() and is
                // turned into false by that helper.
                ConnectionOptions conOptions = new ConnectionOptions();
                conOptions.Username = Username;
                conOptions.Password = Password;

                scope = new ManagementScope();
                // Only the server part of the path is set, so the scope uses its default namespace
                // on that machine.
                scope.Path.Server = IPAddress;
                scope.Options = conOptions;

                mgmtObjSearcher = new ManagementObjectSearcher(scope, objectQuery);
                if (GetComputerSystemInfo(mgmtObjSearcher) == false)
                {
                    ret = false;
                }

                objectQuery = new ObjectQuery(query[1]);
                mgmtObjSearcher = new ManagementObjectSearcher(scope, objectQuery);
                if (GetProcessorInfo(mgmtObjSearcher) == false)
                {
                    ret = false;
                }
                objectQuery = new ObjectQuery(query[2]);
                mgmtObjSearcher = new ManagementObjectSearcher(scope, objectQuery);
                if (GetOperatingSystemInfo(mgmtObjSearcher) == false)
                {
                    ret = false;
                }

                objectQuery = new ObjectQuery("SELECT IdentifyingNumber FROM Win32_ComputerSystemProduct");
                mgmtObjSearcher = new ManagementObjectSearcher(scope, objectQuery);
                if (GetSerialNumberInfo(mgmtObjSearcher) == false)
                {
                    ret = false;
                }

                // X in DeviceID='X:' is a placeholder. GetStorageInfo replaces it with the system
                // drive letter before the query runs.
                objectQuery = new ObjectQuery("SELECT DeviceID, Size, FreeSpace FROM Win32_LogicalDisk WHERE DeviceID='X:'");
                mgmtObjSearcher = new ManagementObjectSearcher(scope, objectQuery);
                if (GetStorageInfo(mgmtObjSearcher) == false)
                {
                    ret = false;
                }
            }
            else
            {
                //ローカルマシンから収集
                string scopeName = "root/CIMV2";

                mgmtObjSearcher = new ManagementObjectSearcher(scopeName, query[0]);
                if (GetComputerSystemInfo(mgmtObjSearcher) == false)
                {
                    ret = false;
                }

                mgmtObjSearcher = new ManagementObjectSearcher(scopeName, query[1]);
                if (GetProcessorInfo(mgmtObjSearcher) == false)
                {
                    ret = false;
                }

                mgmtObjSearcher = new ManagementObjectSearcher(scopeName, query[2]);
                if (GetOperatingSystemInfo(mgmtObjSearcher) == false)
                {
                    ret = false;
                }

                mgmtObjSearcher = new ManagementObjectSearcher(scopeName, "SELECT IdentifyingNumber FROM Win32_ComputerSystemProduct");
                if (GetSerialNumberInfo(mgmtObjSearcher) == false)
                {
                    ret = false;
                }

                mgmtObjSearcher = new ManagementObjectSearcher(scopeName, "SELECT DeviceID, Size, FreeSpace FROM Win32_LogicalDisk WHERE DeviceID='X:'");
                if (GetStorageInfo(mgmtObjSearcher) == false)
                {
                    ret = false;
                }

                // Installed applications are read only in the local branch, because
                // GetApplicationInfo reads this machine's registry.
                if (GetApplicationInfo() == false)
                {
                    ret = false;
                }
            }

            // Disk, battery and printer details are always read from the local machine, and their
            // results do not affect the returned flag.
            GetDiskInfo(this.storageInfo.DeviceId);
            GetBatteryInfo();
            GetPrinterInfo();

            return ret;
        }

        // パソコン情報の取得
        private bool GetComputerSystemInfo(ManagementObjectSearcher mgmtObjSearcher)
        {
            // Copies fields from every returned object, so if several came back the last one would
            // win. An empty result leaves the defaults and still returns true. A null
            // TotalPhysicalMemory or PartOfDomain throws when unboxed to ulong or bool, and the
            // catch then returns false, with the fields assigned before it already overwritten.
            try
            {
                foreach (ManagementObject mgmtObjMember in mgmtObjSearcher.Get())
                {
                    this.ComputerName = (string)mgmtObjMember["Name"];
                    this.Model = (string)mgmtObjMember["Model"];
                    this.Manufacturer = (string)mgmtObjMember["Manufacturer"];
                    this.Memory = (ulong)mgmtObjMember["TotalPhysicalMemory"];
                    this.PartOfDomain = (bool)mgmtObjMember["PartOfDomain"];
                    // True selects the Domain property and false selects Workgroup, so GroupName
                    // always names the group this machine reports belonging to.
                    if (this.PartOfDomain)
                        this.GroupName = (string)mgmtObjMember["Domain"];
                    else
                        this.GroupName = (string)mgmtObjMember["Workgroup"];
                }
            }
            catch (Exception ex)
            {
                Logger log = new Logger();
                log.WriteLog("システム情報の取得でエラー :", Logger.LogLevel.Error);
                log.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                return false;
            }
            return true;
        }

        // CPUの取得
        private bool GetProcessorInfo(ManagementObjectSearcher mgmtObjSearcher)
        {
            try
            {
                // Win32_Processor yields one object per processor, and each overwrites CPU, so
                // only the last name is kept.
                foreach (ManagementObject mgmtObjMember in mgmtObjSearcher.Get())
                {
                    this.CPU = (string)mgmtObjMember["Name"];
                }
            }
            catch (Exception ex)
            {
                Logger log = new Logger();
                log.WriteLog("CPU情報の取得でエラー :", Logger.LogLevel.Error);
                log.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                return false;
            }
            return true;
        }

        // OS情報の取得
        private bool GetOperatingSystemInfo(ManagementObjectSearcher mgmtObjSearcher)
        {
            try
            {
                // Caption, Version and BuildNumber are kept as the strings WMI returns. A null
                // value simply stores null.
                foreach (ManagementObject mgmtObjMember in mgmtObjSearcher.Get())
                {
                    this.OS = (string)mgmtObjMember["Caption"];
                    this.Version = (string)mgmtObjMember["Version"];
                    this.BuildNumber = (string)mgmtObjMember["BuildNumber"];
                }
            }
            catch (Exception ex)
            {
                Logger log = new Logger();
                log.WriteLog("OS情報の取得でエラー :", Logger.LogLevel.Error);
                log.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                return false;
            }
            return true;
        }

        // シリアル番号の取得
        private bool GetSerialNumberInfo(ManagementObjectSearcher mgmtObjSearcher)
        {
            try
            {
                // As with the other single-value queries, the last returned object decides the
                // value, and an empty result leaves the empty default.
                foreach (ManagementObject mgmtObjMember in mgmtObjSearcher.Get())
                {
                    this.IdentifyingNumber = (string)mgmtObjMember["IdentifyingNumber"];
                }
            }
            catch (Exception ex)
            {
                Logger log = new Logger();
                log.WriteLog("シリアル番号の取得でエラー :", Logger.LogLevel.Error);
                log.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                return false;
            }
            return true;
        }

        // ストレージ情報の取得
        private bool GetStorageInfo(ManagementObjectSearcher mgmtObjSearcher)
        {
            // Holds only the drive letter. It is reused in both the logical-disk query and the
            // partition query.
            string systemDrive = "";
            string q = "";

            try
            {
                // Only the drive letter is kept, e.g. "C" from "C:\Windows"; it replaces the X
                // placeholder in the Win32_LogicalDisk query below.
                systemDrive = Environment.GetFolderPath(Environment.SpecialFolder.Windows).Substring(0, 1);
            }
            catch (Exception ex)
            {
                Logger log = new Logger();
                log.WriteLog("システムドライブの取得でエラー :", Logger.LogLevel.Error);
                log.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                return false;
            }

            //システムドライブのデバイス情報取得クエリの生成
            mgmtObjSearcher.Query.QueryString = mgmtObjSearcher.Query.QueryString.Replace("X", systemDrive);

            // The rewritten text, for example WHERE DeviceID='C:', runs here. The query holds no
            // other capital X, so the replace changes only the placeholder. For a remote scope,
            // this is where the connection is made.
            try
            {
                //WMIオブジェクト照会を実行（ストレージ情報）
                foreach (ManagementObject mgmtObjMember in mgmtObjSearcher.Get())
                {
                    // An unboxing of a null Size or FreeSpace throws and makes the method return
                    // false before DeviceId is looked up.
                    storageInfo.DeviceName = (string)mgmtObjMember["DeviceID"];
                    storageInfo.Size = (ulong)mgmtObjMember["Size"];
                    storageInfo.FreeSpace = (ulong)mgmtObjMember["FreeSpace"];
                    // Whole-percent free space, truncated: 30 GB free of 120 GB gives 25. If
                    // several objects match, the last one wins.
                    storageInfo.FreeSpaceRatio = (ulong)((double)storageInfo.FreeSpace / (double)storageInfo.Size * 100);
                }

            }
            catch (Exception ex)
            {
                Logger log = new Logger();
                log.WriteLog("ストレージ情報の取得でエラー :", Logger.LogLevel.Error);
                log.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                return false;
            }

            // The disk number comes from the local Storage namespace even when the searcher was
            // built for a remote scope, so for remote machines it reflects this PC's partition
            // table.
            q = "SELECT DiskNumber FROM MSFT_Partition WHERE DriveLetter='" + systemDrive + "'";
            // A new searcher is built with a namespace string and no scope, so this query always
            // runs on the local machine.
            mgmtObjSearcher = new ManagementObjectSearcher(@"root/Microsoft/Windows/Storage", q);

            try
            {
                ManagementObjectCollection moc = mgmtObjSearcher.Get();

                // DeviceId is only set when exactly one partition carries the letter; otherwise it
                // keeps its previous value (0 after construction).
                if (moc.Count == 1)
                {
                    foreach (ManagementObject obj in moc)
                    {
                        // DiskNumber is unboxed to uint. GetInfo later passes this value to
                        // GetDiskInfo to pick the physical disk.
                        storageInfo.DeviceId = (uint)obj["DiskNumber"];
                    }
                }
            }
            catch (Exception ex)
            {
                Logger log = new Logger();
                log.WriteLog("ストレージ情報の取得でエラー :", Logger.LogLevel.Error);
                log.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                return false;
            }

            return true;
        }

        // インストール済アプリケーション（コンポーネント）一覧の取得
        private bool GetApplicationInfo()
        {
            // The 64-bit key must be read first, because the 32-bit pass removes duplicates only
            // against entries already in the list.
            try
            {
                string regPath;

                // 64ビットアプリケーションのアプリケーション情報
                regPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
                GetAppInfoForRegistry(regPath, false);

                // 32ビットアプリケーションのアプリケーション情報
                regPath = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
                GetAppInfoForRegistry(regPath, true);
            }
            catch (Exception ex)
            {
                Logger log = new Logger();
                log.WriteLog("アプリケーション一覧の取得でエラー :", Logger.LogLevel.Error);
                log.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resolves an indirect resource string stored in the registry into display text. It
        /// returns an HRESULT, and 0 means success.
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int SHLoadIndirectString(string pszSource, System.Text.StringBuilder pszOutBuf, uint cchOutBuf, IntPtr ppvReserved);

        /// <summary>
        /// Walks every subkey of regPath and builds an ApplicationInfo from its values. An entry is
        /// appended when at least one field is non-empty or its localized name or date was
        /// resolved. With duplicateCheck set, appended entries that match an entry present before
        /// the call are removed after the walk. An exception from any subkey ends the whole walk
        /// through the outer catch, keeping what was appended so far.
        /// </summary>
        private bool GetAppInfoForRegistry(string regPath, bool duplicateCheck)
        {
            // One value reused for every subkey. Its fields are reset at the top of each
            // iteration, and Add stores a copy of the struct.
            ApplicationInfo appInfo = new ApplicationInfo();
            // List positions of newly appended entries that equal an older entry. They are removed
            // only after the walk, so indices stay valid while it runs.
            List<int> duplicateIndexList = new List<int>();

            // Duplicate checks compare only against entries present before this call, so 32-bit
            // entries are matched against the 64-bit list and not against each other.
            int oldAppCount = this.applicationInfo.Count;
            bool invalid;

            try
            {
                using Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regPath);
                // A missing uninstall key is not an error. The method adds nothing and returns
                // true.
                if (key != null)
                {
                    foreach (string regName in key.GetSubKeyNames())
                    {
                        invalid = true;

                        using Microsoft.Win32.RegistryKey targetKey = key.OpenSubKey(regName);

                        appInfo.DisplayName = "";
                        appInfo.DisplayVersion = "";
                        appInfo.InstallDate = "";
                        appInfo.Publisher = "";

                        if (targetKey != null)
                        {
                            // GetValue returns the "" default when the value is absent. A value of
                            // a non-string registry type makes the cast throw, which ends the
                            // walk.
                            appInfo.DisplayName = (string)(targetKey.GetValue("DisplayName", ""));
                            // DisplayName_Localized is consulted only when the plain DisplayName
                            // is empty.
                            if (appInfo.DisplayName.Length == 0)
                            {
                                // The buffer capacity, 256 characters, is passed as the output
                                // size, so longer resolved names are limited to that buffer.
                                StringBuilder localizedName = new StringBuilder(256);
                                appInfo.DisplayName = (string)(targetKey.GetValue("DisplayName_Localized", ""));
                                if (appInfo.DisplayName.Length > 0)
                                {
                                    try
                                    {
                                        // A zero return means the indirect resource string was
                                        // resolved; any other result or an exception clears the
                                        // name.
                                        if (SHLoadIndirectString(appInfo.DisplayName, localizedName, (uint)localizedName.Capacity, IntPtr.Zero) == 0)
                                        {
                                            appInfo.DisplayName = localizedName.ToString();
                                            invalid = false;
                                        }
                                        else
                                        {
                                            appInfo.DisplayName = "";
                                        }
                                    }
                                    catch
                                    {
                                        appInfo.DisplayName = "";
                                    }
                                }
                            }

                            // Version and publisher are kept as stored. Only the install date is
                            // reformatted below.
                            appInfo.DisplayVersion = (string)(targetKey.GetValue("DisplayVersion", ""));
                            appInfo.InstallDate = (string)(targetKey.GetValue("InstallDate", ""));
                            if (appInfo.InstallDate.Length > 0)
                            {
                                DateTime dt = new DateTime();

                                try
                                {
                                    // Eight characters without slashes are read as yyyyMMdd, e.g.
                                    // "20240115" becomes "2024/01/15"; anything else goes through
                                    // culture-dependent DateTime.Parse.
                                    if ((appInfo.InstallDate.Length == 8) && (appInfo.InstallDate.IndexOf('/') == -1))
                                    { 
                                        dt = DateTime.ParseExact(appInfo.InstallDate, "yyyyMMdd", null);
                                    }
                                    else
                                    {
                                        dt = DateTime.Parse(appInfo.InstallDate);
                                    }

                                    // The slash in this format is the current culture's date
                                    // separator, so the output matches the yyyy/MM/dd shape only
                                    // where that separator is a slash.
                                    appInfo.InstallDate = dt.ToString("yyyy/MM/dd");

                                    // A successfully parsed date alone is enough for the entry to
                                    // be kept.
                                    invalid = false;
                                }
                                catch (Exception)
                                {
                                    Logger log = new Logger();
                                    log.WriteLog("インストール日の書式変換に失敗 :", Logger.LogLevel.Error);
                                    log.WriteLog("変換対象のデータ : " + appInfo.InstallDate, Logger.LogLevel.Error);
                                    // An unparsable date is logged and cleared. The entry can
                                    // still be kept through its other fields.
                                    appInfo.InstallDate = "";
                                }
                            }
                            appInfo.Publisher = (string)(targetKey.GetValue("Publisher", ""));

                            // The comparison runs after the date has been normalized, so a 32-bit
                            // entry matches a 64-bit one only when all four final strings are
                            // equal.
                            if (duplicateCheck == true)
                            {
                                // 重複チェック
                                for (int i = 0; i < oldAppCount; i++)
                                {
                                    ApplicationInfo compSrc = this.applicationInfo[i];

                                    if ( (appInfo.DisplayName == compSrc.DisplayName) &&
                                         (appInfo.DisplayVersion == compSrc.DisplayVersion) &&
                                         (appInfo.InstallDate == compSrc.InstallDate) &&
                                         (appInfo.Publisher == compSrc.Publisher) )
                                    {
                                        // 重複した場合はインデックスをリストに追加するのみ
                                        if (duplicateIndexList.Contains(this.applicationInfo.Count) == false)
                                        {
                                            // this.applicationInfo.Count is the position this
                                            // entry will take when it is appended just below. The
                                            // Contains check records it once even when several
                                            // older entries match.
                                            duplicateIndexList.Add(this.applicationInfo.Count);
                                        }
                                    }
                                }
                            }

                            // 全てのプロパティが空文字の場合は取得対象外とする
                            if ((appInfo.DisplayName.Length > 0) ||
                                (appInfo.DisplayVersion.Length > 0) ||
                                (appInfo.InstallDate.Length > 0) ||
                                (appInfo.Publisher.Length > 0))
                            {
                                invalid = false;
                            }

                            if (invalid == false)
                            {
                                this.applicationInfo.Add(appInfo);
                            }
                        }
                    }
                }

                if (duplicateCheck == true)
                {
                    // 重複インデックスリストを最後から要素削除（重複削除）
                    // リストに対して昇順ソートの後、逆転させることで降順リストとする
                    duplicateIndexList.Sort();
                    duplicateIndexList.Reverse();
                    foreach (var index in duplicateIndexList)
                    {
                        // Removing from the highest index downward keeps the lower recorded
                        // indices pointing at the same entries. With recorded indices 12 and 15,
                        // removing 15 first leaves entry 12 where it was.
                        this.applicationInfo.RemoveAt(index);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger log = new Logger();
                log.WriteLog("アプリケーション一覧の取得でエラー :", Logger.LogLevel.Error);
                log.WriteLog(ex.ToString(), Logger.LogLevel.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Has powercfg write an XML battery report, loads it, and reads design and full-charge
        /// capacity from the first Battery element. From those it derives the remaining-capacity
        /// percentage. Errors from loading the file or converting the numbers are not caught in
        /// this method.
        /// </summary>
        private bool GetBatteryInfo()
        {
            bool ret = true;

            // TrimEnd removes the trailing backslash of BaseDirectory, so adding
            // "\Log\BatteryInfo.xml" does not produce a doubled separator.
            string filePath = System.AppContext.BaseDirectory.TrimEnd('\\');
            filePath = filePath + "\\Log\\BatteryInfo.xml";

            // バッテリー情報をファイルに記録させるためにpowercfgを使用する
            process = new CallProcess();
            string callProcFileName = System.Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\powercfg.exe";
            // powercfg writes an XML battery report into the Log folder next to the executable;
            // the file is read back right after.
            string args = "/batteryreport /duration 1 /output \"" + filePath + "\" /XML";
            try
            {
                // Here any non-zero result counts as failure, unlike the disk and printer steps,
                // which treat only -1 as failure. An exception from starting the command also
                // counts as failure.
                if (process.ExecCmd(callProcFileName, args, 60) != 0)
                {
                    ret = false;
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            process = null;

            // If powercfg failed or timed out, a report file there is from an earlier run and is not
            // read.
            if (ret == false)
            {
                return ret;
            }

            // 記録したバッテリー情報をXMLとして読み込み
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(filePath);

            // <Batteries>要素の中から<Battery>要素を検索
            XmlNode batteryNode = null;
            XmlNodeList batteries = xDoc.GetElementsByTagName("Batteries");
            // No Batteries or Battery element gives null, and batteryInfo then keeps its zero
            // values.
            batteryNode = SearchBatteryInfo(batteries);

            if (batteryNode != null)
            {
                foreach (XmlNode node in batteryNode.ChildNodes)
                {
                    // 設計容量の取得
                    if (node.Name == "DesignCapacity")
                    {
                        // The element text is converted to a number. Non-numeric text throws out
                        // of this method.
                        batteryInfo.Designcapacity = System.Convert.ToUInt64(node.InnerText);
                    }

                    // フル充電容量の取得
                    if (node.Name == "FullChargeCapacity")
                    {
                        batteryInfo.FullChargecapacity = System.Convert.ToUInt64(node.InnerText);
                    }
                }

                // 劣化度を割合で取得
                if (batteryInfo.Designcapacity != 0)
                {
                    // Remaining capacity as a whole percentage, e.g. full charge 42000 over design
                    // 50000 gives 84. Skipped when design capacity is zero to avoid dividing by
                    // zero.
                    batteryInfo.FullChargecapacityRatio = batteryInfo.FullChargecapacity * 100 / batteryInfo.Designcapacity;
                }
            }

            return ret;
        }

        // <Battery>要素の検索（見つからなければnullを返す）
        private XmlNode SearchBatteryInfo(XmlNodeList xmlNode)
        {
            foreach (XmlNode batteriesNode in xmlNode)
            {
                foreach (XmlNode childNode in batteriesNode.ChildNodes)
                {
                    if (childNode.Name == "Battery")
                    {
                        return childNode;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Runs Get-PhysicalDisk through PowerShell as JSON and keeps either the disk whose number
        /// matches DiskNumber or, for UInt32.MaxValue, every disk. The kept disks are appended to
        /// diskinfo, which is then sorted. GetInfo passes the system drive's disk number, which is
        /// 0 if the partition lookup never set it.
        /// </summary>
        private bool GetDiskInfo(uint DiskNumber)
        {
            // ディスクドライブ情報取得Powershellの実行
            string callProcFileName = "PowerShell.exe";
            string args1 = "Get-PhysicalDisk | Select-Object DeviceId,FriendlyName,MediaType,HealthStatus" + " | ConvertTo-Json";

            this.process = new CallProcess();
            // Only -1 is treated as failure. Any other result goes on to parsing whatever output
            // was captured.
            if (this.process.ExecCmd(callProcFileName, args1, 60) == -1)
            {
                this.process = null;

                return false;
            }

            // 実行結果の取得
            var data = this.process.StandardOutput;

            // 上末改行文字の除去
            data = data.Trim();

            /* ----- 実行結果を整形 ここから ---- */
            // 最終行に「]」最初の行に「[」を追加
            //      とある環境で実行すると「[」と「]」が既に含まれていたので一旦それらを削除し、改めて追加
            data = data.TrimStart('[');
            data = data.TrimEnd(']');
            // ConvertTo-Json prints a single object without brackets when there is only one disk.
            // Stripping any outer brackets and adding them back yields an array either way: {...}
            // becomes [{...}], and [{...},{...}] comes out unchanged.
            data = "[" + data + "]";
            /* ----- 実行結果を整形 ここまで ---- */

            this.process = null;

            // 整形した実行結果をJArrayに逆シリアライズする
            var datalist = JArray.Parse(data);

            foreach (JToken diskItem in datalist)
            {
                // Each element must be a JSON object. A missing DeviceId makes the index return
                // null, and the ToString call then throws.
                var diskObject = (JObject)diskItem;

                DiskInfo disk = new DiskInfo();

                disk.DeviceId = System.UInt32.Parse(diskObject["DeviceId"].ToString());

                // UInt32.MaxValue acts as a wildcard that keeps every physical disk; any other
                // value keeps only the disk with that number.
                if (DiskNumber == UInt32.MaxValue || disk.DeviceId == DiskNumber)
                {
                    // 情報の格納
                    disk.FriendlyName = diskObject["FriendlyName"].ToString();
                    disk.MediaType = diskObject["MediaType"].ToString();
                    disk.HealthStatus = diskObject["HealthStatus"].ToString();

                    // Appends to the list behind the DiskInfo property without clearing it first.
                    diskinfo.Add(disk);
                }
            }

            // DiskIndexで昇順ソートする
            diskinfo.Sort(
                delegate (DiskInfo a, DiskInfo b)
                {
                    // Sort by device number ascending; the subtraction is fine while numbers stay
                    // small enough not to overflow int.
                    return System.Convert.ToInt32(a.DeviceId) - System.Convert.ToInt32(b.DeviceId);
                });

            return true;
        }


        /// <summary>
        /// Same run-and-wrap pattern as GetDiskInfo, but every printer is kept, with no filtering
        /// or sorting. It returns true once all printers are appended, and false only when ExecCmd
        /// returns -1.
        /// </summary>
        private bool GetPrinterInfo()
        {
            bool ret = false;

            // プリンタ情報取得Powershellの実行
            string callProcFileName = "PowerShell.exe";
            string args1 = "Get-Printer | Select-Object Name,DriverName,PortName" + " | ConvertTo-Json";
            // This local struct shadows the printerInfo field. It is refilled for each printer,
            // and the list is reached through this.printerInfo.
            PrinterInfo printerInfo = new PrinterInfo();

            this.process = new CallProcess();
            if (this.process.ExecCmd(callProcFileName, args1, 60) == -1)
            {
                this.process = null;

                return false;
            }

            // 実行結果の取得
            var data = this.process.StandardOutput.Trim();

            /* ----- 実行結果を整形 ここから ---- */
            // 最終行に「]」最初の行に「[」を追加
            //      とある環境で実行すると「[」と「]」が既に含まれていたので一旦それらを削除し、改めて追加
            data = data.TrimStart('[');
            data = data.TrimEnd(']');
            // A single printer comes back as a bare object, so the brackets are normalized the
            // same way as in the disk step.
            data = "[" + data + "]";
            /* ----- 実行結果を整形 ここまで ---- */

            // 整形した実行結果をJArrayに逆シリアライズする
            var datalist = JArray.Parse(data);

            foreach (JToken printerItem in datalist)
            {
                var printerObject = (JObject)printerItem;

                // 情報の格納
                printerInfo.Name = printerObject["Name"].ToString();
                printerInfo.DriverName = printerObject["DriverName"].ToString();
                printerInfo.PortName = printerObject["PortName"].ToString();

                // The struct is copied on Add, so reusing printerInfo for the next item leaves
                // earlier entries intact.
                this.printerInfo.Add(printerInfo);
            }

            // Reached only after every array element has been read. Parse or field errors throw
            // out of the method before this point.
            ret = true;

            return ret;
        }
    }
}
