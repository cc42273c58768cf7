/*
 * Emits the public plugin class for a module, which wires each entity's generated client types
 * into the host application. Build creates a class implementing IPlugin, adds ConfigureServices,
 * Start and Stop, records the namespaces their bodies use, and places the class in the script's
 * first namespace. Each method body joins one generated statement per entity with newlines. Start
 * attaches type resolvers and adds navigation buttons, and Stop removes the buttons and then
 * detaches the same resolvers.
 */
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;
using System;
using System.Collections.Generic;
using System.Linq;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Utils.ContentBuilder;
using Microsoft.CodeAnalysis.CSharp;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly;

[RunsAfterAll]
internal class PluginGenerator : CodeGenerator<ClientScript, MdmModule>
{
    public override void Build(ClientScript content, MdmModule module)
    {
        var type = Class($"{module.Name}Plugin")
            .Public()
            .BaseType($"IPlugin");
        
        AddConfigureServicesMethod(type, module);
        AddStartMethod(type, module);
        AddStopMethod(type, module);

        
        
        content.Using.Add("Cyriren");
        content.Using.Add("Microsoft.Extensions.DependencyInjection");
        content.Using.Add("Cyriren.Mdm");
        content.Using.Add("Cyriren.Presentation");
        content.Using.Add("Cyriren.Presentation.Elements");
        content.Using.Add("Cyriren.Search");
        content.Using.Add("System.Linq");
        
        // Indexing Namespaces[0] assumes the script already holds at least one namespace.
        content.Namespaces[0].AddTypes(type);
    }

    static void AddConfigureServicesMethod(ClassFactory type, MdmModule module)
    {
        var rootEntityTypes = module.Entities;
        // Nested types are flattened from all root entities, with a null NestedTypes treated as
        // empty. Only the edit-page save controller is registered for them.
        var nestedEntityTypes = module.Entities.SelectMany(x => x.NestedTypes ?? Array.Empty<NestedMdmEntityType>());
        
        // Registrations are grouped by kind, not by entity. For entities Order and Item, the
        // OrderIndex and ItemIndex lines come first, then both search controllers, and so on, with
        // model converters last.
        type.AddMethod(
            Action("ConfigureServices")
                .Public()
                .WithParameters(MethodParameter<Microsoft.Extensions.DependencyInjection.IServiceCollection>("services"))
                .WithBody($"""
                            {string.Join("\n", rootEntityTypes.Select(GetRegisterIndexStatement))}
                            {string.Join("\n", rootEntityTypes.Select(GetRegisterListPageSearchControllerStatement))}
                            {string.Join("\n", rootEntityTypes.Select(GetRegisterListPageUpdateControllerStatement))}
                            {string.Join("\n", rootEntityTypes.Select(GetRegisterViewPageLoadControllerStatement))}
                            {string.Join("\n", rootEntityTypes.Select(GetRegisterViewPageDeleteControllerStatement))}
                            {string.Join("\n", rootEntityTypes.Select(GetRegisterEditPageSaveControllerStatement))}
                            {string.Join("\n", nestedEntityTypes.Select(GetRegisterEditPageSaveControllerStatement))}
                            {string.Join("\n", rootEntityTypes.Select(GetRegisterModelConverterStatement))}
                    """));
    }
    
    /// <summary>
    /// Each index uses the HTTP provider at the relative path mdm/search/. The $$ raw string keeps
    /// the option lambda's braces literal.
    /// </summary>
    private static string GetRegisterIndexStatement(MdmEntityType entityType)
        => $$"""
                services.AddSearchIndex<{{entityType.Name}}Index>(options =>
                    {
                        options.UseHttpProvider("mdm/search/");
                    });
            """;
    
    /// <summary>
    /// Start and Stop use this and the detach statement below for the same entities, so Stop
    /// detaches each {Name}MdmEntityTypeResolver that Start attached.
    /// </summary>
    private static string GetAttachTypeResolverStatement(MdmEntityType entityType)
        => $"typeResolver.AttachResolver<{entityType.Name}MdmEntityTypeResolver>();";
    
    private static string GetDetachTypeResolverStatement(MdmEntityType entityType)
        => $"typeResolver.DetachResolver<{entityType.Name}MdmEntityTypeResolver>();";
    
