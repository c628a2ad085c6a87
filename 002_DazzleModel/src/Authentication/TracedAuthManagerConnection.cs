/*
 * Wraps an AuthManager connection so that most calls are logged through Tracer.AuthMan before and
 * after they run. A ConnectionException is logged with its ReasonForFailure, any other exception
 * by its message, and both are then rethrown. The constructor subscribes to the connection's
 * status changes, and Dispose removes that handler before disposing the connection. The status
 * handler may raise the sign-in window to the top and then forwards the event to this wrapper's
 * subscribers. Cookies are converted in both directions between the library Cookie type and the
 * connection's CookieStruct. The static Null instance supplies a connection-less implementation
 * that logs an error and returns failure defaults.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Dazzle.Logger;
using Dazzle.Model.Authentication;
using Dazzle.BaseClassLibrary.IO;

namespace Dazzle.Model.Authentication
{
  public sealed class TracedAuthManagerConnection : IAuthManagerConnection
  {
    /// <summary>
    /// Shared instance that satisfies the interface without any connection. Its members log an
    /// error and return Failed, false, null or nothing. CreateRequestContext is the exception: it
    /// throws.
    /// </summary>
    public static readonly IAuthManagerConnection Null = new NullAuthManagerConnection();
    /// <summary>
    /// Owned by this wrapper, because Dispose disposes it.
    /// </summary>
    private readonly Connection connection;

    /// <summary>
    /// Raised by OnStatusChanged after the window-placement step, with this wrapper as the sender
    /// rather than the connection.
    /// </summary>
    public event UIStatusChangeDelegate StatusChanged;

    /// <summary>
    /// Subscribes at once, so status changes are handled for the wrapper's whole life. A null
    /// connection fails here with NullReferenceException.
    /// </summary>
    public TracedAuthManagerConnection(Connection connection)
    {
      this.connection = connection;
      connection.OnStatusChanged += OnStatusChanged;
    }

    /// <summary>
    /// This member and CreateAMHttpRequest are forwarded with no tracing and no exception logging,
    /// unlike the other calls.
    /// </summary>
    public void CancelAllCalls() => connection.CancelAllCalls();

    public IAMHttpRequest CreateAMHttpRequest() => connection.CreateAMHttpRequest();

    /// <summary>
    /// The handler is removed before the connection is disposed, so no status event raised during
    /// teardown reaches this wrapper's subscribers. If connection.Dispose throws, the handler is
    /// already gone.
    /// </summary>
    public void Dispose()
    {
      try
      {
        Tracer.AuthMan.Trace("Disposing AuthManager connection");
        connection.OnStatusChanged -= OnStatusChanged;
        connection.Dispose();

        Tracer.AuthMan.Trace(TraceKind.Result, "Disposed AuthManager connection");
      }
      catch (ConnectionException e)
      {
        // ConnectionException is caught before Exception so that its ReasonForFailure gets logged.
        // Both branches use a bare throw, which keeps the original stack trace for callers.
        Tracer.AuthMan.Trace("Dispose threw a {0} with reason \"{1}\" and message \"{2}\"",
          e.GetType(), e.ReasonForFailure, e.Message);
        throw;
      }
      catch (Exception e)
      {
        Tracer.AuthMan.Trace("Dispose threw an exception: {0}", e.Message);
        throw;
      }
    }

    /// <summary>
    /// displayName appears only in the trace and is not passed to the connection.
    /// </summary>
    public IAuthRequestContext CreateRequestContext(string url, string displayName, AuthenticationFlags authenticationFlags)
    {
      try
      {
        Tracer.AuthMan.Trace(TraceKind.Verbose,
          "Creating AuthManager request context to \"{0}\" under name \"{1}\" with flags \"{2}\"...",
          url, displayName, authenticationFlags.ToString());

        // The new context is wrapped so its own calls are traced too; disposing the wrapper
        // disposes the inner context.
        var authRequestContext = new TracedAuthRequestContext(connection.CreateRequestContext(url, authenticationFlags));

        Tracer.AuthMan.Trace(TraceKind.Result,
          "Created AuthManager request context");

        return authRequestContext;
      }
      catch (ConnectionException ex)
      {
        Tracer.AuthMan.Trace(TraceKind.Verbose,
          "CreateRequestContext threw a {0} with reason \"{1}\" and message \"{2}\"",
          ex.GetType(), ex.ReasonForFailure, ex.Message);
        throw;
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace(TraceKind.Verbose,
          "CreateRequestContext threw an exception: {0}", ex.Message);
        throw;
      }
    }

    public void ClearAllCredentials()
    {
      try
      {
        Tracer.AuthMan.Trace("Clearing AuthManager credentials");
        connection.ClearAllCredentials();
        Tracer.AuthMan.Trace(TraceKind.Result, "Cleared AuthManager credentials");
      }
      catch (ConnectionException ex)
      {
        Tracer.AuthMan.Trace("ClearAllCredentials threw a {0} with reason \"{1}\" and message \"{2}\"",
          ex.GetType(), ex.ReasonForFailure, ex.Message);
        throw;
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("ClearAllCredentials threw an exception: {0}", ex.Message);
        throw;
      }
    }

    public void LogOff()
    {
      try
      {
        Tracer.AuthMan.Trace("Logging off AuthManager");
        connection.LogOff();
        Tracer.AuthMan.Trace(TraceKind.Result, "Logged off AuthManager");
      }
      catch (ConnectionException ex)
      {
        Tracer.AuthMan.Trace("LogOff threw a {0} with reason \"{1}\" and message \"{2}\"",
          ex.GetType(), ex.ReasonForFailure, ex.Message);
        throw;
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("LogOff threw an exception: {0}", ex.Message);
        throw;
      }
    }

    public void LogOffAuthService(string authTokenServiceUrl)
    {
      try
      {
        Tracer.AuthMan.Trace("Logging off AuthManager for {0}", authTokenServiceUrl);
        connection.LogOffAuthService(authTokenServiceUrl);
        Tracer.AuthMan.Trace(TraceKind.Result, "Logged off AuthManager for {0}", authTokenServiceUrl);
      }
      catch (ConnectionException ex)
      {
        Tracer.AuthMan.Trace("LogOff threw a {0} with reason \"{1}\" and message \"{2}\"",
          ex.GetType(), ex.ReasonForFailure, ex.Message);
        throw;
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("LogOff threw an exception: {0}", ex.Message);
        throw;
      }
    }

    /// <summary>
    /// Only LogonOK and AlreadyLoggedOn count as logged on. Every other LogonStatus returns false,
    /// while a failure of the call itself is rethrown rather than turned into false.
    /// </summary>
    public bool IsLoggedOnToAuthService(string authTokenServiceUrl)
    {
      try
      {
        Tracer.AuthMan.Error("Checking if we have a vaild token for storefront server.");
        LogonStatus logonStatus = connection.GetLogonStatus(authTokenServiceUrl);
        return (logonStatus == LogonStatus.LogonOK || logonStatus == LogonStatus.AlreadyLoggedOn);
      }
      catch (ConnectionException ex)
      {
        Tracer.AuthMan.Trace("IsLoggedOnToAuthService threw a {0} with reason \"{1}\" and message \"{2}\"",
          ex.GetType(), ex.ReasonForFailure, ex.Message);
        throw;
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("IsLoggedOnToAuthService threw an exception: {0}", ex.Message);
        throw;
      }
    }

    /// <summary>
    /// When the status is Open, the handler adjusts the sign-in window before forwarding the event.
    /// For any other status it only forwards.
    /// </summary>
    private void OnStatusChanged(object sender, UIStatusEventArgs eventargs)
    {
      Tracer.AuthMan.Trace("AuthManager UI status changed to {0} with window handle {1}", eventargs.Status, eventargs.WindowHandle);
      if (eventargs.Status == WindowStatus.Open)
      {
        // Ensure we don't throw an exception and break out of this function early
        try
        { 
          var hWndParent = NativeMethodsWrapper.GetParent(eventargs.WindowHandle);
          // The window is raised when it has no usable parent. That covers a zero handle, a handle
          // that is no longer a window, or a parent that is hidden or minimised. For example, a
          // minimised parent makes IsIconic true, so the window is raised; a visible, normal
          // parent leaves it alone.
          if (hWndParent == IntPtr.Zero || !NativeMethodsWrapper.IsWindow(hWndParent) || !NativeMethodsWrapper.IsWindowVisible(hWndParent) || NativeMethodsWrapper.IsIconic(hWndParent))
          {
            // SWP_NOSIZE and SWP_NOMOVE make SetWindowPos ignore the four zero coordinates, so
            // only the Z order changes, to HWND_TOP.
            NativeMethodsWrapper.SetWindowPos(eventargs.WindowHandle, NativeMethodsWrapper.HWND_TOP, 0, 0, 0, 0, (uint)(NativeMethodsWrapper.SetWindowPosFlags.SWP_NOSIZE | NativeMethodsWrapper.SetWindowPosFlags.SWP_NOMOVE));
          }
        }
        catch (Exception ex)
        {
          // Exceptions from the native calls are swallowed after logging.
          Tracer.AuthMan.Trace(TraceKind.Error, "Exception ocurred in OnStatusChanged {0}", ex.Message);
        }
      }

      // emit message to any subscriber..behaviors, etc
      var statusChanged = StatusChanged;
      // The event is read once into a local, so a handler removed on another thread between the
      // null test and the call cannot turn into a null invocation.
      if (statusChanged != null)
      {
        statusChanged(this, eventargs);
      }
    }

    /// <summary>
    /// The initial Succeeded is always overwritten on the normal path, and every exception path
    /// rethrows. The result is therefore exactly what the connection returns.
    /// </summary>
    public AuthenticationResult GenerateTrampolineUrl(string serviceUrl, AuthenticationFlags authenticationFlags,
      string optionalReferenceUrl, ref string outTrampolineUrl)
    {
      var result = AuthenticationResult.Succeeded;

      try
      {
        Tracer.AuthMan.Trace("Generate AuthMan Trampoline Url");

        result = connection.GenerateTrampolineUrl(serviceUrl, authenticationFlags,  optionalReferenceUrl, ref outTrampolineUrl);

        Tracer.AuthMan.Trace(TraceKind.Result, "AuthMan Trampoline Url generated");
      }
      catch (ConnectionException ex)
      {
        Tracer.AuthMan.Trace("GenerateTrampolineUrl threw a {0} with reason \"{1}\" and message \"{2}\"",
          ex.GetType(), ex.ReasonForFailure, ex.Message);
        throw;
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("GenerateTrampolineUrl threw an exception: {0}", ex.Message);
        throw;
      }

      return result;
    }

    /// <summary>
    /// The out value is assigned by the inner call; on an exception it is rethrown, so no
    /// assignment is needed here.
    /// </summary>
    public AuthenticationResult GetTranslatedUrl(string serviceUrl, AuthenticationFlags authenticationFlags,
      out string outTranslatedUrl)
    {
      var result = AuthenticationResult.Succeeded;

      try
      {
        Tracer.AuthMan.Trace("Get Translated url");

        result = connection.GetTranslatedUrl(serviceUrl, authenticationFlags,
                                         out outTranslatedUrl);

        Tracer.AuthMan.Trace(TraceKind.Result, "Translated url found");
      }
      catch (ConnectionException ex)
      {
        Tracer.AuthMan.Trace("GetTranslatedUrl threw a {0} with reason \"{1}\" and message \"{2}\"",
          ex.GetType(), ex.ReasonForFailure, ex.Message);
        throw;
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("GetTranslatedUrl threw an exception: {0}", ex.Message);
        throw;
      }

      return result;
    }

    /// <summary>
    /// Whatever the connection writes to sessionCookie is passed back through the ref parameter.
    /// </summary>
    public void GetSessionCookie(string url, ref string sessionCookie)
    {
      try
      {
        Tracer.AuthMan.Trace("GetSessionCookie called...");

        connection.GetSessionCookie(url, ref sessionCookie);

        Tracer.AuthMan.Trace(TraceKind.Result, "responded for GetSessionCookie");
      }
      catch (ConnectionException ex)
      {
        Tracer.AuthMan.Trace("GetSessionCookie threw a {0} with reason \"{1}\" and message \"{2}\"",
          ex.GetType(), ex.ReasonForFailure, ex.Message);
        throw;
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("GetSessionCookie threw an exception: {0}", ex.Message);
        throw;
      }
    }

    /// <summary>
    /// Converts each CookieStruct in the connection's order. An empty list gives an empty list. A
    /// null list from the connection would throw in the foreach, be logged by the general catch and
    /// rethrown. Null returns null here instead, so callers that may hold it must handle null.
    /// </summary>
    public List<BaseClassLibrary.Net.Cookie> GetCookiesForDomain(string domain)
    {
      try
      {
        Tracer.AuthMan.Trace("GetCookiesForDomain called...");

        List<Connection.CookieStruct> amCookies = connection.GetCookiesForDomain(domain);

        var myCookies = new List<BaseClassLibrary.Net.Cookie>();
        
        foreach (Connection.CookieStruct amCookie in amCookies)
        {
            myCookies.Add(AmCookieToCookie(amCookie));
        }
        
        Tracer.AuthMan.Trace(TraceKind.Result, " responded for GetCookiesForDomain");
        
        return myCookies;
      }
      catch (ConnectionException ex)
      {
        Tracer.AuthMan.Trace("GetCookiesForDomain threw a {0} with reason \"{1}\" and message \"{2}\"",
          ex.GetType(), ex.ReasonForFailure, ex.Message);
        throw;
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("GetCookiesForDomain threw an exception: {0}", ex.Message);
        throw;
      }
    }

    /// <summary>
    /// The whole list is converted before the single AddCookies call. If any cookie fails to
    /// convert, nothing is added. A null cookies list throws in the foreach.
    /// </summary>
    public void AddCookies(List<BaseClassLibrary.Net.Cookie> cookies)
    {
      try
      {
        Tracer.AuthMan.Trace("AddCookiesToAuthMan called...");

        var amCookies = new List<Connection.CookieStruct>();

        foreach (var item in cookies)
        {
            var amCookie = CookieToAmCookie(item);
            // Add the am cookie to the list
            amCookies.Add(amCookie);
        }

        connection.AddCookies(amCookies);

        Tracer.AuthMan.Trace(TraceKind.Result, " responded for AddCookies");
      }
      catch (ConnectionException ex)
      {
        Tracer.AuthMan.Trace("AddCookiesToAuthMan threw a {0} with reason \"{1}\" and message \"{2}\"",
          ex.GetType(), ex.ReasonForFailure, ex.Message);
        throw;
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("GetCookiesForDomain threw an exception: {0}", ex.Message);
        throw;
      }
    }

    /// <summary>
    /// Converts a CookieStruct to a Cookie; CookieToAmCookie is its inverse.
    /// </summary>
    private BaseClassLibrary.Net.Cookie AmCookieToCookie(Connection.CookieStruct amCookie)
    {
        var t = new BaseClassLibrary.Net.Cookie();

        t.Name = amCookie.Name;
        t.Value = amCookie.Value;
        t.Domain = amCookie.Domain;
        t.Path = amCookie.Path;
        // Any nonzero short reads as true, so both 1 and -1 give true.
        t.IsSecure = amCookie.IsSecure != 0? true : false;
        t.IsHttpOnly = amCookie.IsHttpOnly != 0? true : false;
        t.IsSession = amCookie.IsSessionCookie != 0 ? true : false;
        t.SameSite = new BaseClassLibrary.Net.CookieSameSite(amCookie.SameSite);

        // Session cookies keep Cookie's default Expires.
        if (!t.IsSession)
        {
            // Expiry is whole Unix seconds in UTC: 0 gives the Unix epoch and 3600 one hour after
            // it. FromUnixTimeSeconds throws ArgumentOutOfRangeException for values outside
            // DateTimeOffset's range.
            t.Expires = DateTimeOffset.FromUnixTimeSeconds(amCookie.Expiry).UtcDateTime;
        }

        return t;
    }

    private Connection.CookieStruct CookieToAmCookie(BaseClassLibrary.Net.Cookie cookie)
    {
        Connection.CookieStruct amCookie = new Connection.CookieStruct();

        amCookie.Name = cookie.Name;
        amCookie.Value = cookie.Value;
        amCookie.Domain = cookie.Domain;
        amCookie.Path = cookie.Path;
        // Convert.ToInt16 maps false to 0 and true to 1.
        amCookie.IsSecure = Convert.ToInt16(cookie.IsSecure);
        amCookie.IsHttpOnly = Convert.ToInt16(cookie.IsHttpOnly);
        amCookie.IsSessionCookie = Convert.ToInt16(cookie.IsSession);
        amCookie.SameSite = cookie.SameSite.SameSiteKind;
        // Session cookies keep Expiry 0.
        amCookie.Expiry = 0;

        if (!cookie.IsSession)
        {
          // ToUnixTimeSeconds drops any fraction of a second. A cookie that came from
          // AmCookieToCookie therefore round-trips to the same second count.
          amCookie.Expiry = ((DateTimeOffset)cookie.Expires).ToUnixTimeSeconds();
        }

        return amCookie;
    }

    public void SetClientWindow(IntPtr windowHandle)
    {
      try
      {
        Tracer.AuthMan.Trace("SetClientWindow for Handle: {0}", windowHandle);

        connection.SetClientWindow(windowHandle);

        Tracer.AuthMan.Trace(TraceKind.Result, "SetClientWindow done for Handle: {0}", windowHandle);
      }
      catch (ConnectionException ex)
      {
        Tracer.AuthMan.Trace("SetClientWindow threw a {0} with reason \"{1}\" and message \"{2}\"",
          ex.GetType(), ex.ReasonForFailure, ex.Message);
        throw;
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("SetClientWindow threw an exception: {0}", ex.Message);
        throw;
      }
    }


    /// <summary>
    /// Null-object implementation used by the static Null field. It holds no state.
    /// </summary>
    private sealed class NullAuthManagerConnection : IAuthManagerConnection
    {
      /// <summary>
      /// The empty accessors discard handlers, so StatusChanged never fires and no subscriber is
      /// kept alive.
      /// </summary>
      public event UIStatusChangeDelegate StatusChanged
      {
        add { }
        remove { }
      }

      public void Dispose()
      {}

      public IAuthRequestContext CreateRequestContext(string url, string displayName, AuthenticationFlags authenticationFlags)
      {
        Tracer.AuthMan.Trace("Couldn't create AuthManager.RequestContext because the connection is null.");
        // The only member here that throws. It reports UnknownServerError with a null second
        // argument.
        throw new ConnectionException(ConnectionResult.UnknownServerError, null);
      }

      public void ClearAllCredentials()
      {
        Tracer.AuthMan.Error("Couldn't clear AuthManager credentials because the connection is null.");
      }

      public void LogOff()
      {
        Tracer.AuthMan.Error("Couldn't log off AuthManager because the connection is null.");
      }

      public void LogOffAuthService(string url)
      {
        Tracer.AuthMan.Error("Couldn't log off AuthManager because the connection is null.");
      }

      public bool IsLoggedOnToAuthService(string authTokenServiceUrl)
      {
        Tracer.AuthMan.Error("Couldn't check if logged onto AuthManager because the connection is null.");
        return false;
      }

      public AuthenticationResult GenerateTrampolineUrl(string serviceUrl, AuthenticationFlags authenticationFlags, string optionalReferenceUrl, ref string outTrampolineUrl)
      {
        Tracer.AuthMan.Error("Couldn't generate AuthManager TrampolineUrl because the connection is null.");
        return AuthenticationResult.Failed;
      }

      public void CancelAllCalls() => Tracer.AuthMan.Error("Couldn't cancel AuthManager calls because the connection is null.");

      public IAMHttpRequest CreateAMHttpRequest()
      {
        Tracer.AuthMan.Error("Couldn't create request  because the connection is null.");
        // Returns null rather than a request object, so callers must test the result.
        return null;
      }

      public void SetClientWindow(IntPtr windowHandle)
      {
        Tracer.AuthMan.Error("Couldn't Set Client Window because the connection is null.");
      }

      public void GetSessionCookie(string url, ref string sessionCookie)
      {
        // sessionCookie is left exactly as the caller passed it.
        Tracer.AuthMan.Error("Couldn't get Session Cookie because the connection is null.");
      }

      public List<BaseClassLibrary.Net.Cookie> GetCookiesForDomain(string domain)
      {
        Tracer.AuthMan.Error("Couldn't get domain Cookie because the connection is null.");
        return null;
      }

      public void AddCookies(List<BaseClassLibrary.Net.Cookie> cookies)
      {
        Tracer.AuthMan.Error("Couldn't add cookies to authman because the connection is null.");
      }

      public AuthenticationResult GetTranslatedUrl(string serviceUrl, AuthenticationFlags authenticationFlags, out string outTranslatedUrl)
      {
        // An out parameter must be assigned before returning, so it is set to empty ahead of the
        // Failed result.
        outTranslatedUrl = string.Empty;
        Tracer.AuthMan.Error("Couldn't get AuthManager GetTranslated Url because the connection is null.");
        return AuthenticationResult.Failed;
      }
    }
  }
}
