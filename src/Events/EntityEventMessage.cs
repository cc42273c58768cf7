/*
 * Identifies an entity by id and type, along with the kind of change.
 */
namespace Cyriren.Mdm.Events;

public record EntityEventMessage
{
    public required Guid EntityId { get; init; }
    public required string EntityType { get; init; }
    public required EntityEventType EventType { get; init; }
}
