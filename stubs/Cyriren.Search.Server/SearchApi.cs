// Stand-in for the Cyriren.Search server library, which cannot be had here: an HTTP search over the
// contexts that the host's resolver gives. POST {prefix}/{indexName}/query with
// {"Text": "...", "Tokens": ["Name"], "Count": 10} answers {"Documents": [{"DocumentId", "Rank"}]}.
using Cyriren.Search.Api;
using Cyriren.SearchEngine;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Cyriren.Search.Api
{
    public interface IAsyncSearchContextResolver
    {
        Task<ISearchContext?> GetContext(string indexName, CancellationToken cancellationToken);
    }

    /// <summary>
    /// A blank Text matches every document; Tokens default to every token of the index.
    /// </summary>
    public record SearchApiRequest(string? Text, IReadOnlyList<string>? Tokens, int Count);

    public record SearchApiResponse(IReadOnlyList<RankedSearchDocument> Documents);
}

namespace Cyriren.Search.Server
{
    public class SearchApiOptions(IServiceCollection services)
    {
        public SearchApiOptions UseAsyncContextResolver<T>() where T : class, IAsyncSearchContextResolver
        {
            services.AddScoped<IAsyncSearchContextResolver, T>();
            return this;
        }
    }

    public static class SearchApiExtensionMethods
    {
        public static IServiceCollection AddSearchApiServices(this IServiceCollection services, Action<SearchApiOptions> configure)
        {
            configure(new SearchApiOptions(services));
            return services;
        }

        /// <summary>
        /// Every call needs a signed-in user; an index the resolver does not know answers 404.
        /// </summary>
        public static void UseSearchApi(this WebApplication app, string prefix)
        {
            app.MapPost(prefix.TrimEnd('/') + "/{indexName}/query", async (string indexName, SearchApiRequest request, IAsyncSearchContextResolver resolver, CancellationToken cancellationToken) =>
            {
                var context = await resolver.GetContext(indexName, cancellationToken);
                if (context is null)
                {
                    return Results.NotFound();
                }

                var tokens = request.Tokens is { Count: > 0 } ? request.Tokens : context.TokenNames;
                var query = string.IsNullOrWhiteSpace(request.Text) || tokens.Count == 0
                    ? Query.Build(x => x.Any)
                    : Query.Build(doc => tokens.Select(token => doc[token].ContainsText(request.Text)).Aggregate((x, y) => x | y));

                var documents = await context.RankedSearchDocuments(new RankedSearchDocumentsRequest
                {
                    SearchQuery = query,
                    Count = request.Count,
                    SortToken = new SortTokenInfo { Direction = SortDirection.Ascending, Field = TokenSortField.Alphanumeric }
                });

                return Results.Ok(new SearchApiResponse(documents));
            }).RequireAuthorization();
        }
    }
}
