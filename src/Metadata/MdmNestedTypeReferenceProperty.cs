/*
 * Describes a property that holds one nested-type value named by ReferenceType; it differs from
 * the collection form only in its fixed Type.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Cyriren.Mdm.Metadata;

public record MdmNestedTypeReferenceProperty : MdmEntityProperty
{
    public override PropertyType Type => PropertyType.NestedTypeReference;
    public required string ReferenceType { get; init; }

    [SetsRequiredMembers]
    protected MdmNestedTypeReferenceProperty(MdmNestedTypeReferenceProperty original)
        : base(original)
    {
        ReferenceType = original.ReferenceType;
    }

    public MdmNestedTypeReferenceProperty()
    {
    }
}
