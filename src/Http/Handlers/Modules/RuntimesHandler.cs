/*
 * Registers a POST endpoint, open to any authenticated caller regardless of role, that lists the
 * module runtimes held by the runtime service. LoadModulesRuntimes fetches them and maps each one
 * through ConvertToApiModule into the response's client-module shape, keeping the order the
 * service returned.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Cyriren.Mdm.Http.Api.Modules;

namespace Cyriren.Mdm.Http.Handlers.Modules;

internal class RuntimesHandler : MdmHttpRequestHandler
{
    public override void Map(WebApplication app, string routePrefix)
    {
        app.MapPost(routePrefix + Http.Api.Routes.Modules.Runtimes,
            [Authorize] async ([FromBody] LoadModulesApiRequest apiRequest, HttpContext context, IMdmRuntimeService modulesService, CancellationToken cancellation) => 
                await LoadModulesRuntimes(apiRequest, context, modulesService, cancellation));
    }

    private static async Task<LoadModulesApiResponse> LoadModulesRuntimes(LoadModulesApiRequest apiRequest, HttpContext context, IMdmRuntimeService modulesService, CancellationToken cancellationToken)
    {
        var clientModules = await modulesService.GetModules(cancellationToken);
        
        // ToList materializes the projection, so the response holds a concrete list instead of a
        // lazy sequence evaluated during serialization.
        return new LoadModulesApiResponse()
        {
            Modules = clientModules.Select(ConvertToApiModule).ToList()
        };
    }
    
    private static LoadModulesApiResponse.MdmClientModule ConvertToApiModule(IMdmModuleRuntime runtime)
    {
        // The runtime's bundle id becomes the client-facing Id, and its Invalid flag and Errors
        // are copied next to the client runtime assembly.
        return new LoadModulesApiResponse.MdmClientModule
        {
            Id = runtime.BundleId,
            Name = runtime.Name,
            Runtime = new LoadModulesApiResponse.MdmClientModuleRuntime
            {
                Invalid = runtime.Invalid,
                Errors = runtime.Errors,
                Assembly = runtime.GetClientRuntimeAssembly()
            }
        };
    }
}
