/*
 * Sends save, get, all, getAllVersions and delete requests to the host over HTTP and reads the
 * answers as JsonElement. The tests cover migrations at start-up, new versions only for changed
 * JSON, role checks, lookup by entity or version id, list order, and delete markers. One MdmHost
 * fixture, and so one database, serves the whole class.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Cyriren.Mdm.Storage.EF;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Cyriren.Mdm.Tests;

/// <summary>
/// Saving, reading and deleting models through the host over HTTP. Each test uses an entity type of its own.
/// </summary>
public class ModelsTests(MdmHost host) : IClassFixture<MdmHost>
{
    private readonly HttpClient _client = host.Client();
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets a fresh type name while
    /// sharing the fixture's database.
    /// </summary>
    private readonly string _type = "T" + Guid.NewGuid().ToString("N");

    private static string Json(JsonElement entity) => entity.GetProperty("version").GetProperty("modelJson").GetString()!;

    [Fact]
    public async Task Start_MigratesEmptyDatabase_AndAnswersPing()
    {
        // The client made in the field initializer has already started the host, which had to
        // migrate the empty database before it could answer.
        Assert.Equal("Ready", await _client.GetStringAsync("/mdm/ping"));

        using var scope = host.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<MdmDbContext>();
        Assert.Empty(await db.Database.GetPendingMigrationsAsync());
        // No migration is left unapplied, and the model matches the last migration. A model change
        // without a new migration makes this test fail.
        Assert.False(db.Database.HasPendingModelChanges());
    }

    [Fact]
    public async Task Save_AddsVersionOnlyForChangedJson_AndRecordsCommitter()
    {
        var id = Guid.NewGuid();
        var first = (await _client.Save(_type, id, new { Name = "A" })).GetProperty("entity");
        // The same JSON again must keep the first version id. Changed JSON must get a new one, so
        // three saves give two versions.
        var same = (await _client.Save(_type, id, new { Name = "A" })).GetProperty("entity");
        var changed = (await _client.Save(_type, id, new { Name = "B" })).GetProperty("entity");

        Assert.Equal(id, first.GetProperty("id").GetGuid());
        Assert.Equal(first.GetProperty("version").GetProperty("id").GetGuid(), same.GetProperty("version").GetProperty("id").GetGuid());
        Assert.NotEqual(first.GetProperty("version").GetProperty("id").GetGuid(), changed.GetProperty("version").GetProperty("id").GetGuid());
        Assert.Equal("alice", changed.GetProperty("version").GetProperty("creatorLogin").GetString());
        Assert.Equal("tests", changed.GetProperty("version").GetProperty("sourceApplication").GetString());

        var versions = await _client.Post("/mdm/getAllVersions", new { EntityType = _type, EntityId = id });
        Assert.Equal(2, versions.GetProperty("versionsIds").GetArrayLength());
    }

    [Fact]
    public async Task Save_NeedsSignedInEditor()
    {
        var body = new { ModelId = Guid.NewGuid(), ModelType = _type, ModelJson = "{}" };

        Assert.Equal(HttpStatusCode.Unauthorized, (await host.Client(user: null).PostAsJsonAsync("/mdm/save", body)).StatusCode);
        // No user gives 401, the Reader role gives 403, and Admin is allowed just like MdmEditor.
        Assert.Equal(HttpStatusCode.Forbidden, (await host.Client(roles: "Reader").PostAsJsonAsync("/mdm/save", body)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await host.Client(roles: "Admin").PostAsJsonAsync("/mdm/save", body)).StatusCode);
    }

    [Fact]
    public async Task Get_ByEntityId_ByVersionId_AndUnknown()
    {
        var id = Guid.NewGuid();
        var firstVersion = (await _client.Save(_type, id, new { Name = "A" })).GetProperty("entity").GetProperty("version").GetProperty("id").GetGuid();
        await _client.Save(_type, id, new { Name = "B" });

        var byId = await _client.Post("/mdm/get", new { EntityType = _type, EntityId = id });
        Assert.Equal("{\"Name\":\"B\"}", Json(byId.GetProperty("entity")));
        Assert.Equal(JsonValueKind.Null, byId.GetProperty("matchedVersion").ValueKind);

        // A version id in EntityId finds its entity too. The entity returned is the current one
        // (JSON "B"), and matchedVersion holds the older version asked for (JSON "A").
        var byVersion = await _client.Post("/mdm/get", new { EntityType = _type, EntityId = firstVersion });
        Assert.Equal(id, byVersion.GetProperty("entity").GetProperty("id").GetGuid());
        Assert.Equal("{\"Name\":\"A\"}", byVersion.GetProperty("matchedVersion").GetProperty("modelJson").GetString());

        // The same version id under another type name finds nothing, so a lookup by version also
        // checks the type.
        var byOtherType = await _client.Post("/mdm/get", new { EntityType = "Other" + _type, EntityId = firstVersion });
        Assert.Equal(JsonValueKind.Null, byOtherType.GetProperty("entity").ValueKind);

        var unknown = await _client.Post("/mdm/get", new { EntityType = _type, EntityId = Guid.NewGuid() });
        Assert.Equal(JsonValueKind.Null, unknown.GetProperty("entity").ValueKind);
        Assert.Equal(JsonValueKind.Null, unknown.GetProperty("matchedVersion").ValueKind);
    }

    [Fact]
    public async Task All_ListsLiveEntitiesOldestFirst()
    {
        var ids = new[] { Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid() };
        foreach (var id in ids)
        {
            await _client.Save(_type, id, new { Name = id.ToString() });
        }

        // Saving ids[0] again later must not move it: the expected order is the order of first
        // saving, not of the last change.
        await _client.Save(_type, ids[0], new { Name = "changed later" });

        var all = await _client.Post("/mdm/all", new { EntityType = _type });
        Assert.Equal(ids, all.GetProperty("entities").EnumerateArray().Select(x => x.GetProperty("id").GetGuid()));
    }

    [Fact]
    public async Task Delete_MarksOnce_HidesEntity_AndSaveRevivesIt()
    {
        var id = Guid.NewGuid();
        await _client.Save(_type, id, new { Name = "A" });

        var marker = (await _client.Post("/mdm/delete", new { EntityType = _type, EntityId = id })).GetProperty("versionId").GetGuid();
        // A second delete returns the same marker id instead of adding another. An id that was
        // never saved gives a null versionId.
        var repeat = (await _client.Post("/mdm/delete", new { EntityType = _type, EntityId = id })).GetProperty("versionId").GetGuid();
        var unknown = await _client.Post("/mdm/delete", new { EntityType = _type, EntityId = Guid.NewGuid() });

        Assert.Equal(marker, repeat);
        Assert.Equal(JsonValueKind.Null, unknown.GetProperty("versionId").ValueKind);
        Assert.Equal(JsonValueKind.Null, (await _client.Post("/mdm/get", new { EntityType = _type, EntityId = id })).GetProperty("entity").ValueKind);
        Assert.Empty((await _client.Post("/mdm/all", new { EntityType = _type })).GetProperty("entities").EnumerateArray());

        var versions = await _client.Post("/mdm/getAllVersions", new { EntityType = _type, EntityId = id });
        // The marker is hidden from get and all, yet it is still listed among the entity's
        // versions.
        Assert.Contains(marker, versions.GetProperty("versionsIds").EnumerateArray().Select(x => x.GetGuid()));

        // Saving after a delete, even with the JSON that was there before, brings the entity back,
        // and it is listed once.
        var revived = (await _client.Save(_type, id, new { Name = "A" })).GetProperty("entity");
        Assert.Equal("{\"Name\":\"A\"}", Json(revived));
        Assert.Single((await _client.Post("/mdm/all", new { EntityType = _type })).GetProperty("entities").EnumerateArray());
    }
}
