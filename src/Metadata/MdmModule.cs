/*
 * Holds a module's bundle id, version number, names and root entity types; the copy constructor
 * copies each member, so `with` keeps every unchanged value.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Cyriren.Mdm.Metadata;

public record MdmModule
{
    public required string BundleId { get; init; }
    public int BaseVersionNumber { get; init; }
    public required string Name { get; init; }
    public string DisplayName { get; init; }

    public required IReadOnlyList<RootMdmEntityType> Entities { get; init; }

    /// <summary>
    /// Entities is copied by reference, so a copy and its original share one list.
    /// </summary>
    [SetsRequiredMembers]
    protected MdmModule(MdmModule original)
    {
        BundleId = original.BundleId;
        BaseVersionNumber = original.BaseVersionNumber;
        Name = original.Name;
        DisplayName = original.DisplayName;
        Entities = original.Entities;
    }

    public MdmModule()
    {
    }
}
