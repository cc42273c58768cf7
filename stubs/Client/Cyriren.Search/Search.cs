// Stand-in for the client search library (Cyriren.Search.dll) that a module's generated client code
// compiles against; the client application is not part of this project. It holds only the types
// and members that the generated code uses, so that the code compiles and loads; it searches
// nothing.
using Microsoft.Extensions.DependencyInjection;

namespace Cyriren.Search;

public interface ISearchContext;

public class SearchIndexOptions
{
    public string? BaseUrl { get; private set; }

    public void UseHttpProvider(string baseUrl) => BaseUrl = baseUrl;
}

public class SearchIndexOptions<TIndex> : SearchIndexOptions where TIndex : SearchIndex;

public abstract class SearchIndex(string name, SearchIndexOptions options) : ISearchContext
{
    public string Name { get; } = name;

    public SearchIndexOptions Options { get; } = options;
}

public static class SearchIndexServiceCollectionExtensions
{
    public static IServiceCollection AddSearchIndex<TIndex>(this IServiceCollection services, Action<SearchIndexOptions<TIndex>> configure)
        where TIndex : SearchIndex
    {
        var options = new SearchIndexOptions<TIndex>();
        configure(options);
        return services.AddSingleton(options).AddSingleton<TIndex>();
    }
}

public class Query
{
    public static readonly Query AllwaysQuery = new();
}

public class QueryDocument
{
    public TokenQuery this[string tokenName] => new();
}

public class TokenQuery
{
    public Query ContainsText(string text) => new();
}

public class QueryToken(Query query, string text)
{
    public Query Query { get; } = query;

    public string Text { get; } = text;
}

public class QueryTokenType(string name)
{
    public string Name { get; } = name;

    public string? Text { get; set; }

    public QueryToken GetToken(Func<QueryDocument, Query> buildQuery, string text) => new(buildQuery(new QueryDocument()), text);
}

public interface IDocument
{
    Guid DocumentId { get; }

    string? GetTokenStringValue(string tokenName);
}

public enum SortDirection
{
    Ascending
}

public enum TokenSortField
{
    StringValue
}

public class SortTokenInfo
{
    public string? Name { get; init; }

    public SortDirection Direction { get; init; }

    public TokenSortField Field { get; init; }
}
