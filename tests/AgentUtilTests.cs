/*
 * xUnit tests of InstanceHandler, ECLogger and ProcessUtil.ExecuteCommand. Parallel test runs are
 * switched off for the whole assembly because the classes under test keep static state, such as
 * the mutex field and the log writer.
 */
using System;
using System.ComponentModel;
using System.IO;
using Uninstaller.AgentUtil;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Uninstaller.Tests
{
    public class AgentUtilTests
    {
        [Fact]
        public void SecondInstanceIsRefusedUntilTheFirstIsReleased()
        {
            Assert.True(InstanceHandler.EnsureSingleInstance("uninstaller-tests"));
            // Refused because the first handle is still open under the same name.
            Assert.False(InstanceHandler.EnsureSingleInstance("uninstaller-tests"));
            InstanceHandler.Release();
            Assert.True(InstanceHandler.EnsureSingleInstance("uninstaller-tests"));
            InstanceHandler.Release();
        }

        [Fact]
        public void LoggerWritesMessagesWithBracesOnlyOnceStarted()
        {
            string folder = Path.Combine(Path.GetTempPath(), "uninstaller-tests-log-" + Guid.NewGuid());
            // Logged before start, so it must neither create the folder nor appear in the file.
            ECLogger.ErrorLog("before {start}");
            Assert.False(Directory.Exists(folder));

            ECLogger.startECloggingEngine("dcagentinstaller.log", folder, 1);
            // Braces with no arguments show that such text bypasses string.Format.
            ECLogger.ErrorLog("cleanup {DS} failed");
            ECLogger.InfoLog("step {0}", 2);
            ECLogger.stopECloggingEngine();

            string log = File.ReadAllText(Path.Combine(folder, "dcagentinstaller.log"));
            Assert.Contains("cleanup {DS} failed", log);
            Assert.Contains("step 2", log);
            Assert.DoesNotContain("before", log);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ExecuteCommandReturnsTheExitStatusAndThrowsForAMissingProgram()
        {
            // ExecuteCommand trims the quotes around sh, and exit status 7 comes back unchanged.
            Assert.Equal(7, ProcessUtil.ExecuteCommand("\"sh\"", "-c \"exit 7\"", 10000, false));
            Assert.Throws<Win32Exception>(() => ProcessUtil.ExecuteCommand("\"no-such-program.exe\"", "", 10000, false));
        }
    }
}
