/*
 * Holds the id and type of the model to delete, plus the requesting app and login.
 */
namespace Cyriren.Mdm.Storage;

internal class DeleteModelCommand
{
    public Guid ModelId { get; set; }

    public string ModelType { get; set; } = default!;

    public string RequestorApp { get; set; } = default!;

    public string RequestorLogin { get; set; } = default!;
}
