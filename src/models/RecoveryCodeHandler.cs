using Uninstaller.AgentUtil;

namespace Uninstaller.models
{
    /// <summary>
    /// Checks a recovery code against the one kept in the agent's secure store.
    /// </summary>
    public class RecoveryCodeHandler
    {
        public bool VerifyCode(string code)
        {
            string storedCode = UEMSAgentCryptoUtilAccessor.RetrieveSecureData("UninstallRecoveryCode");
            bool isVerified = !string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(storedCode) && code == storedCode;
            ECLogger.InfoLog("VerifyCode : recovery code " + (isVerified ? "accepted" : "refused"));
            return isVerified;
        }
    }
}
