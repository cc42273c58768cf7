/*
 * Adapts the search index manager to the search API's context resolver, handing back the search
 * context of the index for the given name, or null when no such index exists.
 */
using Microsoft.AspNetCore.Http;
using Cyriren.Mdm.Storage;
using Cyriren.Search.Api;
using Cyriren.SearchEngine;

namespace Cyriren.Mdm;

internal class SearchContextResolver : IAsyncSearchContextResolver
{
    private readonly ISearchIndexManager _searchIndexManager;

    public SearchContextResolver(ISearchIndexManager searchIndexManager)
    {
        _searchIndexManager = searchIndexManager;
    }

    public async Task<ISearchContext?> GetContext(string indexName, CancellationToken cancellationToken)
    {
        var searchIndex = await _searchIndexManager.GetSearchIndex(indexName, cancellationToken);
        // The index name is passed as the entity type name, since the manager keeps one index per
        // entity type.
        return searchIndex?.GetSearchContext();
    }
}
