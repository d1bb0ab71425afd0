/*
 * Hosts the single window that switches between screens by replacing CurrentView, which XAML binds
 * through PropertyChanged. In installer mode it creates the install wrapper and connects its pipe
 * on a background task. The screens then exchange pipe messages through sendpipestatus and
 * getStatusOfInstall. In uninstaller mode it opens either the recovery screen or the home screen.
 * Screens drive the shared progress bar through StartProcessing, setprogress, StopProcessing and
 * ShowResult.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Uninstaller.models;
using System.Windows.Controls;
using Uninstaller.UserControls;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Uninstaller
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the screen currently shown. It is only replaced through the property
        /// so the binding is notified.
        /// </summary>
        UserControl _currentView;

        public UserControl CurrentView
        {
            get { return _currentView; }
            set
            {
                _currentView = value;
                OnPropertyChanged("CurrentView");
            }
        }

        public MainWindow()
        {
            InitializeComponent();
            // The window is its own binding source, so a XAML binding to CurrentView resolves
            // against this class.
            this.DataContext = this;
            if (GlobalVariables.isInstaller)
            {
                _UEMSInstallWrapper = new UEMSInstallWrapper();
                // The pipe connects off the UI thread so the constructor does not wait on it. In
                // uninstaller mode _UEMSInstallWrapper stays null, so the pipe methods below are
                // usable only in installer mode.
                Task.Factory.StartNew(() => { _UEMSInstallWrapper.connectPipe(); });
                CurrentView = new InstallerHomeScreen(this);
            }
            else
            {
                // Recovery mode replaces the home screen, which offers Repair and Uninstall.
                if (UninstallerProp.isRecoveryUninstall)
                {
                    CurrentView = new RecoveryScreen(this);
                }
                else
                {
                    CurrentView = new HomeScreen(this);
                }
            }
            this.Loaded += MainWindow_Loaded;
        }
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The brand text is set through the dispatcher at Render priority once the window has
            // loaded.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.Branding.Text = GlobalVariables.ProductBrandName;
            }), DispatcherPriority.Render);
        }
        /// <summary>
        /// Every screen change goes through here, so the PropertyChanged notification always fires.
        /// </summary>
        public void Navigate(UserControl view)
        {
            this.CurrentView = view;
        }
        

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check covers the case where nothing has subscribed yet.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the window by dragging with the left mouse button.
            this.DragMove();
        }

        private void OnCloseButtonClicked(object sender, EventArgs e)
        {
            Close();
        }

        private UEMSInstallWrapper _UEMSInstallWrapper;
        private ProgressTimer progressTimer;

        /// <summary>
        /// A new ProgressTimer is created on each call. StopProcessing uses this field, so it must
        /// not be called before the first StartProcessing.
        /// </summary>
        public void StartProcessing()
        {
            this.progressTimer = new ProgressTimer();
            ProgressIndicator.Visibility = Visibility.Visible;
            ProgressIndicator.Value = 2;
            progressTimer.CanExecuteProgressBar = true;
            // The timer advances the bar on its own after it is enabled here. The numeric
            // arguments are passed to InitProgress unchanged.
            progressTimer.InitProgress(ProgressIndicator, 10, 50, 600, 80);
        }

        public void setprogress(int value)
        {
            // A value of 0 hides the bar. Any other value shows it at that value, for example 40
            // shows the bar at 40.
            if(value == 0)
                ProgressIndicator.Visibility = Visibility.Hidden;
            else
                ProgressIndicator.Visibility = Visibility.Visible;
            ProgressIndicator.Value = value;
        }

        public void StopProcessing()
        {
            ProgressIndicator.Visibility = Visibility.Hidden;
            // The bar is reset to 2, the same start value StartProcessing uses, and the timer is
            // told to stop advancing it.
            ProgressIndicator.Value = 2;
            progressTimer.CanExecuteProgressBar = false;
        }

        /// <summary>
        /// Ends the progress and shows the outcome of a run: 1618 is the Windows Installer code for
        /// another installation already in progress. Any other return code is shown as success.
        /// </summary>
        public void ShowResult(int returnCode, string successKey)
        {
            // Stops the timer-driven progress before switching screens, which relies on
            // StartProcessing having run first.
            StopProcessing();
            if (returnCode == 1618)
            {
                Navigate(new FailureScreen(this, I18Keys.I18_AnotherInstallProgress));
                return;
            }
            Navigate(new SuccessScreen(this, successKey));
        }

        public string getStatusOfInstall()
        {
            // Returns whatever the wrapper read from the pipe. The installer screen treats an
            // empty string as nothing to act on.
            return _UEMSInstallWrapper.ReceivePipe();
        }

        public void sendpipestatus(string msg)
        {
            // Passes a command string such as INSTALL_START or INSTALL_STOP to the install
            // wrapper.
            _UEMSInstallWrapper.sendpipe(msg);
        }
    }

}
