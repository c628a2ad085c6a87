namespace UtilityDotNet
{
    /// <summary>
    /// The helper type CWAHelper stands for. No caller uses it through this interface yet.
    /// </summary>
    public interface ICWAHelper
    {
    }
}
