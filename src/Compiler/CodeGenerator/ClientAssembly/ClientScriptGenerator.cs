/*
 * Builds the client script for a module by running the shared builder over each entity and
 * gathering every resulting type into one namespace named from the guarded module name.
 */
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using Cyriren.Mdm.Metadata;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly
{
    class ClientScriptGenerator : CodeGenerator<ClientScript, MdmModule>
    {
        public override void Build(ClientScript content, MdmModule module)
        {
            var mdmNamespace = Namespace(GuardName(module.Name));
            for (int i = 0; i < module.Entities.Count; i++)
            {
                var entity = module.Entities[i];
                
                var associatedTypes = new EntityAssociatedTypesScript();
                Builder.Build(associatedTypes, entity);

                content.MergeUsing(associatedTypes);   
                // AddTypes is used for its returned namespace, so the loop reassigns the variable
                // to keep each entity's types.
                mdmNamespace = mdmNamespace.AddTypes(associatedTypes.Types.ToArray());
            }

            content.Namespaces.Add(mdmNamespace);
        }
    }
}
