/*
 * Tests module bundles from draft to runtime: saving and publishing, runtimes carrying the
 * compiled client assembly, the storage lock, a code generator helper, and search over module
 * entity types after a restart. xUnit creates the class once per test, so each test builds its own
 * MdmHost and starts on a new empty database with no published modules. DisposeAsync drops that
 * database.
 */
using System.Net.Http.Json;
using System.Runtime.Loader;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Cyriren.Mdm.Compiler;
using Cyriren.Mdm.Storage;

namespace Cyriren.Mdm.Tests;

/// <summary>
/// Drafts, publishing, runtimes, and the search index of a module's entity types.
/// </summary>
public class ModulesTests : IAsyncLifetime
{
    private readonly MdmHost _host = new();
    private readonly string _module = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "TestModule.json"));

    public Task InitializeAsync() => Task.CompletedTask;

    public Task DisposeAsync() => _host.DisposeAsync().AsTask();

    /// <summary>
    /// Module routes answer with an isSuccess flag in the body. Post still throws if the HTTP
    /// status itself is an error.
    /// </summary>
    private static async Task<bool> Post(HttpClient client, string route, object body)
        => (await client.Post(route, body)).GetProperty("isSuccess").GetBoolean();

    private static async Task<List<JsonElement>> Runtimes(HttpClient client)
        => (await client.Post("/mdm/modules/runtimes", new { })).GetProperty("modules").EnumerateArray().ToList();

    [Fact]
    public async Task Publish_CompilesTheDraft_AndRuntimesHoldItsClientAssembly()
    {
        var client = _host.Client();

        // Invalid module JSON is refused with isSuccess false. Publishing a bundle with no saved
        // draft fails with an error status instead.
        Assert.False(await Post(client, "/mdm/modules/save", new { ModuleJson = "{\"Name\": \"not a module\"}" }));
        Assert.False((await client.PostAsJsonAsync("/mdm/modules/publish", new { ModuleBundleId = "Mdm.TestModule" })).IsSuccessStatusCode);

        Assert.True(await Post(client, "/mdm/modules/save", new { ModuleJson = _module }));
        Assert.True(await Post(client, "/mdm/modules/publish", new { ModuleBundleId = "Mdm.TestModule" }));

        // Exactly one runtime, because this test's database started empty.
        var module = Assert.Single(await Runtimes(client));
        Assert.Equal("Mdm.TestModule", module.GetProperty("id").GetString());
        var runtime = module.GetProperty("runtime");
        Assert.False(runtime.GetProperty("invalid").GetBoolean());
        Assert.Empty(runtime.GetProperty("errors").EnumerateArray());

        // The client assembly loads beside the stand-ins of the client libraries.
        var context = new AssemblyLoadContext("client", isCollectible: true);
        // Loads dependencies by simple name from the test output folder. The context is
        // collectible so that Unload can release it.
        context.Resolving += (ctx, name) => ctx.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll"));
        // The compiled assembly arrives base64-encoded in the JSON answer and is loaded from
        // memory.
        var assembly = context.LoadFromStream(new MemoryStream(runtime.GetProperty("assembly").GetBytesFromBase64()));
        var plugin = assembly.GetType("TestModule.TestModulePlugin")!;
        // Compared by full name, which holds whichever load context supplied the interface.
        Assert.Contains(plugin.GetInterfaces(), x => x.FullName == "Cyriren.IPlugin");
        context.Unload();

        // A change in letter case alone is a change: it is published and compiled again.
        Assert.True(await Post(client, "/mdm/modules/save", new { ModuleJson = _module.Replace("\"Name\": \"TestModule\"", "\"Name\": \"TESTMODULE\"") }));
        Assert.True(await Post(client, "/mdm/modules/publish", new { ModuleBundleId = "Mdm.TestModule" }));
        Assert.Equal("TESTMODULE", Assert.Single(await Runtimes(client)).GetProperty("name").GetString());
    }

    [Fact]
    public async Task ModulesStorage_TakesOneCallAtATime_AndAWriterStopsWaitingOnCancellation()
    {
        await using var scope = _host.Services.CreateAsyncScope();
        var storage = scope.ServiceProvider.GetRequiredService<IModulesStorage>();
        // Ten concurrent loads of published modules plus a draft load must all finish without
        // error.
        await Task.WhenAll(Enumerable.Range(0, 10).Select(Task (_) => storage.LoadAllPublishedModules(default)).Append(storage.LoadDraft("Mdm.TestModule", "alice", default)));

        var readersWriterLock = new AsyncReaderWriterLock();
        await readersWriterLock.EnterReadLock();
        using var cancellation = new CancellationTokenSource(TimeSpan.FromMilliseconds(100));
        // A writer waiting behind a held read lock must end with OperationCanceledException once
        // its token fires after 100 ms. If it hangs, WaitAsync throws a TimeoutException after 10
        // seconds, which fails the assertion.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => readersWriterLock.EnterWriteLock(cancellation.Token).WaitAsync(TimeSpan.FromSeconds(10)));
        readersWriterLock.ReleaseReadLock();
        // Once the read lock is released, a new writer must get in, so the cancelled waiter left
        // nothing blocking it.
        await readersWriterLock.EnterWriteLock().WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public void GeneratedMembersOfAnEnumType_TakeTheEnumName()
        => Assert.Equal("DayOfWeek", CSharpCodeFactory.Property<DayOfWeek>("Day").TypeName);

    [Fact]
    public async Task ModuleEntityTypes_AreSearchedThroughTheirSearchableTokens_AfterARestart()
    {
        var client = _host.Client();
        var broken = JsonNode.Parse(_module)!;
        broken["BundleId"] = "Mdm.Broken";
        broken["Name"] = "Broken";
        // A property named like the page's Title does not compile in the client code.
        broken["Entities"]![1]!["Properties"]![0]!["Name"] = "Title";
        broken["Entities"]![1]!["ListItemLayout"]!["TextProperty"] = "Title";
        // An entity type with no searchable property compiles too, and any query finds all of it.
        var unsearched = JsonNode.Parse(_module)!;
        unsearched["BundleId"] = "Mdm.Unsearched";
        unsearched["Name"] = "Unsearched";
        // DeepClone is needed because a JsonNode can belong to only one parent. The copy of the
        // second entity type becomes the module's only type.
        unsearched["Entities"] = new JsonArray(unsearched["Entities"]![1]!.DeepClone());
        unsearched["Entities"]![0]!["Name"] = "Sticker";
        unsearched["Entities"]![0]!["Properties"]![0]!["UseForSearch"] = false;

        foreach (var (json, bundle) in new[] { (_module, "Mdm.TestModule"), (broken.ToJsonString(), "Mdm.Broken"), (unsearched.ToJsonString(), "Mdm.Unsearched") })
        {
            Assert.True(await Post(client, "/mdm/modules/save", new { ModuleJson = json }));
            Assert.True(await Post(client, "/mdm/modules/publish", new { ModuleBundleId = bundle }));
        }

        // WithWebHostBuilder with no changes gives a new host on the same database, which acts as
        // a restart. Runtimes and search must then come from what is stored.
        var restarted = _host.WithWebHostBuilder(_ => { }).Client();
        // The broken bundle was published successfully above but has no runtime after the restart;
        // the other two are listed in this order.
        Assert.Equal(["Mdm.TestModule", "Mdm.Unsearched"], (await Runtimes(restarted)).Select(x => x.GetProperty("id").GetString()));

        var id = Guid.NewGuid();
        await restarted.Save("TestEntity", id, new
        {
            Id = id, Name = "Northwind", Description = "wholesale", IsActive = true, Staff = 42, CreationDate = "2020-05-01",
            Address = new { Country = "Norway", Location = "Bergen" }
        });

        var stickerId = Guid.NewGuid();
        await restarted.Save("Sticker", stickerId, new { Id = stickerId, Caption = "red" });

        // Sends no Count, so the route's default applies.
        async Task<int> Found(string query, string type = "TestEntity")
            => (await restarted.Post("/mdm/search/simple", new { EntityType = type, Query = query })).GetProperty("entities").GetArrayLength();

        // The module's searchable tokens are expected to find a prefix of the name
        // case-insensitively, the location, a date prefix and "Да". The description and the
        // country are expected to stay unfound.
        Assert.Equal(1, await Found("north"));
        Assert.Equal(1, await Found("bergen"));
        Assert.Equal(1, await Found("2020-05"));
        Assert.Equal(1, await Found("Да"));
        Assert.Equal(0, await Found("wholesale"));
        Assert.Equal(0, await Found("norway"));
        Assert.Equal(1, await Found("zzz", "Sticker"));
    }
}
