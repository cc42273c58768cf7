/*
 * Starts the program in memory on a PostgreSQL database with a fresh random name and drops that
 * database when the factory is disposed. The extension methods build test clients with sign-in
 * headers and add JSON POST helpers that throw on any non-success status.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Npgsql;

namespace Cyriren.Mdm.Tests;

/// <summary>
/// The host program on a database of its own, created empty and dropped at the end.
/// MDM_TEST_POSTGRES names the server (default: the local one of .ci/run).
/// </summary>
public class MdmHost : WebApplicationFactory<Program>
{
    private static readonly string PostgresServer = Environment.GetEnvironmentVariable("MDM_TEST_POSTGRES")
        ?? "Host=localhost;Port=5432;Username=postgres;Password=postgres";

    /// <summary>
    /// Random per MdmHost instance. Factories made from it with WithWebHostBuilder still run this
    /// ConfigureWebHost, so they use the same database.
    /// </summary>
    private readonly string _database = "mdm_test_" + Guid.NewGuid().ToString("N");

    public string ConnectionString => $"{PostgresServer};Database={_database}";

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("Mdm:DataProvider", "PostgreSql");
        // The database name is appended to the server settings. The program is expected to create
        // the database, since nothing here creates it.
        builder.UseSetting("Mdm:ConnectionString", ConnectionString);
    }

    public override async ValueTask DisposeAsync()
    {
        // The host is stopped first so that it no longer uses the database.
        await base.DisposeAsync();
        // Pooled connections can keep the database open. Clearing the pools, together with WITH
        // (FORCE), lets the drop go ahead even if sessions remain.
        NpgsqlConnection.ClearAllPools();
        // Connects without a Database setting, because PostgreSQL cannot drop the database a
        // session is connected to.
        await using var connection = new NpgsqlConnection(PostgresServer);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand($"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)", connection);
        await command.ExecuteNonQueryAsync();
    }
}

public static class HttpClientExtensionMethods
{
    /// <summary>A client signed in through the stand-in's headers; a null user is anonymous.</summary>
    public static HttpClient Client(this WebApplicationFactory<Program> host, string? user = "alice", string roles = "MdmEditor")
    {
        var client = host.CreateClient();
        // With a null user no headers are sent at all, which the role test expects to be answered
        // with 401.
        if (user is not null)
        {
            client.DefaultRequestHeaders.Add("X-User", user);
            client.DefaultRequestHeaders.Add("X-Roles", roles);
            client.DefaultRequestHeaders.Add("ApplicationName", "tests");
        }

        return client;
    }

    public static async Task<JsonElement> Post(this HttpClient client, string route, object body)
    {
        var response = await client.PostAsJsonAsync(route, body);
        // Throws on any error status. Tests that need the status code call PostAsJsonAsync
        // directly instead.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    public static Task<JsonElement> Save(this HttpClient client, string type, Guid id, object model)
        => client.Post("/mdm/save", new { ModelId = id, ModelType = type, ModelJson = JsonSerializer.Serialize(model) });
}
