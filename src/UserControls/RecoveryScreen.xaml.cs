/*
 * Recovery path of the uninstall UI. On load it claims the single-instance mutex and sets the
 * localised texts. On Verify it checks the entered code with RecoveryCodeHandler; on a match it
 * runs UEMSUninstallWrapper.UninstallAgent on a worker thread and passes the return code to
 * MainWindow.ShowResult back on the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using Uninstaller.models;
using Uninstaller.AgentUtil;

namespace Uninstaller.UserControls
{
    /// <summary>
    /// Interaction logic for RecoveryScreen.xaml: the agent is uninstalled once the recovery code
    /// entered is verified.
    /// </summary>
    public partial class RecoveryScreen : UserControl
    {
        private MainWindow _mainWindow;
        private TimerUtil timerUtilObj;
        private RecoveryCodeHandler recoveryCodeHandler;

        public RecoveryScreen(MainWindow mainWindow)
        {
            InitializeComponent();
            this._mainWindow = mainWindow;
            this.Loaded += UserControl_Loaded;
            this.timerUtilObj = new TimerUtil();
            this.recoveryCodeHandler = new RecoveryCodeHandler();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The same identifier as HomeScreen and InstallerHomeScreen.
            if (!InstanceHandler.EnsureSingleInstance("9b723349-8616-442e-9340-aa4678e0ee95"))
            {
                // If another copy holds the mutex, the application shuts down five seconds later
                // and the failure screen shows in the meantime.
                timerUtilObj.StartTimer(5);
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    this._mainWindow.Navigate(new FailureScreen(this._mainWindow, I18Keys.I18_AnotherInstanceRunning));
                }));
            }

            // Deferred through the dispatcher, so the texts are applied after Loaded returns.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.EnterRecoveryCode.Text = UITextHandler.GetI18ValueForKey(I18Keys.I18_EnterRecoverCode);
                this.VerifyBtn.Content = UITextHandler.GetI18ValueForKey(I18Keys.I18_Verify);
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        private void VerifyBtn_Click(object sender, RoutedEventArgs e)
        {
            string code = RecoveryCodeBox.Text;
            // An empty box just shows the prompt text again.
            if (string.IsNullOrEmpty(code))
            {
                setStatusText(I18Keys.I18_EnterRecoverCode);
                return;
            }
            if (!recoveryCodeHandler.VerifyCode(code))
            {
                setStatusText(I18Keys.I18_IncorrectCode);
                return;
            }

            // Disabled before the worker starts, so a second click cannot start a second
            // uninstall.
            this.VerifyBtn.IsEnabled = false;
            this._mainWindow.StartProcessing();
            setStatusText(I18Keys.I18_Uninstallprogress);
            Task.Factory.StartNew(() =>
            {
                // Built with true, where the TOTP screen passes false, and given an empty string
                // where that screen passes the verified code.
                UEMSUninstallWrapper uemsUninstallWrapper = new UEMSUninstallWrapper(true);
                int returnCode = uemsUninstallWrapper.UninstallAgent(string.Empty);
                // Invoke returns to the UI thread, which owns MainWindow.
                Application.Current.Dispatcher.Invoke((Action)(() => this._mainWindow.ShowResult(returnCode, I18Keys.I18_SuccessUnInstall)));
            });
        }

        private void setStatusText(string I18Key)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                StatusText_content.Text = UITextHandler.GetI18ValueForKey(I18Key);
                StatusText_content.Visibility = Visibility.Visible;
            }), System.Windows.Threading.DispatcherPriority.Render);
        }
    }
}
