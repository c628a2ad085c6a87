/*
 * Explicit values 0 to 12. Cancelled, not None, is 0, so the default value is Cancelled.
 */
namespace Dazzle.Model
{
  public enum CredentialsFailure
  {
    Cancelled = 0,
    None = 1,
    BadCredentials = 2,
    PasswordExpired = 3,
    AccountExpired = 4,
    AccountLockedOut = 5,
    AccountDisabled = 6,
    OutsideLogonHours = 7,
    AuthenticatorError = 8,
    AuthDomainChanged = 9,
    CanAuthenticate = 10,
    AuthenticationServerUnreachable = 11,
    AuthDomainDeleted = 12,
  }
}
