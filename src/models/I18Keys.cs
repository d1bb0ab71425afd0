/*
 * Defines the resource keys for every text the uninstaller shows, and a table that pairs each key
 * with English text. Code that needs a text uses one of the constants as the lookup key, and the
 * table supplies the wording for that key. Each of the 36 constants has exactly one entry in the
 * table, so a lookup by any of them finds text. Adding a text means adding both a constant and a
 * table entry; a constant left out of the table has no text to fall back on.
 */
using System;
using System.Collections.Generic;

namespace Uninstaller.models
{
    /// <summary>
    /// A static holder only: it has constants and one table, and no instance state. Every key
    /// shares the same dotted prefix and must be used exactly as written, because the table's
    /// default comparer matches keys ordinally and case-sensitively.
    /// </summary>
    public static class I18Keys
    {
        /// <summary>
        /// The verification-code prompt and the recovery-code prompt on the next line are separate
        /// keys, and each has its own wording in the table.
        /// </summary>
        public const string I18_EnterTOTP = "dc.agent.uemsagentuninstaller.enter_totp";
        public const string I18_EnterRecoverCode = "dc.agent.uemsagentuninstaller.enter_recovery_code";
        public const string I18_TOTPInvalid = "dc.agent.uemsagentuninstaller.invalid_totp";
        public const string I18_Verify = "dc.agent.uemsagentuninstaller.verify";
        public const string I18_Close = "dc.agent.uemsagentuninstaller.close";
        public const string I18_MaxAttempt = "dc.agent.uemsagentuninstaller.max_attempt_reached";
        /// <summary>
        /// The table gives "Try again after:" and "Attempts remaining :" for this key and the next
        /// one. Both end in a colon, so the time or count they introduce has to be placed after the
        /// text rather than inside it.
        /// </summary>
        public const string I18_Timeout = "dc.agent.uemsagentuninstaller.try_again_after";
        public const string I18_AttemptRemaining = "dc.agent.uemsagentuninstaller.attempt_remaining";
        public const string I18_Repair = "dc.agent.uemsagentuninstaller.repair";
        public const string I18_Uninstall = "dc.agent.uemsagentuninstaller.uninstall";
        /// <summary>
        /// There are two wrong-entry messages, one worded for an OTP and one for a code, with
        /// different text in the table.
        /// </summary>
        public const string I18_IncorrectOTP = "dc.agent.uemsagentuninstaller.incorrect_otp";
        public const string I18_IncorrectCode = "dc.agent.uemsagentuninstaller.incorrect_code";
        public const string I18_SuspiciousAttempt = "dc.agent.uemsagentuninstaller.suspicious_attempt";
        public const string I18_Uninstallprogress = "dc.agent.uemsagentuninstaller.uninstall_progress";
        public const string I18_Repairprogress = "dc.agent.uemsagentuninstaller.repair_progress";
        /// <summary>
        /// The table text for this key includes curly quotation marks inside the string, so they
        /// are shown along with the words.
        /// </summary>
        public const string I18_Installprogress = "dc.agent.uemsagentuninstaller.install_progress";
        public const string I18_AnotherInstallProgress = "dc.agent.uemsagentuninstaller.another_install_progress";
        public const string I18_AnotherInstanceRunning = "dc.agent.uemsagentuninstaller.another_instance_running";
        public const string I18_ContinueUninstall = "dc.agent.uemsagentuninstaller.continue_uninstall";
        /// <summary>
        /// The central-server path is split into a shared prefix ("Login to") and two suffix keys,
        /// one for TOTP_DEVICE_SPECIFIC and one for TOTP_COMM. Either suffix can follow the same
        /// prefix.
        /// </summary>
        public const string I18_OTPPathCentralServerPrefix = "dc.agent.uemsagentuninstaller.otp_path_central_server_prefix";
        public const string I18_OTPPathCentralServerSuffix_TOTP_DEVICE_SPECIFIC = "dc.agent.uemsagentuninstaller.otp_path_central_server_suffix_totp_device_specific";
        public const string I18_OTPPathCentralServerSuffix_TOTP_COMM = "dc.agent.uemsagentuninstaller.otp_path_central_server_suffix_totp_comm";
        /// <summary>
        /// The mobile app path likewise has one key for each OTP kind, and each has its own menu
        /// path in the table.
        /// </summary>
        public const string I18_OTPPathMobileApp_TOTP_DEVICE_SPECIFIC = "dc.agent.uemsagentuninstaller.otp_path_mobile_app_totp_device_specific";
        public const string I18_OTPPathMobileApp_TOTP_COMM = "dc.agent.uemsagentuninstaller.otp_path_mobile_app_totp_comm";
        /// <summary>
        /// These keys and the two label keys below give short, colon-ended headings ("Webconsole:",
        /// "Mobile App:") for where the OTP can be read.
        /// </summary>
        public const string I18_OTPAvailableAt = "dc.agent.uemsagentuninstaller.otp_available_at";
        public const string I18_WebconsoleLabel = "dc.agent.uemsagentuninstaller.webconsole_label";
        public const string I18_MobileAppLabel = "dc.agent.uemsagentuninstaller.mobile_app_label";
        public const string I18_RepairOrUninstall = "dc.agent.uemsagentuninstaller.repair_or_uninstall";
        public const string I18_UninstallContentTitle = "dc.agent.uemsagentuninstaller.uninstall_content_title";
        public const string I18_HomeScreenContent = "dc.agent.uemsagentuninstaller.home_screen_content";
        public const string I18_HomeScreenUninstallContent = "dc.agent.uemsagentuninstaller.home_screen_uninstall_content";
        public const string I18_SuccessUnInstall = "dc.agent.uemsagentuninstaller.success_uninstall";
        public const string I18_SuccessRepair = "dc.agent.uemsagentuninstaller.success_repair";
        public const string I18_SuccessInstall = "dc.agent.uemsagentuninstaller.success_install";
        public const string I18_InstallerHomeScreenContent = "dc.agent.uemsagentuninstaller.install_home_screen_content";
        public const string I18_installSetup = "dc.agent.uemsagentuninstaller.install_setup";

