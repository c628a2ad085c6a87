namespace SSOnChecker
{
    /// <summary>Dependency injection holder class</summary>
    public static class Dependencies
    {
        /// <summary>Factory for created classes that implement IHttpRequest</summary>
        public static IHttpRequestFactory Http;

        /// <summary>
        /// Reader for the Registry
        /// </summary>
        public static IRegistryReader Registry;

        // static constructor for declarations/initialisations
        static Dependencies()
        {
            ResetToDefaults();
        }

        /// <summary>Sets depedencies back to their default values</summary>
        public static void ResetToDefaults()
        {
            Registry = new RegistryReader();
            Http = new HttpRequestFactory();
        }
    }
}
