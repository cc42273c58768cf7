/*
 * Exposes a POST endpoint, open to any authorized user, that asks the server for the entities of
 * one type. The body is mapped to a domain request, and the server's entity collection is returned
 * in the API response. No interceptors take part.
 */
namespace Cyriren.Mdm.Http.Handlers;

using Cyriren.Mdm.Http.Api;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authorization;

using System;
using System.Threading;
using System.Threading.Tasks;

internal class LoadAllModelsHandler : MdmHttpRequestHandler
{
    public override void Map(WebApplication app, string routePrefix)
    {
        app.MapPost(routePrefix + "all",
            // регистрация Action
            [Authorize] async ([FromBody] LoadAllModelsApiRequest apiRequest,
                HttpContext context, IMdmServer mdmServer, CancellationToken cancellation) =>
                await LoadAllModels(apiRequest, context, mdmServer, cancellation));
    }

    static async Task<LoadAllModelsApiResponse> LoadAllModels(
        LoadAllModelsApiRequest apiRequest, HttpContext context, IMdmServer mdmServer, CancellationToken cancellationToken)
    {
        // The entity type is the only value copied from the body into the domain request.
        var domainRequest = new LoadAllModelsRequest
        {
            EntityType = apiRequest.EntityType,
        };
        var domainResponse = await mdmServer.LoadAll(domainRequest, cancellationToken);

        // The server's entity collection is assigned to the response as is.
        return new LoadAllModelsApiResponse
        {
            Entities = domainResponse.Entities,
        };
    }
}
