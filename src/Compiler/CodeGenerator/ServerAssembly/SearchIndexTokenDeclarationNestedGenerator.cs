/*
 * Declares search tokens for a nested reference property, one for each searchable property of the
 * referenced nested type. The nested type is found by name among the root entity's NestedTypes.
 * When nothing is found, or no child is searchable, no statement is added. Each token is named by
 * joining the property path with "_" and reads its value through a null-conditional chain, so an
 * unset reference yields null instead of throwing.
 */
using Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly.Contexts;
using Cyriren.Mdm.Metadata;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly;

internal class SearchIndexTokenDeclarationNestedGenerator : CodeGenerator<ServerAssembly.Contexts.SearchIndexTokensDeclarationScript, Mdm.Metadata.MdmNestedTypeReferenceProperty>
{
    public override bool CanBuild(SearchIndexTokensDeclarationScript content, MdmNestedTypeReferenceProperty property)
    {
        return property.UseForSearch;
    }

    public override void Build(Contexts.SearchIndexTokensDeclarationScript content, Metadata.MdmNestedTypeReferenceProperty property)
    {
        var collections = this.ResolveSearchPropertiesFor(content.EntityType, property);

        if (collections.Count == 0)
        {
            return;
        }

        foreach (var collection in collections)
        {

            StringBuilder sb = new();

            // For the path Address, City, this emits .Token("Address_City").Value(x =>
            // x.Address?.City).
            sb.AppendLine($"""
yield return builder
                    .Token("{this.GetTokenName(collection)}")
                    .Value(x => x.{this.GetTokenDelegate(collection)})
""");

            // The display name comes from the last property in the path, which is the child
            // property.
            if (collection[collection.Count - 1].DisplayName != null)
            {
                sb.AppendLine($".DisplayName(\"{collection[collection.Count - 1].DisplayName}\")");
            }

            sb.Append(";");

            content.TokenStatements.Add(sb.ToString());
        }
    }

    /// <summary>
    /// Each result is a two-element path made of the reference property followed by one searchable
    /// child.
    /// </summary>
    private List<List<MdmEntityProperty>> ResolveSearchPropertiesFor(RootMdmEntityType rootEntity, MdmNestedTypeReferenceProperty property)
    {
        List<List<MdmEntityProperty>> props = new();

        var referenceType = this.FindReferenceType(rootEntity, property.ReferenceType);
        if (referenceType == null)
        {
            return props;
        }

        foreach (var childProperty in referenceType.Properties)
        {
            if (childProperty.UseForSearch)
            {
                props.Add([property, childProperty]);
            }
        }

        return props;
    }

    private NestedMdmEntityType? FindReferenceType(MdmEntityType entity, string referenceType)
    {
        if (entity.NestedTypes == null)
        {
            return null;
        }

        return entity.NestedTypes.FirstOrDefault(x => x.Name == referenceType);
    }

    private string GetTokenName(List<MdmEntityProperty> properties)
    {
        if (properties.Count == 1)
        {
            return properties[0].Name;
        }

        return string.Join("_", properties.Select(x => x.Name));
    }

    private string GetTokenDelegate(List<MdmEntityProperty> properties)
    {
        if (properties.Count == 1)
        {
            return properties[0].Name;
        }

        return string.Join("?.", properties.Select(x => x.Name));
    }
}
