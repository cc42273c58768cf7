namespace Cyriren.Mdm.Metadata;

using System.Collections.Immutable;

/// <summary>
/// Модель, включаемая в другую модель
/// </summary>
public record NestedMdmEntityType : MdmEntityType;
