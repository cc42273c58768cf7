// Stand-in for the MDM client library (Cyriren.Mdm.Client.dll) that a module's generated client code
// compiles against; the client application is not part of this project. It holds only the types
// and members that the generated code uses, so that the code compiles and loads; it calls no server.
namespace Cyriren.Mdm;

public interface IMdmClient
{
    IMdmRegistry<T> GetRegistry<T>();
}

public interface IMdmRegistry<T>
{
    Task CreateOrUpdate(T model, CancellationToken cancellationToken);

    Task<bool> Delete(Guid entityId, CancellationToken cancellationToken);

    Task<Entity<T>?> Get(Guid entityId, CancellationToken cancellationToken);

    IDisposable SubscribeOnEvents(MdmEventsHandler<T> handler);
}

public class MdmEventsHandler<T>(
    Func<Entity<T>, CancellationToken, Task> onCreatedDelegate,
    Func<Entity<T>, CancellationToken, Task> onUpdatedDelegate,
    Func<Guid, CancellationToken, Task> onDeletedDelegate)
{
    public Func<Entity<T>, CancellationToken, Task> OnCreated { get; } = onCreatedDelegate;

    public Func<Entity<T>, CancellationToken, Task> OnUpdated { get; } = onUpdatedDelegate;

    public Func<Guid, CancellationToken, Task> OnDeleted { get; } = onDeletedDelegate;
}

public class Entity<T>
{
    public required Guid Id { get; init; }

    public required EntityVersion<T> ActualVersion { get; init; }
}

public class EntityVersion<T>
{
    public required T Model { get; init; }
}

public class EntityType
{
    public required string TypeName { get; init; }

    public required Func<object, Guid> GetEntityIdDelegate { get; init; }
}

public interface IMdmEntityTypeResolver
{
    EntityType? GetEntityType(Type objectType);

    Type? GetObjectType(string entityType);
}

/// <summary>
/// Asks the attached resolvers in turn.
/// </summary>
public class DynamicMdmEntityTypeResolver : IMdmEntityTypeResolver
{
    private readonly List<IMdmEntityTypeResolver> _resolvers = [];

    public void AttachResolver<T>() where T : IMdmEntityTypeResolver, new() => _resolvers.Add(new T());

    public void DetachResolver<T>() where T : IMdmEntityTypeResolver => _resolvers.RemoveAll(x => x is T);

    public EntityType? GetEntityType(Type objectType) => _resolvers.Select(x => x.GetEntityType(objectType)).FirstOrDefault(x => x is not null);

    public Type? GetObjectType(string entityType) => _resolvers.Select(x => x.GetObjectType(entityType)).FirstOrDefault(x => x is not null);
}
