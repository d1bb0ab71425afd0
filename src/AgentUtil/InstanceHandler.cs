/*
 * Refuses a second copy of the program with a machine-wide named mutex, which EnsureSingleInstance
 * creates and owns and keeps in a static field until Release frees it.
 */
using System;
using System.Threading;

namespace Uninstaller.AgentUtil
{
    /// <summary>
    /// Holds a named mutex for the life of the process, so that one instance runs at a time.
    /// </summary>
    public static class InstanceHandler
    {
        private static Mutex instanceMutex;

        public static bool EnsureSingleInstance(string id)
        {
            bool createdNew;
            Mutex mutex = new Mutex(true, "Global\\" + id, out createdNew);
            // createdNew is false when a mutex of that name already exists, so the extra handle is
            // closed and the caller told to stop.
            if (!createdNew)
            {
                mutex.Dispose();
                return false;
            }
            instanceMutex = mutex;
            return true;
        }

        public static void Release()
        {
            try
            {
                if (instanceMutex != null)
                {
                    instanceMutex.ReleaseMutex();
                    instanceMutex.Dispose();
                    instanceMutex = null;
                }
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("Release : Exception caught : {0}", ex.Message);
            }
        }
    }
}
