/*
 * A SignalR hub, open only to authorized users, that mirrors connection lifetimes into the clients
 * registry. On connect it records the connection id, the user name, the UTC time and the
 * ApplicationName request header, using "Unknown" when the header or HTTP context is absent. On
 * disconnect the entry is dropped.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace Cyriren.Mdm.Events;

[Authorize]
internal class MdmEventsHub : Hub<IMdmClientEndpoint>
{
    private readonly IMdmClientsManager _clientsManager;

    public MdmEventsHub(IMdmClientsManager clientsManager)
    {
        _clientsManager = clientsManager;
    }

    public override Task OnConnectedAsync()
    {
        string? applicationName = GetHeaderValue("ApplicationName");

        _clientsManager.Remove(Context.ConnectionId);
        _clientsManager.Add(
            new MdmClientConnection
            {
                Id = Context.ConnectionId,
                ClientApplication = applicationName ?? "Unknown",
                IdentityName = Context.User?.Identity?.Name,
                StartTimeUtc = DateTime.UtcNow,
            }
        );

        return base.OnConnectedAsync();
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        _clientsManager.Remove(Context.ConnectionId);
        return base.OnDisconnectedAsync(exception);
    }

    private string? GetHeaderValue(string key)
    {
        // A missing header yields empty StringValues, so FirstOrDefault returns null.
        return Context.GetHttpContext()?.Request?.Headers[key].FirstOrDefault();
    }
}
