/*
 * Announces a change of the given kind to a module bundle.
 */
namespace Cyriren.Mdm.Events;

public record ModuleEventMessage
{
    public required string ModuleBundleId { get; init; }
    public required ModuleEventType EventType { get; init; }
}
