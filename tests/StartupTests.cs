/*
 * Checks that argument parsing sets and resets static uninstaller flags and a token, and that a
 * properties file under the app's conf folder overrides default UI texts.
 */
using System.IO;
using Uninstaller.models;
using Xunit;

namespace Uninstaller.Tests
{
    public class StartupTests
    {
        [Fact]
        public void ProcessArgumentsReadsEveryOptionAndPassesOverOthers()
        {
            // Options match with / or - in any case, -unknown is skipped, and -token takes the
            // next argument as its value.
            UninstallerProp.ProcessArguments(new[] { "/SILENT", "-force", "-Recovery", "/ds", "-unknown", "-token", "R-42" });
            Assert.True(UninstallerProp.isSilentModeEnabled);
            Assert.True(UninstallerProp.isForceUninstall);
            Assert.True(UninstallerProp.isRecoveryUninstall);
            Assert.True(GlobalVariables.isDS);
            Assert.Equal("R-42", UninstallerProp.Token);

            // Each call clears every flag and the token, so nothing set by the first call is kept.
            UninstallerProp.ProcessArguments(new[] { "-install" });
            Assert.False(UninstallerProp.isSilentModeEnabled || UninstallerProp.isForceUninstall || UninstallerProp.isRecoveryUninstall || GlobalVariables.isDS);
            Assert.Equal(string.Empty, UninstallerProp.Token);
        }

        [Fact]
        public void LocalisedTextsReplaceTheDefaults()
        {
            // Sets gv_app_dir, which the properties path below is built from.
            GlobalVariables.InitializeGlobals();
            string propertiesPath = GlobalVariables.gv_app_dir + "conf\\uemsagentuninstaller.properties";
            File.WriteAllText(propertiesPath, I18Keys.I18_Verify + "=Vérifier\nnot.a.key=x\n");
            // Texts are read while the file exists, then it is removed.
            UITextHandler.LoadRequiredTexts();
            File.Delete(propertiesPath);

            Assert.Equal("Vérifier", UITextHandler.GetI18ValueForKey(I18Keys.I18_Verify));
            // Close is absent from the file, so its default stays; strings with no text come back
            // unchanged.
            Assert.Equal("Close", UITextHandler.GetI18ValueForKey(I18Keys.I18_Close));
            Assert.Equal("not.a.key", UITextHandler.GetI18ValueForKey("not.a.key"));
            Assert.Equal("Setup failed: disk full", UITextHandler.GetI18ValueForKey("Setup failed: disk full"));
        }
    }
}
