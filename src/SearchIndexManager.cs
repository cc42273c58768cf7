/*
 * Builds and caches one in-memory search index per entity type name, on first request. A build
 * looks up the type's descriptor and creates an index from its definition. It then loads every
 * stored entity of that type and fills the index with their current versions, deserialized into
 * the descriptor's runtime type. Cached entries are never removed or refreshed here, so an index
 * reflects the storage as it was when first built, and an unknown type's null result stays in the
 * map.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Storage;
using Cyriren.SearchEngine;

namespace Cyriren.Mdm;

using GetSearchIndexDelegate = Func<CancellationToken, Task<ISearchIndex?>>;

internal class SearchIndexManager : ISearchIndexManager
{
    private readonly IEntityTypesService _entityTypes;
    private readonly IServiceProvider _serviceProvider;
    private readonly IMdmServerConfiguration _configuration;

    /// <summary>
    /// Stores lazy builders, not indexes, so concurrent requests for the same type share a single
    /// build.
    /// </summary>
    private readonly ConcurrentDictionary<string, AsyncLazy<ISearchIndex?>> _indexMap
        = new ConcurrentDictionary<string, AsyncLazy<ISearchIndex?>>();

    public SearchIndexManager(IEntityTypesService entityTypes, IServiceProvider serviceProvider, IMdmServerConfiguration configuration)
    {
        _entityTypes = entityTypes;
        _serviceProvider = serviceProvider;
        _configuration = configuration;
    }

    public async Task<ISearchIndex?> GetSearchIndex(string entityType, CancellationToken cancellationToken)
    {
        // `GetOrAdd` may run the factory more than once under contention, but only one builder is
        // kept. The factory only creates the lazy wrapper, so no index work runs twice.
        var getter = _indexMap.GetOrAdd(
            key: entityType,
            valueFactory: key => new AsyncLazy<ISearchIndex?>(BuildGetIndexDelegate(key))
        );
        return await getter.GetValue(cancellationToken);
    }
    
    private GetSearchIndexDelegate BuildGetIndexDelegate(string entityTypeName)
    {
        return async cancellationToken =>
        {
            // An unknown type yields null, and the caller gets no index.
            var entityTypeDescriptor = await _entityTypes.GetEntityTypeDescriptor(entityTypeName, cancellationToken);
            if (entityTypeDescriptor == null)
            {
                return null;
            }
            
            var engine = SearchEngine.SearchEngine.Providers.GetInMemoryProvider();
            var searchIndex = await engine.SetupIndex(entityTypeDescriptor.SearchIndexDefinition, cancellationToken);
            
            // A scope is opened because storage is a scoped service, and this manager outlives
            // requests. The scope is disposed when the builder finishes.
            using var scope = _serviceProvider.CreateScope();
            var mdmStorage = scope.ServiceProvider.GetRequiredService<IMdmStorage>();
            
            var entities = await mdmStorage.LoadAllEntities(entityTypeDescriptor.TypeName, cancellationToken);
            
            var docs = new List<object>();

            // Entities without a current version, or whose JSON deserializes to null, are skipped
            // and never indexed.
            foreach (var entity in entities)
            {
                if (entity.CurrentVersion != null)
                {
                    // Uses the descriptor's runtime type, so the documents are instances of the
                    // compiled entity class, not generic JSON.
                    var doc = JsonSerializer.Deserialize(entity.CurrentVersion.ModelJson, entityTypeDescriptor.EntityType, _configuration.Value?.JsonOptions);
                    if (doc != null)
                    {
                        docs.Add(doc);
                    }
                }
            }

            // All documents go in as one batch with `Immediately` set, before the index is
            // returned to any caller.
            await searchIndex.PutDocuments(new PutDocumentsRequest 
            {
                Documents = docs.ToArray(),
                Immediately = true,
            }, cancellationToken);
            
            return searchIndex;
        };
    }
}
