/*
 * Sets up and tears down the process in one of two modes chosen by GlobalVariables.isInstaller: an
 * installer front end or an uninstaller. Startup processes the command-line arguments, initializes
 * the globals and starts logging. In uninstaller mode it also loads the UI texts, and a silent DS
 * run or a silent recovery run does its work here without the window and then shuts down. Exit
 * releases the single-instance handle and stops logging under the same condition that started it.
 * When a file is marked for deletion, exit also removes two DLLs and schedules the executable's
 * own deletion.
 */
using System;
using System.Windows;
using Uninstaller.models;
using Uninstaller.AgentUtil;
using System.IO;

namespace Uninstaller
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Any other run falls through to the normal window, whose screens do the work.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            try
            {
                // The mode is read before ProcessArguments and InitializeGlobals run, so it is
                // already fixed when those calls happen.
                if (GlobalVariables.isInstaller)
                {
                    UninstallerProp.ProcessArguments(e.Args);
                    GlobalVariables.InitializeGlobals();
                    ECLogger.startECloggingEngine("dcagentinstaller.log", Path.Combine(GlobalVariables.gv_app_dir, "logs"), 1);
                }
                else
                {
                    UninstallerProp.ProcessArguments(e.Args);
                    GlobalVariables.InitializeGlobals();
                    // A force uninstall skips logging unless the target is DS. OnExit stops
                    // logging under this same condition, so the two checks must stay identical.
                    if(!UninstallerProp.isForceUninstall || GlobalVariables.isDS)
                        ECLogger.startECloggingEngine("dcagentinstaller.log", Path.Combine(GlobalVariables.gv_app_dir, "logs"), 1);
                    UITextHandler.LoadRequiredTexts();
                    if (GlobalVariables.isDS)
                    {
                        // A DS run without silent mode does nothing more here and goes on to show
                        // the window.
                        if (UninstallerProp.isSilentModeEnabled)
                        {
                            UEMSUninstallWrapper uemsUninstallWrapper = new UEMSUninstallWrapper(true);
                            uemsUninstallWrapper.UninstallDS();
                            // Shutdown raises Exit, so OnExit still runs and replaces this 0 with
                            // its own exit code.
                            this.Shutdown(0);
                        }
                    }
                    else if (UninstallerProp.isSilentModeEnabled && UninstallerProp.isRecoveryUninstall)
                    {
                        RecoveryCodeHandler recoveryHandler = new RecoveryCodeHandler();
                        // If the recovery token fails verification, nothing is uninstalled, but
                        // the application still shuts down below.
                        if(recoveryHandler.VerifyCode(UninstallerProp.Token))
                        {
                            UEMSUninstallWrapper uemsUninstallWrapper = new UEMSUninstallWrapper(true);
                            uemsUninstallWrapper.UninstallAgent(string.Empty);
                        }
                        this.Shutdown(0);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is only written to the console. Startup is not aborted, so the
                // window may still open with partly initialized globals.
                Console.WriteLine("Exception Caught in OnStartup: {0}", ex.Message);
            }

           
        }
        protected override void OnExit(ExitEventArgs e)
        {
            try
            {
                if (GlobalVariables.isInstaller)
                {
                    // The single-instance handle is released in both modes before anything else.
                    InstanceHandler.Release();
                    ECLogger.stopECloggingEngine();
                    e.ApplicationExitCode = 0;
                }
                else
                {
                    InstanceHandler.Release();

                    // This mirrors the condition in OnStartup, so logging is only stopped if it
                    // was started.
                    if (!UninstallerProp.isForceUninstall || GlobalVariables.isDS)
                        ECLogger.stopECloggingEngine();

                    // File.Delete does not throw for a file that is already gone, so a missing DLL
                    // is not an error here.
                    if (GlobalVariables.isFileMarkedForDeletion)
                    {
                        string dllpath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dcagentcleanup.dll");
                        File.Delete(dllpath);

                        dllpath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UEMSAgentCryptoHandler.dll");
                        File.Delete(dllpath);
                        // For a force uninstall of a non-DS agent, the containing folder is
                        // scheduled for deletion together with the executable. In both cases the
                        // argument is 5.
                        if(!UninstallerProp.isForceUninstall || GlobalVariables.isDS)
                            ProcessUtil.SelfDeleteTheExe(5);
                        else
                            ProcessUtil.SelfDeleteTheExeAndFolder(5);
                        e.ApplicationExitCode = 0;
                    }
                    else
                    {
                        // Example: a silent recovery run whose token fails calls Shutdown(0). If
                        // nothing marked the file for deletion, the process still exits with 5.
                        e.ApplicationExitCode = 5;
                    }
                }
                // The base handler runs only after the exit code has been chosen.
                base.OnExit(e);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception Caught in OnExit: {0}", ex.Message);
            }
        }
    }
}
