namespace Dazzle.BaseClassLibrary.Network
{
    /// <summary>
    /// Where the machine is as seen from a store: inside its network or outside (through a gateway).
    /// </summary>
    public enum NetworkLocation
    {
        Internal,
        External
    }
}
