using System;

namespace Dazzle.Model
{
    /// <summary>
    /// Errors that occur while trying to communicate with resources/AG.
    /// </summary>
    public class CommsError : Exception
    {
        /// <summary>
        /// This is kept as object so any provider can be passed in. Site exposes it only when it
        /// implements IProvider.
        /// </summary>
        private readonly object site;

        /// <summary>
        /// Flag if this errors with store not found i.e. HTTP 404 should always be displayed as store communication errors.
        /// </summary>
        public bool ShowAsCouldNotContactStore { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="site">Provider that this Exception corresponds to.</param>
        /// <param name="msg"></param>
        /// <param name="credsProblem"></param>
        /// <param name="innerException"></param>
        /// <param name="showAsCouldNotContactStore">Flag if this errors with store not found i.e. HTTP 404 should always be displayed as store communication errors.</param>
        public CommsError(object site, string msg, CredentialsFailure credsProblem, Exception innerException, bool showAsCouldNotContactStore)
            : base(msg, innerException)
        {
            // With this constructor, FailureType and ErrorId are left at their defaults.
            this.site = site;
            this.CredentialsProblem = credsProblem;
            this.ShowAsCouldNotContactStore = showAsCouldNotContactStore;
        }

        /// <summary>
        /// This is the same as the constructor above, but it also sets FailureType.
        /// </summary>
        public CommsError(object site, string msg, CredentialsFailure credsProblem, Exception innerException, ErrorType eType, bool showAsCouldNotContactStore)
            : base(msg, innerException)
        {
            this.site = site;
            this.CredentialsProblem = credsProblem;
            this.ShowAsCouldNotContactStore = showAsCouldNotContactStore;
            this.FailureType = eType;
        }

        /// <summary>
        /// This is the fullest constructor, setting FailureType and ErrorId as well.
        /// </summary>
        public CommsError(object site, string msg, CredentialsFailure credsProblem, Exception innerException, ErrorType eType, string errorId, bool showAsCouldNotContactStore)
            : base(msg, innerException)
        {
            this.site = site;
            this.CredentialsProblem = credsProblem;
            this.ShowAsCouldNotContactStore = showAsCouldNotContactStore;
            this.FailureType = eType;
            this.ErrorId = errorId;
        }

        /// <exclude />
        public CommsError(object site, string msg, CredentialsFailure credsProblem, Exception innerException)
            : base(msg, innerException)
        {
            // With this constructor, ShowAsCouldNotContactStore stays false and no FailureType is
            // set.
            this.site = site;
            this.CredentialsProblem = credsProblem;
        }

        /// <exclude />
        public CommsError(object site, string msg)
            : this(site, msg, CredentialsFailure.None, null)
        { }

        /// <exclude />
        public CommsError(object site, string msg, string errorId)
            : this(site, msg, CredentialsFailure.None, null)
        {
            // The base message and inner exception are set by the chained constructor first, and
            // only then is ErrorId assigned.
            ErrorId = errorId;
        }

        /// <exclude />
        public CommsError(object site, string msg, CredentialsFailure credentialsFailure)
            : this(site, msg, credentialsFailure, null)
        { }

        /// <exclude />
        public CommsError(object site, string msg, Exception innerException)
            : this(site, msg, CredentialsFailure.None, innerException)
        { }

        /// <exclude />
        public CommsError(object site, string msg, bool wasCertificateError)
            : this(site, msg)
        {
            // With this constructor there is no credentials failure and no inner exception.
            this.WasCertificateError = wasCertificateError;
        }

        public CommsError(object site, string errMsg, CredentialsFailure credentialsFailure, ErrorType errType)
            :this(site, errMsg, credentialsFailure)
        {
            FailureType = errType;
        }

        /// <summary>
        /// Gets the provider that is associated with this error.
        /// </summary>
        public IProvider Site
        {
            // If the site object does not implement IProvider, this returns null.
            get { return (site is IProvider) ? (IProvider)site : null; }
        }

        /// <summary>
        /// Gets whether any credential related errors occurred.
        /// </summary>
        public CredentialsFailure CredentialsProblem { get; private set; }

        /// <summary>
        /// Gets the failure kind.
        /// </summary>
        public ErrorType FailureType { get; set; }

        /// <summary>
        /// Gets whether the credentials should be updated and the request retried.
        /// </summary>
        public bool UpdateCredentialsAndRetry
        {
            // This is true exactly when there is a credentials failure other than
            // Cancelled.
            get { return CredentialsProblem != CredentialsFailure.None && CredentialsProblem != CredentialsFailure.Cancelled; }
        }

        /// <summary>
        /// Gets whether the credentials were specifically cancelled.
        /// </summary>
        public bool WasCancelled { get { return CredentialsProblem == CredentialsFailure.Cancelled; } }

        /// <summary>
        /// Gets whether this Exception was due to a certificate problem.
        /// </summary>
        public bool WasCertificateError { get; private set; }

        /// <summary>
        /// Web Exceptions generated by the failures. For longterm fix we can move the exception handling Errors to Lifecycle.Connection
        /// </summary>
        public string ErrorId { get; private set; }
    }
}
