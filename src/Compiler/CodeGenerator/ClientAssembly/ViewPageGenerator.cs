/*
 * Generates, for one root entity, the source of a view page class and adds it with its usings to
 * the entity's script. Build walks the properties once, adding a field property and a Setup
 * statement for each, so both follow property order. The constructor then puts the same property
 * names into Content, so each name must match a field property added here.
 */
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly;

/// <summary>
/// Emits the "&lt;Entity&gt;ViewPage" that the list page opens: one read-only field per property,
/// filled by Setup from a loaded model.
/// </summary>
internal class ViewPageGenerator : CodeGenerator<EntityAssociatedTypesScript, RootMdmEntityType>
{
    public override void Build(EntityAssociatedTypesScript content, RootMdmEntityType entity)
    {
        var type = Class($"{entity.Name}ViewPage")
            .Internal()
            .BaseType("ViewPage")
            .WithProperties(Property<Guid>("EntityId").Public().Get());

        var statements = new List<string>();
        foreach (var property in entity.Properties)
        {
            type.AddProperty(property.GetDefaultViewFieldProperty());
            statements.Add(property.BuildSetupStatementForViewPage());

            // Nested values are shown as items, built like the nested type's list items.
            if (property.FindReferenceType(entity) is { } referenceType)
            {
                // This registration is a statement inside Setup, so it runs again on every Setup
                // call, right after that property's own setup statement.
                statements.Add($"{property.Name}.RegisterBuildItemDelegate({referenceType.BuildItemInitializationStatements()});");
            }
        }

        // The names are joined with ", ". An entity with no properties yields Content.AddRange()
        // with no arguments.
        type.AddConstructor(Constructor()
            .Public()
            .WithParameters(MethodParameter<Guid>("entityId"), MethodParameter<string>("title"))
            .WithBody($@"
                EntityId = entityId;
                Title = title;
                Content.AddRange({string.Join(", ", entity.Properties.Select(x => x.Name))});"));

        type.AddMethod(Action("Setup")
            .Public()
            .WithParameters(MethodParameter("model", entity.Name))
            .WithBody(statements));

        content.Using.Add("System");
        content.Using.Add("Cyriren.Presentation.Elements");
        content.Types.Add(type);
    }
}
