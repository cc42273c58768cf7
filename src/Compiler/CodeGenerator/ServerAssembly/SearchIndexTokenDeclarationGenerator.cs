/*
 * Declares a plain search token named after the property, with an optional display name.
 */
using Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly.Contexts;
using Cyriren.Mdm.Metadata;
using System.Linq;
using System.Text;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly;

internal class SearchIndexTokenDeclarationGenerator : CodeGenerator<ServerAssembly.Contexts.SearchIndexTokensDeclarationScript, Mdm.Metadata.MdmEntityProperty>
{
    /// <summary>
    /// Boolean and nested reference properties are left to their own generators, so each searchable
    /// property gets exactly one token style.
    /// </summary>
    public override bool CanBuild(SearchIndexTokensDeclarationScript content, MdmEntityProperty property)
    {
        return property.UseForSearch &&
            property is not MdmNestedTypeReferenceProperty &&
            property is not MdmBooleanProperty;
    }

    public override void Build(Contexts.SearchIndexTokensDeclarationScript content, Metadata.MdmEntityProperty property)
    {

        StringBuilder sb = new();

        sb.AppendLine($"yield return builder.Token(x => x.{property.Name})");

        if (property.DisplayName != null)
        {
            sb.AppendLine($".DisplayName(\"{property.DisplayName}\")");
        }

        sb.Append(";");

        content.TokenStatements.Add(sb.ToString());
    }
}
