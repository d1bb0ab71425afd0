/*
 * Runs repair and removal of two Windows Installer products, the agent and the one the code calls
 * DS, by calling msiexec with fixed product codes, and reports to the server through the bundled
 * dcstatusutil.exe. After an uninstall, any msiexec result other than success or 1618 runs a
 * native cleanup library as a fallback. Every result except 1618 sets the shared
 * isFileMarkedForDeletion flag. The remaining checks read the registry and the secure store to
 * decide whether protected uninstall is on, whether the local clock runs behind the last recorded
 * sync, and whether repair is allowed.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Uninstaller.AgentUtil;
using static Uninstaller.GlobalVariables;

namespace Uninstaller.models
{
    public class UEMSUninstallWrapper
    {
        private bool _isRecoveryUninstall = false;
        /// <summary>
        /// The native cleanup entry point is Cdecl and takes a pointer to an ANSI log folder path;
        /// the agent export and the DS export share this signature.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate UInt32 DLLTrustedCleanupDelegate(IntPtr logPath);

        public UEMSUninstallWrapper(bool isRecoveryUninstall = false)
        {
            _isRecoveryUninstall = isRecoveryUninstall;
        }

        /// <summary>
        /// Runs bin\dcstatusutil.exe under the app directory with the given arguments and a limit
        /// of 120000. Its exit code and any exception are not passed to the caller, so reporting to
        /// the server never affects the outcome of the operation.
        /// </summary>
        public void InvokeStatusUtils(string commandLine)
        {
            try
            {
                ProcessUtil.ExecuteCommand("\"" + System.IO.Path.Combine(GlobalVariables.gv_app_dir, "bin\\dcstatusutil.exe") + "\"", commandLine, 120000, false);
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("InvokeStatusUtils : Exception caught : {0}", ex.Message);
            }
        }

        public void SyncAgentSecuritySettings()
        {
            InvokeStatusUtils(" SyncSecuritySettings");
        }

        public void PostUninstallStatusToServer()
        {
            InvokeStatusUtils(" -uninstall 23");
        }

        public void PostUninstallAttemptToServer(int attemptCount)
        {
            InvokeStatusUtils(" SyncUnInstallAttempt " + attemptCount);
        }


        public int RepairAgent()
        {
            var repairStatus = 1;
            try
            {
                var systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                // /fva forces every file to be reinstalled and recaches the package, /qn hides all
                // UI, REBOOT=ReallySuppress stops msiexec from restarting the machine, and /lv
                // writes a verbose log. The log path is joined by plain concatenation, so
                // gv_app_dir must end in a backslash.
                string repairCmd = "/fva {6AD2231F-FF48-4D59-AC26-405AFAE23DB7} /qn REBOOT=ReallySuppress /lv " + "\"" + GlobalVariables.gv_app_dir + "logs\\UEMSAgentUninstallerMsiRepair.log\"";
                // The isRepairAgent flag is set to "1" before msiexec starts and is reset to "0"
                // only when an exception is caught. After a normal run, whatever its exit code,
                // the flag stays "1".
                RegistryUtil.WriteRegistryValue(RegistryHive.LocalMachine, GlobalVariables.GetAppRegPath(), "isRepairAgent", "1", RegistryValueKind.String);
                // 20 * 60 * 1000 is 1,200,000, which is twenty minutes in milliseconds. The
                // msiexec exit code becomes the result; the starting value of 1 is kept only if an
                // exception comes first.
                repairStatus = ProcessUtil.ExecuteCommand("\"" + System.IO.Path.Combine(systemPath, "msiexec.exe") + "\"", repairCmd, 20 * 60 * 1000, false);
            }
            catch (Exception ex)
            {
                RegistryUtil.WriteRegistryValue(RegistryHive.LocalMachine, GlobalVariables.GetAppRegPath(), "isRepairAgent", "0", RegistryValueKind.String);
                ECLogger.ErrorLog("RepairAgent : Exception caught : {0}", ex.Message);
            }
            return repairStatus;
        }
        public int RepairDS()
        {
            var repairStatus = 1;
            try
            {
                var systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                string repairCmd = "/fva {73B7EFC3-3859-43B1-973D-FF4A0C1D0610} /qn REBOOT=ReallySuppress /lv " + "\"" + GlobalVariables.gv_app_dir + "logs\\UEMSAgentUninstallerMsiRepair.log\"";
                repairStatus = ProcessUtil.ExecuteCommand("\"" + System.IO.Path.Combine(systemPath, "msiexec.exe") + "\"", repairCmd, 20 * 60 * 1000, false);
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("RepairDS : Exception caught : {0}", ex.Message);
            }
            return repairStatus;
        }

        /// <summary>
        /// Returns 0 for a forced uninstall, which never runs msiexec and instead cleans up
        /// directly through the native cleanup library, and 1 when an exception came before any status.
        /// </summary>
        public int UninstallDS()
        {
            var uninstallStatus = 1;
            try
            {
                var systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                string uninstallCmd = "/x {73B7EFC3-3859-43B1-973D-FF4A0C1D0610} /qn REBOOT=ReallySuppress /lv " + "\"" + GlobalVariables.gv_app_dir + "logs\\UEMSDSUninstallerMsi.log\"";

                if (UninstallerProp.isForceUninstall)
                {
                    CleanupComponent();
                    isFileMarkedForDeletion = true;
                    uninstallStatus = 0;
                }
                else
                {
                    uninstallStatus = ProcessUtil.ExecuteCommand("\"" + System.IO.Path.Combine(systemPath, "msiexec.exe") + "\"", uninstallCmd, 20 * 60 * 1000, false);

                    // 1618 is the Windows Installer code for another installation already in
                    // progress; with it, nothing is cleaned or marked and the code is returned as
                    // it is. 0, 3010 and 3011 count as success. Any other code, for example 1603,
                    // runs the native cleanup before the files are marked for deletion.
                    if (uninstallStatus != 1618)
                    {
                        switch (uninstallStatus)
                        {
                            case 0:
                            case 3010:  // ERROR_SUCCESS_REBOOT_REQUIRED
                            case 3011:
                                break;
                            default:
                                CleanupComponent();
                                break;
                        }
                        isFileMarkedForDeletion = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("UninstallDS : Exception caught : {0}", ex.Message);
            }
            return uninstallStatus;
        }

        public int UninstallAgent(string actualPassword)
        {
            var uninstallStatus = 1;
            try
            {
                PreUninstallationProcessing();

                if (!string.IsNullOrEmpty(actualPassword))
                {
                    // Masks the first and last characters before the value is written to the
                    // registry, so "123456" becomes "X2345X". A one-character password makes
                    // Substring receive a length of -1 and throw; the catch then returns 1 without
                    // running msiexec.
                    actualPassword = "X" + actualPassword.Substring(1, actualPassword.Length - 2) + "X";
                    RegistryUtil.WriteRegistryValue(RegistryHive.LocalMachine, GlobalVariables.GetAppRegPath(), "UninstallOtp", actualPassword, RegistryValueKind.String);
                }

                DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                Int64 unixTimeStamp = (Int64)(DateTime.UtcNow - unixStart).TotalSeconds;
                // The current Unix time in seconds is stored under the id UEMSUninstaller. It is
                // cleared, together with the UninstallOtp registry value, right after msiexec
                // returns, whatever the exit code.
                UEMSAgentCryptoUtilAccessor.StoreSecureData("UEMSUninstaller", unixTimeStamp.ToString());

                var systemPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                string uninstallCmd = "/x {6AD2231F-FF48-4D59-AC26-405AFAE23DB7} /qn REBOOT=ReallySuppress /lv " + "\"" + GlobalVariables.gv_app_dir + "logs\\UEMSAgentUninstallerMsi.log\"";
                uninstallStatus = ProcessUtil.ExecuteCommand("\"" + System.IO.Path.Combine(systemPath, "msiexec.exe") + "\"", uninstallCmd, 15 * 60 * 1000, false);

                RegistryUtil.DeleteRegistryValue(RegistryHive.LocalMachine, GlobalVariables.GetAppRegPath(), "UninstallOtp");
                UEMSAgentCryptoUtilAccessor.ClearStoredData("UEMSUninstaller");

                // Result handling matches UninstallDS: 1618 leaves everything untouched, success
                // codes skip cleanup, any other code runs it, and every code except 1618 sets the
                // shared deletion flag.
                if (uninstallStatus != 1618)
                {
                    switch (uninstallStatus)
                    {
                        case 0:
                        case 3010:  // ERROR_SUCCESS_REBOOT_REQUIRED
                        case 3011:
                            break;
                        default:
                            CleanupComponent();
                            break;
                    }
                    isFileMarkedForDeletion = true;
                }


            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("UninstallAgent : Exception caught : {0}", ex.Message);
            }
            return uninstallStatus;
        }

        /// <summary>
        /// Protected uninstall counts as on unless the secure store holds exactly "disabled" under
        /// PPUEnabled. The comparison is ordinal and case-sensitive, and an empty or unreadable
        /// value leaves it on.
        /// </summary>
        public bool isProtectedUninstallEnabled()
        {
            bool isEnabled = true;

            try
            {
                var ppuEnabled = UEMSAgentCryptoUtilAccessor.RetrieveSecureData("PPUEnabled");

                if (!string.IsNullOrEmpty(ppuEnabled))
                {
                    if (ppuEnabled.Equals("disabled"))
                    {
                        isEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("isProtectedUninstallEnabled : Exception caught : {0}", ex.Message);
            }

            return isEnabled;
        }

        private string LoadFile(string filePath)
        {
            string data = string.Empty;
            try
            {
                if (System.IO.File.Exists(filePath)) data = System.IO.File.ReadAllText(filePath);
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("LoadFile : Exception caught : {0}", ex.Message);
            }
            return data;
        }

        /// <summary>
        /// Returns true when the local clock, in Unix seconds, is earlier than either recorded sync
        /// time. For example, stored times of 5000 and 4000 with a clock reading of 4500 give true,
        /// because 4500 &lt; 5000. The stored values must be Unix seconds for the comparison to
        /// hold.
        /// </summary>
        public bool isSuspiciousAttempt()
        {
            try
            {
                var lastSoMSyncTime = RegistryUtil.ReadRegistryValue(RegistryHive.LocalMachine, GlobalVariables.GetAppRegPath() + @"MetadataVersions", "SoMLastSynchTime", string.Empty).ToString();
                if (string.IsNullOrEmpty(lastSoMSyncTime))
                {
                    lastSoMSyncTime = RegistryUtil.ReadRegistryValue(RegistryHive.LocalMachine, GlobalVariables.GetAppRegPath() + @"MetadataVersions", "SoMComputerDeleted", string.Empty).ToString();
                }

                var machineSOMSynchTime = RegistryUtil.ReadRegistryValue(RegistryHive.LocalMachine, GlobalVariables.GetAppRegPath() + @"MetadataVersions", "MachineRefreshSyncTime", string.Empty).ToString();

                // A missing value becomes 0, which no current time is below, so only values that
                // are present can flag an attempt. A non-numeric value throws a FormatException,
                // which is logged below, and the method then returns false.
                long soMSynchTime = string.IsNullOrEmpty(lastSoMSyncTime) ? 0 : Convert.ToInt64(lastSoMSyncTime);
                long machineSynchTime = string.IsNullOrEmpty(machineSOMSynchTime) ? 0 : Convert.ToInt64(machineSOMSynchTime);

                System.Threading.Thread.Sleep(1000);
                DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                var epoch_timestamp = (Int64)(DateTime.UtcNow - unixStart).TotalSeconds;

                if (epoch_timestamp < soMSynchTime || epoch_timestamp < machineSynchTime)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("isSuspiciousAttempt : Exception caught : {0}", ex.Message);
            }
            return false;
        }

        private static void PreUninstallationProcessing()
        {
        }

        /// <summary>
        /// Extracts dcagentcleanup.dll next to the executable on every call, loads it, and calls
        /// DLLTrustedDSCleanup or DLLTrustedAgentCleanup depending on GlobalVariables.isDS, passing
        /// the logs folder. The native return value is not checked, and a failed load or lookup
        /// ends the method without a log entry.
        /// </summary>
        private static void CleanupComponent()
        {
            try
            {
                string resourceDllPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "dcagentcleanup.dll");
                string logPath = System.IO.Path.Combine(GlobalVariables.gv_app_dir, "logs");

                if (ExtractResource.ExtractResourceToFile("Uninstaller.Resource.dcagentcleanup.dll", resourceDllPath))
                {
                    IntPtr pHandle = LoadNativeDll.LoadDll(resourceDllPath);
                    if (pHandle != IntPtr.Zero)
                    {
                        IntPtr pAddressOfFunctionToCall = LoadNativeDll.GetMethodAddress(pHandle, GlobalVariables.isDS ? "DLLTrustedDSCleanup" : "DLLTrustedAgentCleanup");
                        if (pAddressOfFunctionToCall != IntPtr.Zero)
                        {
                            var dllTrustedCleanup = (DLLTrustedCleanupDelegate)Marshal.GetDelegateForFunctionPointer(
                                pAddressOfFunctionToCall,
                                typeof(DLLTrustedCleanupDelegate));

                            IntPtr pointer_to_logPath = Marshal.StringToHGlobalAnsi(logPath);

                            dllTrustedCleanup(pointer_to_logPath);
                            Marshal.FreeHGlobal(pointer_to_logPath);
                            LoadNativeDll.FreeDll(pHandle);

                        }
                    }
                }
                else
                {
                    ECLogger.ErrorLog("cleanupDS: failed to get the resource");
                }
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("Error calling DLL function: " + ex.Message);
            }
        }

        /// <summary>
        /// Repair is refused only when APP_INSTALL_TYPE is 2; a missing value reads as 0 and allows
        /// repair. This method has no try/catch, so a value that Convert.ToInt32 can't parse throws
        /// to the caller.
        /// </summary>
        public bool isRepairAllowed()
        {
            bool isAllowed = true;

            var install_type = Convert.ToInt32(RegistryUtil.ReadRegistryValue(RegistryHive.LocalMachine, GlobalVariables.GetAppRegPath(), "APP_INSTALL_TYPE", 0));

            if (install_type == 2)
            {
                isAllowed = false;
            }

            return isAllowed;
        }
    }
}
