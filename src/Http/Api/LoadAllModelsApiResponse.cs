/*
 * Response carrying the list of loaded entities; the list is required.
 */
using Cyriren.Mdm.Metadata;

namespace Cyriren.Mdm.Http.Api;

internal class LoadAllModelsApiResponse
{
    public required List<MdmEntity> Entities { get; init; }
}
