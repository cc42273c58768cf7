/*
 * Emits, for a root entity, a controller for its view page that turns the page's delete button
 * into a confirmed deletion. Build adds a Start override and a private nested confirmation form
 * class, then registers the class and its namespaces on the script. The generated Start only
 * installs a factory delegate, and the delete request is sent when the form's own button is
 * pressed.
 */
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using Cyriren.Mdm.Metadata;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly;

internal class ViewPageDeleteControllerClassGenerator : CodeGenerator<EntityAssociatedTypesScript, RootMdmEntityType>
{
    public override void Build(EntityAssociatedTypesScript content, RootMdmEntityType entity)
    {
        // The client is fetched once in the constructor and reused by every delete the form
        // triggers.
        var type = 
            Class($"{entity.Name}ViewPageDeleteController")
                .Internal()
                .BaseType($"Controller<{entity.Name}ViewPage>")
                .AddField(Field("_mdmClient", $"IMdmClient").Private().Readonly())
                .WithConstructor(
                    Constructor().Public().WithBody($"_mdmClient = Service<IMdmClient>.GetInstance();")
                );

        AddStartMethod(type, entity);
        AddDeleteActionFormClass(type, entity);
        
        content.Types.Add(type);
        content.Using.Add("Cyriren.Presentation");
        content.Using.Add("Cyriren.Mdm");
        content.Using.Add("System.Threading.Tasks");
    }

    private void AddStartMethod(ClassFactory type, MdmEntityType entity)
    {
        // A new DeleteActionForm is built each time the page asks for one. Its button deletes
        // Element.EntityId with a default cancellation token and closes the form only when Delete
        // returns true, so a failed delete leaves the form open.
        type.AddMethod(
            Action("Start")
                .Protected()
                .Override()
                .WithBody($$"""
                       Element.DeleteButton.CreateActionFormDelegate = () =>
                       {
                           var deleteForm = new DeleteActionForm();
                           deleteForm.DeleteButton.AsyncActionDelegate =
                               async () =>
                               {
                                   var registry = _mdmClient.GetRegistry<{{entity.Name}}>();
                                   var success = await registry.Delete(Element.EntityId, default);
                                   if (success)
                                   {
                                       deleteForm.Close();
                                   }
                               };
                           return deleteForm;
                       };
                       """)
        );
    }

    private void AddDeleteActionFormClass(ClassFactory type, MdmEntityType entity)
    {
        // The DeleteButton property initializer runs before the constructor body. So the button
        // already exists, with the danger style, when the constructor adds it to the footer after
        // the confirmation label.
        type.AddInnerType(
            Class("DeleteActionForm")
                .BaseType("ActionForm")
                .Private()
                .WithConstructor(
                    Constructor("DeleteActionForm")
                        .Public()
                        .WithBody("""
                                  Content.Add(new Label("Для удаления требуется подтверждение."));
                                  FooterActionPanel.Buttons.Add(DeleteButton);
                                  """)
                )
                .WithProperties(
                    Property("DeleteButton", "Button")
                        .Public()
                        .Get()
                        .WithInitializer("new(\"Удалить\") { Style = ButtonStyle.DangerFilled }")
                )
        );
    }
}
