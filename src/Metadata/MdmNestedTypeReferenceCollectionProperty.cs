/*
 * Describes a property that holds a collection of nested-type values, named by ReferenceType, with
 * Type fixed to NestedTypeReferenceCollection.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Cyriren.Mdm.Metadata;

public record MdmNestedTypeReferenceCollectionProperty : MdmEntityProperty
{
    public override PropertyType Type => PropertyType.NestedTypeReferenceCollection;
    public required string ReferenceType { get; init; }

    [SetsRequiredMembers]
    protected MdmNestedTypeReferenceCollectionProperty(MdmNestedTypeReferenceCollectionProperty original)
        : base(original)
    {
        // This assignment is needed because the base copy constructor cannot set members declared
        // here.
        ReferenceType = original.ReferenceType;
    }

    public MdmNestedTypeReferenceCollectionProperty()
    {
    }
}
