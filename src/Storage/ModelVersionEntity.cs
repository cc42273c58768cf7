/*
 * Stores one version of a model: the model it belongs to, its creation time, its schema version,
 * the source app, the creator login and the model content as JSON.
 */
namespace Cyriren.Mdm.Storage;

internal class ModelVersionEntity
{
    public Guid Id { get; set; }

    public Guid ModelId { get; set; }

    public DateTime Created { get; set; }

    public int SchemaVersion { get; set; }

    public required string SourceApp { get; set; }

    public required string CreatorLogin { get; set; }

    public required string ModelJson { get; set; }
}
