/*
 * Builds the list item model for entities whose list layout shows one line of text read from a
 * named property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using Cyriren.Mdm.Metadata;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly;

internal class TextListItemModelGenerator : ListItemModelGenerator
{
    public override bool CanBuild(EntityAssociatedTypesScript content, RootMdmEntityType entity)
    {
        // Both checks must pass for the cast and First call in BuildFromModelMethod to succeed. A
        // layout naming a missing property makes this generator decline.
        return entity.ListItemLayout is TextListItemLayout textListItem
               && entity.Properties.Any(x => x.Name == textListItem.TextProperty);
    }

    protected override IEnumerable<PropertyFactory> BuildProperties(MdmEntityType entity)
    {
        yield return Property<string>("Text")
            .Public()
            .Required()
            .Get().Init();
    }

    protected override MethodFactory BuildFromModelMethod(MdmEntityType entity)
    {
        var layout = (TextListItemLayout)entity.ListItemLayout!;
        var textProperty = entity.Properties.First(x => x.Name == layout.TextProperty);

        // For TextProperty Title the body sets Text = model.Title?.ToString() ??
        // model.Id.ToString(), so a null value shows the Id instead.
        return Func("FromModel", $"{entity.Name}ListItemModel")
            .Public()
            .Static()
            .WithParameters(MethodParameter("model", entity.Name))
            .WithBody($$"""
                        return new()
                        {
                            Id = model.Id,
                            Text = model.{{textProperty.Name}}?.ToString() ?? model.Id.ToString()
                        }
                        """);
    }
}
