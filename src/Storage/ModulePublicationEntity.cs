/*
 * Holds a published version of a module: its bundle id, name, version number, publisher, JSON
 * content, creation date and an archived flag, with an optional navigation to the module.
 */
namespace Cyriren.Mdm.Storage;

internal class ModulePublicationEntity
{
    public required string ModuleBundleId { get; set; }

    public ModuleEntity? Module { get; set; }

    public required string ModuleName { get; set; }

    public int VersionNumber { get; set; }

    public required string Publisher { get; set; }

    public required string ContentJson { get; set; }

    public DateTime CreationDate { get; set; }

    public bool IsArchived { get; set; }
}
