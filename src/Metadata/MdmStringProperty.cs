namespace Cyriren.Mdm.Metadata;


/// <summary>
/// Строковой атрибут модели
/// </summary>
public record MdmStringProperty : MdmEntityProperty
{
    /// <summary>
    /// The kind is fixed per record type, so callers need no extra field to tell attributes apart.
    /// </summary>
    public override PropertyType Type => PropertyType.String;
}
