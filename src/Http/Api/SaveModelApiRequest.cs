/*
 * Request body carrying a model's Guid, its type name and its serialized JSON text.
 */
using Cyriren.Mdm.Metadata;

namespace Cyriren.Mdm.Http.Api;

internal class SaveModelApiRequest
{
    public required Guid ModelId { get; init; }
    public required string ModelType { get; init; }
    public required string ModelJson { get; init; }
}
