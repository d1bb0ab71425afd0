/*
 * Runs the installer's start screen. After a single-instance check, the user or a forced run
 * starts the install. The install runs by sending INSTALL_START over the window's pipe and polling
 * for replies on a background task. Each reply is a comma-separated list of key:value pairs,
 * parsed into action, value and msg. PROGRESS replies update the status text and the bar.
 * INSTALL_SUCCESS or INSTALL_FAILED sends INSTALL_STOP, hides the bar and navigates to the success
 * or failure screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Uninstaller.models;
using System.Threading.Tasks;
using Uninstaller.AgentUtil;

namespace Uninstaller.UserControls
{
    /// <summary>
    /// Interaction logic for InstallerHomeScreen.xaml
    /// </summary>
    public partial class InstallerHomeScreen : UserControl
    {
        private MainWindow _mainWindow;
        private TimerUtil timerUtilObj;
        public InstallerHomeScreen(MainWindow mainWindow)
        {
            InitializeComponent();
            this._mainWindow = mainWindow;
            this.Loaded += UserControl_Loaded;
            this.timerUtilObj = new TimerUtil();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This name is shared with HomeScreen. If another instance holds it, the screen
            // switches to the failure view and returns before any install can start.
            if (!InstanceHandler.EnsureSingleInstance("9b723349-8616-442e-9340-aa4678e0ee95"))
            {
                timerUtilObj.StartTimer(5);

                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    this._mainWindow.Navigate(new FailureScreen(this._mainWindow, I18Keys.I18_AnotherInstanceRunning));
                }));
                return;
            }
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.HomeScreenContent.Text = UITextHandler.GetI18ValueForKey(I18Keys.I18_InstallerHomeScreenContent);
                this.InstallApp.Text = UITextHandler.GetI18ValueForKey(I18Keys.I18_installSetup);
            }), System.Windows.Threading.DispatcherPriority.Render);
            // In force mode the install starts without a click. Loaded priority is lower than
            // Render, so the texts above are set first.
            if(UninstallerProp.isForceUninstall)
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    this.InstallNowBtn.IsEnabled = false;
                    // The button is disabled before the handler is called directly, so no user
                    // click can start a second run.
                    InstallNowBtn_Click(this.InstallNowBtn, new RoutedEventArgs());
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }

        private void InstallNowBtn_Click(object sender, RoutedEventArgs e)
        {
            // Example: action:"PROGRESS",value:40,msg:"Copying" yields ("PROGRESS", 40,
            // "Copying"). A missing key keeps its default of "" or 0, and a value that does not
            // parse leaves 0.
            Func<string, Tuple<string,int,string>> ParseMessage = input =>
            {
                int value=0;
                string msg="";
                string action="";
                string[] items = input.Split(',');
                foreach (var item in items)
                {
                    // The pair is split at the first colon only, so a colon inside a message is
                    // kept. A comma inside a message still splits it, because the pairs are split
                    // on commas first.
                    string[] kv = item.Split(new[] { ':' }, 2);
                    if (kv[0] == "value") int.TryParse(kv[1], out value);
                    if (kv[0] == "msg") msg = kv[1].Trim(new[] { '"' });
                    if (kv[0] == "action") action = kv[1].Trim(new[] { '"' });
                }
                return Tuple.Create(action, value, msg);
            };

            SetBtnProperty(InstallNowBtn, false, (Color)ColorConverter.ConvertFromString("#F5F5F5"), Colors.Gray);
            setStatusText(I18Keys.I18_Installprogress);
            Task.Factory.StartNew(() =>
            {
                // The install is started by this command, and the replies are read in the loop
                // below.
                this._mainWindow.sendpipestatus("INSTALL_START");
                // The loop only ends on INSTALL_SUCCESS or INSTALL_FAILED. Empty replies and any
                // other action are ignored and polled again.
                while (true)
                {
                    string message = this._mainWindow.getStatusOfInstall();
                    if (message.Length > 0)
                    {
                        var result = ParseMessage(message);
                        string action = result.Item1;
                        int value = result.Item2;
                        string msg = result.Item3;

                        if (action == "INSTALL_SUCCESS")
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                // The received msg is passed as a key to UITextHandler, so the
                                // text shown is whatever that lookup returns for it.
                                setStatusText(msg);
                            }));

                            // INSTALL_STOP is sent from the background thread after the final
                            // status update and before the navigation.
                            this._mainWindow.sendpipestatus("INSTALL_STOP");

                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {  
                                this._mainWindow.setprogress(0);
                                this._mainWindow.Navigate(new SuccessScreen(this._mainWindow, I18Keys.I18_SuccessInstall));
                            }));
                            break;
                        }
                        else if (action == "INSTALL_FAILED")
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                
                                setStatusText(msg);
                            }));

                            this._mainWindow.sendpipestatus("INSTALL_STOP");

                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                this._mainWindow.setprogress(0);
                                // FailureScreen receives the pipe message as its lookup key.
                                this._mainWindow.Navigate(new FailureScreen(this._mainWindow, msg));
                            }));
                            break;
                        }
                        else if (action == "PROGRESS")
                        {
                            Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                setStatusText(msg);
                                // A PROGRESS reply with value 0, or with no value, hides the bar
                                // through setprogress.
                                this._mainWindow.setprogress(value);
                            }));
                        }
                    }
                }
            });
        }

        private void SetBtnProperty(Button btn, bool isEnabled, Color background, Color foreground)
        {
            btn.IsEnabled = isEnabled;
            btn.Background = new SolidColorBrush(background);
            btn.Foreground = new SolidColorBrush(foreground);
        }
        private void setStatusText(string I18Key)
        {
            // Queued with BeginInvoke, so the method can be called from the polling task as well
            // as from the UI thread.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                StatusText_content.Text = UITextHandler.GetI18ValueForKey(I18Key);
                StatusText_content.Visibility = Visibility.Visible;
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        
    }
}
