internal partial class Module1
{
    /// <summary><para>Translate a native GACS channel into the matching managed channel.</para></summary>
    /// <param name="nativeType">Native channel to translate.</param>
    /// <returns>Managed channel value.</returns>
    internal static MeldeTo.CLI.GacsChannelCLI ToChannelCLI(MeldeTo.GacsChannel nativeType)
    {
        switch (nativeType)
        {
            case MeldeTo.GacsChannel.Production:
                return MeldeTo.CLI.GacsChannelCLI.Production;
            case MeldeTo.GacsChannel.Test:
                return MeldeTo.CLI.GacsChannelCLI.Test;
            default:
                // Any native value without a case here, including one added to the native enum
                // later, fails at runtime rather than mapping silently, so each new native channel
                // needs its own case.
                throw new System.ArgumentException("Unknown native channel type");
        }
    }

    /// <summary><para>Translate a native GACS environment, whether commercial production,</para>
    /// <para>commercial staging, US government production, or US government staging,</para>
    /// <para>into the matching managed environment.</para></summary>
    /// <param name="nativeType">Native environment to translate.</param>
    /// <returns>Managed environment value.</returns>
    internal static MeldeTo.CLI.GacsEnvironmentCLI ToEnvironmentCLI(MeldeTo.GacsEnvironment nativeType)
    {
        // The mapping goes member by member, not by casting, so the two enums may number their
        // members differently without harm.
        switch (nativeType)
        {
            case MeldeTo.GacsEnvironment.CommercialProduction:
                return MeldeTo.CLI.GacsEnvironmentCLI.CommercialProduction;
            case MeldeTo.GacsEnvironment.CommercialStaging:
                return MeldeTo.CLI.GacsEnvironmentCLI.CommercialStaging;
            case MeldeTo.GacsEnvironment.USGovProduction:
                return MeldeTo.CLI.GacsEnvironmentCLI.USGovProduction;
            case MeldeTo.GacsEnvironment.USGovStaging:
                return MeldeTo.CLI.GacsEnvironmentCLI.USGovStaging;
            default:
                // A value cast from an out-of-range integer also lands here and throws rather than
                // returning a default environment.
                throw new System.ArgumentException("Unknown native environment type");
        }
    }
}
