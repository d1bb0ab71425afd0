/*
 * Thin wrappers over the kernel32 loader: LoadDll returns a module handle, GetMethodAddress
 * returns an export's address in it, and FreeDll unloads it.
 */
using System;
using System.Runtime.InteropServices;

namespace Uninstaller.AgentUtil
{
    public static class LoadNativeDll
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// GetProcAddress has only an ANSI form, so ExactSpelling stops the marshaller looking for
        /// an A- or W-suffixed name.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Returns IntPtr.Zero on failure; SetLastError lets the caller read the cause with
        /// Marshal.GetLastWin32Error.
        /// </summary>
        public static IntPtr LoadDll(string path)
        {
            return LoadLibrary(path);
        }

        public static IntPtr GetMethodAddress(IntPtr handle, string name)
        {
            return GetProcAddress(handle, name);
        }

        public static void FreeDll(IntPtr handle)
        {
            FreeLibrary(handle);
        }
    }
}
