/*
 * Wraps a shared data-protection SDK object from configuration to report whether data protection
 * is running and to ask an updater service to start it. Both public methods call Init with an
 * empty string before any other SDK call, and the start path initializes again through
 * IsDataProtectionRunning. Results come back as return values with trace messages, and
 * installation is judged from a configured path.
 */
using System.Security.Cryptography.X509Certificates;

using Dazzle.Config;
using Dazzle.Logger;


namespace SSPUtility;


[System.Runtime.Versioning.SupportedOSPlatform( "windows" )]
public class DataProtectionHelper
{
    public const string ShutdownCmd = "shutdown";
    public const string RebootArguments = "/r /t 0";
    /// <summary>
    /// StartResult is 0 on success and int.MaxValue (2147483647) if Init or the updater request
    /// fails; IsStarted is true only when the service was already running, so an accepted start
    /// request still yields false.
    /// </summary>
    public static (uint StartResult, bool IsStarted) StartDataProtectionSrv()
    {
        uint errCode = 0;
        bool started = false;
        if( DazzleConfigHelper.dataPSdk.Init( string.Empty ) )
        {
            started = IsDataProtectionRunning();
            if( !started )
            {
                if( DazzleConfigHelper.dataPSdk.DataPSdkCommunicateToUpdaterService() )
                {
                    Tracer.Controller.Trace( "Updater service returned success for DataP start" );
                }
                else
                {
                    Tracer.Controller.Trace( "Updater service returned failure response." );
                    errCode = int.MaxValue;
                }
            }
        }
        else
        {
            Tracer.Controller.Trace( "Failed to load DataProtectionUtil." );
            errCode = int.MaxValue;
        }

        return ( errCode, started );
    }

    public static bool IsDataProtectionRunning()
    {
        bool isRunning = false;

        if( DazzleConfigHelper.dataPSdk.Init( string.Empty ) )
        {
            if( DazzleConfigHelper.dataPSdk.DataPSdkIsDataProtectionRunning() )
            {
                isRunning = true;
                Tracer.Controller.Trace( "Data Protection is running" );
            }
        }
        else
        {
            Tracer.Controller.Trace( "Failed to load DataProtectionUtil." );
        }

        return isRunning;
    }

    static bool IsInstalled()
    {
        // Installation is inferred solely from a non-empty configured path; no file or service is
        // checked.
        if( !string.IsNullOrEmpty( DazzleConfigHelper.DataProtectionPath ) )
        {
            Tracer.Misc.Trace( "DataProtection feature is installed." );
            return true;
        }

        Tracer.Misc.Trace( "DataProtection feature is not installed." );

        return false;
    }
}
