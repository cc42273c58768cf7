namespace Cyriren.Mdm.Storage;

internal interface IMdmStorage
{
    /// <summary>The live entity with its current version, or null.</summary>
    Task<ModelEntity?> GetEntityById(string modelType, Guid id, CancellationToken cancellation);

    Task<(ModelEntity, ModelVersionEntity)?> GetModelReference(string modelType, Guid id, CancellationToken cancellation);

    Task<List<ModelEntity>> GetEntitiesByIds(string modelType, List<Guid> ids, CancellationToken cancellation);

    /// <summary>Adds the version, creating the entity when it is new, and returns the entity.</summary>
    Task<ModelEntity> InsertModelVersion(string modelType, ModelVersionEntity version, CancellationToken cancellation);

    Task<List<ModelEntity>> LoadAllEntities(string entityType, CancellationToken cancellation);

    Task UpdateSchema(CancellationToken cancellation);

    Task<ModelVersionEntity?> GetVersionById(string modelType, Guid id, CancellationToken cancellation);

    /// <summary>The deletion marker, or null when the entity is unknown.</summary>
    Task<ModelVersionEntity?> DeleteModel(DeleteModelCommand command, CancellationToken cancellationToken);

    /// <summary>The ids of the entity's versions, oldest first.</summary>
    Task<List<Guid>> GetAllVersions(string modelType, Guid id, CancellationToken cancellation);
}

internal interface IModulesStorage
{
    Task<List<ModulePublicationEntity>> LoadAllPublishedModules(CancellationToken cancellationToken);

    Task SaveModulePublication(ModulePublicationEntity publication, CancellationToken cancellationToken);

    Task<ModuleDraftEntity> LoadDraft(string moduleBundleId, string userName, CancellationToken cancellationToken);

    Task SaveModuleDraft(ModuleDraftEntity draft, CancellationToken cancellationToken);
}
