/*
 * Builds the list item model for entities whose list layout shows a text line and a description
 * line, each read from a named property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using Cyriren.Mdm.Metadata;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly;

internal class TextWithDescriptionListItemModelGenerator : ListItemModelGenerator
{
    public override bool CanBuild(EntityAssociatedTypesScript content, RootMdmEntityType entity)
    {
        // Both named properties must exist on the entity, or the First calls in
        // BuildFromModelMethod would throw, so the generator declines instead.
        return entity.ListItemLayout is TextWithDescriptionListItemLayout textListItem
               && entity.Properties.Any(x => x.Name == textListItem.TextProperty)
               && entity.Properties.Any(x => x.Name == textListItem.DescriptionProperty);
    }

    /// <summary>
    /// Both properties are required and init-only, so the generated FromModel has to set each one.
    /// </summary>
    protected override IEnumerable<PropertyFactory> BuildProperties(MdmEntityType entity)
    {
        yield return Property<string>("Text")
            .Public()
            .Required()
            .Get().Init();
        
        yield return Property<string>("Description")
            .Public()
            .Required()
            .Get().Init();
    }

    protected override MethodFactory BuildFromModelMethod(MdmEntityType entity)
    {
        var layout = (TextWithDescriptionListItemLayout)entity.ListItemLayout!;
        var textProperty = entity.Properties.First(x => x.Name == layout.TextProperty);
        var descriptionProperty = entity.Properties.First(x => x.Name == layout.DescriptionProperty);
        
        // A null text falls back to the entity Id, while a null description falls back to a fixed
        // placeholder string rather than the Id.
        return Func("FromModel", $"{entity.Name}ListItemModel")
            .Public()
            .Static()
            .WithParameters(MethodParameter("model", entity.Name))
            .WithBody($$"""
                        return new()
                        {
                            Id = model.Id,
                            Text = model.{{textProperty.Name}}?.ToString() ?? model.Id.ToString(),
                            Description = model.{{descriptionProperty.Name}}?.ToString() ?? "Пусто"
                        }
                        """);
    }
}
