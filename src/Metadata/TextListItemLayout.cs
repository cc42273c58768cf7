namespace Cyriren.Mdm.Metadata;

/// <summary>
/// Текстовая карточка сущности
/// </summary>
public record TextListItemLayout : ListItemLayout
{
    /// <summary>
    /// Имя атрибута для заголовка
    /// </summary>
    public required string TextProperty { get; init; }
}
