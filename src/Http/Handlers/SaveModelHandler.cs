/*
 * Exposes a POST endpoint, open to users in the MdmEditor or Admin role, that saves a model given
 * as JSON. The handler builds a domain save request from the body, the ApplicationName header and
 * the caller's login. It then calls the server directly, or passes the request through a chain of
 * interceptors from dependency injection. Each interceptor gets the next step as a command, ending
 * at the server.
 */
namespace Cyriren.Mdm.Http.Handlers;

using Cyriren.Mdm.Http.Api;
using System.Collections.Immutable;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;

internal class SaveModelHandler : MdmHttpRequestHandler
{
    public override void Map(WebApplication app, string routePrefix)
    {
        // The prefix is joined without a separator, so "/mdm/" gives "/mdm/save". The interceptors
        // are copied to a list for counting and indexing.
        app.MapPost(routePrefix + "save",
            // регистрация Action
            [Authorize(Roles = "MdmEditor, Admin")] async ([FromBody] SaveModelApiRequest apiRequest,
                HttpContext context, IMdmServer mdmServer, IEnumerable<IMdmSaveCommandInterceptor> interceptors, CancellationToken cancellation) =>
                await SaveModel(apiRequest, context, mdmServer, interceptors.ToList(), cancellation));
    }

    private static async Task<SaveModelApiResponse> SaveModel(
        SaveModelApiRequest apiRequest, HttpContext context, IMdmServer mdmServer, List<IMdmSaveCommandInterceptor> interceptors, CancellationToken cancellationToken)
    {
        // The committer login is "unknown" for unauthenticated callers, and the source application
        // is "unknown" when the header is blank or missing.
        var domainRequest = new SaveModelRequest
        {
            ModelId = apiRequest.ModelId,
            ModelType = apiRequest.ModelType,
            ModelJson = apiRequest.ModelJson,
            SourceApplication = GetApplicationNameFromHeader(context.Request),
            CommiterLogin = GetRequestorName(context),
        };

        // With no interceptors, the server's saved entity is returned directly.
        if(interceptors.Count == 0)
        {
            var domainResponse = await mdmServer.Save(domainRequest, cancellationToken);
            return new SaveModelApiResponse
            {
                Entity = domainResponse.Entity,
            };
        }

        // стек обработки запросов
        IMdmSaveCommand command = new MdmSaveCommand(mdmServer);
        // Wrapping from the last interceptor down to index 1 makes the first one outermost. With
        // A, B, C, A is called with B around C around the server, so they run as A, B, C, then the
        // server.
        if(interceptors.Count > 1)
        {
            // старые обработчики находятся в конце цепочки
            for (int i = interceptors.Count - 1; i > 0; i--)
                command = new MdmSaveCommandInterceptorWrapper(interceptors[i], command);
        }

        // запускаем свежий обработчик
        var interceptedResponse = await interceptors[0].Save(domainRequest, command, cancellationToken);

        // возвращаем возможно модифицированный ответ
        return new SaveModelApiResponse
        {
            Entity = interceptedResponse.Entity,
        };
    }

    /// <summary>
    /// Binds an interceptor to the next command so that it can stand in the chain as a command.
    /// </summary>
    private class MdmSaveCommandInterceptorWrapper : IMdmSaveCommand
    {
        private readonly IMdmSaveCommandInterceptor _interceptor;
        private readonly IMdmSaveCommand _command;

        public MdmSaveCommandInterceptorWrapper(IMdmSaveCommandInterceptor interceptor, IMdmSaveCommand command)
        {
            _interceptor = interceptor;
            _command = command;
        }

        public Task<SaveModelResponse> Save(SaveModelRequest request, CancellationToken cancellationToken)
            => _interceptor.Save(request, _command, cancellationToken);
    }

    /// <summary>
    /// Innermost link of the chain, which forwards the request to the server's save.
    /// </summary>
    private class MdmSaveCommand : IMdmSaveCommand
    {
        private readonly IMdmServer _mdmServer;

        public MdmSaveCommand(IMdmServer mdmServer)
        {
            _mdmServer = mdmServer;
        }

        public Task<SaveModelResponse> Save(SaveModelRequest request, CancellationToken cancellationToken)
            => _mdmServer.Save(request, cancellationToken);
    }
}
