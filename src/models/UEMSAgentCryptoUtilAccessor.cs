/*
 * Wraps a native crypto library that ships inside the program as an embedded resource, and offers
 * four static calls: store, read and delete a value by id, and decrypt a string. After checking
 * its input, each call makes sure the library file sits beside the executable, extracting it if it
 * is absent. It then loads the library, looks up one export by name, turns it into a Cdecl
 * delegate, passes ANSI copies of its strings, and unloads the library again, so no handle is kept
 * between calls. A native return of 0 means success. Errors are logged rather than thrown: the
 * string calls return an empty string, and the numeric calls return 1 or the native error code.
 */
using System;
using System.Runtime.InteropServices;
using Uninstaller.AgentUtil;

namespace Uninstaller.models
{
    public class UEMSAgentCryptoUtilAccessor
    {
        /// <summary>
        /// Computed once, when the class is first used. Both the extraction and every load use this
        /// same path in the program's base directory.
        /// </summary>
        private static string dllPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UEMSAgentCryptoHandler.dll");

        /// <summary>
        /// All four native signatures are Cdecl and return 0 on success; a ref IntPtr parameter
        /// receives a pointer to the result string that the library writes.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate UInt32 _DLL_StoreSecureData(IntPtr vault_DataSpaceId, IntPtr vault_DataID, IntPtr vault_Data);

        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate UInt32 _DLL_ClearStoredData(IntPtr vault_DataSpaceId, IntPtr vault_DataID);

        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate UInt32 _DLL_RetrieveSecureData(IntPtr vault_DataSpaceId, IntPtr vault_DataID, ref IntPtr vault_Data);

        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate UInt32 _DLL_DecryptDataWithMasterKeySalt(IntPtr encrypted_data, ref IntPtr plain_data);

        /// <summary>
        /// Returns true when the library file already exists or has just been extracted from the
        /// embedded resource. An existing file is used as it is and is never replaced. A failed or
        /// throwing extraction gives false, and the caller then skips the native call.
        /// </summary>
        private static bool CheckAndExtractCryptoHandler()
        {
            var bExtract = false;
            try
            {
                if (!System.IO.File.Exists(dllPath))
                {
                    if (ExtractResource.ExtractResourceToFile("Uninstaller.Resource.UEMSAgentCryptoHandler.dll", dllPath))
                    {
                        bExtract = true;
                    }
                }
                else
                {
                    bExtract = true;
                }
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("CheckAndExtractCryptoHandler : Exception caught : {0}", ex.Message);
            }
            return bExtract;
        }

