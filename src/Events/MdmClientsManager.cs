/*
 * Keeps a thread-safe registry of open SignalR connections keyed by connection id, and broadcasts
 * module and entity events to every client of the events hub. The hub adds and removes entries as
 * clients connect and disconnect. Enumeration walks a snapshot list, so callers can iterate while
 * connections change. Broadcasts go to all hub clients without consulting the registry.
 */
using Microsoft.AspNetCore.SignalR;
using System.Collections.Concurrent;

namespace Cyriren.Mdm.Events;

// Основной класс для работы с клиентами
internal class MdmClientsManager : IMdmClientsManager, IEnumerable<MdmClientConnection>
{
    private readonly IHubContext<MdmEventsHub, IMdmClientEndpoint> _mdmEventsHub;
    private readonly ConcurrentDictionary<string, MdmClientConnection> _connectionsMap = new();

    public MdmClientsManager(IHubContext<MdmEventsHub, IMdmClientEndpoint> mdmEventsHub)
    {
        _mdmEventsHub = mdmEventsHub;
    }

    public int ActiveConnectionsCount => _connectionsMap.Count;

    /// <summary>
    /// Indexer assignment replaces an entry with the same id instead of throwing on duplicates.
    /// </summary>
    public void Add(MdmClientConnection clientConnection)
        => _connectionsMap[clientConnection.Id] = clientConnection;

    public void Remove(string connectionId)
        => _connectionsMap.TryRemove(connectionId, out _);

    public Task SendModuleEvent(ModuleEventMessage message, CancellationToken cancellationToken)
    {
        return _mdmEventsHub.Clients.All.HandleModuleEvent(message);
    }

    public Task SendEntityEvent(EntityEventMessage message, CancellationToken cancellationToken)
    {
        return _mdmEventsHub.Clients.All.HandleEntityEvent(message);
    }

    public IEnumerator<MdmClientConnection> GetEnumerator() => _connectionsMap.Values.ToList().GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
