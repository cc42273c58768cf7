using Cyriren.Mdm.Metadata;
using System.Collections.Generic;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly.Contexts;

/// <summary>
/// EntityType is the root entity, which the nested-token generator needs to resolve reference types.
/// </summary>
internal class SearchIndexTokensDeclarationScript : BaseScriptWithUsing
{
    public required RootMdmEntityType EntityType { get; init; }

    public List<string> TokenStatements { get; } = new List<string>();
}
