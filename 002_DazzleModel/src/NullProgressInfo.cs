/*
 * Provides a do-nothing progress object through one shared instance. It reports no job, zero
 * percent, not in progress and no error, and its commands are empty.
 */
using System.Xml;

namespace Dazzle.Model
{
    /// <summary>
    /// Dummy implementation of ProgressInfo.
    /// </summary>
    public class NullProgressInfo : ObservableBase, IProgressInfo, IDbDump
    {
        private NullProgressInfo() { }

        public static IProgressInfo Singleton { get { return Instance; } }

        private static readonly IProgressInfo Instance = new NullProgressInfo();

        public JobType Job { get { return JobType.None; } }

        public double Percentage { get { return 0; } }

        public bool InProgress { get { return false; } }

        public ProgressErrorType ErrorType { get { return ProgressErrorType.None; } }

        public void CancelAllErrors() { }
        public void CancelAllErrorsStatusOnly() { }


        public void Retry() { }


        public void Cancel() { }

        /// <summary>
        /// Dumps this object as a child element named NullProgressInfo under parent, then lets
        /// DbDumpSelf fill that element.
        /// </summary>
        public override void DbDumpChild(XmlElement parent, string options)
        {
            XmlElement npiInfo = Utils.AppendChild(parent, "NullProgressInfo");
            DbDumpSelf(npiInfo, options);
        }
    }
}
