/*
 * Marks an entity property as integer-typed; it adds no members, so copying is left wholly to the
 * base copy constructor.
 */
using System.Diagnostics.CodeAnalysis;

namespace Cyriren.Mdm.Metadata;

public record MdmIntegerProperty : MdmEntityProperty
{
    public override PropertyType Type => PropertyType.Integer;

    [SetsRequiredMembers]
    protected MdmIntegerProperty(MdmIntegerProperty original)
        : base(original)
    {
    }

    public MdmIntegerProperty()
    {
    }
}
