namespace Accounts
{
    /// <summary>Status of a reply envelope sent to the page; the numbers are what the page reads.</summary>
    public enum ResponseStatusEnum
    {
        Success = 0,
        Error = 1
    }
}
