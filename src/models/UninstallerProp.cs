/*
 * ProcessArguments resets every option, GlobalVariables.isDS included, then scans the arguments
 * once, setting a field for each word it recognises and skipping anything else. GlobalVariables
 * also uses IsOption to spot -install before this runs.
 */
using System;

namespace Uninstaller.models
{
    /// <summary>
    /// The command-line options. Each is a word after - or /, in any case; token takes the next
    /// argument as its value.
    /// </summary>
    public static class UninstallerProp
    {
        public static bool isSilentModeEnabled = false;
        public static bool isForceUninstall = false;
        public static bool isRecoveryUninstall = false;
        public static string Token = string.Empty;

        public static void ProcessArguments(string[] args)
        {
            isSilentModeEnabled = false;
            isForceUninstall = false;
            isRecoveryUninstall = false;
            GlobalVariables.isDS = false;
            Token = string.Empty;
            for (int i = 0; i < args.Length; i++)
            {
                if (IsOption(args[i], "silent"))
                    isSilentModeEnabled = true;
                else if (IsOption(args[i], "force"))
                    isForceUninstall = true;
                else if (IsOption(args[i], "recovery"))
                    isRecoveryUninstall = true;
                else if (IsOption(args[i], "ds"))
                    GlobalVariables.isDS = true;
                else if (IsOption(args[i], "token") && i + 1 < args.Length)
                    Token = args[++i];
            }
        }

        public static bool IsOption(string arg, string word)
        {
            // "-Silent" and "/SILENT" both match "silent"; "--silent" does not, since only the
            // first character is stripped.
            return (arg.StartsWith("-") || arg.StartsWith("/")) && arg.Substring(1).Equals(word, StringComparison.OrdinalIgnoreCase);
        }
    }
}
