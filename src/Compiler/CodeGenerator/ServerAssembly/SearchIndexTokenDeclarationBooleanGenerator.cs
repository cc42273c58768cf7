/*
 * Declares a search token for a searchable Boolean property, storing it as text rather than as a
 * bool.
 */
using Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly.Contexts;
using Cyriren.Mdm.Metadata;
using System;
using System.Linq;
using System.Text;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly;

internal class SearchIndexTokenDeclarationBooleanGenerator : CodeGenerator<ServerAssembly.Contexts.SearchIndexTokensDeclarationScript, Mdm.Metadata.MdmBooleanProperty>
{
    public override bool CanBuild(SearchIndexTokensDeclarationScript content, MdmBooleanProperty property)
    {
        return property.UseForSearch;
    }

    public override void Build(Contexts.SearchIndexTokensDeclarationScript content, Metadata.MdmBooleanProperty property)
    {

        StringBuilder sb = new();

        sb.AppendLine($"yield return builder.Token(x => x.{property.Name})");
        // A true value becomes "Да", and both false and null become "Нет", so a search cannot tell
        // an unset value from false.
        sb.AppendLine("    .String(x => (x.HasValue && x.Value) ? \"Да\" : \"Нет\")");

        if (property.DisplayName != null)
        {
            sb.AppendLine($".DisplayName(\"{property.DisplayName}\")");
        }

        sb.Append(";");

        content.TokenStatements.Add(sb.ToString());
    }
}
