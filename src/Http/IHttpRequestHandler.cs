using Microsoft.AspNetCore.Builder;

namespace Cyriren.Mdm.Http;

/// <summary>
/// An endpoint of the server; UseMdmServer maps every implementer found in this assembly.
/// </summary>
internal interface IHttpRequestHandler
{
    void Map(WebApplication app, string routePrefix);
}
