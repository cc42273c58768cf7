/*
 * Carries an entity id and type into the server's version lookup, and the list of version ids it
 * returns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace Cyriren.Mdm
{
    public sealed class GetAllVersionsRequest
    {
        public Guid EntityId { get; set; }
        public string EntityType { get; set; }
    }

    public sealed class GetAllVersionsResponse
    {
        public List<Guid> VersionsIds { get; set; } = new();
    }
}
