namespace Cyriren.Mdm.Metadata;

/// <summary>
/// Атрибут-дата модели
/// </summary>
public record MdmDateProperty : MdmEntityProperty
{
    public override PropertyType Type => PropertyType.Date;
}

/// <summary>
/// Логический атрибут модели
/// </summary>
public record MdmBooleanProperty : MdmEntityProperty
{
    public override PropertyType Type => PropertyType.Boolean;
}

/// <summary>
/// Дробный числовой атрибут модели
/// </summary>
public record MdmDecimalProperty : MdmEntityProperty
{
    public override PropertyType Type => PropertyType.Decimal;
}
