/*
 * Runs the uninstaller's main screen, which offers Repair and Uninstall, or only Uninstall when
 * repair is not allowed. Both actions disable the buttons, start the window's progress bar and run
 * the wrapper call on a background task. They then return to the UI thread to show the result
 * through MainWindow.ShowResult. A non-DS uninstall first syncs security settings. If protected
 * uninstall is on, it stops and leads to either a suspicious-attempt failure or TOTP verification
 * instead of uninstalling. On load, the screen fails over to FailureScreen when another instance
 * already holds the shared single-instance name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading.Tasks;
using Uninstaller.models;
using Uninstaller.AgentUtil;

namespace Uninstaller.UserControls
{
    /// <summary>
    /// Interaction logic for HomeScreen.xaml
    /// </summary>
    public partial class HomeScreen : UserControl
    {
        private MainWindow _mainWindow;
        /// <summary>
        /// Created with false, while App's silent paths create it with true.
        /// </summary>
        private UEMSUninstallWrapper uemsuninstallwrapper_obj;
        private TimerUtil timerUtilObj;
        /// <summary>
        /// Read once in the constructor. It decides both the button layout here and the texts
        /// chosen on load.
        /// </summary>
        bool isRepairAllowed;
        public HomeScreen(MainWindow mainWindow)
        {
            InitializeComponent();
            this._mainWindow = mainWindow;

            this.uemsuninstallwrapper_obj = new UEMSUninstallWrapper(false);
            this.Loaded += UserControl_Loaded;
            this.timerUtilObj = new TimerUtil();

            // Example: if isRepairAllowed returns false, the Repair button is collapsed and
            // Uninstall is enabled with a #007BFF background and white text.
            isRepairAllowed = uemsuninstallwrapper_obj.isRepairAllowed();
            if (!isRepairAllowed)
            {
                this.RepairBtn.Visibility = Visibility.Collapsed;
                this.SetBtnProperty(this.UninstallBtn, true,
                    (Color)ColorConverter.ConvertFromString("#007BFF"),
                    Colors.White);
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This name is the same one InstallerHomeScreen uses, so the installer and the
            // uninstaller screens exclude each other.
            if (!InstanceHandler.EnsureSingleInstance("9b723349-8616-442e-9340-aa4678e0ee95"))
            {
                timerUtilObj.StartTimer(5);
                // This handler already runs on the UI thread, so Invoke executes the navigation at
                // once.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    this._mainWindow.Navigate(new FailureScreen(this._mainWindow, I18Keys.I18_AnotherInstanceRunning));
                }));
            }

            // There is no return after the navigation above, so this text setup is still queued
            // for this control even after it has been replaced.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (this.isRepairAllowed)
                {
                    this.RepairOrUninstall.Text = UITextHandler.GetI18ValueForKey(I18Keys.I18_RepairOrUninstall);
                    this.HomeScreenContent.Text = UITextHandler.GetI18ValueForKey(I18Keys.I18_HomeScreenContent);
                    this.RepairBtn.Content = UITextHandler.GetI18ValueForKey(I18Keys.I18_Repair);
                    this.UninstallBtn.Content = UITextHandler.GetI18ValueForKey(I18Keys.I18_Uninstall);
                }
                else
                {
                    this.RepairOrUninstall.Text = UITextHandler.GetI18ValueForKey(I18Keys.I18_UninstallContentTitle);
                    this.HomeScreenContent.Text = UITextHandler.GetI18ValueForKey(I18Keys.I18_HomeScreenUninstallContent);
                    // The Repair caption is set even when that button is collapsed.
                    this.RepairBtn.Content = UITextHandler.GetI18ValueForKey(I18Keys.I18_Repair);
                    this.UninstallBtn.Content = UITextHandler.GetI18ValueForKey(I18Keys.I18_Uninstall);
                }
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        private void RepairBtn_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons are disabled before the work starts, so a second click cannot start
            // another run.
            this.SetBtnProperty(this.UninstallBtn, false, (Color)ColorConverter.ConvertFromString("#F5F5F5"),
                Colors.Gray);
            this.SetBtnProperty(this.RepairBtn, false, (Color)ColorConverter.ConvertFromString("#F5F5F5"),
                Colors.Gray);
            this._mainWindow.StartProcessing();
            this.setStatusText(I18Keys.I18_Repairprogress);

            Task.Factory.StartNew(() =>
            {
                // DS and agent installs use different repair calls, and both return a code that
                // ShowResult interprets.
                int returnCode = GlobalVariables.isDS ? uemsuninstallwrapper_obj.RepairDS() : uemsuninstallwrapper_obj.RepairAgent();
                // The result is marshalled back to the UI thread because ShowResult changes
                // controls and navigates.
                Application.Current.Dispatcher.Invoke((Action)(() => this._mainWindow.ShowResult(returnCode, I18Keys.I18_SuccessRepair)));
            });
        }

        private void UninstallBtn_Click(object sender, RoutedEventArgs e)
        {
            this.SetBtnProperty(this.UninstallBtn, false, (Color)ColorConverter.ConvertFromString("#F5F5F5"),
                Colors.Gray);
            this.SetBtnProperty(this.RepairBtn, false, (Color)ColorConverter.ConvertFromString("#F5F5F5"),
                Colors.Gray);
            this._mainWindow.StartProcessing();

            Task.Factory.StartNew(() =>
            {
                if (GlobalVariables.isDS)
                {
                    // This call is safe from the background task because setStatusText queues its
                    // update through BeginInvoke.
                    setStatusText(I18Keys.I18_Uninstallprogress);
                    int returnCode = uemsuninstallwrapper_obj.UninstallDS();
                    Application.Current.Dispatcher.Invoke((Action)(() => this._mainWindow.ShowResult(returnCode, I18Keys.I18_SuccessUnInstall)));
                    return;
                }

                // Security settings are synced first, ahead of the protected-uninstall check
                // below.
                uemsuninstallwrapper_obj.SyncAgentSecuritySettings();
                if (uemsuninstallwrapper_obj.isProtectedUninstallEnabled())
                {
                    // On the protected path no uninstall happens here. The progress bar is stopped
                    // and the user is sent to either a failure screen or TOTP verification.
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        this._mainWindow.StopProcessing();
                        if(uemsuninstallwrapper_obj.isSuspiciousAttempt())
                        {
                            this._mainWindow.Navigate(new FailureScreen(this._mainWindow, I18Keys.I18_SuspiciousAttempt));
                        }
                        else
                        {
                            this._mainWindow.Navigate(new TOTPVerificationScreen(this._mainWindow));
                        }
                    }));
                    // This return keeps the unprotected uninstall below from also running.
                    return;
                }
                setStatusText(I18Keys.I18_Uninstallprogress);
                // Unprotected agent uninstall runs directly with an empty string argument. Its
                // code goes to ShowResult like the repair path.
                int returnCode2 = uemsuninstallwrapper_obj.UninstallAgent(string.Empty);
                Application.Current.Dispatcher.Invoke((Action)(() => this._mainWindow.ShowResult(returnCode2, I18Keys.I18_SuccessUnInstall)));
            });
        }

        private void SetBtnProperty(Button btn, bool isEnabled, Color background, Color foreground)
        {
            btn.IsEnabled = isEnabled;
            // New brushes are created on each call rather than shared between buttons.
            btn.Background = new SolidColorBrush(background);
            btn.Foreground = new SolidColorBrush(foreground);
        }
        private void setStatusText(string I18Key)
        {
            // The update is queued with BeginInvoke, so the method can be called from any thread.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                StatusText_content.Text = UITextHandler.GetI18ValueForKey(I18Key);
                StatusText_content.Visibility = Visibility.Visible;
            }), System.Windows.Threading.DispatcherPriority.Render);
        }
    }
}
