/*
 * Exposes a POST endpoint, open to any authorized user, that fetches one entity by id and type.
 * The endpoint maps the body to a domain request, calls the server and returns the entity with its
 * matched version. No interceptors take part.
 */
namespace Cyriren.Mdm.Http.Handlers;

using Cyriren.Mdm.Http.Api;
using System.Threading;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;

internal class GetModelHandler : MdmHttpRequestHandler
{
    public override void Map(WebApplication app, string routePrefix)
    {
        app.MapPost(routePrefix + "get",
            // регистрация Action
            [Authorize] async ([FromBody] GetModelApiRequest apiRequest,
                HttpContext context, IMdmServer mdmServer, CancellationToken cancellation) =>
                await GetModel(apiRequest, context, mdmServer, cancellation));
    }

    private static async Task<GetModelApiResponse> GetModel(
        GetModelApiRequest apiRequest, HttpContext context, IMdmServer mdmServer, CancellationToken cancellationToken)
    {
        // Only id and type are passed on. Unlike save and delete, no application name or login is
        // collected.
        var domainRequest = new GetModelRequest
        {
            EntityId = apiRequest.EntityId,
            EntityType = apiRequest.EntityType,
        };
        var domainResponse = await mdmServer.Get(domainRequest, cancellationToken);

        return new GetModelApiResponse
        {
            Entity = domainResponse.Entity,
            MatchedVersion = domainResponse.MatchedVersion,
        };
    }
}