        public static string RetrieveSecureData(string in_data_id)
        {
            var dataRetrieved = string.Empty;
            try
            {
                // A null or empty id skips the native call. The log line in the else branch is
                // also reached when the library can't be put in place.
                if (!string.IsNullOrEmpty(in_data_id) && CheckAndExtractCryptoHandler())
                {
                    // If the load or the export lookup fails, the method falls through without
                    // writing a log entry and returns the empty string.
                    IntPtr pHandle = LoadNativeDll.LoadDll(dllPath);
                    if (pHandle != IntPtr.Zero)
                    {
                        IntPtr pAddressOfFunctionToCall = LoadNativeDll.GetMethodAddress(pHandle, "_DLL_RetrieveSecureData");
                        if (pAddressOfFunctionToCall != IntPtr.Zero)
                        {
                            var dll_RetrieveSecureData = (_DLL_RetrieveSecureData)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_DLL_RetrieveSecureData));

                            IntPtr pointer_to_retrievedData = IntPtr.Zero;
                            IntPtr pointer_to_data_id = Marshal.StringToHGlobalAnsi(in_data_id);              //---- unmanage string
                            // Every value lives under the fixed data space "ME_UEMS", so store,
                            // read and clear must all use it for an id to be found.
                            IntPtr pointer_to_AgentInstallerDataSpaceId = Marshal.StringToHGlobalAnsi("ME_UEMS");      //---- unmanage string
                            // The library writes the result pointer through the ref argument; the
                            // pointer stays IntPtr.Zero unless the library sets it.
                            UInt32 retrieved = dll_RetrieveSecureData(pointer_to_AgentInstallerDataSpaceId, pointer_to_data_id, ref pointer_to_retrievedData);
                            // The result is read only on a return of 0, and PtrToStringAnsi copies
                            // it into a managed string while the library is still loaded. Any
                            // other code leaves the result empty, so callers get the same empty
                            // string for a failure as for a value that is empty.
                            if (retrieved == 0)
                            {
                                //---- Success
                                dataRetrieved = Marshal.PtrToStringAnsi(pointer_to_retrievedData);
                            }
                            else
                            {
                                ECLogger.ErrorLog("Error retrieving data, error code: " + retrieved.ToString());
                            }

                            Marshal.FreeHGlobal(pointer_to_data_id);
                            Marshal.FreeHGlobal(pointer_to_AgentInstallerDataSpaceId);
                        }
                        // The library is unloaded at the end of every call, so the next call loads
                        // it from disk again.
                        LoadNativeDll.FreeDll(pHandle);
                    }
                }
                else
                {
                    ECLogger.ErrorLog("RetrieveSecureData: Invalid data ID");
                }
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("RetrieveSecureData: " + ex.Message);
            }
            return dataRetrieved;
        }

        public static UInt32 StoreSecureData(string in_data_id, string data)
        {
            // Starts at 1, so empty input, a missing library or an exception before the native
            // call all report failure; only the native call can set it to 0.
            UInt32 stored = 1;
            try
            {
                // Both the id and the value must be non-empty; an empty value is refused here and
                // never reaches the library.
                if (!string.IsNullOrEmpty(in_data_id) && !string.IsNullOrEmpty(data) && CheckAndExtractCryptoHandler())
                {
                    IntPtr pHandle = LoadNativeDll.LoadDll(dllPath);
                    if (pHandle != IntPtr.Zero)
                    {
                        IntPtr pAddressOfFunctionToCall = LoadNativeDll.GetMethodAddress(pHandle, "_DLL_StoreSecureData");
                        if (pAddressOfFunctionToCall != IntPtr.Zero)
                        {
                            var dll_StoreSecureData = (_DLL_StoreSecureData)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_DLL_StoreSecureData));

                            IntPtr pointer_to_data_id = Marshal.StringToHGlobalAnsi(in_data_id);            //---- unmanage string
                            IntPtr pointer_to_AgentInstallerDataSpaceId = Marshal.StringToHGlobalAnsi("ME_UEMS");    //---- unmanage string
                            // Three unmanaged ANSI copies are made, and all three are released
                            // after the call. Characters outside the system ANSI code page don't
                            // survive the conversion.
                            IntPtr pointer_to_data = Marshal.StringToHGlobalAnsi(data);                 //----  unmanage string

                            stored = dll_StoreSecureData(pointer_to_AgentInstallerDataSpaceId, pointer_to_data_id, pointer_to_data);
                            if (stored != 0)
                            {
                                ECLogger.ErrorLog("Error storing data, error code: " + stored.ToString());
                            }

                            Marshal.FreeHGlobal(pointer_to_data_id);
                            Marshal.FreeHGlobal(pointer_to_AgentInstallerDataSpaceId);
                            Marshal.FreeHGlobal(pointer_to_data);
                        }
                        LoadNativeDll.FreeDll(pHandle);
                    }
                }
                else
                {
                    ECLogger.ErrorLog("StoreSecureData: invalid data or data id");
                }
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("StoreSecureData: " + ex.Message);
            }
            return stored;
        }

        public static UInt32 ClearStoredData(string in_data_id)
        {
            // Follows the same convention as StoreSecureData: the result stays 1 unless the native
            // delete runs, which returns 0 on success or its own error code.
            UInt32 cleared = 1;
            try
            {
                if (!string.IsNullOrEmpty(in_data_id) && CheckAndExtractCryptoHandler())
                {
                    IntPtr pHandle = LoadNativeDll.LoadDll(dllPath);
                    if (pHandle != IntPtr.Zero)
                    {
                        IntPtr pAddressOfFunctionToCall = LoadNativeDll.GetMethodAddress(pHandle, "_DLL_ClearStoredData");
                        if (pAddressOfFunctionToCall != IntPtr.Zero)
                        {
                            var dll_ClearStoredData = (_DLL_ClearStoredData)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_DLL_ClearStoredData));

                            IntPtr pointer_to_data_id = Marshal.StringToHGlobalAnsi(in_data_id);              //---- unmanage string
                            IntPtr pointer_to_AgentInstallerDataSpaceId = Marshal.StringToHGlobalAnsi("ME_UEMS");      //---- unmanage string

                            cleared = dll_ClearStoredData(pointer_to_AgentInstallerDataSpaceId, pointer_to_data_id);
                            if (cleared != 0)
                            {
                                ECLogger.ErrorLog("ClearStoredData: Error deleting the data, error code: " + cleared.ToString());
                            }
                            Marshal.FreeHGlobal(pointer_to_data_id);
                            Marshal.FreeHGlobal(pointer_to_AgentInstallerDataSpaceId);
                        }
                        LoadNativeDll.FreeDll(pHandle);
                    }
                }
                else
                {
                    ECLogger.ErrorLog("ClearStoredData: Invalid data ID");
                }
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("ClearStoredData: " + ex.Message);
            }
            return cleared;
        }

        /// <summary>
        /// Unlike the other three calls, this one passes no data space id: the library receives
        /// only the encrypted string and hands back the plain text through the ref pointer.
        /// </summary>
        public static string DecryptDataWithMasterKeySalt(string encrypted_data)
        {
            string dataRetrieved = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(encrypted_data) && CheckAndExtractCryptoHandler())
                {
                    IntPtr pHandle = LoadNativeDll.LoadDll(dllPath);
                    if (pHandle != IntPtr.Zero)
                    {
                        IntPtr pAddressOfFunctionToCall = LoadNativeDll.GetMethodAddress(pHandle, "_DLL_DecryptDataWithMasterKeySalt");
                        if (pAddressOfFunctionToCall != IntPtr.Zero)
                        {
                            var dll_DecryptDataWithMasterKeySalt = (_DLL_DecryptDataWithMasterKeySalt)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(_DLL_DecryptDataWithMasterKeySalt));

                            IntPtr pointer_to_retrievedPlainData = IntPtr.Zero;
                            IntPtr pointer_to_encryptedData = Marshal.StringToHGlobalAnsi(encrypted_data);              //---- unmanage string

                            UInt32 decrypted = dll_DecryptDataWithMasterKeySalt(pointer_to_encryptedData, ref pointer_to_retrievedPlainData);
                            // A return of 0 means the data was decrypted. Any other code returns
                            // the empty string, so an empty result can't be told apart from a
                            // failure.
                            if (decrypted == 0)
                            {
                                //---- Success
                                dataRetrieved = Marshal.PtrToStringAnsi(pointer_to_retrievedPlainData);
                            }
                            else
                            {
                                ECLogger.ErrorLog("Error decrypting data, error code: " + decrypted.ToString());
                            }
                            Marshal.FreeHGlobal(pointer_to_encryptedData);
                        }
                        LoadNativeDll.FreeDll(pHandle);
                    }
                }
                else
                {
                    ECLogger.ErrorLog("DecryptDataWithMasterKeySalt: Invalid data ID");
                }
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("DecryptDataWithMasterKeySalt: " + ex.Message);
            }
            return dataRetrieved;
        }
    }
}
