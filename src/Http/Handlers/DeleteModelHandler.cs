/*
 * Exposes a POST endpoint, open to users in the MdmEditor or Admin role, that deletes an entity by
 * id and type. The handler builds a domain delete request from the body, the ApplicationName
 * header and the caller's login. It then calls the server directly, or passes the request through
 * a chain of interceptors taken from dependency injection. Each interceptor gets the next step as
 * a command, and the innermost command calls the server.
 */
namespace Cyriren.Mdm.Http.Handlers;

using Cyriren.Mdm.Http.Api;
using System.Collections.Immutable;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;

internal class DeleteModelHandler: MdmHttpRequestHandler
{
    public override void Map(WebApplication app, string routePrefix)
    {
        // The prefix is joined without a separator, so "/mdm/" gives "/mdm/delete". The
        // interceptor sequence is copied to a list so it can be counted and indexed.
        app.MapPost(routePrefix + "delete",
            // регистрация Action
            [Authorize(Roles = "MdmEditor, Admin")] async ([FromBody] GetModelApiRequest apiRequest,
                HttpContext context, IMdmServer mdmServer, IEnumerable<IMdmDeleteCommandInterceptor> interceptors, CancellationToken cancellation) =>
                await DeleteModel(apiRequest, context, mdmServer, interceptors.ToList(), cancellation));
    }

    private static async Task<DeleteModelApiResponse> DeleteModel(
        GetModelApiRequest apiRequest, HttpContext context, IMdmServer mdmServer, List<IMdmDeleteCommandInterceptor> interceptors, CancellationToken cancellationToken)
    {
        var domainRequest = new DeleteModelRequest
        {
            EntityId = apiRequest.EntityId,
            EntityType = apiRequest.EntityType,
            SourceApplication = GetApplicationNameFromHeader(context.Request),
            RequestorLogin = GetRequestorName(context),
        };

        // With no interceptors registered, the server is called directly and its version id is
        // returned.
        if(interceptors.Count == 0)
        {
            var domainResponse = await mdmServer.Delete(domainRequest, cancellationToken);
            return new DeleteModelApiResponse
            {
                VersionId = domainResponse.VersionId,
            };
        }

        // стек обработки запросов
        IMdmDeleteCommand command = new MdmDeleteCommand(mdmServer);
        // Wrapping starts from the last interceptor, so with A, B, C the command becomes B around
        // C around the server, and A is invoked with it: the call order is A, B, C, then the
        // server. A single interceptor gets the bare server command.
        if(interceptors.Count > 1)
        {
            // старые обработчики находятся в конце цепочки
            for (int i = interceptors.Count - 1; i > 0; i--)
                command = new MdmDeleteCommandInterceptorWrapper(interceptors[i], command);
        }

        // запускаем свежий обработчик
        var interceptedResponse = await interceptors[0].Delete(domainRequest, command, cancellationToken);

        // возвращаем возможно модифицированный ответ
        return new DeleteModelApiResponse
        {
            VersionId = interceptedResponse.VersionId,
        };
    }

    /// <summary>
    /// Binds an interceptor to the next command so that it can itself stand in the chain as a
    /// command.
    /// </summary>
    private class MdmDeleteCommandInterceptorWrapper: IMdmDeleteCommand
    {
        private readonly IMdmDeleteCommandInterceptor _interceptor;
        private readonly IMdmDeleteCommand _command;

        public MdmDeleteCommandInterceptorWrapper(IMdmDeleteCommandInterceptor interceptor, IMdmDeleteCommand command)
        {
            _interceptor = interceptor;
            _command = command;
        }

        public Task<DeleteModelResponse> Delete(DeleteModelRequest request, CancellationToken cancellationToken)
            => _interceptor.Delete(request, _command, cancellationToken);
    }

    /// <summary>
    /// Innermost link of the chain, which forwards the request to the server.
    /// </summary>
    private class MdmDeleteCommand: IMdmDeleteCommand
    {
        private readonly IMdmServer _mdmServer;

        public MdmDeleteCommand(IMdmServer mdmServer)
        {
            _mdmServer = mdmServer;
        }

        public Task<DeleteModelResponse> Delete(DeleteModelRequest request, CancellationToken cancellationToken)
            => _mdmServer.Delete(request, cancellationToken);
    }
}