        /// <summary>
        /// readonly only stops the field from being replaced; the dictionary itself can still be
        /// changed at run time, and every reader in the process sees the change. The initializer
        /// calls Add for each entry, so a repeated key would throw when the class is first touched
        /// and leave every member of the class unusable.
        /// </summary>
        public static readonly Dictionary<string, string> defaultValuesForI18Keys = new Dictionary<string, string>
        {
            { I18_EnterTOTP,                                      "Please enter verification code" },
            { I18_TOTPInvalid,                                    "OTP entered is invalid" },
            { I18_Verify,                                         "Verify" },
            { I18_Close,                                          "Close" },
            { I18_MaxAttempt,                                     "Maximum Uninstall attempt reached." },
            { I18_Timeout,                                        "Try again after:" },
            { I18_AttemptRemaining,                               "Attempts remaining :" },
            { I18_RepairOrUninstall,                              "Repair or Uninstall Agent" },
            { I18_UninstallContentTitle,                          "Uninstall Agent" },
            { I18_installSetup,                                   "Endpoint Central Agent Setup" },
            { I18_HomeScreenContent,                              "Repair attempts to resolve Agent issues without removing it, while Uninstall will fully remove the Agent from your system." },
            { I18_HomeScreenUninstallContent,                     "This action will permanently remove the Endpoint Central Agent and its associated components from your system. You can reinstall it later if required." },
            { I18_SuccessUnInstall,                               "Agent successfully uninstalled" },
            { I18_SuccessRepair,                                  "Agent successfully repaired" },
            { I18_SuccessInstall,                                 "Agent successfully installed" },
            { I18_InstallerHomeScreenContent,                     "Install the Endpoint Central Agent to enable device management, monitoring, security enforcement, and remote troubleshooting across managed endpoints" },
            { I18_Repair,                                         "Repair" },
            { I18_Uninstall,                                      "Uninstall" },
            { I18_IncorrectOTP,                                   "Entered OTP is incorrect" },
            { I18_IncorrectCode,                                  "Entered code is incorrect" },
            { I18_SuspiciousAttempt,                              "This machine's local time is not in sync with the server. Please reset the time and try uninstallation again." },
            { I18_Uninstallprogress,                              "Uninstall is in progress..."},
            { I18_Repairprogress,                                 "Repair is in progress..." },
            { I18_AnotherInstallProgress,                         "Another MSI installation is already in progress.Please try again after sometime." },
            { I18_EnterRecoverCode,                               "Please enter recovery code" },
            { I18_AnotherInstanceRunning,                         "Another instance of this application is already running!" },
            { I18_ContinueUninstall,                              "To continue uninstallation, provide the OTP from" },
            { I18_OTPPathCentralServerPrefix,                     "Login to" },
            { I18_OTPPathCentralServerSuffix_TOTP_DEVICE_SPECIFIC,"Web Console → Agent → Scope Of Management → Computers → Uninstall OTP Column → View OTP" },
            { I18_OTPPathMobileApp_TOTP_DEVICE_SPECIFIC,          "Devices → Computers → Swipe left for computer actions → View Uninstall OTP"},
            { I18_OTPPathCentralServerSuffix_TOTP_COMM,           "Web Console → Agent → Scope Of Management → Computers -> View OTP" },
            { I18_OTPPathMobileApp_TOTP_COMM,                     "Menu → More → Agent Uninstall OTP"},
            { I18_OTPAvailableAt,                                 "OTP available at" },
            { I18_WebconsoleLabel,                                "Webconsole:" },
            { I18_MobileAppLabel,                                 "Mobile App:" },
            { I18_Installprogress,                                "“Installing… Please wait.”" }
        };
    }
}
