namespace Dazzle.Model
{
    /// <summary>
    /// A marker a resource carries (its place in the user's ordering).
    /// </summary>
    public interface IMarker
    {
    }
}
