/*
 * Exposes a POST endpoint, open to any authorized user, that searches entities of one type by a
 * query and a count. The body is mapped to a domain request. The handler then calls the server
 * directly, or passes the request through a chain of search interceptors from dependency
 * injection, each of which gets the next step as a query object. The server is the innermost step.
 */
namespace Cyriren.Mdm.Http.Handlers;

using Cyriren.Mdm.Http.Api;
using System.Collections.Immutable;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;

internal class SearchModelsHandler : MdmHttpRequestHandler
{
    public override void Map(WebApplication app, string routePrefix)
    {
        // The route is the prefix followed directly by "search/simple". The interceptors are
        // copied to a list so they can be counted and indexed.
        app.MapPost(routePrefix + "search/simple",
            // регистрация Action
            [Authorize] async ([FromBody] SearchModelsApiRequest apiRequest,
                HttpContext context, IMdmServer mdmServer, IEnumerable<IMdmSearchQueryInterceptor> interceptors, CancellationToken cancellation) =>
                await SearchModels(apiRequest, context, mdmServer, interceptors.ToList(), cancellation));
    }

    private static async Task<SearchModelsApiResponse> SearchModels(
        SearchModelsApiRequest apiRequest, HttpContext context, IMdmServer mdmServer, List<IMdmSearchQueryInterceptor> interceptors, CancellationToken cancellationToken)
    {
        // Query and Count are copied unchanged. No application name or login is collected for
        // searches.
        var domainRequest = new SearchModelsRequest
        {
            EntityType = apiRequest.EntityType,
            Query = apiRequest.Query,
            Count = apiRequest.Count,
        };

        // With no interceptors, the server's result entities are returned directly.
        if(interceptors.Count == 0)
        {
            var domainResponse = await mdmServer.Search(domainRequest, cancellationToken);
            return new SearchModelsApiResponse
            {
                Entities = domainResponse.Entities,
            };
        }

        // стек обработки запросов
        IMdmSearchQuery query = new MdmSearchQuery(mdmServer);
        // Wrapping from the last interceptor down to index 1 makes the first one outermost. With
        // A, B, C, A gets B around C around the server, so they run as A, B, C, then the server.
        if (interceptors.Count > 1)
        {
            // старые обработчики находятся в конце цепочки
            for (int i = interceptors.Count - 1; i > 0; i--)
                query = new MdmSearchQueryInterceptorWrapper(interceptors[i], query);
        }

        // запускаем свежий обработчик
        var interceptedResponse = await interceptors[0].Search(domainRequest, query, cancellationToken);

        // возвращаем возможно модифицированный ответ
        return new SearchModelsApiResponse
        {
            Entities = interceptedResponse.Entities,
        };
    }

    /// <summary>
    /// Binds an interceptor to the next query so that it can stand in the chain as a query.
    /// </summary>
    private class MdmSearchQueryInterceptorWrapper: IMdmSearchQuery
    {
        private readonly IMdmSearchQueryInterceptor _interceptor;
        private readonly IMdmSearchQuery _query;

        public MdmSearchQueryInterceptorWrapper(IMdmSearchQueryInterceptor interceptor, IMdmSearchQuery query)
        {
            _interceptor = interceptor;
            _query = query;
        }

        public Task<SearchModelsResponse> Search(SearchModelsRequest request, CancellationToken cancellationToken)
            => _interceptor.Search(request, _query, cancellationToken);
    }

    /// <summary>
    /// Innermost link of the chain, which forwards the search to the server.
    /// </summary>
    private class MdmSearchQuery: IMdmSearchQuery
    {
        private readonly IMdmServer _mdmServer;

        public MdmSearchQuery(IMdmServer mdmServer)
        {
            _mdmServer = mdmServer;
        }

        public Task<SearchModelsResponse> Search(SearchModelsRequest request, CancellationToken cancellationToken)
            => _mdmServer.Search(request, cancellationToken);
    }
}
