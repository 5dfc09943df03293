/*
 * Collects the security state of a Windows machine: installed hotfixes from WMI
 * Win32_QuickFixEngineering, antivirus products from root/SecurityCenter2, two DWORD values under
 * the SAM registry key, and, on the local machine only, password policy exported by SecEdit.exe
 * into a temporary INF file. GetInfo picks the local or remote path by whether IPAddress is empty.
 * Each helper appends to the shared lists or fields, logs and returns false on an exception, and
 * GetInfo keeps going after a failure and returns false at the end. GetMailLeakInfo separately
 * parses a '&'-separated string into DataBreachInfo entries. No list is ever cleared, so a second
 * GetInfo call appends every hotfix again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace ICTDiagTool
{
    public class SecurityInfo : ICTEnvInfo
    {
        /// <summary>
        /// One Win32_QuickFixEngineering row; installedOn holds the date after
        /// ConvertInstalledOnFormat, so a three-part slash date is reordered year first and other
        /// values are kept as read.
        /// </summary>
        public struct WUHotFix
        {
            private string HotFixID;
            private string InstalledOn;

            public string hotFixID
            {
                readonly get { return HotFixID; }
                set { HotFixID = value; }
            }

            public string installedOn
            {
                readonly get { return InstalledOn; }
                set { InstalledOn = value; }
            }
        }

        /// <summary>
        /// One AntiVirusProduct instance. Timestamp stays the raw WMI string and is parsed only to
        /// compare duplicates; ProductState is stored as read and not decoded here.
        /// </summary>
        public struct SecurityApp
        {
            private string displayName;
            private string timestamp;

            private uint productState;

            public string DisplayName
            {
                readonly get { return displayName; }
                set { displayName = value; }
            }

            public string Timestamp
            {
                readonly get { return timestamp; }
                set { timestamp = value; }
            }

            public uint ProductState
            {
                readonly get { return productState; }
                set { productState = value; }
            }
        }

        /// <summary>
        /// Remote collection cannot run SecEdit, so it puts UInt32.MaxValue in six of these fields
        /// and 0 in maximumPasswordAge. That field is the only signed one and is parsed with
        /// Convert.ToInt32, so a negative value in the INF is accepted.
        /// </summary>
        public struct PasswordPolicy
        {
            private uint MinimumPasswordLengthAudit;
            private uint RelaxMinimumPasswordLengthLimits;
            private uint MinimumPasswordLength;
            private uint MinimumPasswordAge;
            private int MaximumPasswordAge;
            private uint PasswordHistorySize;
            private uint ClearTextPassword;
            private uint PasswordComplexity;

            public uint minimumPasswordLengthAudit
            {
                readonly get { return MinimumPasswordLengthAudit; }
                set { MinimumPasswordLengthAudit = value; }
            }

            public uint relaxMinimumPasswordLengthLimits
            {
                readonly get { return RelaxMinimumPasswordLengthLimits; }
                set { RelaxMinimumPasswordLengthLimits = value; }
            }

            public uint minimumPasswordLength
            {
                readonly get { return MinimumPasswordLength; }
                set { MinimumPasswordLength = value; }
            }

            public uint minimumPasswordAge
            {
                readonly get { return MinimumPasswordAge; }
                set { MinimumPasswordAge = value; }
            }

            public int maximumPasswordAge
            {
                readonly get { return MaximumPasswordAge; }
                set { MaximumPasswordAge = value; }
            }

            public uint passwordHistorySize
            {
                readonly get { return PasswordHistorySize; }
                set { PasswordHistorySize = value; }
            }

            public uint clearTextPassword
            {
                readonly get { return ClearTextPassword; }
                set { ClearTextPassword = value; }
            }

            public uint passwordComplexity
            {
                readonly get { return PasswordComplexity; }
                set { PasswordComplexity = value; }
            }
        }

        /// <summary>
        /// Filled by GetMailLeakInfo from six comma-separated fields, and by ServerCoopInfo when it
        /// deserializes JSON through the public properties; LeakDate is stored already reformatted.
        /// </summary>
        public struct DataBreachInfo
        {
            private string serviceName;
            private string leakDate;
            private uint email;
            private uint password;
            private uint passwordHints;
            private uint username;

            public string ServiceName
            {
                readonly get { return serviceName; }
                set { serviceName = value; }
            }

            public string LeakDate
            {
                readonly get { return leakDate; }
                set { leakDate = value; }
            }

            public uint Email
            {
                readonly get { return email; }
                set { email = value; }
            }

            public uint Password
            {
                readonly get { return password; }
                set { password = value; }
            }

            public uint PasswordHints
            {
                readonly get { return passwordHints; }
                set { passwordHints = value; }
            }

            public uint Username
            {
                readonly get { return username; }
                set { username = value; }
            }
        }

        private List<WUHotFix> HotFixs;
        private List<SecurityApp> SecurityApps;
        private PasswordPolicy PassPolicy;

        /// <summary>
        /// Only the constructor and the hibpErrorFlg property touch this value; nothing in this
        /// class reads it.
        /// </summary>
        private string HibpErrorFlag { get; set; }
        private List<DataBreachInfo> mailLeak;

        public List<WUHotFix> hotFixs
        {
            get { return HotFixs; }
            set { HotFixs = value; }
        }

        public List<SecurityApp> securityApps
        {
            get { return SecurityApps; }
            set { SecurityApps = value; }
        }

        public PasswordPolicy passPolicy
        {
            get { return PassPolicy; }
            set { PassPolicy = value; }
        }

        public string hibpErrorFlg
        {
            get { return HibpErrorFlag; }
            set { HibpErrorFlag = value; }
        }

        public List<DataBreachInfo> MailLeak
        {
            get { return mailLeak; }
            set { mailLeak = value; }
        }

        public SecurityInfo()
        {
            // Every list starts empty and non-null, so the helpers and GetMailLeakInfo can call
            // Add without checks.
            HotFixs = new List<WUHotFix>();
            SecurityApps = new List<SecurityApp>();
            PassPolicy = new PasswordPolicy();
            HibpErrorFlag = "";
            mailLeak = new List<DataBreachInfo>();
        }

        /// <summary>
        /// Username and Password are used only when IPAddress is non-empty. A failed step sets the
        /// result to false but does not stop the later steps, so true means every step succeeded.
        /// </summary>
        public override bool GetInfo(string IPAddress, string Username, string Password)
        {
            bool bRet = true;
            uint uiTemp = 0;

            // strQuery and strScope are paired by index: entry 0 is the hotfix query, entry 1 the
            // antivirus query.
            string[] strQuery = new string[] { "SELECT * FROM Win32_QuickFixEngineering", "SELECT * FROM AntiVirusProduct" };
            string[] strScope = new string[] { @"root/CIMV2", @"root/SecurityCenter2" };
            string[] strRegValue = new string[] { "MinimumPasswordLengthAudit", "RelaxMinimumPasswordLengthLimits" };

            string strSectionName = "System Access";
            string strFileName = "temp_sec.inf";

            ManagementObjectSearcher mgmtObjSearcher;

            // Any IPAddress other than the empty string takes the remote branch.
            if (IPAddress != "")
            {
                ObjectQuery query = new ObjectQuery(strQuery[0]);
                ConnectionOptions connOptions = new ConnectionOptions();
                connOptions.Username = Username;
                connOptions.Password = Password;
                // Only the server is set, so strScope[0] is never applied here and the first query
                // runs in the scope's default namespace.
                ManagementScope scope = new ManagementScope();
                scope.Path.Server = IPAddress;
                scope.Options = connOptions;

                mgmtObjSearcher = new ManagementObjectSearcher(scope, query);

                if (!GetWUHotFixInfo(mgmtObjSearcher))
                {
                    bRet = false;
                }

                query = new ObjectQuery(strQuery[1]);
                // The same scope and credentials are reused; only the namespace changes for the
                // antivirus query.
                scope.Path.NamespacePath = strScope[1];
                mgmtObjSearcher = new ManagementObjectSearcher(scope, query);

                // A non-empty IPAddress makes GetSecurityAppInfo skip its executable-exists
                // filter.
                if (!GetSecurityAppInfo(mgmtObjSearcher, IPAddress))
                {
                    bRet = false;
                }

                // Get minimum password length policy
                if (!GetRemoteLMRegistryValueUInt32(strRegValue[0], IPAddress, Username, Password, ref uiTemp))
                {
                    bRet = false;
                }
                else
                {
                    // Written only on success. On failure the field keeps its earlier value, 0
                    // after construction, even though uiTemp was set to UInt32.MaxValue.
                    PassPolicy.minimumPasswordLengthAudit = uiTemp;
                }

                // Get relax minimum password length limits policy
                if (!GetRemoteLMRegistryValueUInt32(strRegValue[1], IPAddress, Username, Password, ref uiTemp))
                {
                    bRet = false;
                }
                else
                {
                    PassPolicy.relaxMinimumPasswordLengthLimits = uiTemp;
                }

                // These six fields come only from the local SecEdit export, so the remote path
                // stores fixed values instead.
                PassPolicy.minimumPasswordLength = UInt32.MaxValue;
                PassPolicy.minimumPasswordAge = UInt32.MaxValue;
                PassPolicy.maximumPasswordAge = 0;
                PassPolicy.passwordHistorySize = UInt32.MaxValue;
                PassPolicy.clearTextPassword = UInt32.MaxValue;
                PassPolicy.passwordComplexity = UInt32.MaxValue;
            }
            else
            {
                // Get Windows Update history
                mgmtObjSearcher = new ManagementObjectSearcher(strScope[0], strQuery[0]);

                // Here the searcher is built from the namespace string, so it uses the current
                // user's local connection.
                if (!GetWUHotFixInfo(mgmtObjSearcher))
                {
                    bRet = false;
                }

                // Get current security software
                mgmtObjSearcher = new ManagementObjectSearcher(strScope[1], strQuery[1]);

                if (!GetSecurityAppInfo(mgmtObjSearcher, IPAddress))
                {
                    bRet = false;
                }

                // Get minimum password length policy
                if (!GetLMRegistryValueUInt32(strRegValue[0], ref uiTemp))
                {
                    bRet = false;
                }
                else
                {
                    // If the SAM key cannot be opened, GetLMRegistryValueUInt32 returns true
                    // without touching uiTemp, so this stores whatever uiTemp held before.
                    PassPolicy.minimumPasswordLengthAudit = uiTemp;
                }

                // Get relax minimum password length limits policy
                if (!GetLMRegistryValueUInt32(strRegValue[1], ref uiTemp))
                {
                    bRet = false;
                }
                else
                {
                    PassPolicy.relaxMinimumPasswordLengthLimits = uiTemp;
                }

                // Get password policy
                string strTempPath = System.IO.Path.GetTempPath() + strFileName;
                CallProcess proc = new CallProcess();

                // Exports only the security policy area to the temp INF, with 60 passed as the
                // timeout. A result of -1 marks failure, but parsing is still attempted on
                // whatever file is there.
                if (proc.ExecCmd("SecEdit.exe", "/export /areas SECURITYPOLICY /cfg \"" + strTempPath + "\"", 60) == -1)
                {
                    bRet = false;
                }

                try
                {
                    // Each key is read from the [System Access] section. A missing key or file
                    // gives an empty string, and Convert.ToUInt32("") throws FormatException. The
                    // catch then logs the error, and the fields after the failing one keep their
                    // earlier values. For example, if MinimumPasswordAge is missing, only
                    // MinimumPasswordLength is updated.
                    PassPolicy.minimumPasswordLength = Convert.ToUInt32(GetInfValue(strTempPath, strSectionName, "MinimumPasswordLength"));
                    PassPolicy.minimumPasswordAge = Convert.ToUInt32(GetInfValue(strTempPath, strSectionName, "MinimumPasswordAge"));
                    PassPolicy.maximumPasswordAge = Convert.ToInt32(GetInfValue(strTempPath, strSectionName, "MaximumPasswordAge"));
                    PassPolicy.passwordHistorySize = Convert.ToUInt32(GetInfValue(strTempPath, strSectionName, "PasswordHistorySize"));
                    PassPolicy.clearTextPassword = Convert.ToUInt32(GetInfValue(strTempPath, strSectionName, "ClearTextPassword"));
                    PassPolicy.passwordComplexity = Convert.ToUInt32(GetInfValue(strTempPath, strSectionName, "PasswordComplexity"));
                }
                catch (System.Exception e)
                {
                    Logger log = new Logger();
                    log.WriteLog(e.ToString(), Logger.LogLevel.Error);
                    bRet = false;
                }

                // Runs after the try/catch, so the export is removed even when parsing failed;
                // File.Delete does not throw when the file is absent.
                System.IO.File.Delete(strTempPath);
            }

            return bRet;
        }

        /// <summary>
        /// Appends one WUHotFix per WMI row. The struct is reused, but List.Add stores a copy of
        /// it. An exception partway through keeps the rows already added and returns false.
        /// </summary>
        private bool GetWUHotFixInfo(ManagementObjectSearcher mgmtObjSearcher)
        {
            // Show all hotfix software available
            WUHotFix hotFix;
            hotFix = new WUHotFix();

            string strInstalledOn = "";

            try
            {
                foreach (ManagementObject wmi in mgmtObjSearcher.Get())
                {
                    hotFix.hotFixID = (string)wmi["HotFixID"];
                    // An update without an install date gives an empty date.
                    strInstalledOn = (string)wmi["InstalledOn"] ?? "";
                    // A date with unpadded parts in the form m/d/yyyy becomes yyyy/mm/dd with a
                    // two-digit month and day.
                    hotFix.installedOn = ConvertInstalledOnFormat(strInstalledOn);
                    HotFixs.Add(hotFix);
                }
            }
            catch (System.Exception e)
            {
                Logger log = new Logger();
                log.WriteLog(e.ToString(), Logger.LogLevel.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds antivirus products to SecurityApps. On this PC, names other than "Windows Defender"
        /// are kept only if one of their reported executables exists; a remote PC's files are not
        /// on this disk, so its products are all kept.
        /// </summary>
        private bool GetSecurityAppInfo(ManagementObjectSearcher mgmtObjSearcher, string IPAddress)
        {
            SecurityApp sApp;
            sApp = new SecurityApp();
            // Holds indexes into SecurityApps to remove once all rows are read. Removal is
            // deferred so the indexes stay valid while comparing.
            List<int> dupIndexList = new List<int>();

            try
            {
                foreach (ManagementObject wmi in mgmtObjSearcher.Get())
                {
                    // Both are reset for each WMI row. bWDFound becomes true as soon as any
                    // reported executable exists on disk.
                    int nCount = 0;
                    bool bWDFound = false;

                    sApp.DisplayName = (string)wmi["displayName"];
                    sApp.Timestamp = (string)wmi["timestamp"];
                    // The unboxing cast throws if productState is missing. The catch then returns
                    // false, the products already added stay, and no duplicate is removed.
                    sApp.ProductState = (uint)wmi["productState"];

                    // The comparison ignores case, so any casing of "Windows Defender" skips the
                    // file check.
                    if (IPAddress == "" && String.Compare(sApp.DisplayName, "Windows Defender", true) != 0)
                    {
                        List<string> sPaths = new List<string>();
                        string strPath = "";

                        if (wmi["pathToSignedProductExe"] != null)
                        {
                            strPath = Environment.ExpandEnvironmentVariables((string)wmi["pathToSignedProductExe"]);
                            // Environment variables are expanded and every \\?\ long-path prefix
                            // is stripped before File.Exists tests the path.
                            strPath = strPath.Replace(@"\\?\", "");

                            if (strPath.Length > 0)
                            {
                                sPaths.Add(strPath);
                            }
                        }

                        if (wmi["pathToSignedReportingExe"] != null)
                        {
                            strPath = Environment.ExpandEnvironmentVariables((string)wmi["pathToSignedReportingExe"]);
                            strPath = strPath.Replace(@"\\?\", "");

                            if (strPath.Length > 0)
                            {
                                sPaths.Add(strPath);
                            }
                        }

                        foreach (string path in sPaths)
                        {
                            if (System.IO.File.Exists(path))
                            {
                                bWDFound = true;
                                break;
                            }
                        }

                        // A product with no existing executable is dropped entirely: it is not
                        // added and not compared.
                        if (!bWDFound)
                        {
                            continue;
                        }
                    }

                    // nCount is the index into SecurityApps. Of two entries with the same name
                    // (trailing spaces ignored), the older one is marked for removal (the earlier
                    // one when the timestamps are equal), so the newest entry wins.
                    foreach (SecurityApp existedApp in SecurityApps)
                    {
                        if (sApp.DisplayName.TrimEnd(' ') == existedApp.DisplayName.TrimEnd(' '))
                        {
                            // A timestamp in an unexpected shape throws inside
                            // ConvertTimestampFormat and ends the whole method through the catch.
                            long loopTimestamp = ConvertTimestampFormat(existedApp.Timestamp);
                            long newTimestamp = ConvertTimestampFormat(sApp.Timestamp);

                            // Example: SecurityApps is [A(newer)] and a new A(older) arrives. This
                            // test fails, so index 1 (the current Count) is marked, A is added
                            // there and later removed. If A(newest) then arrives, both earlier
                            // indexes are marked, leaving only the newest.
                            if (loopTimestamp <= newTimestamp)
                            {
                                if (!dupIndexList.Contains(nCount))
                                {
                                    dupIndexList.Add(nCount);
                                }
                            }
                            else if (!dupIndexList.Contains(SecurityApps.Count))
                            {
                                // The new entry is older; it is added below at this index.
                                dupIndexList.Add(SecurityApps.Count);
                            }
                        }

                        nCount++;
                    }

                    SecurityApps.Add(sApp);
                }

                // Removing from the highest index down keeps the lower indexes that are still
                // pending pointing at the right entries.
                dupIndexList.Sort();
                dupIndexList.Reverse();

                foreach (int remIndex in dupIndexList)
                {
                    SecurityApps.RemoveAt(remIndex);
                }
            }
            catch (System.Exception e)
            {
                Logger log = new Logger();
                log.WriteLog(e.ToString(), Logger.LogLevel.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Expects key=value pairs joined by '&amp;'. Only keys of exactly two characters starting
        /// with h or H are parsed, and their value must be six comma fields: name, date in
        /// yyyy-MM-dd, then four unsigned numbers. A malformed entry makes the result false but the
        /// rest are still processed. An empty string splits into one empty entry, which fails the
        /// two-part check, so it returns false.
        /// </summary>
        public bool GetMailLeakInfo(string MailLeakData)
        {
            bool bRet = true;
            string[] leakArray = MailLeakData.Split('&');

            if (leakArray.Length == 0)
            {
                return false;
            }

            foreach (string leak in leakArray)
            {
                // A value that itself contains '=' splits into more than two parts and is
                // rejected.
                string[] leakItem = leak.Split('=');

                if (leakItem.Length != 2)
                {
                    bRet = false;
                    continue;
                }

                try
                {
                    // Keys of another length or first letter are skipped without affecting the
                    // result.
                    if (leakItem[0].Length == 2)
                    {
                        if (leakItem[0].StartsWith('h') || leakItem[0].StartsWith('H'))
                        {
                            string[] temp = leakItem[1].Split(',');

                            if (temp.Length != 6)
                            {
                                bRet = false;
                                continue;
                            }

                            DataBreachInfo dbInfo;
                            dbInfo = new DataBreachInfo();
                            dbInfo.ServiceName = temp[0];
                            // ParseExact with a null provider uses the current culture. In the
                            // output format, '/' is replaced by the culture's date separator.
                            dbInfo.LeakDate = DateTime.ParseExact(temp[1], "yyyy-MM-dd", null).ToString("yyyy/MM/dd");
                            // Negative or non-numeric counts throw, for example "-1" gives
                            // OverflowException. The catch drops that entry and sets the result to
                            // false.
                            dbInfo.Email = Convert.ToUInt32(temp[2]);
                            dbInfo.Password = Convert.ToUInt32(temp[3]);
                            dbInfo.PasswordHints = Convert.ToUInt32(temp[4]);
                            dbInfo.Username = Convert.ToUInt32(temp[5]);

                            MailLeak.Add(dbInfo);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Logger log = new Logger();
                    log.WriteLog(e.ToString(), Logger.LogLevel.Error);
                    bRet = false;
                    continue;
                }
            }

            return bRet;
        }

        /// <summary>
        /// Opens the SAM key under HKLM read-only. A missing value gives the default
        /// UInt32.MaxValue. A missing key returns true and leaves uiRet as passed in. A DWORD comes
        /// back as Int32, so a value with the high bit set converts to a negative number and
        /// throws, which ends in UInt32.MaxValue and false.
        /// </summary>
        private bool GetLMRegistryValueUInt32(string rGetValueName, ref uint uiRet)
        {
            bool bRet = true;
            string SamKeyPath = @"SYSTEM\CurrentControlSet\Control\SAM";

            try
            {
                RegistryKey RegKey = Registry.LocalMachine.OpenSubKey(SamKeyPath);
                if (RegKey != null)
                {
                    uiRet = Convert.ToUInt32(RegKey.GetValue(rGetValueName, UInt32.MaxValue));
                    RegKey.Close();
                }
            }
            catch (System.Exception e)
            {
                Logger log = new Logger();
                log.WriteLog(e.ToString(), Logger.LogLevel.Error);
                uiRet = UInt32.MaxValue;
                return false;
            }

            return bRet;
        }

        /// <summary>
        /// Reads the same SAM DWORD on a remote machine through StdRegProv.GetDWORDValue in
        /// root\default. No hDefKey is set, so the provider's HKEY_LOCAL_MACHINE default applies.
        /// uiRet starts at UInt32.MaxValue, so an absent value returns true with that number.
        /// </summary>
        private bool GetRemoteLMRegistryValueUInt32(string rGetValueName, string IPAddress, string Username, string Password, ref uint uiRet)
        {
            bool bRet = true;
            string SamKeyPath = @"SYSTEM\CurrentControlSet\Control\SAM";
            uiRet = UInt32.MaxValue;

            ConnectionOptions connOptions = new ConnectionOptions();
            connOptions.Username = Username;
            connOptions.Password = Password;

            ManagementScope scope = new ManagementScope(@"\\" + IPAddress + @"\root\default", connOptions);
            scope.Options.EnablePrivileges = true;

            try
            {
                // An unreachable host or rejected credentials fail here.
                scope.Connect();

                // The class is named here and then bound to the connected remote scope before its
                // method parameters are requested.
                ManagementClass registry = new ManagementClass("stdRegProv");
                registry.Scope = scope;
                ManagementBaseObject inParams = registry.GetMethodParameters("GetDWORDValue");
                inParams.SetPropertyValue("sSubkeyName", SamKeyPath);
                inParams.SetPropertyValue("sValueName", rGetValueName);

                // GetDWORDValue is invoked twice: once to test uValue for null, and again to read
                // it.
                if (registry.InvokeMethod("GetDWORDValue", inParams, null).Properties["uValue"].Value != null)
                {
                    uiRet = Convert.ToUInt32(registry.InvokeMethod("GetDWORDValue", inParams, null).Properties["uValue"].Value);
                }
            }
            catch (System.Exception e)
            {
                Logger log = new Logger();
                log.WriteLog(e.ToString(), Logger.LogLevel.Error);
                uiRet = UInt32.MaxValue;
                return false;
            }

            return bRet;
        }

        /// <summary>
        /// Binds the wide-character entry point with Unicode marshaling, so INF paths and values
        /// are passed as UTF-16.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

        /// <summary>
        /// Reads one key into a 256-character buffer, returning the empty default when the key or
        /// file is absent. The API truncates longer values to fit, and its return count is ignored.
        /// </summary>
        private string GetInfValue(string path, string section, string key)
        {
            StringBuilder buf = new StringBuilder(256);
            uint ret = GetPrivateProfileString(section, key, string.Empty, buf, Convert.ToUInt32(buf.Capacity), path);
            return buf.ToString();
        }

        /// <summary>
        /// Splits on spaces and expects word 1 to be the day, word 2 a three-letter English month
        /// (case-sensitive), word 3 the year and word 4 hh:mm:ss. It concatenates year, month
        /// number, day and time digits into one long so values compare in time order. An unknown
        /// month or fewer than five words throws.
        /// </summary>
        private long ConvertTimestampFormat(string strTimestamp)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("Jan", "01");
            dic.Add("Feb", "02");
            dic.Add("Mar", "03");
            dic.Add("Apr", "04");
            dic.Add("May", "05");
            dic.Add("Jun", "06");
            dic.Add("Jul", "07");
            dic.Add("Aug", "08");
            dic.Add("Sep", "09");
            dic.Add("Oct", "10");
            dic.Add("Nov", "11");
            dic.Add("Dec", "12");

            string[] words = strTimestamp.Split(' ');
            string month = dic[words[2]];

            return long.Parse(words[3] + month + words[1] + words[4].Replace(":", ""));
        }

        private string ConvertInstalledOnFormat(string strInstalledOn)
        {
            // The string overload of Split is used; an empty or slash-free input gives fewer than
            // three parts and is returned unchanged.
            string[] words = strInstalledOn.Split("/");

            if (words.Length == 3)
            {
                words[0] = words[0].PadLeft(2, '0');
                words[1] = words[1].PadLeft(2, '0');
                strInstalledOn = words[2] + "/" + words[0] + "/" + words[1];
            }

            return strInstalledOn;
        }
    }
}
