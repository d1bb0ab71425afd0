/*
 * Reads, writes and deletes single values under a hive in the default registry view, opening and
 * closing the base key and subkey on each call. Every exception is logged through ECLogger and
 * swallowed, so callers get a default or nothing instead of an exception.
 */
using System;
using Microsoft.Win32;

namespace Uninstaller.AgentUtil
{
    public static class RegistryUtil
    {
        /// <summary>
        /// Returns defaultValue when the key or value is missing or the read fails.
        /// </summary>
        public static object ReadRegistryValue(RegistryHive hive, string subKey, string name, object defaultValue)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                using (RegistryKey key = baseKey.OpenSubKey(subKey))
                {
                    if (key != null)
                        return key.GetValue(name, defaultValue) ?? defaultValue;
                }
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("ReadRegistryValue : Exception caught : {0}", ex.Message);
            }
            return defaultValue;
        }

        public static void WriteRegistryValue(RegistryHive hive, string subKey, string name, object value, RegistryValueKind kind)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                using (RegistryKey key = baseKey.CreateSubKey(subKey))
                {
                    key.SetValue(name, value, kind);
                }
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("WriteRegistryValue : Exception caught : {0}", ex.Message);
            }
        }

        public static void DeleteRegistryValue(RegistryHive hive, string subKey, string name)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                using (RegistryKey key = baseKey.OpenSubKey(subKey, true))
                {
                    if (key != null)
                        key.DeleteValue(name, false);
                }
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("DeleteRegistryValue : Exception caught : {0}", ex.Message);
            }
        }
    }
}