    private static string GetRegisterListPageSearchControllerStatement(MdmEntityType entityType)
        => $"services.AddController(typeof({entityType.Name}ListPageSearchController));";
    
    private static string GetRegisterListPageUpdateControllerStatement(MdmEntityType entityType)
        => $"services.AddController(typeof({entityType.Name}ListPageUpdateController));";
    
    private static string GetRegisterViewPageLoadControllerStatement(MdmEntityType entityType)
        => $"services.AddController(typeof({entityType.Name}ViewPageLoadController));";
    
    private static string GetRegisterViewPageDeleteControllerStatement(MdmEntityType entityType)
        => $"services.AddController(typeof({entityType.Name}ViewPageDeleteController));";

    private static string GetRegisterEditPageSaveControllerStatement(MdmEntityType entityType)
        => $"services.AddController(typeof({entityType.Name}EditPageSaveController));";
    
    /// <summary>
    /// Maps the entity to its list item model through the generated static FromModel method.
    /// </summary>
    private static string GetRegisterModelConverterStatement(MdmEntityType entityType)
        => $$"""
             ModelManager.RegisterModelConverter<{{entityType.Name}}, {{entityType.Name}}ListItemModel>(x => 
                             {{entityType.Name}}ListItemModel.FromModel(x));
             """;

    private static void AddStartMethod(ClassFactory type, MdmModule module)
    {
        // typeResolver and application are declared once, ahead of the joined per-entity
        // statements, because each fragment only refers to them.
        type.AddMethod(
            Action("Start")
                .Public()
                .WithBody($"""
                               var typeResolver = Service<DynamicMdmEntityTypeResolver>.GetInstance();
                               {string.Join("\n", module.Entities.Select(GetAttachTypeResolverStatement))}

                               var application = Service<Application>.GetInstance();
                               {string.Join("\n", module.Entities.Select(GetAddNavigationButtonStatement))}
                           """));
    }
    
    /// <summary>
    /// CollectionDisplayName is written as an escaped string literal. The button is skipped when
    /// there is no root page.
    /// </summary>
    private static string GetAddNavigationButtonStatement(MdmEntityType entityType)
    {
        // FormatLiteral with quoting turns the display name into an escaped C# string literal, so
        // a name a"b becomes "a\"b". The button creates a new list page each time it is used.
        return $$"""
                 application.RootPage?.NavigationPanel.NavigationButtons.Add(
                             new NavigationButton 
                             { 
                                 Icon = PanelIconType.Circle,
                                 Text = {{SymbolDisplay.FormatLiteral(entityType.CollectionDisplayName, true)}},
                                 CreatePageDelegate = () => new {{entityType.Name}}ListPage()
                             });
                 """;
    }
    
    private static void AddStopMethod(ClassFactory type, MdmModule module)
    {
        // button is declared once because every removal fragment assigns to it, and declaring it
        // in each fragment would repeat one local in the same scope. Buttons go before the
        // resolvers, the reverse of Start's order.
        type.AddMethod(
            Action("Stop")
                .Public()
                .WithBody($$"""
                            var application = Service<Application>.GetInstance();
                            NavigationButton? button = null;
                            {{string.Join("\n", module.Entities.Select(GetRemoveNavigationButtonStatement))}}
                            var typeResolver = Service<DynamicMdmEntityTypeResolver>.GetInstance();
                            {{string.Join("\n", module.Entities.Select(GetDetachTypeResolverStatement))}}
                    """));
    }
    
    private static string GetRemoveNavigationButtonStatement(MdmEntityType entityType)
    {
        // Buttons are matched by the literal text Start gave them, so entities sharing a display
        // name each remove the first remaining match. The ! is reached only after a button was
        // found, which needs a non-null RootPage.
        return $$"""
                button = application.RootPage?.NavigationPanel.NavigationButtons.FirstOrDefault(x => x.Text == {{SymbolDisplay.FormatLiteral(entityType.CollectionDisplayName, true)}});
                            if (button is not null)
                            {
                                application.RootPage!.NavigationPanel.NavigationButtons.Remove(button);
                            }
                """;
    }
}
