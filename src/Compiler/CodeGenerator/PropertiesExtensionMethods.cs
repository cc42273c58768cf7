/*
 * Translates each entity property's metadata type into C# source text for generated code: the
 * model property type, the edit-page and view-page field declarations, and statements that copy
 * values between a `model` variable and those fields. It also resolves nested reference types and
 * builds list-item factory lambdas. Each switch over PropertyType throws NotSupportedException for
 * a type it does not list. The nested cases cast the property to its subclass, so Type must agree
 * with the runtime class or the cast throws InvalidCastException.
 */
using Cyriren.Mdm.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyriren.Mdm.Compiler.CodeGenerator;

internal static class PropertiesExtensionMethods
{
    /// <summary>
    /// Every mapped type is nullable, and Integer maps to long? rather than int. For example, a
    /// NestedTypeReference with ReferenceType "Address" yields "Address?", and the collection form
    /// yields "IReadOnlyList&lt;Address&gt;?".
    /// </summary>
    public static string GetCSharpPropertyType(this MdmEntityProperty property)
    {
        return property.Type switch
        {
            PropertyType.String => "string?",
            PropertyType.Date => "DateOnly?",
            PropertyType.Boolean => "bool?",
            PropertyType.Integer => "long?",
            PropertyType.Decimal => "decimal?",
            PropertyType.NestedTypeReference => ((MdmNestedTypeReferenceProperty)property).ReferenceType + "?",
            PropertyType.NestedTypeReferenceCollection => "IReadOnlyList<" + ((MdmNestedTypeReferenceCollectionProperty)property).ReferenceType + ">?",
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// Declares a public getter property named after the model property, typed as the input
    /// component for its kind and initialized with new ("&lt;DisplayName&gt;").
    /// BuildSetupStatementForEditPage and BuildUpdateStatementForEditPage access Text, On or Value
    /// on these components, so a component chosen here must match the member used there.
    /// </summary>
    public static CSharpCodeFactory.PropertyFactory GetDefaultEditFieldProperty(this MdmEntityProperty property)
    {
        return property.Type switch
        {
            PropertyType.String => CSharpCodeFactory.Property(property.Name, "TextInput").Public().Get().WithInitializer($"new (\"{property.DisplayName}\")"),
            PropertyType.Date => CSharpCodeFactory.Property(property.Name, "DateInput").Public().Get().WithInitializer($"new (\"{property.DisplayName}\")"),
            PropertyType.Boolean => CSharpCodeFactory.Property(property.Name, "Switcher").Public().Get().WithInitializer($"new (\"{property.DisplayName}?\")"),
            PropertyType.Integer => CSharpCodeFactory.Property(property.Name, "NumberInput").Public().Get().WithInitializer($"new (\"{property.DisplayName}\")"),
            PropertyType.Decimal => CSharpCodeFactory.Property(property.Name, "DecimalInput").Public().Get().WithInitializer($"new (\"{property.DisplayName}\")"),
            PropertyType.NestedTypeReference => CSharpCodeFactory.Property(property.Name, "ObjectEditor<" + ((MdmNestedTypeReferenceProperty)property).ReferenceType + ">").Public().Get().WithInitializer($"new (\"{property.DisplayName}\")"),
            PropertyType.NestedTypeReferenceCollection => CSharpCodeFactory.Property(property.Name, "CollectionEditor<" + ((MdmNestedTypeReferenceCollectionProperty)property).ReferenceType + ">").Public().Get().WithInitializer($"new (\"{property.DisplayName}\")"),
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// Every scalar kind shares TextField because BuildSetupStatementForViewPage renders scalars as
    /// text. Nested kinds get ItemField or CollectionViewer components, which receive the model
    /// value directly.
    /// </summary>
    public static CSharpCodeFactory.PropertyFactory GetDefaultViewFieldProperty(this MdmEntityProperty property)
    {
        return property.Type switch
        {
            PropertyType.String => CSharpCodeFactory.Property(property.Name, "TextField").Public().Get().WithInitializer($"new (\"{property.DisplayName}\")"),
            PropertyType.Date => CSharpCodeFactory.Property(property.Name, "TextField").Public().Get().WithInitializer($"new (\"{property.DisplayName}\")"),
            PropertyType.Boolean => CSharpCodeFactory.Property(property.Name, "TextField").Public().Get().WithInitializer($"new (\"{property.DisplayName}\")"),
            PropertyType.Integer => CSharpCodeFactory.Property(property.Name, "TextField").Public().Get().WithInitializer($"new (\"{property.DisplayName}\")"),
            PropertyType.Decimal => CSharpCodeFactory.Property(property.Name, "TextField").Public().Get().WithInitializer($"new (\"{property.DisplayName}\")"),
            PropertyType.NestedTypeReference => CSharpCodeFactory.Property(property.Name, "ItemField<" + ((MdmNestedTypeReferenceProperty)property).ReferenceType + ">").Public().Get().WithInitializer($"new (\"{property.DisplayName}\")"),
            PropertyType.NestedTypeReferenceCollection => CSharpCodeFactory.Property(property.Name, "CollectionViewer<" + ((MdmNestedTypeReferenceCollectionProperty)property).ReferenceType + ">").Public().Get().WithInitializer($"new (\"{property.DisplayName}\")"),
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// The emitted statements read from a `model` variable, so they must be placed where one is in
    /// scope. A null Boolean becomes false, so "Active" yields "Active.On = model.Active ??
    /// false;".
    /// </summary>
    public static string BuildSetupStatementForEditPage(this MdmEntityProperty property)
    {
        return property.Type switch
        {
            PropertyType.String => $"{property.Name}.Text = model.{property.Name};",
            PropertyType.Date => $"{property.Name}.Value = model.{property.Name};",
            PropertyType.Boolean => $"{property.Name}.On = model.{property.Name} ?? false;",
            PropertyType.Integer => $"{property.Name}.Value = model.{property.Name};",
            PropertyType.Decimal => $"{property.Name}.Value = model.{property.Name};",
            PropertyType.NestedTypeReference => $"{property.Name}.Value = model.{property.Name};",
            PropertyType.NestedTypeReferenceCollection => $"{property.Name}.Value = model.{property.Name};",
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// Scalars are shown through ToString, and a null value falls back to the "Не указано" literal.
    /// Booleans map to the "Да" or "Нет" literals, which match the text that the Boolean search
    /// token uses. Nested kinds pass the value through unchanged.
    /// </summary>
    public static string BuildSetupStatementForViewPage(this MdmEntityProperty property)
    {
        return property.Type switch
        {
            PropertyType.String => $"{property.Name}.Text = model.{property.Name}?.ToString() ?? \"Не указано\";",
            PropertyType.Date => $"{property.Name}.Text = model.{property.Name}?.ToString() ?? \"Не указано\";",
            PropertyType.Boolean => $"{property.Name}.Text = !model.{property.Name}.HasValue ? \"Не указано\" : (model.{property.Name}.Value ? \"Да\" : \"Нет\");",
            PropertyType.Integer => $"{property.Name}.Text = model.{property.Name}?.ToString() ?? \"Не указано\";",
            PropertyType.Decimal => $"{property.Name}.Text = model.{property.Name}?.ToString() ?? \"Не указано\";",
            PropertyType.NestedTypeReference => $"{property.Name}.Value = model.{property.Name};",
            PropertyType.NestedTypeReferenceCollection => $"{property.Name}.Value = model.{property.Name};",
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// Writes the field's value back into the model, reversing BuildSetupStatementForEditPage and
    /// reading the same Text, On or Value member.
    /// </summary>
    public static string BuildUpdateStatementForEditPage(this MdmEntityProperty property)
    {
        return property.Type switch
        {
            PropertyType.String => $"model.{property.Name} = {property.Name}.Text;",
            PropertyType.Date => $"model.{property.Name} = {property.Name}.Value;",
            PropertyType.Boolean => $"model.{property.Name} = {property.Name}.On;",
            PropertyType.Integer => $"model.{property.Name} = {property.Name}.Value;",
            PropertyType.Decimal => $"model.{property.Name} = {property.Name}.Value;",
            PropertyType.NestedTypeReference => $"model.{property.Name} = {property.Name}.Value;",
            PropertyType.NestedTypeReferenceCollection => $"model.{property.Name} = {property.Name}.Value;",
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// Matches ReferenceType by name against entity.NestedTypes, and the first match wins if names
    /// repeat. It returns null for a non-reference property or when no nested type has that name.
    /// </summary>
    public static NestedMdmEntityType? FindReferenceType(this MdmEntityProperty property, MdmEntityType entity)
    {

        return property switch
        {
            MdmNestedTypeReferenceProperty p => entity.NestedTypes.FirstOrDefault(x => x.Name == p.ReferenceType),
            MdmNestedTypeReferenceCollectionProperty p => entity.NestedTypes.FirstOrDefault(x => x.Name == p.ReferenceType),
            _ => null

        };
    }

    /// <summary>
    /// Returns the text of a lambda that wraps each item in a TextItem or TextDescriptionItem,
    /// bound to the layout's property names. For example, entity "Customer" with text property
    /// "Name" gives "x =&gt; new TextItem&lt;Customer&gt;(x, getTextDelegate: x =&gt; x.Name)". A
    /// null entity, or any other layout, throws NotSupportedException.
    /// </summary>
    public static string BuildItemInitializationStatements(this MdmEntityType entity)
    {
        if (entity == null)
        {
            throw new NotSupportedException();
        }

        if (entity.ListItemLayout is TextListItemLayout textLayout)
        {
            return $"x => new TextItem<{entity.Name}>(x, getTextDelegate: x => x.{textLayout.TextProperty})";
        }

        if (entity.ListItemLayout is TextWithDescriptionListItemLayout textDescriptionLayout)
        {
            return $$"""
x => new TextDescriptionItem<{{entity.Name}}>(x, 
                    getTextDelegate: x => x.{{textDescriptionLayout.TextProperty}},
                    getDescriptionDelegate: x => x.{{textDescriptionLayout.DescriptionProperty}})
""";
        }

        throw new NotSupportedException();
    }
}
