namespace Cyriren.Mdm.Metadata;

/// <summary>
/// Текстовая карточка сущности с описанием
/// </summary>
public record TextWithDescriptionListItemLayout : ListItemLayout
{
    /// <summary>
    /// Имя атрибута для заголовка
    /// </summary>
    public required string TextProperty { get; init; }

    /// <summary>
    /// Имя строкового атрибута для описания
    /// </summary>
    public required string DescriptionProperty { get; init; }
}
