/*
 * Base class for the endpoint handlers. Each subclass maps its own route, and this class supplies
 * the caller-login and application-name helpers, both of which fall back to "unknown".
 */
namespace Cyriren.Mdm.Http;

using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

internal abstract class MdmHttpRequestHandler: IHttpRequestHandler
{
    protected static readonly FormOptions _defaultFormOptions = new FormOptions();

    protected const string NULL_APPLICATION_NAME = "unknown";

    public abstract void Map(WebApplication app, string routePrefix);

    protected static string GetRequestorName(HttpContext context)
    {
        // The identity's name is returned only for an authenticated user. Anonymous callers and
        // requests with no identity get "unknown".
        if(context.User.Identity != null && context.User.Identity.IsAuthenticated)
        {
            return context.User.Identity.Name!;
        }
        return NULL_APPLICATION_NAME;
    }

    protected static string GetApplicationNameFromHeader(HttpRequest request)
    {
        // A missing header converts to null, so it takes the same "unknown" fallback as an empty
        // or whitespace value.
        var value = (string)request.Headers["ApplicationName"]!;
        if(string.IsNullOrWhiteSpace(value))
        {
            return NULL_APPLICATION_NAME;
        }
        return value;
    }
}
