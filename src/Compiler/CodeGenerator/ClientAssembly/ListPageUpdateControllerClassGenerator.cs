/*
 * Emits, for one root entity, the source of an internal controller for that entity's list page,
 * which keeps the page's data source in step with changes reported by the server. Build creates
 * the class and then adds the Start and Finish overrides. The generated Start subscribes to
 * created, updated and deleted events and tracks model-created messages. The generated Finish
 * disposes that subscription.
 */
using System.Threading.Tasks;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using Cyriren.Mdm.Metadata;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly;

internal class ListPageUpdateControllerClassGenerator : CodeGenerator<EntityAssociatedTypesScript, RootMdmEntityType>
{
    public override void Build(EntityAssociatedTypesScript content, RootMdmEntityType entity)
    {
        // For an entity named Order this yields OrderListPageUpdateController deriving from
        // Controller<OrderListPage>. The client is filled once in the constructor, and _handler is
        // nullable because only Start sets it.
        var type = 
            Class($"{entity.Name}ListPageUpdateController")
                .Internal()
                .BaseType($"Controller<{entity.Name}ListPage>")
                .AddField(Field("_mdmClient", $"IMdmClient").Private().Readonly())
                .AddField(Field("_handler", $"IDisposable?").Private())
                .WithConstructor(
                    Constructor().Public().WithBody($"_mdmClient = Service<IMdmClient>.GetInstance();")
                );
        
        AddStartMethod(type, entity);
        AddFinishMethod(type);
        
        content.Types.Add(type);
    
        content.Using.Add("System");
        content.Using.Add("Cyriren");
        content.Using.Add("Cyriren.Mdm");
        content.Using.Add("Cyriren.Presentation");
        content.Using.Add("Cyriren.Presentation.Messages");
        content.Using.Add("System.Threading");
        content.Using.Add("System.Threading.Tasks");
    }

    private void AddStartMethod(ClassFactory type, MdmEntityType entity)
    {
        // The $$ raw string makes {{...}} the interpolation hole. The subscription is kept in
        // _handler so Finish can dispose it, and the delegates name the handler methods emitted
        // just below.
        type.AddMethod(
            Action("Start")
                .Protected()
                .Override()
                .WithBody($$"""

                                var registry = _mdmClient.GetRegistry<{{entity.Name}}>();
                                _handler = registry.SubscribeOnEvents(new MdmEventsHandler<{{entity.Name}}>(
                                    onCreatedDelegate: OnEntityCreated,
                                    onUpdatedDelegate: OnEntityUpdated,
                                    onDeletedDelegate: OnEntityDeleted));

                                TrackMessages<ModelCreatedMessage<{{entity.Name}}>>(OnModelCreated);
                            """));
        
        AddOnEntityCreatedMethod(type, entity);
        AddOnEntityUpdatedMethod(type, entity);
        AddOnEntityDeletedMethod(type, entity);
        AddOnModelCreatedMethod(type, entity);
    }

    private void AddFinishMethod(ClassFactory type)
    {
        // Disposes before calling base.Finish(). The ?. keeps Finish harmless when Start never ran
        // and _handler is still null.
        type.AddMethod(
            Action("Finish")
                .Protected()
                .Override()
                .WithBody("""

                                _handler?.Dispose();
                                base.Finish();
                          """));
    }

    private void AddOnEntityCreatedMethod(ClassFactory type, MdmEntityType entity)
    {
        // The work is queued on the main thread and a completed task is returned at once. With no
        // filter, or Query.AllwaysQuery, and an Id not yet listed, the data source refreshes. An
        // active filter or an already-listed Id only publishes a model update.
        type.AddMethod(
            Func<Task>("OnEntityCreated")
                .Private()
                .WithParameters(
                    MethodParameter("entity", $"Entity<{entity.Name}>"),
                    MethodParameter("cancellationToken", "CancellationToken")
                )
                .WithBody("""

                                Dispatcher.RunOnMainThread(() =>
                                {
                                    if ((Element.Filtering.FilterModel == null || Element.Filtering.FilterModel as Query == Query.AllwaysQuery)
                                        && !Element.DataSource.Models.Any(x => x.Id == entity.Id))
                                    {
                                        Element.DataSource.Refresh();
                                        return;
                                    }
                                    ModelManager.PublishModelUpdated(entity.ActualVersion.Model);
                                });
                                return Task.CompletedTask;
                          """));
    }
    
    private void AddOnEntityUpdatedMethod(ClassFactory type, MdmEntityType entity)
    {
        type.AddMethod(
            Func<Task>("OnEntityUpdated")
                .Private()
                .WithParameters(
                    MethodParameter("entity", $"Entity<{entity.Name}>"),
                    MethodParameter("cancellationToken", "CancellationToken")
                )
                .WithBody("""

                                Dispatcher.RunOnMainThread(() =>
                                {
                                    ModelManager.PublishModelUpdated(entity.ActualVersion.Model);
                                });
                                return Task.CompletedTask;
                          """));
    }

    private void AddOnEntityDeletedMethod(ClassFactory type, MdmEntityType entity)
    {
        // The event carries only a Guid, so the item is looked up by Id. An Id that is not listed
        // is ignored.
        type.AddMethod(
            Func<Task>("OnEntityDeleted")
                .Private()
                .WithParameters(
                    MethodParameter("entityId", "Guid"),
                    MethodParameter("cancellationToken", "CancellationToken")
                )
                .WithBody("""

                                Dispatcher.RunOnMainThread(() =>
                                {
                                    var model = Element.DataSource.Models.FirstOrDefault(x => x.Id == entityId);
                                    if (model != null)
                                    {
                                        Element.DataSource.Remove(model);
                                    }
                                });
                                return Task.CompletedTask;
                          """));
    }

    private void AddOnModelCreatedMethod(ClassFactory type, MdmEntityType entity)
    {
        // The new model is converted with the generated FromModel, inserted at index 0 so it shows
        // first, and then selected.
        type.AddMethod(
            Action("OnModelCreated")
                .Private()
                .WithParameters(
                    MethodParameter("message", $"ModelCreatedMessage<{entity.Name}>")
                )
                .WithBody($"""

                                var model = {entity.Name}ListItemModel.FromModel(message.Model);
                                Element.DataSource.Insert(0, model);
                                Element.SelectedModel = model;
                          """));
    }
}
