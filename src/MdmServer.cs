/*
 * Serves model reads, searches, saves and deletes for one entity type per request by combining
 * storage, an optional per-type search index and client notifications. Reads go to storage, and
 * the results are converted to MdmEntity and MdmEntityVersion by the two static converters at the
 * end. Search uses the index when the type has one and then reloads the hits from storage in rank
 * order; without an index it returns every stored entity. Save and Delete change storage first,
 * then update the index if there is one, then send an entity event to connected clients, so the
 * index and the events follow the storage write.
 */
using Cyriren.Mdm.Events;
using Cyriren.Mdm.Storage;
using Cyriren.SearchEngine;

namespace Cyriren.Mdm;

class MdmServer(IMdmStorage _mdmStorage,
                IMdmClientsManager _clientsManager,
                ISearchIndexManager _searchIndexManager,
                IEntityTypesService _entityTypes,
                IMdmServerConfiguration _configuration) : IMdmServer
{

    /// <summary>
    /// Without IncludeDeleted, the id is tried first as an entity id and then as a version id. For
    /// example, if the id belongs to version V of model M, the response carries M with its current
    /// version as Entity and V as MatchedVersion. A direct entity hit leaves MatchedVersion null.
    /// </summary>
    public async Task<GetModelResponse> Get(GetModelRequest request, CancellationToken cancellation)
    {
        if (request.IncludeDeleted)
            return await GetModelReference(request, cancellation);

        var modelEntity = await _mdmStorage.GetEntityById(request.EntityType, request.EntityId, cancellation);
        ModelVersionEntity? modelVersionEntity = null;

        if (modelEntity is null)
        {
            modelVersionEntity = await _mdmStorage.GetVersionById(request.EntityType, request.EntityId, cancellation);

            if (modelVersionEntity is not null)
            {
                modelEntity = await _mdmStorage.GetEntityById(request.EntityType, modelVersionEntity.ModelId, cancellation);
                // The version's owning model is dropped, together with the version, when the model
                // is missing or has a different type than requested. A version id therefore cannot
                // pull in a model of another type, and both response fields are then null.
                if (modelEntity is null || modelEntity.Type != request.EntityType)
                {
                    modelEntity = null;
                    modelVersionEntity = null;
                }
            }
        }

        var entity = modelEntity is null ? null : ConvertToMdmEntity(modelEntity);
        var entityVersion = modelVersionEntity is null ? null : ConvertToMdmEntityVersion(modelVersionEntity);

        return new GetModelResponse { Entity = entity, MatchedVersion = entityVersion };
    }

    /// <summary>
    /// Hands the whole lookup, deleted models included, to storage, which returns a model and a
    /// version together or nothing. IsDeleted is set only on this path.
    /// </summary>
    private async Task<GetModelResponse> GetModelReference(GetModelRequest request, CancellationToken cancellation)
    {
        (ModelEntity, ModelVersionEntity)? modelReference = await _mdmStorage.GetModelReference(request.EntityType, request.EntityId, cancellation);

        if (!modelReference.HasValue)
        {
            return new GetModelResponse { Entity = null, MatchedVersion = null };
        }
        var entity = ConvertToMdmEntity(modelReference.Value.Item1);
        var entityVersion = ConvertToMdmEntityVersion(modelReference.Value.Item2);

        return new GetModelResponse { Entity = entity, MatchedVersion = entityVersion, IsDeleted = modelReference.Value.Item1.IsDeleted };
    }

    public async Task<GetManyModelsResponse> GetMany(GetManyModelsRequest request, CancellationToken cancellation)
    {
        // The order and any missing ids follow whatever storage returns; no reordering is done
        // here.
        var entities = await _mdmStorage.GetEntitiesByIds(request.EntityType, request.EntityIds, cancellation);

        return new GetManyModelsResponse { Entities = entities.Select(ConvertToMdmEntity).ToList() };
    }

    public async Task<LoadAllModelsResponse> LoadAll(LoadAllModelsRequest request, CancellationToken cancellation)
    {
        var entities = await _mdmStorage.LoadAllEntities(request.EntityType, cancellation);
        var models = entities.Select(ConvertToMdmEntity).ToList();

        return new LoadAllModelsResponse { Entities = models };
    }

    public async Task<SearchModelsResponse> Search(SearchModelsRequest request, CancellationToken cancellation)
    {
        var searchIndex = await _searchIndexManager.GetSearchIndex(request.EntityType, cancellation);

        // When the type has no index, the query and Count are ignored and every stored entity is
        // returned.
        if (searchIndex is null)
        {
            var modelEntities = await _mdmStorage.LoadAllEntities(request.EntityType, cancellation);
            var items = modelEntities.ConvertAll(x =>
            {
                return ConvertToMdmEntity(x);
            });

            return new SearchModelsResponse() { Entities = items };
        }

        // A type that has an index but no descriptor is treated as an invalid request and throws
        // ArgumentException.
        var descriptor = await _entityTypes.GetEntityTypeDescriptor(request.EntityType, cancellation) 
                       ?? throw new ArgumentException();
        var searchQuery = descriptor.BuildSimpleSearchQuery(request.Query);
        // Asks for up to request.Count documents ranked for the query, with a sort token of
        // ascending alphanumeric order.
        var result = await searchIndex.GetSearchContext()
                                      .RankedSearchDocuments(new RankedSearchDocumentsRequest()
                                      {
                                          SearchQuery = searchQuery,
                                          Count = request.Count,
                                          SortToken = new SortTokenInfo()
                                          {
                                              Direction = SortDirection.Ascending,
                                              Field = TokenSortField.Alphanumeric
                                          }
                                      });
        var documentIds = result.Select(x => x.DocumentId).ToList();

        // No hits means no storage round trip.
        if (documentIds.Count == 0)
            return new SearchModelsResponse() { Entities = [] };

        var foundEntities = await _mdmStorage.GetEntitiesByIds(request.EntityType, documentIds, cancellation);

        // Puts the storage results back into search rank order. With ranked ids [B, A] and storage
        // returning [A, B], IndexOf gives A=1 and B=0, so the result is [B, A].
        foundEntities.Sort((x, y) => documentIds.IndexOf(x.Id).CompareTo(documentIds.IndexOf(y.Id)));

        return new SearchModelsResponse() { Entities = foundEntities.Select(ConvertToMdmEntity).ToList() };
    }

    public async Task<SaveModelResponse> Save(SaveModelRequest request, CancellationToken cancellation)
    {
        // Every save writes a new version with a fresh id and the current UTC time. Storage
        // returns the owning model with its current version, and that becomes the response entity.
        var modelVersion = new ModelVersionEntity()
        {
                Id = Guid.NewGuid(),
                Created = DateTime.UtcNow,
                CreatorLogin = request.CommiterLogin,
                ModelId = request.ModelId,
                SourceApp = request.SourceApplication,
                ModelJson = request.ModelJson
        };
        var versionEntity = await _mdmStorage.InsertModelVersion(request.ModelType, modelVersion, cancellation);
        var entity = ConvertToMdmEntity(versionEntity);
        var searchIndex = await _searchIndexManager.GetSearchIndex(request.ModelType, cancellation);

        // The index is refreshed only when both an index and a descriptor exist for the type. The
        // stored version's JSON is deserialized into the descriptor's CLR type with the configured
        // JsonOptions, or with default options when no configuration value is present, and that
        // object is put into the index.
        if (searchIndex is not null)
        {
            var descriptor = await _entityTypes.GetEntityTypeDescriptor(request.ModelType, cancellation);

            if (descriptor is not null)
            {
                var entityObject = System.Text.Json.JsonSerializer.Deserialize(entity.Version!.ModelJson, descriptor.EntityType, _configuration.Value?.JsonOptions)!;

                await searchIndex.PutDocument(entityObject, cancellation);
            }
        }

        // The event is Created when the model's Created time equals its current version's Created
        // time, and Updated otherwise.
        var eventMessage = new EntityEventMessage()
        {
            EntityId = request.ModelId,
            EntityType = request.ModelType,
            EventType = (versionEntity.Created == versionEntity.CurrentVersion.Created)
                            ? EntityEventType.Created
                            : EntityEventType.Updated
        };

        _clientsManager.SendEntityEvent(eventMessage);

        return new SaveModelResponse()
        {
            Entity = entity
        };
    }

    public async Task<DeleteModelResponse> Delete(DeleteModelRequest request, CancellationToken cancellationToken)
    {
        var deleteRequest = new DeleteModelCommand()
        {
                ModelId = request.EntityId,
                ModelType = request.EntityType,
                RequestorApp = request.SourceApplication,
                RequestorLogin = request.RequestorLogin
        };

        // Storage decides whether anything was deleted. Only a non-null returned version triggers
        // index removal and a Deleted event, and its id is returned as VersionId, which stays null
        // otherwise.
        var modelVersion = await _mdmStorage.DeleteModel(deleteRequest, cancellationToken);

        if (modelVersion is not null)
        {
            var searchIndex = await _searchIndexManager.GetSearchIndex(request.EntityType, cancellationToken);

            if (searchIndex is not null)
            {
                await searchIndex.RemoveDocument(request.EntityId, cancellationToken);
            }

            var eventMessage = new EntityEventMessage()
            {
                EntityId = request.EntityId,
                EntityType = request.EntityType,
                EventType = EntityEventType.Deleted
            };

            _clientsManager.SendEntityEvent(eventMessage);
        }

        return new DeleteModelResponse { VersionId = modelVersion?.Id };
    }


    public async Task<GetAllVersionsResponse> GetAllVersions(GetAllVersionsRequest request, CancellationToken cancellationToken)
    {
        return new GetAllVersionsResponse { VersionsIds = await _mdmStorage.GetAllVersions(request.EntityType, request.EntityId, cancellationToken) };
    }

    /// <summary>
    /// Maps a model to its transport form using only the id, the creation time and the current
    /// version; the type and the deletion flag are not carried over.
    /// </summary>
    private static MdmEntity ConvertToMdmEntity(ModelEntity modelEntity)
      => new()
      {
          Id = modelEntity.Id,
          Created = modelEntity.Created,
          Version = ConvertToMdmEntityVersion(modelEntity.CurrentVersion)
      };

    private static MdmEntityVersion ConvertToMdmEntityVersion(ModelVersionEntity versionEntity)
      => new()
      {
          Id = versionEntity.Id,
          Created = versionEntity.Created,
          CreatorLogin = versionEntity.CreatorLogin,
          SourceApplication = versionEntity.SourceApp,
          ModelJson = versionEntity.ModelJson
      };
}
