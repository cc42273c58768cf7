/*
 * Records one live hub connection: its id, user name, client application and UTC start time.
 */
namespace Cyriren.Mdm.Events;

internal record MdmClientConnection
{
    public required string Id { get; init; }
    public required string IdentityName { get; init; }
    public required string ClientApplication { get; init; }
    public required DateTime StartTimeUtc { get; init; }
}
