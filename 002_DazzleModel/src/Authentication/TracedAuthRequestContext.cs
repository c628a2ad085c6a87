/*
 * Wraps an AuthManager RequestContext so that each call is logged before and after it runs. Any
 * exception is logged by message and rethrown with its stack trace kept. Return values pass
 * through unchanged. Instances come from TracedAuthManagerConnection.CreateRequestContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Dazzle.Logger;
using Dazzle.BaseClassLibrary.Collections.Generic;

namespace Dazzle.Model.Authentication
{
  /// <summary>
  /// Traces each operation called on the specified AuthManager.RequestContext.
  /// </summary>
  public sealed class TracedAuthRequestContext : IAuthRequestContext
  {
    /// <summary>
    /// Owned here: Dispose disposes it.
    /// </summary>
    private readonly RequestContext authRequestContext;

    public TracedAuthRequestContext(RequestContext authRequestContext)
    {
      this.authRequestContext = authRequestContext;
    }

    public void Dispose()
    {
      try
      {
        Tracer.AuthMan.Trace("Disposing AuthManager request context...");
        authRequestContext.Dispose();
        Tracer.AuthMan.Trace(TraceKind.Result, "Disposed AuthManager request context.");
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("Dispose threw an exception: {0}", ex.Message);
        throw;
      }
    }

    public string[] GetHeaders()
    {
      try
      {
        Tracer.AuthMan.Trace(TraceKind.Result, "Getting headers from AuthManager request context...");
        var headers = authRequestContext.GetHeaders();

        // Full header text is built only when Debug tracing is on. For example, ["A: 1", "B: 2"]
        // logs as "A: 1; B: 2", an empty array logs as "<empty>" and null as "<null>". Otherwise
        // only the count is logged, and null counts as 0.
        if (Tracer.AuthMan.IsEnabled(TraceKind.Debug))
        {
          Tracer.AuthMan.Trace(TraceKind.Debug, "Got headers: {0}",
            headers != null ? (headers.Any() ? string.Join("; ", headers) : "<empty>") : "<null>");
        }
        else
        {
          Tracer.AuthMan.Trace("Got {0} header(s) from AuthManager.",
            headers?.Count() ?? 0);
        }

        return headers;
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("GetHeaders threw an exception: {0}", ex.Message);
        throw;
      }
    }

    public string GetTranslatedUrl()
    {
      try
      {
        Tracer.AuthMan.Trace(TraceKind.Result, "Getting translated url from AuthManager request context...");
        var translatedUrl = authRequestContext.GetTranslatedUrl();
        Tracer.AuthMan.Trace(TraceKind.Verbose, "Got translated url from AuthManager: {0}",
          translatedUrl);

        return translatedUrl;
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("GetTranslatedUrl threw an exception: {0}", ex.Message);
        throw;
      }
    }

    public AuthenticationResult Prepare()
    {
      try
      {
        Tracer.AuthMan.Trace(TraceKind.Result, "Preparing AuthManager request context...");
        // Prepare forwards to the inner Prepare2.
        var result = authRequestContext.Prepare2();
        Tracer.AuthMan.Trace(TraceKind.Verbose,
          "Prepared AuthManager request context with result: {0}", result);

        return result;
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("Prepare threw an exception: {0}", ex.Message);
        throw;
      }
    }

    public void ReportHttpResponse(uint responseStatus, IEnumerable<string> headers)
    {
      try
      {
        // headers is enumerated here for the trace and again by the inner call, so it must be a
        // sequence that can be read more than once.
        Tracer.AuthMan.Trace(TraceKind.Result, "Reporting AuthManager http response with headers... {0} and response status = {1}",
          headers != null ? (headers.Any() ? headers.StringJoin("; ") : "<empty>") : "<null>",
          responseStatus);

        authRequestContext.ReportHttpResponse(responseStatus, headers);
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("ReportHttpResponse threw an exception: {0}", ex.Message);
        throw;
      }
    }

    public void ReportHttpFailure(HttpFailureReason failReason)
    {
      try
      {
        Tracer.AuthMan.Trace(TraceKind.Result, "Reporting AuthManager failure...");
        authRequestContext.ReportHttpFailure(failReason);
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("ReportHttpFailure threw an exception: {0}", ex.Message);
        throw;
      }
    }

    public void SetReferenceUrl(string referenceurl)
    {
      try
      {
        Tracer.AuthMan.Trace(TraceKind.Result, "AuthManager begin SetReferenceUrl to url '{0}'", referenceurl);
        authRequestContext.SetReferenceUrl(referenceurl);
        Tracer.AuthMan.Trace (TraceKind.Verbose, "AuthManager end SetReferenceUrl ");
      }
      catch (Exception ex)
      {
        Tracer.AuthMan.Trace("SetReferenceUrl threw an exception: {0} (ignore for keynote)", ex.Message);
        throw;
      }
    }
  }
}
