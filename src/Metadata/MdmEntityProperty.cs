/*
 * Defines the kinds of entity property and the abstract base record that System.Text.Json reads
 * and writes polymorphically, picking the derived record from the "$type" string listed in the
 * attributes. Each derived record reports its kind through Type.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Cyriren.Mdm.Metadata;

public enum PropertyType
{
    String,
    Date,
    Boolean,
    Integer,
    Decimal,
    NestedTypeReference,
    NestedTypeReferenceCollection
}

/// <summary>
/// Атрибут модели; in JSON its kind is named by "$type", which must come first in the object.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(MdmStringProperty), "string")]
[JsonDerivedType(typeof(MdmDateProperty), "date")]
[JsonDerivedType(typeof(MdmBooleanProperty), "boolean")]
[JsonDerivedType(typeof(MdmIntegerProperty), "integer")]
[JsonDerivedType(typeof(MdmDecimalProperty), "decimal")]
[JsonDerivedType(typeof(MdmNestedTypeReferenceProperty), "nested-reference")]
[JsonDerivedType(typeof(MdmNestedTypeReferenceCollectionProperty), "nested-reference-collection")]
public abstract record MdmEntityProperty
{
    public required string Name { get; init; }
    public string? DisplayName { get; init; }
    public bool UseForSearch { get; init; }

    public abstract PropertyType Type { get; }

    /// <summary>
    /// SetsRequiredMembers tells the compiler that this copy constructor sets Name, so derived
    /// records that chain to it need no object initializer for Name. It copies all three shared
    /// values.
    /// </summary>
    [SetsRequiredMembers]
    protected MdmEntityProperty(MdmEntityProperty original)
    {
        Name = original.Name;
        DisplayName = original.DisplayName;
        UseForSearch = original.UseForSearch;
    }

    /// <summary>
    /// Used with object initializers and deserialization, where the required Name must still be
    /// supplied.
    /// </summary>
    protected MdmEntityProperty()
    {
    }
}
