// Stand-in for the Cyriren.SearchEngine library, which cannot be had here: the index definition
// side. Only the members that Cyriren.Mdm and the code it generates call are present.
using System.Collections;
using System.Globalization;
using System.Linq.Expressions;

namespace Cyriren.SearchEngine;

public interface ISearchIndexDefinition
{
    string IndexName { get; }

    int IndexVersionNumber { get; }
}

/// <summary>
/// An index over one document type; Build declares the document's id and its tokens.
/// </summary>
public abstract class SearchIndexDefinition : ISearchIndexDefinition
{
    public abstract string IndexName { get; }

    public abstract int IndexVersionNumber { get; }

    internal IDocumentDefinition? Document { get; set; }

    protected abstract void Build(ISearchIndexDefinitionBuilder builder);

    internal IDocumentDefinition Resolve()
    {
        Build(new SearchIndexDefinitionBuilder());
        return Document ?? throw new InvalidOperationException($"Index {IndexName} declares no document.");
    }
}

public interface ISearchIndexDefinitionBuilder
{
    DocumentDefinition<T> Document<T>();
}

internal class SearchIndexDefinitionBuilder : ISearchIndexDefinitionBuilder
{
    public DocumentDefinition<T> Document<T>() => new();
}

internal interface IDocumentDefinition
{
    Type DocumentType { get; }

    Guid GetId(object document);

    /// <summary>Token name to the texts read from the document.</summary>
    IReadOnlyDictionary<string, IReadOnlyList<string>> ReadTokens(object document);

    IReadOnlyList<string> TokenNames { get; }
}

public sealed class DocumentDefinition<T> : IDocumentDefinition
{
    private Func<T, Guid>? _id;
    private readonly List<TokenDefinition<T>> _tokens = [];

    public DocumentDefinition<T> Id(Func<T, Guid> id)
    {
        _id = id;
        return this;
    }

    public DocumentDefinition<T> Tokens(Func<ITokenDefinitionsBuilder<T>, IEnumerable<ITokenDefinitionBuilder<T>>> tokens)
    {
        _tokens.AddRange(tokens(new TokenDefinitionsBuilder<T>()).Cast<TokenDefinition<T>>());
        return this;
    }

    /// <summary>The document as declared so far; Build hands it to the index definition.</summary>
    public DocumentDefinition<T>? X_document => this;

    public void Build(SearchIndexDefinition definition) => definition.Document = this;

    Type IDocumentDefinition.DocumentType => typeof(T);

    IReadOnlyList<string> IDocumentDefinition.TokenNames => _tokens.Select(x => x.Name).ToList();

    Guid IDocumentDefinition.GetId(object document)
        => (_id ?? throw new InvalidOperationException("The document declares no id."))((T)document);

    IReadOnlyDictionary<string, IReadOnlyList<string>> IDocumentDefinition.ReadTokens(object document)
        => _tokens.ToDictionary(x => x.Name, x => x.Read((T)document), StringComparer.OrdinalIgnoreCase);
}

public interface ITokenDefinitionsBuilder<T>
{
    TokenDefinition<T, TValue> Token<TValue>(Expression<Func<T, TValue>> member);

    NamedTokenDefinition<T> Token(string name);
}

public interface ITokenDefinitionBuilder<T>
{
}

internal class TokenDefinitionsBuilder<T> : ITokenDefinitionsBuilder<T>
{
    public TokenDefinition<T, TValue> Token<TValue>(Expression<Func<T, TValue>> member)
    {
        var name = member.Body is MemberExpression m ? m.Member.Name : throw new ArgumentException("A token names a member.", nameof(member));
        return new TokenDefinition<T, TValue>(name, member.Compile());
    }

    public NamedTokenDefinition<T> Token(string name) => new(name);
}

public abstract class TokenDefinition<T> : ITokenDefinitionBuilder<T>
{
    protected TokenDefinition(string name)
    {
        Name = name;
    }

    internal string Name { get; }

    internal abstract IReadOnlyList<string> Read(T document);

    /// <summary>
    /// Texts of a value: a list gives one text per item, a date its ISO form, null none.
    /// </summary>
    internal static IEnumerable<string> ToTexts(object? value) => value switch
    {
        null => [],
        string s => [s],
        DateOnly d => [d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)],
        DateTime d => [d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)],
        IEnumerable items => items.Cast<object?>().SelectMany(ToTexts),
        IFormattable f => [f.ToString(null, CultureInfo.InvariantCulture)],
        _ => [value.ToString() ?? string.Empty]
    };
}

public sealed class TokenDefinition<T, TValue> : TokenDefinition<T>
{
    private readonly Func<T, TValue> _getValue;
    private Func<TValue, string?>? _toString;

    internal TokenDefinition(string name, Func<T, TValue> getValue) : base(name)
    {
        _getValue = getValue;
    }

    public TokenDefinition<T, TValue> String(Func<TValue, string?> toString)
    {
        _toString = toString;
        return this;
    }

    public TokenDefinition<T, TValue> DisplayName(string displayName) => this;

    internal override IReadOnlyList<string> Read(T document)
    {
        var value = _getValue(document);
        return (_toString is null ? ToTexts(value) : ToTexts(_toString(value))).ToList();
    }
}

public sealed class NamedTokenDefinition<T> : TokenDefinition<T>
{
    private Func<T, object?> _getValue = _ => null;

    internal NamedTokenDefinition(string name) : base(name)
    {
    }

    public NamedTokenDefinition<T> Value(Func<T, object?> getValue)
    {
        _getValue = getValue;
        return this;
    }

    public NamedTokenDefinition<T> DisplayName(string displayName) => this;

    internal override IReadOnlyList<string> Read(T document) => ToTexts(_getValue(document)).ToList();
}
