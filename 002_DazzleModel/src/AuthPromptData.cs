namespace Dazzle.Model
{
  /// <summary>
  /// Cancelled is 0, so an unset value reads as cancelled.
  /// </summary>
  public enum CredChangeStatus
  {
    Cancelled = 0,
    CredsSupplied,
    NoSupportedAuthMethod
  }

  /// <summary>
  /// Chooses which credential prompt, if any, is shown.
  /// </summary>
  public enum ObrotroOnlinePromptMode
  {
    FreeTrial,  // Prompt for online service logon credentials
    Corporate,  // Prompt for Corporate Logon
    NoPrompt,   // No prompt
    None = NoPrompt,
  }
}
