using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Dazzle.Logger;
using Microsoft.Win32;

namespace SSPUtility;


/// <summary>
/// Starts the app protection service: the program named by value AppProtectionPath of
/// HKLM\Software\Obrotro\Dazzle, which counts as running while a process of that program's name runs.
/// </summary>
public class AppProtectionHelper
{
    public const int NotInstalled = 1;
    public const int StartFailed = 2;

    /// <summary>
    /// Returns 0 when the service already runs or was started, NotInstalled when no service
    /// program is configured or it is missing, StartFailed when it could not be started.
    /// </summary>
    public static int StartAppProtectionSrv()
    {
        string path = AppProtectionPath;
        if( string.IsNullOrEmpty( path ) || !File.Exists( path ) )
        {
            Tracer.Misc.Trace( "AppProtection feature is not installed." );
            return NotInstalled;
        }

        string name = Path.GetFileNameWithoutExtension( path );
        if( Process.GetProcessesByName( name ).Length > 0 )
        {
            Tracer.Misc.Trace( "AppProtection service is running" );
            return 0;
        }

        try
        {
            using( Process process = Process.Start( new ProcessStartInfo( path ) { UseShellExecute = false } ) )
            {
                Tracer.Misc.Trace( "AppProtection service started, process {0}", process.Id );
                return 0;
            }
        }
        catch( Win32Exception ex )
        {
            Tracer.Misc.Error( ex, "AppProtection service could not be started" );
            return StartFailed;
        }
    }

    private static string AppProtectionPath
    {
        get
        {
            using( RegistryKey key = Registry.LocalMachine.OpenSubKey( @"Software\Obrotro\Dazzle", false ) )
            {
                return key?.GetValue( "AppProtectionPath" ) as string;
            }
        }
    }
}
