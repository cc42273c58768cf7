/*
 * Runs the save, delete and search routes on a copy of the host where two test interceptors are
 * registered. Each interceptor writes to a shared log. One interceptor replaces the saved JSON,
 * one answers deletes without calling the command, and one cuts search results down to one entity.
 * The single test then checks the log order, the stored JSON, the delete result and the search
 * count.
 */
using System.Text.Json;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace Cyriren.Mdm.Tests;

/// <summary>
/// Interceptors that the host registers wrap the server call, the first registered outermost.
/// </summary>
public class InterceptorsTests(MdmHost host) : IClassFixture<MdmHost>
{
    /// <summary>
    /// Static, so the interceptor instances the host creates can write to the same list the test
    /// reads.
    /// </summary>
    private static readonly List<string> Log = [];

    private class Outer : IMdmSaveCommandInterceptor, IMdmDeleteCommandInterceptor
    {
        public async Task<SaveModelResponse> Save(SaveModelRequest request, IMdmSaveCommand command, CancellationToken cancellationToken)
        {
            Log.Add("outer>");
            var response = await command.Save(request, cancellationToken);
            Log.Add("<outer");
            return response;
        }

        /// <summary>
        /// Never calls command.Delete, so nothing is deleted; the test expects the entity to still
        /// be readable afterwards.
        /// </summary>
        public Task<DeleteModelResponse> Delete(DeleteModelRequest request, IMdmDeleteCommand command, CancellationToken cancellationToken)
            => Task.FromResult(new DeleteModelResponse { VersionId = null });
    }

    private class Inner : IMdmSaveCommandInterceptor, IMdmSearchQueryInterceptor
    {
        public async Task<SaveModelResponse> Save(SaveModelRequest request, IMdmSaveCommand command, CancellationToken cancellationToken)
        {
            Log.Add("inner>");
            // Passes a copy of the request with ModelJson replaced, so the stored version holds
            // {"Changed":true} whatever the caller sent.
            var response = await command.Save(new SaveModelRequest
            {
                ModelId = request.ModelId,
                ModelType = request.ModelType,
                CommiterLogin = request.CommiterLogin,
                SourceApplication = request.SourceApplication,
                ModelJson = "{\"Changed\":true}"
            }, cancellationToken);
            Log.Add("<inner");
            return response;
        }

        public async Task<SearchModelsResponse> Search(SearchModelsRequest request, IMdmSearchQuery query, CancellationToken cancellationToken)
        {
            var response = await query.Search(request, cancellationToken);
            // Keeps only the first entity of the real result, so two matching entities come back
            // as one.
            return new SearchModelsResponse { Entities = response.Entities.Take(1).ToList() };
        }
    }

    /// <summary>
    /// WithWebHostBuilder makes a separate host with these extra registrations. Outer is registered
    /// before Inner for saves, which is the log order asserted below.
    /// </summary>
    private HttpClient Client() => host.WithWebHostBuilder(builder => builder.ConfigureTestServices(services =>
    {
        services.AddSingleton<IMdmSaveCommandInterceptor, Outer>();
        services.AddSingleton<IMdmSaveCommandInterceptor, Inner>();
        services.AddSingleton<IMdmDeleteCommandInterceptor, Outer>();
        services.AddSingleton<IMdmSearchQueryInterceptor, Inner>();
    })).Client();

    [Fact]
    public async Task Interceptors_RunInOrder_ChangeTheRequest_AndCanStopTheCall()
    {
        var client = Client();
        // A fresh type name keeps this test's entities apart from other data in the fixture's
        // database.
        var type = "T" + Guid.NewGuid().ToString("N");
        var id = Guid.NewGuid();

        var saved = await client.Save(type, id, new { Name = "A" });
        // This second save gives the search two entities to trim. It also adds four more log
        // entries, which is why only the first four are compared.
        await client.Save(type, Guid.NewGuid(), new { Name = "B" });

        Assert.Equal(["outer>", "inner>", "<inner", "<outer"], Log.Take(4));
        Assert.Equal("{\"Changed\":true}", saved.GetProperty("entity").GetProperty("version").GetProperty("modelJson").GetString());

        var deleted = await client.Post("/mdm/delete", new { EntityType = type, EntityId = id });
        Assert.Equal(JsonValueKind.Null, deleted.GetProperty("versionId").ValueKind);
        // The entity is still found because Outer's Delete never reached the real command.
        Assert.NotEqual(JsonValueKind.Null, (await client.Post("/mdm/get", new { EntityType = type, EntityId = id })).GetProperty("entity").ValueKind);

        // The empty query is expected to match both saved entities. Inner then trims them to the
        // single one asserted.
        var found = await client.Post("/mdm/search/simple", new { EntityType = type, Query = "", Count = 10 });
        Assert.Single(found.GetProperty("entities").EnumerateArray());
    }
}
