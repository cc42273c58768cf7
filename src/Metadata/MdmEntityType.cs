/*
 * Describes an entity type's names, property list, list layout, title property and nested types as
 * an abstract immutable record that only derived records can build. The protected copy constructor
 * copies every member, so `with` expressions on subclasses keep these values.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Cyriren.Mdm.Metadata;

public abstract record class MdmEntityType
{
    public required string Name { get; init; }
    public required string DisplayName { get; init; }
    public required string CollectionDisplayName { get; init; }
    public required IReadOnlyList<MdmEntityProperty> Properties { get; init; }
    public ListItemLayout ListItemLayout { get; init; }
    public string TitlePropertyName { get; init; }
    public IReadOnlyList<NestedMdmEntityType> NestedTypes { get; init; }

    /// <summary>
    /// Lists are copied by reference, so a copy shares Properties and NestedTypes with its
    /// original.
    /// </summary>
    [SetsRequiredMembers]
    protected MdmEntityType(MdmEntityType original)
    {
        Name = original.Name;
        DisplayName = original.DisplayName;
        CollectionDisplayName = original.CollectionDisplayName;
        Properties = original.Properties;
        ListItemLayout = original.ListItemLayout;
        TitlePropertyName = original.TitlePropertyName;
        NestedTypes = original.NestedTypes;
    }

    protected MdmEntityType()
    {
    }
}
