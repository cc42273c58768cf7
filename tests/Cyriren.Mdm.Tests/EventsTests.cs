/*
 * Connects a SignalR client to the host's events hub and checks what the hub sends it and what the
 * clients manager records. The connection runs through the in-process test server with the same
 * sign-in headers the HTTP helpers use. Hub handlers push each message into an unbounded channel,
 * so the test can read events in the order they arrived. Next reads one event but waits at most 20
 * seconds, so a missing event fails the test instead of hanging it.
 */
using System.Threading.Channels;
using Cyriren.Mdm.Events;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace Cyriren.Mdm.Tests;

/// <summary>
/// A client connected to the events hub is told of saves, deletes and publications, and
/// the clients manager tracks its connection.
/// </summary>
public class EventsTests(MdmHost host) : IClassFixture<MdmHost>
{
    private HubConnection Connect() => new HubConnectionBuilder()
        .WithUrl(new Uri(host.Server.BaseAddress, "mdm/events"), options =>
        {
            // Sends hub traffic through the in-memory test server; without this handler the client
            // would try a real network connection to the server's base address.
            options.HttpMessageHandlerFactory = _ => host.Server.CreateHandler();
            // Long polling carries everything as ordinary HTTP requests, which the in-process
            // handler above can serve.
            options.Transports = HttpTransportType.LongPolling;
            // The second test expects these two header values back as the tracked identity name
            // and client application.
            options.Headers["X-User"] = "carol";
            options.Headers["ApplicationName"] = "events-test";
        })
        .Build();

    private static async Task<T> Next<T>(ChannelReader<T> reader)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        // If no event comes within 20 seconds, the token is cancelled and ReadAsync throws,
        // failing the test.
        return await reader.ReadAsync(timeout.Token);
    }

    [Fact]
    public async Task ConnectedClient_GetsEntityAndModuleEvents()
    {
        var entityEvents = Channel.CreateUnbounded<EntityEventMessage>();
        var moduleEvents = Channel.CreateUnbounded<ModuleEventMessage>();
        await using var connection = Connect();
        // Handlers are registered before StartAsync so that no message sent just after the
        // connection opens is dropped.
        connection.On<EntityEventMessage>(nameof(IMdmClientEndpoint.HandleEntityEvent), x => entityEvents.Writer.TryWrite(x));
        connection.On<ModuleEventMessage>(nameof(IMdmClientEndpoint.HandleModuleEvent), x => moduleEvents.Writer.TryWrite(x));
        await connection.StartAsync();

        var client = host.Client();
        var id = Guid.NewGuid();
        // One id saved twice and then deleted should give Created, Updated and Deleted, which the
        // loop below reads in that order.
        await client.Save("Event", id, new { Name = "A" });
        await client.Save("Event", id, new { Name = "B" });
        await client.Post("/mdm/delete", new { EntityType = "Event", EntityId = id });

        foreach (var type in new[] { EntityEventType.Created, EntityEventType.Updated, EntityEventType.Deleted })
        {
            Assert.Equal(new EntityEventMessage { EntityId = id, EntityType = "Event", EventType = type }, await Next(entityEvents.Reader));
        }

        // The module comes from TestModule.json in the test output folder. Only the publication is
        // expected as a module event; the save before it is not read from the channel.
        await client.Post("/mdm/modules/save", new { ModuleJson = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "TestModule.json")) });
        await client.Post("/mdm/modules/publish", new { ModuleBundleId = "Mdm.TestModule" });
        Assert.Equal(new ModuleEventMessage { ModuleBundleId = "Mdm.TestModule", EventType = ModuleEventType.Published }, await Next(moduleEvents.Reader));
    }

    [Fact]
    public async Task ClientsManager_TracksConnections()
    {
        // The concrete manager is needed here because the assertions below enumerate it to find
        // the tracked connections.
        var manager = (MdmClientsManager)host.Services.GetRequiredService<IMdmClientsManager>();
        // Not declared with await using, because the test disposes it itself partway through to
        // check that the manager forgets it.
        var connection = Connect();
        await connection.StartAsync();

        var tracked = Assert.Single(manager, x => x.Id == connection.ConnectionId);
        Assert.Equal(("carol", "events-test"), (tracked.IdentityName, tracked.ClientApplication));

        await connection.DisposeAsync();
        // The manager notices the disconnect in the background, so the test polls up to 100 times
        // at 100 ms (about 10 seconds) before the final check.
        for (var i = 0; i < 100 && manager.Any(x => x.Id == tracked.Id); i++)
        {
            await Task.Delay(100);
        }

        Assert.DoesNotContain(manager, x => x.Id == tracked.Id);
    }
}
