/*
 * Exposes the version lookup as a POST endpoint that requires authorization. The JSON body is
 * copied into the server request, IMdmServer.GetAllVersions performs the lookup, and its id list
 * is wrapped in the API response.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;

namespace Cyriren.Mdm.Http.Handlers
{
    class GetAllVersionsHandler : MdmHttpRequestHandler
    {
        public override void Map(Microsoft.AspNetCore.Builder.WebApplication app, string routePrefix)
        {
            // The route is built by plain concatenation, so the prefix must end with a slash;
            // "/mdm/" gives "/mdm/getAllVersions".
            app.MapPost(routePrefix + "getAllVersions", [Authorize] async ([FromBody] Api.GetAllVersionsApiRequest apiRequest, HttpContext context, IMdmServer mdmServer, CancellationToken cancellation)
                => await GetAllVersionsIds(apiRequest, context, mdmServer, cancellation));
        }

        static async Task<Api.GetAllVersionsApiResponse> GetAllVersionsIds(Api.GetAllVersionsApiRequest apiRequest, HttpContext context, IMdmServer mdmServer, CancellationToken cancellationToken)
        {
            GetAllVersionsRequest mdmRequest = new GetAllVersionsRequest()
            {
                EntityType = apiRequest.EntityType,
                EntityId = apiRequest.EntityId,
            };

            // The HTTP request's cancellation token is passed on to the lookup.
            GetAllVersionsResponse mdmResponse = await mdmServer.GetAllVersions(mdmRequest, cancellationToken);

            // The server's list reference is handed over as is rather than copied.
            Api.GetAllVersionsApiResponse apiResponse = new Api.GetAllVersionsApiResponse()
            {
                VersionsIds = mdmResponse.VersionsIds,
            };

            return apiResponse;
        }
    }
}
