/*
 * Simulates an install job for progress displays. Run resets the percentage to 1 and starts a 100
 * ms dispatcher timer, and each tick adds 5 until the value reaches 100, raising PropertyChanged
 * for Percentage and InProgress along the way. The error, retry and cancel members do nothing, and
 * one shared Singleton instance is exposed.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using System.Xml;

namespace Dazzle.Model
{
    public class DummyProgressInfo : IProgressInfo
    {
        public static readonly DummyProgressInfo Singleton = new DummyProgressInfo();

        private double percentage;

        private DispatcherTimer timer;

        public void Run()
        {
            // The timer is created only on the first Run and is bound to the dispatcher of the
            // calling thread. Later calls reuse it, so a second Run restarts the count from 1.
            if (timer == null)
            {
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(100);
                timer.Tick += timer_Tick;
            }

            percentage = 1;
            OnPropertyChanged("Percentage");
            OnPropertyChanged("InProgress");

            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            percentage += 5;
            // Starting from 1, twenty ticks reach 101, which is clamped to 100, so a run lasts
            // about two seconds.
            if (percentage >= 100)
            {
                timer.Stop();
                percentage = 100;
                OnPropertyChanged("InProgress");
            }
            OnPropertyChanged("Percentage");
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public JobType Job { get { return JobType.Install; } }

        public double Percentage { get { return percentage; } }

        public bool InProgress { get { return percentage < 100; } }

        public ProgressErrorType ErrorType { get { return ProgressErrorType.None; } }

        public void CancelAllErrors() { }
        public void CancelAllErrorsStatusOnly() { }

        public void Retry() { }

        public void Cancel() { }


        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion


        #region IDbDump Members

        public void DbDumpChild(XmlElement parent, string options)
        {
        }

        public void DbDumpSelf(XmlElement self, string options)
        {
        }


        #endregion
    }
}
