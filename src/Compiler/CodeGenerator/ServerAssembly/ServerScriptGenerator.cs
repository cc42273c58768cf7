/*
 * Builds one namespace named from the module name and fills it with the types each entity
 * produces, in entity order. Every entity's usings are merged into the root script.
 */
using Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly.Contexts;
using Cyriren.Mdm.Metadata;
using System;
using System.Linq;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly;

internal class ServerScriptGenerator : CodeGenerator<ServerAssembly.Contexts.ServerScript, Mdm.Metadata.MdmModule>
{
    public override void Build(Contexts.ServerScript content, Metadata.MdmModule module)
    {
        var moduleNamespace = CSharpCodeFactory.Namespace(string.Join('.', module.Name.Split('.')));

        for (var i = 0; i < module.Entities.Count; i++)
        {
            var entityContent = new ServerAssembly.Contexts.EntityAssociatedTypesScript();

            Builder.Build(entityContent, module.Entities[i]);

            content.MergeUsing(entityContent);

            // The factory returned by AddTypes is kept so the namespace accumulates the types of
            // every entity.
            moduleNamespace = moduleNamespace.AddTypes(entityContent.Types.ToArray());
        }

        content.Namespaces.Add(moduleNamespace);

    }
}
