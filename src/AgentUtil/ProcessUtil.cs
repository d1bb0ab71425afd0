using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Uninstaller.AgentUtil
{
    public static class ProcessUtil
    {
        /// <summary>
        /// Starts the program without the shell and waits up to timeoutMs. Returns its exit code,
        /// or -1 when the time runs out. A program that cannot be started throws.
        /// </summary>
        public static int ExecuteCommand(string exePath, string arguments, int timeoutMs, bool showWindow)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(exePath.Trim('"'), arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = !showWindow,
                WindowStyle = showWindow ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden
            };
            using (Process process = Process.Start(startInfo))
            {
                if (!process.WaitForExit(timeoutMs))
                {
                    ECLogger.ErrorLog("ExecuteCommand : " + exePath + " did not end in " + timeoutMs + " ms");
                    return -1;
                }
                return process.ExitCode;
            }
        }

        /// <summary>
        /// A hidden cmd.exe waits delaySeconds, so that this process has ended, then deletes the
        /// running executable.
        /// </summary>
        public static void SelfDeleteTheExe(int delaySeconds)
        {
            string exePath = Assembly.GetEntryAssembly().Location;
            StartDelayedCommand(delaySeconds, "del /f /q \"" + exePath + "\"");
        }

        /// <summary>
        /// As SelfDeleteTheExe, then removes the executable's folder with what it holds.
        /// </summary>
        public static void SelfDeleteTheExeAndFolder(int delaySeconds)
        {
            string exePath = Assembly.GetEntryAssembly().Location;
            StartDelayedCommand(delaySeconds, "del /f /q \"" + exePath + "\" & rmdir /s /q \"" + Path.GetDirectoryName(exePath) + "\"");
        }

        private static void StartDelayedCommand(int delaySeconds, string command)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe", "/C timeout /t " + delaySeconds + " /nobreak > nul & " + command)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = Path.GetTempPath()
                };
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("StartDelayedCommand : Exception caught : {0}", ex.Message);
            }
        }
    }
}
