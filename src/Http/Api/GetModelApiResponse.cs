/*
 * Response holding a found entity and its matched version, each possibly null.
 */
namespace Cyriren.Mdm.Http.Api;

internal class GetModelApiResponse
{
    public required MdmEntity? Entity { get; init; }
    public required MdmEntityVersion? MatchedVersion { get; init; }
}
