/*
 * Generates, for a root entity, a controller over its edit page that saves through the MDM client.
 * The generated constructor obtains an IMdmClient via Service<IMdmClient>.GetInstance(), Start
 * points the page's save delegate at a generated Save method, and Save writes the model through
 * the entity's registry.
 */
using System.Threading.Tasks;
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly
{
    internal class EditPageSaveControllerClassGenerator : CodeGenerator<EntityAssociatedTypesScript, RootMdmEntityType>
    {
        public override void Build(EntityAssociatedTypesScript content, RootMdmEntityType entity)
        {
            var type = Class($"{entity.Name}EditPageSaveController")
                .Internal()
                .BaseType($"Controller<{entity.Name}EditPage>")
                .AddField(Field("_mdmClient", "IMdmClient")
                    .Private()
                    .Readonly())
                .WithConstructor(Constructor()
                    .Public()
                    .WithBody($"_mdmClient = Service<IMdmClient>.GetInstance();"));

            AddStartMethod(type, entity);

            content.Types.Add(type);
            content.Using.Add("Cyriren.Presentation");
            content.Using.Add("Cyriren.Mdm");
            content.Using.Add("System.Threading.Tasks");
        }

        private void AddStartMethod(ClassFactory type, MdmEntityType entity)
        {
            type.AddMethod(Action("Start")
                .Protected()
                .Override()
                .WithBody("Element.SaveDelegate = Save;"));

            AddSaveMethod(type, entity);
        }

        /// <summary>
        /// The generated Save is not async; it returns the registry's CreateOrUpdate task directly,
        /// passing default as the second argument. For entity Product the body reads
        /// GetRegistry&lt;Product&gt;() and then calls CreateOrUpdate(model, default).
        /// </summary>
        private void AddSaveMethod(ClassFactory type, MdmEntityType entity)
        {
            type.AddMethod(Func<Task>("Save")
                .Private()
                .WithParameters(MethodParameter("model", entity.Name))
                .WithBody($@"
            var registry = _mdmClient.GetRegistry<{entity.Name}>();
            return registry.CreateOrUpdate(model, default);"));
        }
    }
}
