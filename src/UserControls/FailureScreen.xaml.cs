/*
 * Shows a failure message whose text is looked up from the given key through UITextHandler when
 * the control loads. Callers pass either an I18Keys constant or, from the installer screen, a
 * message received over the pipe.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Uninstaller.models;

namespace Uninstaller.UserControls
{
    /// <summary>
    /// Interaction logic for FailureScreen.xaml
    /// </summary>
    public partial class FailureScreen : UserControl
    {
        private MainWindow _mainWindow;
        private string keyName;
        public FailureScreen(MainWindow mainWindow, string I18KeyName)
        {
            InitializeComponent();
            this._mainWindow = mainWindow;
            this.Loaded += UserControl_Loaded;
            // The key is only stored here and resolved later in UserControl_Loaded.
            this.keyName = I18KeyName;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                // The lookup runs through the dispatcher at Render priority, after the control has
                // loaded.
                this.MessageText.Text = UITextHandler.GetI18ValueForKey(keyName);
            }), System.Windows.Threading.DispatcherPriority.Render);
        }
    }
}
