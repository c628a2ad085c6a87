using System.Collections.Generic;

namespace Dazzle.Model
{
    /// <summary>
    /// A job that is sent to the service to stage packages and launch extensions.
    /// 
    /// These properties need to all be public as they are used by the interop component for passing the jobs downstream.
    /// All must marked with a public doc comment as well so the comment system will tokenise them appropriately.
    /// </summary>
    public class InstallerJob
    {
        /// <summary>
        /// Status enums of an installer job.
        /// </summary>
        public enum Status
        {
            /// <summary>
            /// eg. - Cancel
            /// </summary>
            Cancel = 0,
            /// <summary>
            /// eg. - error
            /// </summary>
            Error = 1,
            /// <summary>
            /// Specifies that there was no package to ask to download
            /// </summary>
            Installed_NoDownload = 2,
            /// <summary>
            /// Specifies that there was a package to ask the user to download.
            /// </summary>
            Installed_DownloadRequired = 3,
            /// <summary>
            /// Specifies that there was no package to install.
            /// </summary>
            LaunchNotInstall = 4,

            /// <summary>
            /// Not applicable eg. no package
            /// </summary>
            NotApplicable = 5,

            /// <summary>
            /// Nothing was left to do: the resource is ready.
            /// </summary>
            Success = 6
        };

        /// <summary>
        /// Indicates whether this is the initial per-user subscribe or a subscribe triggered by the user.
        /// </summary>
        public bool IsInitialSubscribe;

        /// <summary>
        /// The name (cmd /A) of an application or a desktop.
        /// </summary>
        public string ProgramName;

        /// <summary>
        /// A description of the application or desktop.
        /// </summary>
        public string ProgramDescription;

        /// <summary>
        /// An icon for the application or desktop.
        /// </summary>
        public IIcon ProgramIcon;

        /// <summary>
        /// The internal ID (as is present in ctxsta.conf) of the application or desktop.
        /// </summary>
        public string CtxId;

        /// <summary>
        /// Application sort order
        /// </summary>
        public string DisplayOrder;

        /// <summary>
        /// The publisher of the application or desktop.
        /// </summary>
        public string Publisher;

        /// <summary>
        /// The different types that the application or desktop can be accessed. eg. - MSI
        /// </summary>
        public IList<string> ClientTypes;

        /// <summary>
        /// Returns a string in the format:
        /// storeguid.CtxId{initial|subscribe},broker\CtxId
        /// 
        /// If initial or subscribe
        ///     - {num} is the subscribe sequence number
        /// else
        ///     - broker is ServiceConfig
        /// </summary>
        public string IDForICALaunch;


        /// <summary>
        /// Returns a string in the format:
        /// storeid/unauthenticated/application/{ctxid}
        /// 
        /// On Linux, The above string ends with '/launch'
        /// </summary>
        public string IDForRadeLaunch;

        /// <summary>
        /// Typically a self-service helpdesk support site.
        /// </summary>
        public string ContentAddress;

        /// <summary>
        /// Typically a self-service helpdesk support website. Serverside tracking added for analytics purposes.
        /// </summary>
        public string ContentSSOAddress;

        /// <summary>
        /// Unused.
        /// </summary>
        public IResource Resource;

        /// <summary>
        /// Generic component value
        /// </summary>
        public string AddRemoveProgramsRegistryKey;

        /// <summary>
        /// Due to property change in transaction.cs causing crash hence making as member variable
        /// </summary>
        public bool CreateUninstallEntry = true;

        /// <summary>
        /// Unused.
        /// </summary>
        public bool StartVPN;

        /// <summary>
        /// The URL that the user uses to browse.
        /// </summary>
        public string StorefrontAddress;

        /// <summary>
        /// The file associations that the app has.
        /// </summary>
        public IList<FileType> FileTypes = new List<FileType>();

        /// <summary>
        /// Indicates whether the file associations should be used or not.
        /// </summary>
        public bool Vprefer;

        /// <summary>
        /// The start-menu entry.
        /// </summary>
        public StartMenuEntry StartMenuEntry = new StartMenuEntry();

        /// <summary>
        /// The path to the icon file.
        /// </summary>
        public string IconFilePath;

        /// <summary>
        /// Launcher methods to be used for an app
        /// </summary>
        public string regLauncherKey;

        /// <summary>
        /// Launcher methods to be used for an app
        /// </summary>
        public string regLauncherValue;

        /// <summary>
        /// Launcher program name
        /// </summary>
        public string LauncherProgram;

        /// <summary>
        /// Launcher program args like Username & Password
        /// </summary>
        public IList<string> LauncherProgramArgs = new List<string>();

        /// <summary>
        /// Uninstall may depend on these files
        /// </summary>
        public IList<string> FilesToUninstall = new List<string>();

        /// <summary>
        /// properties to be added as pair <key, values>
        /// </summary>
        public IList<KeyValuePair<string, object>> RegPropertiesToAdd = new List<KeyValuePair<string, object>>();

        /// <summary>
        /// On Job Complete Action. Invoke this this job is completed.
        /// It is required for E2E launch flow
        /// </summary>
        public System.Action OnComplete;

        /// <exclude />
        public override string ToString()
        {
            // This returns null when CtxId is not set.
            return CtxId;
        }
    }
}
