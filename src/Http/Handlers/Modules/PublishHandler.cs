/*
 * Registers a POST endpoint that publishes a module bundle by its id, open only to callers in the
 * MdmEditor or Admin roles. The mapped lambda hands the request to PublishModule, which awaits the
 * modules service and then reports success.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Cyriren.Mdm.Http.Api.Modules;

namespace Cyriren.Mdm.Http.Handlers.Modules;

internal class PublishHandler : MdmHttpRequestHandler
{
    public override void Map(WebApplication app, string routePrefix)
    {
        app.MapPost(routePrefix + Http.Api.Routes.Modules.Publish,
            [Authorize(Roles = "MdmEditor, Admin")] async ([FromBody] PublishModuleApiRequest apiRequest, HttpContext context, IMdmModulesService modulesService, IMdmServerConfiguration configuration, CancellationToken cancellation) => 
                await PublishModule(apiRequest, context, modulesService, configuration, cancellation));
    }

    private static async Task<PublishModuleApiResponse> PublishModule(PublishModuleApiRequest apiRequest, HttpContext context, IMdmModulesService modulesService, IMdmServerConfiguration configuration, CancellationToken cancellationToken)
    {
        // There is no try/catch here, so a failing Publish propagates out of the endpoint and an
        // IsSuccess false response is never built by this method.
        await modulesService.Publish(apiRequest.ModuleBundleId, cancellationToken);

        return new PublishModuleApiResponse()
        {
            IsSuccess = true
        };
    }
}
