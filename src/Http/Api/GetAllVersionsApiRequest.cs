/*
 * Body shape of a POST request asking for an entity's version ids.
 */
namespace Cyriren.Mdm.Http.Api
{
    public sealed class GetAllVersionsApiRequest
    {
        public Guid EntityId { get; set; }
        public string EntityType { get; set; }
    }
}
