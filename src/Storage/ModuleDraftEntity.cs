/*
 * Holds draft content for a module, along with the version number it is based on, its owner and
 * the time of its last update.
 */
namespace Cyriren.Mdm.Storage;

internal class ModuleDraftEntity
{
    public required string ModuleBundleId { get; set; }

    public required string ModuleName { get; set; }

    public int BaseVersionNumber { get; set; }

    public required string Owner { get; set; }

    public required string ContentJson { get; set; }

    public DateTime LastUpdateDate { get; set; }
}
