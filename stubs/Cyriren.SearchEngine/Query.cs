// Stand-in for the Cyriren.SearchEngine library, which cannot be had here: queries over the
// tokens of indexed documents.
namespace Cyriren.SearchEngine;

/// <summary>
/// Rank is 0 when the document does not match; Text is the matched value used to sort equal ranks.
/// </summary>
internal readonly record struct QueryMatch(int Rank, string Text);

public abstract class Query
{
    public static Query Build(Func<QueryBuilder, Query> build) => build(new QueryBuilder());

    public static Query operator |(Query left, Query right) => new OrQuery(left, right);

    internal abstract QueryMatch Match(IReadOnlyDictionary<string, IReadOnlyList<string>> tokens);

    private sealed class OrQuery(Query left, Query right) : Query
    {
        internal override QueryMatch Match(IReadOnlyDictionary<string, IReadOnlyList<string>> tokens)
        {
            var x = left.Match(tokens);
            var y = right.Match(tokens);
            return new QueryMatch(x.Rank + y.Rank, x.Rank >= y.Rank ? x.Text : y.Text);
        }
    }
}

public sealed class QueryBuilder
{
    /// <summary>Matches every document with rank 1.</summary>
    public Query Any => new AnyQuery();

    public TokenQuery this[string tokenName] => new(tokenName);

    private sealed class AnyQuery : Query
    {
        internal override QueryMatch Match(IReadOnlyDictionary<string, IReadOnlyList<string>> tokens)
            => new(1, tokens.Values.SelectMany(x => x).FirstOrDefault() ?? string.Empty);
    }
}

public sealed class TokenQuery(string tokenName)
{
    /// <summary>
    /// Ignores case; a value equal to the text ranks 3, one starting with it 2, one holding it 1.
    /// </summary>
    public Query ContainsText(string text) => new ContainsTextQuery(tokenName, text.Trim());

    private sealed class ContainsTextQuery(string tokenName, string text) : Query
    {
        internal override QueryMatch Match(IReadOnlyDictionary<string, IReadOnlyList<string>> tokens)
        {
            var best = new QueryMatch(0, string.Empty);
            foreach (var value in tokens.GetValueOrDefault(tokenName) ?? [])
            {
                var rank = value.Equals(text, StringComparison.OrdinalIgnoreCase) ? 3
                    : value.StartsWith(text, StringComparison.OrdinalIgnoreCase) ? 2
                    : value.Contains(text, StringComparison.OrdinalIgnoreCase) ? 1 : 0;
                if (rank > best.Rank)
                {
                    best = new QueryMatch(rank, value);
                }
            }

            return best;
        }
    }
}
