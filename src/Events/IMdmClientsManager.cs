/*
 * Declares the server-side registry of client connections, which sends entity and module events to
 * them, and the callback interface each connected client implements to receive both kinds.
 * Connections are added as whole objects but removed by connection id alone.
 */
namespace Cyriren.Mdm.Events;

internal interface IMdmClientsManager
{
    void Add(MdmClientConnection clientConnection);

    void Remove(string connectionId);

    Task SendModuleEvent(ModuleEventMessage message, CancellationToken cancellationToken);

    Task SendEntityEvent(EntityEventMessage message, CancellationToken cancellationToken = default);
}

/// <summary>
/// What a client connected to the events hub receives.
/// </summary>
public interface IMdmClientEndpoint
{
    Task HandleEntityEvent(EntityEventMessage message);

    Task HandleModuleEvent(ModuleEventMessage message);
}

public enum EntityEventType
{
    Created,
    Updated,
    Deleted
}

public enum ModuleEventType
{
    Published
}
