/*
 * Response carrying the entities a search returned, as a required list.
 */
using Cyriren.Mdm.Metadata;

namespace Cyriren.Mdm.Http.Api;

internal class SearchModelsApiResponse
{
    public required List<MdmEntity> Entities { get; init; }
}
