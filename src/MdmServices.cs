/*
 * Declares the server's service contracts and shared enums. An entity type descriptor ties a type
 * name and CLR type to a search index definition and builds a simple term query for it; the
 * metadata provider and the entity types service resolve such descriptors by name. Module runtimes
 * expose their descriptors, errors, validity and client assembly bytes. The runtime service lists,
 * reloads and unloads them by bundle id, while the modules service loads published modules, saves
 * drafts and publishes by bundle id.
 */
using Cyriren.Mdm.Metadata;
using Cyriren.SearchEngine;

namespace Cyriren.Mdm;

/// <summary>
/// Selects the storage backend; the EF migrations come in a PostgreSQL and a SQL Server variant.
/// </summary>
public enum StorageDataProvider
{
    PostgreSql,
    SqlServer
}

/// <summary>
/// An entity type with a search index: declared in code or compiled from a published module.
/// </summary>
public interface IEntityTypeDescriptor
{
    string TypeName { get; }

    Type EntityType { get; }

    ISearchIndexDefinition SearchIndexDefinition { get; }

    Query BuildSimpleSearchQuery(string term);
}

internal interface IMdmMetadataProvider
{
    Task<IEntityTypeDescriptor> GetEntityTypeDescriptor(string entityTypeName, CancellationToken cancellationToken);

    Task<IReadOnlyList<string>> GetSupportedEntityTypes(CancellationToken cancellationToken);
}

internal interface IEntityTypesService
{
    Task<IEntityTypeDescriptor> GetEntityTypeDescriptor(string entityTypeName, CancellationToken cancellationToken);
}

internal interface ISearchIndexManager
{
    /// <summary>The type's index, or null when the type has no descriptor.</summary>
    Task<ISearchIndex?> GetSearchIndex(string entityType, CancellationToken cancellationToken);
}

internal interface IMdmServerConfiguration
{
    MdmServerConfiguration Value { get; }
}

internal interface IRequestContextService
{
    string UserName { get; }

    IDisposable StartUserContext(string userName);
}

internal interface IMdmModuleRuntime
{
    string BundleId { get; }

    string Name { get; }

    IReadOnlyList<IEntityTypeDescriptor> Entities { get; }

    IReadOnlyList<string> Errors { get; }

    bool Invalid { get; }

    byte[] GetClientRuntimeAssembly();
}

internal interface IMdmRuntimeService
{
    Task<IReadOnlyList<IMdmModuleRuntime>> GetModules(CancellationToken cancellationToken);

    Task<IMdmModuleRuntime> ReloadModule(string bundleId, CancellationToken cancellationToken);

    Task UnloadModule(string bundleId, CancellationToken cancellationToken);
}

internal interface IMdmModulesService
{
    Task<IReadOnlyList<MdmModule>> LoadAllPublishedModules(CancellationToken cancellationToken);

    Task Publish(string moduleBundleId, CancellationToken cancellationToken);

    Task SaveDraft(MdmModule module, CancellationToken cancellationToken);
}
