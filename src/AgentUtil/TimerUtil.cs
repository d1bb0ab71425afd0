using System;
using System.Windows;
using System.Windows.Threading;

namespace Uninstaller.AgentUtil
{
    public class TimerUtil
    {
        private DispatcherTimer shutdownTimer;

        /// <summary>
        /// Shuts the application down the given number of seconds later, on its dispatcher.
        /// </summary>
        public void StartTimer(int seconds)
        {
            shutdownTimer = new DispatcherTimer(TimeSpan.FromSeconds(seconds), DispatcherPriority.Normal, (sender, e) =>
            {
                shutdownTimer.Stop();
                Application.Current.Shutdown();
            }, Application.Current.Dispatcher);
            shutdownTimer.Start();
        }
    }
}
