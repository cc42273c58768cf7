/*
 * Records a model's type, a deleted flag, its creation time and the id of its current version,
 * with an optional navigation to that version.
 */
namespace Cyriren.Mdm.Storage;

internal class ModelEntity
{
    public Guid Id { get; set; }

    public required string Type { get; set; }

    public Guid CurrentVersionId { get; set; }

    public ModelVersionEntity? CurrentVersion { get; set; }

    public bool IsDeleted { get; set; }

    public DateTime Created { get; set; }
}
