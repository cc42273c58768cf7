/*
 * Response to a deletion, holding a version Guid that may be null.
 */
using Cyriren.Mdm.Metadata;

namespace Cyriren.Mdm.Http.Api;

internal class DeleteModelApiResponse
{
    public required Guid? VersionId { get; init; }
}
