/*
 * Body shape returned to the HTTP caller, holding the version ids found.
 */
namespace Cyriren.Mdm.Http.Api
{
    public sealed class GetAllVersionsApiResponse
    {
        public List<Guid> VersionsIds { get; set; } = new();
    }
}
