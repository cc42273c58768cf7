/*
 * Describes a module, identified by its bundle id and name, with its version number, the holder of
 * its publication lock and when the lock was taken, and its creation and removal dates.
 * ModuleEntityWithHistory pairs a module with an optional publication and an optional draft.
 */
namespace Cyriren.Mdm.Storage;

internal class ModuleEntity
{
    public required string BundleId { get; set; }

    public required string Name { get; set; }

    public int VersionNumber { get; set; }

    public string? LockedForPublicationBy { get; set; }

    public DateTime? LockedForPublicationAt { get; set; }

    public DateTime CreationDate { get; set; }

    public DateTime? RemoveDate { get; set; }
}

internal class ModuleEntityWithHistory
{
    public required ModuleEntity Module { get; init; }

    public ModulePublicationEntity? Publication { get; init; }

    public ModuleDraftEntity? Draft { get; init; }
}
