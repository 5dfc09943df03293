/*
 * Collects PC, network adapter and security details from each remote machine in the stored admin
 * logon accounts and saves the collected set as JSON. The constructor loads the accounts, GetInfo
 * fills networkPC keyed by IP address, and Save serialises the whole object, so GetInfo must run
 * before Save for the file to hold any machines.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ICTDiagTool
{
    public class PConLan
    {
        /// <summary>
        /// Holds one machine's results; the explicit constructor gives each part a fresh instance,
        /// but only when the struct is created with new, not through default.
        /// </summary>
        public struct NetworkPC
        {
            public PCInfo PcInfo { get; set; }
            public NetworkAdapterInfo NetAdapter { get; set; }
            public NetworkArpInfo NetworkArp { get; set; }
            public SecurityInfo securityInfo { get; set; }

            public NetworkPC()
            {
                PcInfo = new PCInfo();
                NetAdapter = new NetworkAdapterInfo();
                NetworkArp = new NetworkArpInfo();
                securityInfo = new SecurityInfo();
            }
        }

        /// <summary>
        /// Target used by Save when an empty path is passed, under the user's roaming application
        /// data folder.
        /// </summary>
        public static readonly string JSON_PATH =
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ICTDiagTool\\PConLanData.json";

        /// <summary>
        /// Keyed by the account's IP address, so a second account with the same address makes Add
        /// throw, and that account counts as a failure.
        /// </summary>
        public Dictionary<string, NetworkPC> networkPC { get; set; }

        private AdminUserAccounts logonInfo;

        public PConLan()
        {
            this.networkPC = new Dictionary<string, NetworkPC>();

            this.logonInfo = new AdminUserAccounts();
            this.logonInfo.Load("");
        }

        public bool Save(string Path)
        {
            string savePath = Path;
            if (Path.Length == 0)
            {
                savePath = JSON_PATH;
            }

            try
            {
                // Creates the folder part of the path; a path without a backslash makes Substring
                // throw, which is swallowed, and the save is still attempted.
                System.IO.Directory.CreateDirectory(savePath.Substring(0, savePath.LastIndexOf("\\")));
            }
            catch (Exception) { }

            if (JsonParser.Save(this, savePath) == false)
            {
                return false;
            }

            return true;
        }

        public bool GetInfo()
        {
            bool ret = true;

            if (this.logonInfo.logonData.Count == 0)
            {
                return false;
            }

            foreach (AdminUserAccounts.LogonData userdata in this.logonInfo.logonData)
            {
                // Accounts missing an address or user name are skipped without changing the
                // result.
                if ((userdata.IPAddress.Length > 0) && (userdata.UserName.Length > 0))
                {
                    NetworkPC netpc = new NetworkPC();
                    try
                    {
                        // PCの情報取得
                        netpc.PcInfo.GetInfo(userdata.IPAddress, userdata.UserName, userdata.Password);

                        // ネットワークアダプタの情報取得
                        netpc.NetAdapter.GetInfo(userdata.IPAddress, userdata.UserName, userdata.Password);

                        // セキュリティ情報取得
                        netpc.securityInfo.GetInfo(userdata.IPAddress, userdata.UserName, userdata.Password);

                        // 情報取得したPC情報を記録
                        this.networkPC.Add(userdata.IPAddress, netpc);
                    }
                    catch (Exception)
                    {
                        // One failing machine clears the result, but the loop carries on with the
                        // rest; the failing machine is not recorded because Add is the last step.
                        ret = false;
                    }
                }
            }

            return ret;
        }
    }
}
