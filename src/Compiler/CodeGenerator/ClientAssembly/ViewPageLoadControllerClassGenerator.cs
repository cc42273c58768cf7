/*
 * Generates the source of the controller for an entity's view page and adds it, with its usings,
 * to the entity's script. The generated constructor fetches the MDM client once through
 * Service<IMdmClient>.GetInstance(). Start only assigns the page's LoadDelegate, so nothing is
 * loaded until the page invokes that delegate.
 */
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly;

/// <summary>
/// Emits the controller that loads the view page's entity through the MDM client and sets the page
/// up with its actual version.
/// </summary>
internal class ViewPageLoadControllerClassGenerator : CodeGenerator<EntityAssociatedTypesScript, RootMdmEntityType>
{
    public override void Build(EntityAssociatedTypesScript content, RootMdmEntityType entity)
    {
        var type = Class($"{entity.Name}ViewPageLoadController")
            .Internal()
            .BaseType($"Controller<{entity.Name}ViewPage>")
            .AddField(Field("_mdmClient", "IMdmClient").Private().Readonly())
            .WithConstructor(Constructor()
                .Public()
                .WithBody("_mdmClient = Service<IMdmClient>.GetInstance();"));

        // The generated delegate passes default as the cancellation token, so a load cannot be
        // cancelled from here. When Get returns null for EntityId, Setup is skipped and the page
        // keeps its current field values.
        type.AddMethod(Action("Start")
            .Protected()
            .Override()
            .WithBody($$"""
                        Element.LoadDelegate = async () =>
                        {
                            var registry = _mdmClient.GetRegistry<{{entity.Name}}>();
                            var entity = await registry.Get(Element.EntityId, default);
                            if (entity is not null)
                            {
                                Element.Setup(entity.ActualVersion.Model);
                            }
                        };
                        """));

        content.Types.Add(type);
        content.Using.Add("Cyriren.Presentation");
        content.Using.Add("Cyriren.Mdm");
    }
}
