/*
 * Registers a POST endpoint, limited to the MdmEditor or Admin roles, that saves a module draft
 * sent as JSON text inside the request body. SaveModuleDraft turns that text into an MdmModule
 * using the server's configured serializer options, passes it to the modules service, and wraps
 * the outcome in an IsSuccess flag.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Cyriren.Mdm.Http.Api.Modules;
using Cyriren.Mdm.Metadata;

namespace Cyriren.Mdm.Http.Handlers.Modules;

internal class SaveModuleDraftHandler : MdmHttpRequestHandler
{
    public override void Map(WebApplication app, string routePrefix)
    {
        app.MapPost(routePrefix + Http.Api.Routes.Modules.Save,
            [Authorize(Roles = "MdmEditor, Admin")] async ([FromBody] SaveModuleDraftApiRequest apiRequest, HttpContext context, IMdmModulesService modulesService, IMdmServerConfiguration configuration, ILogger<SaveModuleDraftHandler> logger, CancellationToken cancellation) => await SaveModuleDraft(apiRequest, context, modulesService, configuration, logger, cancellation));
    }

    /// <summary>
    /// Deserializes the draft from a JSON string and saves it; any failure is logged and becomes
    /// IsSuccess false.
    /// </summary>
    private static async Task<SaveModuleDraftApiResponse> SaveModuleDraft(SaveModuleDraftApiRequest apiRequest, HttpContext context, IMdmModulesService modulesService, IMdmServerConfiguration configuration, ILogger logger, CancellationToken cancellationToken)
    {
        try
        {
            // When configuration.Value is null the options argument is null and System.Text.Json
            // uses its defaults; a ModuleJson of literally null yields a null module.
            var module = JsonSerializer.Deserialize<MdmModule>(apiRequest.ModuleJson, configuration.Value?.JsonOptions);

            await modulesService.SaveDraft(module, cancellationToken);

            return new SaveModuleDraftApiResponse()
            {
                IsSuccess = true
            };
        }
        catch (Exception ex)
        {
            // Careful to not expose sensitive exception messages to clients; the log keeps them.
            logger.LogError(ex, "Ошибка при сохранении черновика модуля");
            // Cancellation also ends up here, because OperationCanceledException derives from
            // Exception, so a cancelled save is logged and reported as IsSuccess false.
            return new SaveModuleDraftApiResponse()
            {
                IsSuccess = false
            };
        }
    }
}
