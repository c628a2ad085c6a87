using Dazzle.LaunchUtils.PersistentICA;
using Dazzle.Logger;

namespace Dazzle.LaunchUtils
{
    /// <summary>
    /// The launcher's connection to the session manager's events.
    /// </summary>
    public class SessionManager
    {
        private static readonly SessionManager instance = new SessionManager();

        public static SessionManager Instance => instance;

        public PersistentICAManager PersistentICAManager { get; private set; }

        /// <summary>
        /// Connects to the session manager (once), so that the end of a session reaches the
        /// persistent ICA manager's handlers.
        /// </summary>
        public void RegisterPersistentICA(PersistentICAManager manager)
        {
            PersistentICAManager = manager;
            CCM.CCM.GetConnection(Config.ObrotroICAPath);
            Tracer.PersistentICA.Trace("Persistent ICA registered with the session manager");
        }
    }
}
