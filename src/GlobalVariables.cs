using System;
using System.Linq;
using Microsoft.Win32;
using Uninstaller.AgentUtil;
using Uninstaller.models;

namespace Uninstaller
{
    /// <summary>
    /// Start-up state shared by App, MainWindow, the screens and the wrappers.
    /// </summary>
    public static class GlobalVariables
    {
        /// <summary>
        /// Read before the arguments are processed, so it is taken from the command line here: the
        /// same executable is the installer when it is started with -install.
        /// </summary>
        public static bool isInstaller = Environment.GetCommandLineArgs().Skip(1).Any(arg => UninstallerProp.IsOption(arg, "install"));
        public static bool isDS = false;
        public static bool isFileMarkedForDeletion = false;
        public static string gv_app_dir = string.Empty;
        public static string ProductBrandName = string.Empty;

        public static void InitializeGlobals()
        {
            gv_app_dir = AppDomain.CurrentDomain.BaseDirectory;
            ProductBrandName = RegistryUtil.ReadRegistryValue(RegistryHive.LocalMachine, GetAppRegPath(), "ProductBrandName", string.Empty).ToString();
        }

        /// <summary>
        /// The agent's key under HKEY_LOCAL_MACHINE. It ends with a backslash, because callers
        /// append subkey names to it.
        /// </summary>
        public static string GetAppRegPath()
        {
            return @"SOFTWARE\UEMSAgent\";
        }
    }
}
