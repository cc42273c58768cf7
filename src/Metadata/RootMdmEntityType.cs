namespace Cyriren.Mdm.Metadata;

using System.Collections.Immutable;

/// <summary>
/// Модель верхнего уровня, загружаемая из базы
/// </summary>
public record RootMdmEntityType : MdmEntityType;
