namespace Dazzle.BaseClassLibrary.Network
{
    /// <summary>
    /// How a store is reached from where the device is: directly (inside the network) or through its gateway.
    /// </summary>
    public enum StoreReachabilityMode
    {
        Unknown,
        Internal,
        External
    }
}
