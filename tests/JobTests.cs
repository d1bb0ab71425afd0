/*
 * Each test gets a fresh JobTests instance. The constructor resets the options and globals, puts
 * the stubs folder first on PATH and clears MSIEXEC_EXIT. Dispose restores PATH, deletes the
 * agent's registry key tree and clears two secure-store entries. The tests drive
 * UEMSUninstallWrapper, RecoveryCodeHandler and UEMSInstallWrapper as the screens do, and check
 * return codes, the msiexec command lines written to logs, registry values and a named pipe.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Microsoft.Win32;
using Uninstaller.AgentUtil;
using Uninstaller.models;
using Xunit;

namespace Uninstaller.Tests
{
    /// <summary>
    /// One test a job, through the classes that the screens call, with the stand-ins of stubs/:
    /// msiexec.exe on PATH, dcstatusutil.exe where the wrapper runs it, the secure store beside the
    /// tests and the Windows loader through LD_PRELOAD.
    /// </summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// The stubs directory is taken to sit four levels above the test binaries' folder.
        /// </summary>
        private static readonly string StubsDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs"));
        /// <summary>
        /// Captured per instance so Dispose can undo the PATH change.
        /// </summary>
        private readonly string originalPath = Environment.GetEnvironmentVariable("PATH");
        private readonly UEMSUninstallWrapper wrapper = new UEMSUninstallWrapper(false);

        public JobTests()
        {
            UninstallerProp.ProcessArguments(new string[0]);
            GlobalVariables.InitializeGlobals();
            GlobalVariables.isFileMarkedForDeletion = false;
            // Prepending puts the stub msiexec ahead of any other one on PATH.
            Environment.SetEnvironmentVariable("PATH", StubsDir + Path.PathSeparator + originalPath);
            // Cleared so each test starts with the stub's default exit status, which the first
            // uninstall below expects to be 0.
            Environment.SetEnvironmentVariable("MSIEXEC_EXIT", null);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PATH", originalPath);
            Environment.SetEnvironmentVariable("MSIEXEC_EXIT", null);
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                baseKey.DeleteSubKeyTree(GlobalVariables.GetAppRegPath(), false);
            // Cleared so that a PPUEnabled value or recovery code stored by one test cannot affect
            // another.
            foreach (string id in new[] { "PPUEnabled", "UninstallRecoveryCode" })
                UEMSAgentCryptoUtilAccessor.ClearStoredData(id);
        }

        private static string MsiexecCommandLine(string logName)
        {
            // Reads a log under logs in the app folder, whose text the tests expect to begin with
            // msiexec's arguments.
            return File.ReadAllText(GlobalVariables.gv_app_dir + "logs\\" + logName);
        }

        [Fact]
        public void UninstallAgentRunsMsiexecAndMarksTheFilesForDeletion()
        {
            Assert.Equal(0, wrapper.UninstallAgent(string.Empty));
            // /x is msiexec's uninstall switch, and it must lead the recorded command line.
            Assert.StartsWith("/x {6AD2231F-FF48-4D59-AC26-405AFAE23DB7}", MsiexecCommandLine("UEMSAgentUninstallerMsi.log"));
            Assert.True(GlobalVariables.isFileMarkedForDeletion);
            Assert.Equal(string.Empty, UEMSAgentCryptoUtilAccessor.RetrieveSecureData("UEMSUninstaller"));

            GlobalVariables.isFileMarkedForDeletion = false;
            // A non-zero msiexec status comes back as is, and the files are still marked for
            // deletion.
            Environment.SetEnvironmentVariable("MSIEXEC_EXIT", "1");
            Assert.Equal(1, wrapper.UninstallAgent(string.Empty));
            Assert.True(GlobalVariables.isFileMarkedForDeletion);

            GlobalVariables.isFileMarkedForDeletion = false;
            // Without the stubs folder on PATH the uninstall returns 1 and leaves
            // isFileMarkedForDeletion false.
            Environment.SetEnvironmentVariable("PATH", originalPath);
            Assert.Equal(1, wrapper.UninstallAgent(string.Empty));
            Assert.False(GlobalVariables.isFileMarkedForDeletion);
        }

        [Fact]
        public void ProtectedUninstallChecksTheSettingsTheClockAndReportsAttempts()
        {
            // With no PPUEnabled entry, protected uninstall counts as enabled; storing "disabled"
            // turns it off.
            Assert.True(wrapper.isProtectedUninstallEnabled());
            UEMSAgentCryptoUtilAccessor.StoreSecureData("PPUEnabled", "disabled");
            Assert.False(wrapper.isProtectedUninstallEnabled());

            string metadataKey = GlobalVariables.GetAppRegPath() + "MetadataVersions";
            // Seconds since the Unix epoch in UTC, the form written to SoMLastSynchTime.
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            // A last sync an hour in the future is suspicious; one an hour ago is not, and neither
            // is a non-numeric value.
            RegistryUtil.WriteRegistryValue(RegistryHive.LocalMachine, metadataKey, "SoMLastSynchTime", (now + 3600).ToString(), RegistryValueKind.String);
            Assert.True(wrapper.isSuspiciousAttempt());
            RegistryUtil.WriteRegistryValue(RegistryHive.LocalMachine, metadataKey, "SoMLastSynchTime", (now - 3600).ToString(), RegistryValueKind.String);
            Assert.False(wrapper.isSuspiciousAttempt());
            RegistryUtil.WriteRegistryValue(RegistryHive.LocalMachine, metadataKey, "SoMLastSynchTime", "soon", RegistryValueKind.String);
            Assert.False(wrapper.isSuspiciousAttempt());

            Assert.Equal(0, wrapper.UninstallAgent("123456"));
            // The default "gone" comes back, so UninstallOtp is absent after an uninstall with a
            // code.
            Assert.Equal("gone", RegistryUtil.ReadRegistryValue(RegistryHive.LocalMachine, GlobalVariables.GetAppRegPath(), "UninstallOtp", "gone"));

            // The wrapper runs bin\\dcstatusutil.exe in gv_app_dir; Mono starts it from the folder bin.
            string statusUtil = Path.Combine(GlobalVariables.gv_app_dir, "bin", "dcstatusutil.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(statusUtil));
            string statusLog = Path.Combine(Path.GetDirectoryName(statusUtil), "dcstatusutil.log");
            // Deleted first so the assertion reads only this run's output.
            File.Delete(statusLog);
            // Overwrite is true so a rerun replaces the earlier copy.
            File.Copy(Path.Combine(StubsDir, "dcstatusutil.exe"), statusUtil, true);
            wrapper.PostUninstallAttemptToServer(3);
            // The program logs its arguments, so the reported attempt count shows up as
            // "SyncUnInstallAttempt 3".
            Assert.Equal("SyncUnInstallAttempt 3", File.ReadAllText(statusLog).Trim());
        }

        [Fact]
        public void RepairRunsMsiexecUnlessTheInstallTypeForbidsIt()
        {
            // /fva asks msiexec to repair the product, and it must lead the recorded command line.
            Assert.Equal(0, wrapper.RepairAgent());
            Assert.StartsWith("/fva {6AD2231F-FF48-4D59-AC26-405AFAE23DB7}", MsiexecCommandLine("UEMSAgentUninstallerMsiRepair.log"));
            Assert.True(wrapper.isRepairAllowed());
            // APP_INSTALL_TYPE 2 as a DWORD forbids repair, while without the value repair is
            // allowed.
            RegistryUtil.WriteRegistryValue(RegistryHive.LocalMachine, GlobalVariables.GetAppRegPath(), "APP_INSTALL_TYPE", 2, RegistryValueKind.DWord);
            Assert.False(wrapper.isRepairAllowed());
        }

        [Fact]
        public void DataSecurityUninstallRunsMsiexecUnlessForced()
        {
            UninstallerProp.ProcessArguments(new[] { "-ds" });
            Assert.Equal(0, wrapper.UninstallDS());
            // The identifier after /x differs from the agent's in the first test.
            Assert.StartsWith("/x {73B7EFC3-3859-43B1-973D-FF4A0C1D0610}", MsiexecCommandLine("UEMSDSUninstallerMsi.log"));

            // With -force, even when msiexec is off PATH, UninstallDS returns 0 and marks the
            // files for deletion.
            UninstallerProp.ProcessArguments(new[] { "-ds", "-force" });
            GlobalVariables.isFileMarkedForDeletion = false;
            Environment.SetEnvironmentVariable("PATH", originalPath);
            Assert.Equal(0, wrapper.UninstallDS());
            Assert.True(GlobalVariables.isFileMarkedForDeletion);
        }

        [Fact]
        public void RecoveryCodeMatchesOnlyTheStoredCode()
        {
            RecoveryCodeHandler handler = new RecoveryCodeHandler();
            // An empty code is refused both before and after a code is stored.
            Assert.False(handler.VerifyCode(string.Empty));
            UEMSAgentCryptoUtilAccessor.StoreSecureData("UninstallRecoveryCode", "RC-1234");
            Assert.True(handler.VerifyCode("RC-1234"));
            Assert.False(handler.VerifyCode("RC-9999"));
            Assert.False(handler.VerifyCode(string.Empty));
        }

        [Fact]
        public void InstallerTalksToTheInstallEngineOverThePipe()
        {
            // The test plays the server on AgentInstallerPipe, the name connectPipe must connect
            // to.
            using (NamedPipeServerStream server = new NamedPipeServerStream("AgentInstallerPipe", PipeDirection.InOut))
            {
                // WaitForConnection blocks, so it runs on a task while connectPipe connects on
                // this thread.
                Task waiting = Task.Run(() => server.WaitForConnection());
                UEMSInstallWrapper installWrapper = new UEMSInstallWrapper();
                installWrapper.connectPipe();
                // The 10-second bound makes a failed connect fail the test instead of hanging it.
                Assert.True(waiting.Wait(10000));

                StreamReader reader = new StreamReader(server);
                // AutoFlush sends each line to the client at once, before ReceivePipe reads it.
                StreamWriter writer = new StreamWriter(server) { AutoFlush = true };
                installWrapper.sendpipe("INSTALL_START");
                Assert.Equal("INSTALL_START", reader.ReadLine());
                writer.WriteLine("action:\"PROGRESS\",value:40,msg:\"Copying files\"");
                Assert.Equal("action:\"PROGRESS\",value:40,msg:\"Copying files\"", installWrapper.ReceivePipe());
            }
        }
    }
}
