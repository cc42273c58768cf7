/*
 * Generates, for a nested entity, a controller over its edit page that registers a save delegate
 * doing no work, unlike the root-entity controller, which saves through the MDM client.
 */
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly
{
    internal class EditPageSaveControllerNestedClassGenerator : CodeGenerator<EntityAssociatedTypesScript, NestedMdmEntityType>
    {
        public override void Build(EntityAssociatedTypesScript content, NestedMdmEntityType entity)
        {
            var type = Class($"{entity.Name}EditPageSaveController")
                .Internal()
                .BaseType($"Controller<{entity.Name}EditPage>");

            AddStartMethod(type, entity);

            content.Types.Add(type);
            content.Using.Add("Cyriren.Presentation");
            content.Using.Add("Cyriren.Mdm");
            content.Using.Add("System.Threading.Tasks");
        }

        private void AddStartMethod(ClassFactory type, MdmEntityType entity)
        {
            // The delegate ignores its model and returns Task.CompletedTask, which is why
            // System.Threading.Tasks is added to the usings.
            type.AddMethod(Action("Start")
                .Protected()
                .Override()
                .WithBody("Element.SaveDelegate = _ => Task.CompletedTask;"));
        }
    }
}
