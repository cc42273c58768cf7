/*
 * Request body naming an entity by type string and Guid for deletion.
 */
using Cyriren.Mdm.Metadata;

namespace Cyriren.Mdm.Http.Api;

internal class DeleteModelApiRequest
{
    public required string EntityType { get; init; }
    public required Guid EntityId { get; init; }
}
