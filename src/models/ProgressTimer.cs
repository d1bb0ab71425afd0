using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Uninstaller.models
{
    /// <summary>
    /// Moves a progress bar on while work runs: by step below slowFrom, then by 1, never past
    /// maxValue. It stops once CanExecuteProgressBar is false.
    /// </summary>
    public class ProgressTimer
    {
        public bool CanExecuteProgressBar;
        private DispatcherTimer progressTimer;

        public void InitProgress(ProgressBar bar, int step, int slowFrom, int intervalMs, int maxValue)
        {
            progressTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(intervalMs) };
            progressTimer.Tick += (sender, e) =>
            {
                if (!CanExecuteProgressBar)
                {
                    progressTimer.Stop();
                    return;
                }
                bar.Value = Math.Min(bar.Value + (bar.Value < slowFrom ? step : 1), maxValue);
            };
            progressTimer.Start();
        }
    }
}
