// Stand-in for the Cyriren.SearchEngine library, which cannot be had here: a small in-memory
// engine with the calls that Cyriren.Mdm and the code it generates make.
namespace Cyriren.SearchEngine;

public static class SearchEngine
{
    public static class Providers
    {
        public static ISearchEngineProvider GetInMemoryProvider() => new InMemorySearchEngineProvider();
    }

    /// <summary>
    /// A 64-bit FNV-1a hash of the value's UTF-16 code units.
    /// </summary>
    public static long GenerateValueId(string value)
    {
        unchecked
        {
            var hash = (long)14695981039346656037UL;
            foreach (var c in value)
            {
                hash = (hash ^ c) * 1099511628211L;
            }

            return hash;
        }
    }
}

public interface ISearchEngineProvider
{
    Task<ISearchIndex> SetupIndex(ISearchIndexDefinition definition, CancellationToken cancellationToken);
}

public interface ISearchIndex
{
    Task PutDocument(object document, CancellationToken cancellationToken);

    Task PutDocuments(PutDocumentsRequest request, CancellationToken cancellationToken);

    Task RemoveDocument(Guid documentId, CancellationToken cancellationToken);

    ISearchContext GetSearchContext();
}

public interface ISearchContext
{
    IReadOnlyList<string> TokenNames { get; }

    Task<IReadOnlyList<RankedSearchDocument>> RankedSearchDocuments(RankedSearchDocumentsRequest request);
}

public class PutDocumentsRequest
{
    public required object[] Documents { get; init; }

    /// <summary>The in-memory index always applies documents at once.</summary>
    public bool Immediately { get; init; }
}

public class RankedSearchDocumentsRequest
{
    public required Query SearchQuery { get; init; }

    /// <summary>At most this many documents; 0 or less means no limit.</summary>
    public int Count { get; init; }

    public SortTokenInfo? SortToken { get; init; }
}

/// <summary>
/// Orders documents of equal rank by the text of their best matching token value.
/// </summary>
public class SortTokenInfo
{
    public SortDirection Direction { get; init; }

    public TokenSortField Field { get; init; }
}

public enum SortDirection
{
    Ascending,
    Descending
}

public enum TokenSortField
{
    Alphanumeric
}

public record RankedSearchDocument(Guid DocumentId, int Rank);

internal class InMemorySearchEngineProvider : ISearchEngineProvider
{
    public Task<ISearchIndex> SetupIndex(ISearchIndexDefinition definition, CancellationToken cancellationToken)
    {
        var document = ((SearchIndexDefinition)definition).Resolve();
        return Task.FromResult<ISearchIndex>(new InMemorySearchIndex(document));
    }
}

internal class InMemorySearchIndex(IDocumentDefinition definition) : ISearchIndex, ISearchContext
{
    private readonly Dictionary<Guid, IReadOnlyDictionary<string, IReadOnlyList<string>>> _documents = [];

    public IReadOnlyList<string> TokenNames => definition.TokenNames;

    public Task PutDocument(object document, CancellationToken cancellationToken)
    {
        lock (_documents)
        {
            _documents[definition.GetId(document)] = definition.ReadTokens(document);
        }

        return Task.CompletedTask;
    }

    public async Task PutDocuments(PutDocumentsRequest request, CancellationToken cancellationToken)
    {
        foreach (var document in request.Documents)
        {
            await PutDocument(document, cancellationToken);
        }
    }

    public Task RemoveDocument(Guid documentId, CancellationToken cancellationToken)
    {
        lock (_documents)
        {
            _documents.Remove(documentId);
        }

        return Task.CompletedTask;
    }

    public ISearchContext GetSearchContext() => this;

    public Task<IReadOnlyList<RankedSearchDocument>> RankedSearchDocuments(RankedSearchDocumentsRequest request)
    {
        List<(Guid Id, QueryMatch Match)> matches;
        lock (_documents)
        {
            matches = _documents
                .Select(x => (x.Key, request.SearchQuery.Match(x.Value)))
                .Where(x => x.Item2.Rank > 0)
                .ToList();
        }

        var comparer = StringComparer.OrdinalIgnoreCase;
        var sign = request.SortToken?.Direction == SortDirection.Descending ? -1 : 1;
        matches.Sort((x, y) => x.Match.Rank != y.Match.Rank
            ? y.Match.Rank.CompareTo(x.Match.Rank)
            : sign * comparer.Compare(x.Match.Text, y.Match.Text));

        var ranked = matches.Select(x => new RankedSearchDocument(x.Id, x.Match.Rank));
        IReadOnlyList<RankedSearchDocument> result = (request.Count > 0 ? ranked.Take(request.Count) : ranked).ToList();
        return Task.FromResult(result);
    }
}
