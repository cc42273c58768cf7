/*
 * Declares a Person model in code with a search index and a simple-search query, then drives a
 * shared test host over HTTP to check that search follows saved data. PersonIndex turns each saved
 * Person into Name, City and Tags tokens. PersonDescriptor links that index to the "Person" type
 * and maps a search term to a query over those tokens. Every StartServer call registers the
 * descriptor on a fresh server over the fixture's database, so a second server sees whatever the
 * first one stored.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Cyriren.SearchEngine;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;

namespace Cyriren.Mdm.Tests;

public record Person(Guid Id, string Name, string? City, List<string>? Tags);

public class PersonIndex : SearchIndexDefinition
{
    public override string IndexName => "Person";

    public override int IndexVersionNumber => 1;

    protected override void Build(ISearchIndexDefinitionBuilder builder)
        => builder.Document<Person>().Id(x => x.Id).Tokens(BuildTokens).X_document!.Build(this);

    /// <summary>
    /// Yields one builder per token. City is upper-cased with a null check, so Carl's null City is
    /// passed on as null instead of throwing.
    /// </summary>
    private IEnumerable<ITokenDefinitionBuilder<Person>> BuildTokens(ITokenDefinitionsBuilder<Person> builder)
    {
        yield return builder.Token(x => x.Name).DisplayName("Name");
        yield return builder.Token(x => x.City).String(x => x?.ToUpperInvariant());
        // Tags is named by string and given the whole list as its value, so one Person can hold
        // several tag texts under one token.
        yield return builder.Token("Tags").Value(x => x.Tags);
    }
}

public class PersonDescriptor : EntityTypeDescriptor<Person>
{
    public override string TypeName => "Person";

    public override ISearchIndexDefinition SearchIndexDefinition { get; } = new PersonIndex();

    /// <summary>
    /// A null, empty or whitespace term gives Any, which returns every Person. Any other term
    /// matches if Name, City or Tags contains the text.
    /// </summary>
    public override Query BuildSimpleSearchQuery(string term) => string.IsNullOrWhiteSpace(term)
        ? Query.Build(x => x.Any)
        : Query.Build(doc => doc["Name"].ContainsText(term) | doc["City"].ContainsText(term) | doc["Tags"].ContainsText(term));
}

/// <summary>
/// A type declared in code gets an index from stored models, kept in step by save and
/// delete, and searched by search/simple and the search API.
/// </summary>
public class SearchTests(MdmHost host) : IClassFixture<MdmHost>
{
    /// <summary>A new server process on the same database, declaring Person in code.</summary>
    private HttpClient StartServer(string? user = "alice") => host.WithWebHostBuilder(builder => builder.ConfigureTestServices(services =>
        new MdmServerOptions(services).AddEntityType(new PersonDescriptor()))).Client(user);

    /// <summary>
    /// Reads entities[].version.modelJson from the reply, deserializes each entry as a Person and
    /// keeps the names in the order the server sent them.
    /// </summary>
    private static async Task<List<string>> Search(HttpClient client, string type, string query, int count = 0)
    {
        var found = await client.Post("/mdm/search/simple", new { EntityType = type, Query = query, Count = count });
        return found.GetProperty("entities").EnumerateArray()
            .Select(x => JsonSerializer.Deserialize<Person>(x.GetProperty("version").GetProperty("modelJson").GetString()!)!.Name)
            .ToList();
    }

    private static Task Save(HttpClient client, Person person) => client.Save("Person", person.Id, person);

    [Fact]
    public async Task SimpleSearch_RanksMatches_KeepsIndexInStep_AndRebuildsItFromStorage()
    {
        var client = StartServer();
        var ann = new Person(Guid.NewGuid(), "Ann", "Berlin", ["vip"]);
        await Save(client, ann);
        await Save(client, new Person(Guid.NewGuid(), "Joanna", "Paris", null));
        await Save(client, new Person(Guid.NewGuid(), "Bob", "Rome", ["ANNUAL"]));
        var carl = new Person(Guid.NewGuid(), "Carl", null, null);
        await Save(client, carl);

        // Equal text ranks over a prefix, a prefix over a substring; case is ignored, tokens are or-ed.
        Assert.Equal(["Ann", "Bob", "Joanna"], await Search(client, "Person", "ann"));
        Assert.Equal(["Ann", "Bob"], await Search(client, "Person", "ANN", count: 2));
        // City is indexed upper-cased as "BERLIN", yet the lower-case term still finds it.
        Assert.Equal(["Ann"], await Search(client, "Person", "berlin"));
        // " " is whitespace, so the descriptor answers Any and all four saved people come back.
        Assert.Equal(4, (await Search(client, "Person", " ")).Count);

        // Carla now matches through City "Annecy". Deleting Ann removes her, so the result changes
        // with each save and delete.
        await Save(client, carl with { Name = "Carla", City = "Annecy" });
        await client.Post("/mdm/delete", new { EntityType = "Person", EntityId = ann.Id });
        Assert.Equal(["Carla", "Bob", "Joanna"], await Search(client, "Person", "ann"));

        // The new server starts empty in memory and gives the same ranking, so its index comes
        // from the stored models.
        var restarted = StartServer();
        Assert.Equal(["Carla", "Bob", "Joanna"], await Search(restarted, "Person", "ann"));
    }

    [Fact]
    public async Task SimpleSearch_WithoutIndex_AnswersEveryEntity()
    {
        var client = StartServer();
        // A unique type name means these two entities are the only ones of that type in the shared
        // database. No descriptor is declared for this type.
        var type = "T" + Guid.NewGuid().ToString("N");
        await client.Save(type, Guid.NewGuid(), new { Name = "x" });
        await client.Save(type, Guid.NewGuid(), new { Name = "y" });

        // The type has no index, so the query text "nothing" and a Count of 1 do not narrow the
        // result: both entities come back.
        Assert.Equal(2, (await client.Post("/mdm/search/simple", new { EntityType = type, Query = "nothing", Count = 1 })).GetProperty("entities").GetArrayLength());
    }

    [Fact]
    public async Task SearchApi_QueriesTheTypesIndexByName()
    {
        var client = StartServer();
        var dora = new Person(Guid.NewGuid(), "Dora", "Oslo", null);
        await Save(client, dora);

        // "dor" is a prefix of the Name "Dora", so the index returns her id among the documents.
        var found = await client.Post("/mdm/search/Person/query", new { Text = "dor", Count = 5 });
        Assert.Contains(dora.Id, found.GetProperty("documents").EnumerateArray().Select(x => x.GetProperty("documentId").GetGuid()));

        // Searching only the City token looks in "Oslo", which does not contain "dor".
        var byToken = await client.Post("/mdm/search/Person/query", new { Text = "dor", Tokens = new[] { "City" } });
        Assert.DoesNotContain(dora.Id, byToken.GetProperty("documents").EnumerateArray().Select(x => x.GetProperty("documentId").GetGuid()));

        await client.Post("/mdm/delete", new { EntityType = "Person", EntityId = dora.Id });
        var afterDelete = await client.Post("/mdm/search/Person/query", new { Text = "dor" });
        Assert.DoesNotContain(dora.Id, afterDelete.GetProperty("documents").EnumerateArray().Select(x => x.GetProperty("documentId").GetGuid()));

        // PostAsJsonAsync is used here so the raw status code can be read. An unknown index name
        // gives 404, and a client with no user gives 401.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/mdm/search/Unknown/query", new { Text = "x" })).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await StartServer(user: null).PostAsJsonAsync("/mdm/search/Person/query", new { Text = "x" })).StatusCode);
    }
}
