namespace Uninstaller.UserControls
{
    /// <summary>
    /// FailureScreen's twin for a finished repair, uninstall or install: it shows the text of the
    /// given key once loaded.
    /// </summary>
    public class SuccessScreen : FailureScreen
    {
        public SuccessScreen(MainWindow mainWindow, string I18KeyName) : base(mainWindow, I18KeyName)
        {
        }
    }
}
