/*
 * Generates a root entity's list page: an internal ListPage over the entity's list item model,
 * with an add button in its header. The constructor sets the title and shows the filter panel. It
 * opens a view page for a chosen item, opens an edit page with no model for the add button, and
 * registers an item builder picked from the list layout.
 */
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;
using Microsoft.CodeAnalysis.CSharp;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly
{
    internal class ListPageGenerator : CodeGenerator<EntityAssociatedTypesScript, RootMdmEntityType>
    {
        public sealed override void Build(EntityAssociatedTypesScript content, RootMdmEntityType entity)
        {
            // The title goes through SymbolDisplay.FormatLiteral with quoting, so the display name
            // lands as an escaped C# literal even if it contains double quotes. Only the
            // text-with-description layout produces a description item; any other layout falls
            // back to a text-only item.
            var listPageType = Class($"{entity.Name}ListPage")
                .Internal()
                .BaseType($"ListPage<{entity.Name}ListItemModel>")
                .WithProperties(Property("AddNewButton", "Button")
                    .Public()
                    .Get()
                    .WithInitializer("new Button(\"Добавить\") { Style = ButtonStyle.Default }"))
                .WithConstructor(Constructor()
                    .Public()
                    .WithBody($@"
                        Title = {SymbolDisplay.FormatLiteral(entity.CollectionDisplayName, true)};
                        Filtering.ShowFilterPanel(hideSearchButton: true);
                        HeaderActionPanel.Buttons.Add(AddNewButton);
                        CreateItemPageDelegate = x => new {entity.Name}ViewPage(x.Id, x.Text);
                        AddNewButton.ActionDelegate = () => Navigation.ShowPage(new {entity.Name}EditPage(null));

                        RegisterBuildItemDelegate(x => {(entity.ListItemLayout is TextWithDescriptionListItemLayout
                            ? $"new TextDescriptionItem<{entity.Name}ListItemModel>(x, getTextDelegate: x => x.Text, getDescriptionDelegate: x => x.Description)"
                            : $"new TextItem<{entity.Name}ListItemModel>(x, getTextDelegate: x => x.Text)")});
                    "));

            content.Using.Add("Cyriren.Presentation.Elements");
            content.Types.Add(listPageType);
        }
    }
}
