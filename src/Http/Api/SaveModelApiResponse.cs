/*
 * Response carrying the saved entity, which is required and non-nullable.
 */
namespace Cyriren.Mdm.Http.Api;

internal class SaveModelApiResponse
{
    public required MdmEntity Entity { get; init; }
}
