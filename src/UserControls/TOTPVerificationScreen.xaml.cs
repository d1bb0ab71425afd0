/*
 * On load it reads from the secure store whether the OTP is common or per device and picks the
 * matching help texts. Verify first honours any lockout, then requires exactly six digits, then
 * checks the code against the stored TOTP secret. Each wrong code is counted, reported to the
 * server in the background and answered with the attempts left. A valid code disables both buttons
 * and runs UninstallAgent with that code on a worker thread, then passes the result to MainWindow
 * on the UI thread.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using OtpNet;
using Uninstaller.models;
using Uninstaller.AgentUtil;

namespace Uninstaller.UserControls
{
    /// <summary>
    /// Interaction logic for TOTPVerificationScreen.xaml: protected uninstall goes on only with the
    /// one-time password of the agent's secret. Five wrong codes lock Verify for 15 minutes.
    /// </summary>
    public partial class TOTPVerificationScreen : UserControl
    {
        private const int MaxAttempts = 5;
        private MainWindow _mainWindow;
        private UEMSUninstallWrapper uemsuninstallwrapper_obj;
        /// <summary>
        /// failedAttempts and lockedUntil belong to this instance, so a newly built screen starts
        /// with a clean count and no lock.
        /// </summary>
        private int failedAttempts = 0;
        private DateTime lockedUntil = DateTime.MinValue;

        public TOTPVerificationScreen(MainWindow mainWindow)
        {
            InitializeComponent();
            this._mainWindow = mainWindow;
            this.uemsuninstallwrapper_obj = new UEMSUninstallWrapper(false);
            this.Loaded += UserControl_Loaded;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any value other than TOTP_COMM, empty or missing included, selects the
            // device-specific texts.
            bool isCommonOTP = UEMSAgentCryptoUtilAccessor.RetrieveSecureData("UninstallOTPType") == "TOTP_COMM";
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.ContinueUninstall.Text = UITextHandler.GetI18ValueForKey(I18Keys.I18_ContinueUninstall);
                this.OTPAvailableAt.Text = UITextHandler.GetI18ValueForKey(I18Keys.I18_OTPAvailableAt);
                this.WebconsolePath.Text = UITextHandler.GetI18ValueForKey(I18Keys.I18_WebconsoleLabel) + " "
                    + UITextHandler.GetI18ValueForKey(I18Keys.I18_OTPPathCentralServerPrefix) + " "
                    + UITextHandler.GetI18ValueForKey(isCommonOTP ? I18Keys.I18_OTPPathCentralServerSuffix_TOTP_COMM : I18Keys.I18_OTPPathCentralServerSuffix_TOTP_DEVICE_SPECIFIC);
                this.MobileAppPath.Text = UITextHandler.GetI18ValueForKey(I18Keys.I18_MobileAppLabel) + " "
                    + UITextHandler.GetI18ValueForKey(isCommonOTP ? I18Keys.I18_OTPPathMobileApp_TOTP_COMM : I18Keys.I18_OTPPathMobileApp_TOTP_DEVICE_SPECIFIC);
                this.EnterTOTP.Text = UITextHandler.GetI18ValueForKey(I18Keys.I18_EnterTOTP);
                this.VerifyBtn.Content = UITextHandler.GetI18ValueForKey(I18Keys.I18_Verify);
                this.CloseBtn.Content = UITextHandler.GetI18ValueForKey(I18Keys.I18_Close);
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        private void VerifyBtn_Click(object sender, RoutedEventArgs e)
        {
            // While locked, Verify neither checks nor counts the code; DateTime.MinValue means
            // never locked.
            if (DateTime.Now < lockedUntil)
            {
                ShowMaxAttemptReached();
                return;
            }
            string code = TOTPBox.Text.Trim();
            // Codes that are not six ASCII digits are refused before the secret is read and do not
            // count as attempts. Trim lets " 123456 " through, while "12345" and "12a456" fail.
            if (!Regex.IsMatch(code, "^[0-9]{6}$"))
            {
                setStatusText(UITextHandler.GetI18ValueForKey(I18Keys.I18_TOTPInvalid));
                return;
            }

            if (!IsValidTotp(code))
            {
                failedAttempts++;
                // Copied so the background report carries the count of this attempt even if a
                // later click changes the field first.
                int attemptCount = failedAttempts;
                Task.Factory.StartNew(() => { uemsuninstallwrapper_obj.PostUninstallAttemptToServer(attemptCount); });
                if (failedAttempts >= MaxAttempts)
                {
                    // The fifth wrong code resets the count and locks Verify for 15 minutes. For
                    // example, a fifth miss at 10:00 shows 10:15, and after that five new tries
                    // are allowed.
                    failedAttempts = 0;
                    lockedUntil = DateTime.Now.AddMinutes(15);
                    ShowMaxAttemptReached();
                    return;
                }
                // After three misses this shows 5 - 3 = 2 attempts remaining.
                setStatusText(UITextHandler.GetI18ValueForKey(I18Keys.I18_IncorrectOTP) + Environment.NewLine
                    + UITextHandler.GetI18ValueForKey(I18Keys.I18_AttemptRemaining) + " " + (MaxAttempts - failedAttempts));
                return;
            }

            // Both buttons are disabled so that neither a second uninstall nor closing the window
            // can start mid-run.
            this.VerifyBtn.IsEnabled = false;
            this.CloseBtn.IsEnabled = false;
            this._mainWindow.StartProcessing();
            setStatusText(UITextHandler.GetI18ValueForKey(I18Keys.I18_Uninstallprogress));
            Task.Factory.StartNew(() =>
            {
                // The verified code goes on to the wrapper, unlike the empty string of the
                // recovery path.
                int returnCode = uemsuninstallwrapper_obj.UninstallAgent(code);
                Application.Current.Dispatcher.Invoke((Action)(() => this._mainWindow.ShowResult(returnCode, I18Keys.I18_SuccessUnInstall)));
            });
        }

        /// <summary>
        /// RFC 6238 check (30 s, 6 digits, SHA-1, one step either side) against the Base32 secret
        /// in the secure store. A missing or unreadable secret matches no code.
        /// </summary>
        private bool IsValidTotp(string code)
        {
            try
            {
                Totp totp = new Totp(Base32Encoding.ToBytes(UEMSAgentCryptoUtilAccessor.RetrieveSecureData("UninstallTOTPKey")));
                long timeStepMatched;
                return totp.VerifyTotp(code, out timeStepMatched, VerificationWindow.RfcSpecifiedNetworkDelay);
            }
            catch (Exception ex)
            {
                ECLogger.ErrorLog("IsValidTotp : Exception caught : {0}", ex.Message);
                return false;
            }
        }

        private void ShowMaxAttemptReached()
        {
            // lockedUntil is local time, shown as 24-hour hours and minutes.
            setStatusText(UITextHandler.GetI18ValueForKey(I18Keys.I18_MaxAttempt) + Environment.NewLine
                + UITextHandler.GetI18ValueForKey(I18Keys.I18_Timeout) + " " + lockedUntil.ToString("HH:mm"));
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this._mainWindow.Close();
        }

        private void setStatusText(string text)
        {
            // BeginInvoke lets this be called from any thread; the text is applied asynchronously.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                StatusText_content.Text = text;
                StatusText_content.Visibility = Visibility.Visible;
            }), System.Windows.Threading.DispatcherPriority.Render);
        }
    }
}
