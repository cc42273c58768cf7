/*
 * Search request with entity type, query text and a Count that defaults to zero when omitted.
 */
using Cyriren.Mdm.Metadata;

namespace Cyriren.Mdm.Http.Api;

internal class SearchModelsApiRequest
{
    public required string EntityType { get; init; }
    public required string Query { get; init; }
    public int Count { get; init; }
}
