/*
 * Static checks of the operating system state: location consent in the registry, Windows version
 * by build number, and whether a Wi-Fi interface is up with IPv4. A final helper opens the
 * location privacy settings page. Each method reads the current state on every call and shares no
 * fields with the others.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ICTDiagTool;

public class OSSettings
{
    // -------------------------------------------
    // 位置情報サービスの確認
    // -------------------------------------------
    public static bool CheckGeolocationService()
    {
        string strSubKey = "";
        Microsoft.Win32.RegistryKey regkey;
        Logger logger = new Logger();
    
        try
        {
            // Three keys are checked in order: machine, current user, then the user's NonPackaged
            // key. The first key that exists with a Value other than "Allow" returns false, and a
            // missing Value reads as "" and so also returns false. A missing key is skipped.
            strSubKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\CapabilityAccessManager\\ConsentStore\\location";
            regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strSubKey);
            if (regkey != null)
            {
                string strValue = (string)regkey.GetValue("Value", "");

                regkey.Close();
                if (strValue.CompareTo("Allow") != 0)
                {
                    return false;
                }
            }

            strSubKey = "Software\\Microsoft\\Windows\\CurrentVersion\\CapabilityAccessManager\\ConsentStore\\location";
            regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(strSubKey);
            if (regkey != null)
            {
                string strValue = (string)regkey.GetValue("Value", "");

                regkey.Close();
                if (strValue.CompareTo("Allow") != 0)
                {
                    return false;
                }
            }

            strSubKey = "Software\\Microsoft\\Windows\\CurrentVersion\\CapabilityAccessManager\\ConsentStore\\location\\NonPackaged";
            regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(strSubKey);
            if (regkey != null)
            {
                string strValue = (string)regkey.GetValue("Value", "");

                regkey.Close();
                if (strValue.CompareTo("Allow") != 0)
                {
                    return false;
                }
            }

        }
        catch (Exception e) 
        {
            // Any exception, including a Value that is not a string, is logged and treated as
            // allowed.
            logger.WriteLog(e.ToString(), Logger.LogLevel.Warn);
            return true;
        }
            
        // 存在してなくても何もせず終了
        return true;
    }

    // -------------------------------------------
    // Windows 11 環境か判定する
    // -------------------------------------------
    public static bool IsWindows11() {

        // Build 22000 and above counts as Windows 11.
        if(Environment.OSVersion.Version.Build >= 22000) {
            return true;
        } else {
            return false;
        }
    }

    // -------------------------------------------
    // Windows 10 環境か判定する
    // -------------------------------------------
    public static bool IsWindows10() {
        // Only builds 10240 to 19045 inclusive count as Windows 10, so a build between 19046 and
        // 21999 is neither 10 nor 11.
        if(Environment.OSVersion.Version.Build >= 10240 && Environment.OSVersion.Version.Build <= 19045) {
            return true;
        } else {
            return false;
        }
    }

    // -------------------------------------------
    // 無線LANが接続されているかどうかを判定する
    // -------------------------------------------
    public static bool IsWifiConnected() {
        bool bResult = false;
        Logger logger = new Logger();
        logger.WriteLog("無線LAN接続チェック", Logger.LogLevel.Info);

        try
        {
            // The loop continues after a match so every qualifying interface is logged. The result
            // is true if at least one wireless interface is up and has an IPv4 unicast address.
            foreach (var ni in NetworkInterface.GetAllNetworkInterfaces()) {
                // ワイヤレスLANインターフェースかどうか
                if (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) {
                    // 有効になっているかどうか
                    if (ni.OperationalStatus == OperationalStatus.Up) {
                        // 複数検出される可能性があるのでインターフェース情報も表示
                        if (ni.GetIPProperties().UnicastAddresses.Any(ip => ip.Address.AddressFamily == AddressFamily.InterNetwork)) {
                            logger.WriteLog("Name = " + ni.Name, Logger.LogLevel.Info);
                            logger.WriteLog("NetworkInterfaceType = " + ni.NetworkInterfaceType.ToString(), Logger.LogLevel.Info);
                            logger.WriteLog("OperationalStatus = " + ni.OperationalStatus.ToString(), Logger.LogLevel.Info);
                            bResult = true;
                        }
                    }
                }
            }
        }
        catch (Exception e)
        {
            logger.WriteLog(e.ToString(), Logger.LogLevel.Warn);
            // Any exception while enumerating interfaces reports no Wi-Fi connection.
            bResult = false;
        }

        logger.WriteLog("==> " + bResult.ToString(), Logger.LogLevel.Info);
        return bResult;
    }

    public static void DisplayGeolocation()
    {
        CallProcess process = new CallProcess();
        // The settings page is opened by passing its ms-settings URI to explorer.exe.
        process.ExecCmd("explorer.exe", "ms-settings:privacy-location", -1);
    }


}
