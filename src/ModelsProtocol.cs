/*
 * Request and response shapes for saving a model version and for searching the models of one type.
 */
using System.Text.Json;

namespace Cyriren.Mdm;

public class SaveModelRequest
{
    public Guid ModelId { get; init; }
    public string SourceApplication { get; init; }
    public string CommiterLogin { get; init; }
    public string ModelType { get; init; }
    public string ModelJson { get; init; }
}

public class SaveModelResponse
{
    public MdmEntity Entity { get; init; }
}

public class SearchModelsRequest
{
    public required string EntityType { get; init; }
    public required string Query { get; init; }
    /// <summary>
    /// Maximum number of ranked hits; it has no effect when the type has no search index.
    /// </summary>
    public int Count { get; init; }
}

public class SearchModelsResponse
{
    public List<MdmEntity> Entities { get; init; }
}
