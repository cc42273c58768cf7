/*
 * Generates a root entity's list-page controller that drives a search-engine filter over the
 * entity's index. The index arrives through the generated constructor. Start sets paging,
 * configures which tokens are searched, loaded and sorted, and wires two generated helpers: one
 * converts a found document into a list item model, and the other turns a typed pattern into a
 * text query token. Token names for loading, sorting and conversion all come from the entity's
 * list layout, so they stay consistent with each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly
{
    class ListPageSearchControllerClassGenerator : CodeGenerator<EntityAssociatedTypesScript, RootMdmEntityType>
    {
        public override void Build(EntityAssociatedTypesScript content, RootMdmEntityType entity)
        {
            // The pattern token type is named Text, and BuildNewToken matches against the document
            // field of that same name.
            var type = Class($"{entity.Name}ListPageSearchController")
                .Internal()
                .BaseType($"Controller<{entity.Name}ListPage>")
                .AddField(Field("_searchIndex", $"{entity.Name}Index")
                    .Private()
                    .Readonly())
                .AddField(Field("_patternSearchTokenType", "QueryTokenType")
                    .Private()
                    .Readonly()
                    .WithInitializer("new(\"Text\") { Text = \"Текст\" }"))
                .WithConstructor(Constructor()
                    .Public()
                    .WithParameters(MethodParameter("searchIndex", $"{entity.Name}Index"))
                    .WithBody(@"_searchIndex = searchIndex;"));

            AddStartMethod(type, entity);

            content.Types.Add(type);
            content.Using.Add("Cyriren.Presentation");
            content.Using.Add("Cyriren.Presentation.Elements");
            content.Using.Add("Cyriren.Search");
            content.Using.Add("System.Collections.Generic");
        }

        private void AddStartMethod(ClassFactory type, RootMdmEntityType entity)
        {
            // Search names come back already quoted, while load names are quoted here; both end up
            // as comma-separated string literals in the AddRange calls.
            var tokenNamesForSearch = GetTokenNamesForSearch(entity);
            var tokenNamesToLoad = GetTokenNamesToLoad(entity).Select(x => $"\"{x}\"");
            var sortPropertyName = GetSortPropertyName(entity);
            
            // The generated Start pages results 50 at a time and sorts documents ascending by the
            // string value of the layout's text token; when the layout gives no text property, the
            // sort name is emitted as null.
            type.AddMethod(Action("Start")
                .Protected()
                .Override()
                .WithBody(
                     $@"
            Element.DataSource.SetupPaging(50);
            Element.Filtering.SetupSearchEngineFlexFilter(x =>
            {{
                x.SearchContext = _searchIndex;
                x.TokenNamesForSearch.AddRange({string.Join(',', tokenNamesForSearch)});
                x.TokenNamesToLoad.AddRange({string.Join(',', tokenNamesToLoad)});
                x.DocumentsSortTokenInfo = new SortTokenInfo
                {{
                    Name = {(sortPropertyName is null ? "null": $"\"{sortPropertyName}\"")},
                    Direction = Cyriren.Search.SortDirection.Ascending,
                    Field = TokenSortField.StringValue
                }};
                x.ConvertDocumentToModelDelegate = ConvertDocumentToModel;
                x.BuildNewTokensFromPatternDelegate = BuildNewToken;
            }});
            Element.Filtering.ShowFilterPanel();"));
            
            AddConvertDocumentToModelMethod(type, entity);
            AddBuildNewTokenMethod(type);
        }

        private void AddConvertDocumentToModelMethod(ClassFactory type, MdmEntityType entity)
        {
            type.AddMethod(Func("ConvertDocumentToModel", $"{entity.Name}ListItemModel")
                .Private()
                .WithParameters(MethodParameter("document", "IDocument"))
                .WithBody(GetConvertDocumentToModelMethodBody(entity)));
        }

        /// <summary>
        /// The body reads back the tokens listed by GetTokenNamesToLoad. A text layout fills Text,
        /// using a fixed fallback when the token is missing. A text-with-description layout also
        /// fills Description, which has no fallback and may stay null.
        /// </summary>
        private string GetConvertDocumentToModelMethodBody(MdmEntityType entity)
        {
            if (entity.ListItemLayout is TextListItemLayout textListItem)
            {
                return $@"var result = new {entity.Name}ListItemModel()
                {{
                    Id = document.DocumentId,
                    Text = document.GetTokenStringValue(""{textListItem.TextProperty}"") ?? ""НЕ УКАЗАНО""
                }};
                return result;";
            }
            
            if (entity.ListItemLayout is TextWithDescriptionListItemLayout textDescriptionListItem)
            {
                return $@"var result = new {entity.Name}ListItemModel()
                {{
                    Id = document.DocumentId,
                    Text = document.GetTokenStringValue(""{textDescriptionListItem.TextProperty}"") ?? ""НЕ УКАЗАНО"",
                    Description = document.GetTokenStringValue(""{textDescriptionListItem.DescriptionProperty}"")
                }};
                return result;";
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Each typed pattern becomes a list holding one token of the Text type, whose predicate
        /// keeps documents whose Text field contains the pattern.
        /// </summary>
        private void AddBuildNewTokenMethod(ClassFactory type)
        {
            type.AddMethod(Func("BuildNewToken", "List<QueryToken>")
                .Private()
                .WithParameters(MethodParameter<string>("pattern"))
                .WithBody(
                    $@"var result = new List<QueryToken>
                    {{
                        _patternSearchTokenType.GetToken(doc => doc[""Text""].ContainsText(pattern), pattern)
                    }};
                    return result;"));
        }

        /// <summary>
        /// Only properties marked UseForSearch count. A nested-type reference is not searched by
        /// its own name but is expanded into its searchable sub-properties; for reference Address
        /// with searchable Street this yields "Address_Street". Any other property, including
        /// reference collections, is used by its own name.
        /// </summary>
        private IEnumerable<string> GetTokenNamesForSearch(RootMdmEntityType entity)
        {
            foreach (var property in entity.Properties)
            {
                if (!property.UseForSearch)
                {
                    continue;
                }
                if (property is MdmNestedTypeReferenceProperty nestedTypeReferenceProperty)
                {
                    var resolvedProperties = ResolveSearchPropertiesFor(entity, nestedTypeReferenceProperty);
                    foreach (var propertiesChain in resolvedProperties)
                    {
                        yield return $"\"{GetTokenName(propertiesChain)}\"";
                    }
                    continue;
                }

                yield return $"\"{property.Name}\"";
            }
        }

        /// <summary>
        /// A one-element chain keeps the plain property name, while longer chains join the names
        /// with underscores.
        /// </summary>
        private string GetTokenName(List<MdmEntityProperty> propertiesChain)
        {
            if (propertiesChain.Count == 1)
            {
                return propertiesChain[0].Name;
            }

            return string.Join("_", propertiesChain.Select(x => x.Name));
        }

        /// <summary>
        /// Resolves one level only: each chain is the reference property followed by one searchable
        /// property of the referenced type. An unknown reference type yields an empty list, so that
        /// property adds no search tokens.
        /// </summary>
        private List<List<MdmEntityProperty>> ResolveSearchPropertiesFor(RootMdmEntityType rootEntity, MdmNestedTypeReferenceProperty property)
        {
            var result = new List<List<MdmEntityProperty>>();

            var referenceType = FindReferenceType(rootEntity, property.ReferenceType);
            if (referenceType is null)
            {
                return result;
            }

            foreach (var prop in referenceType.Properties)
            {
                if (prop.UseForSearch)
                {
                    result.Add([ property, prop ]);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Looks only at the root entity's direct nested types and takes the first exact,
        /// case-sensitive name match; returns null when there are no nested types or no match.
        /// </summary>
        private NestedMdmEntityType? FindReferenceType(MdmEntityType entity, string referenceType)
        {
            if (entity.NestedTypes is null)
            {
                return null;
            }

            return entity.NestedTypes.FirstOrDefault(x => x.Name == referenceType);
        }

        /// <summary>
        /// These names must match the tokens read in the generated conversion method; a layout of
        /// any other kind loads nothing.
        /// </summary>
        private IEnumerable<string> GetTokenNamesToLoad(MdmEntityType entity)
        {
            if (entity.ListItemLayout is TextListItemLayout textListItem)
            {
                yield return textListItem.TextProperty;
                yield break;
            }

            if (entity.ListItemLayout is TextWithDescriptionListItemLayout textDescriptionListItem)
            {
                yield return textDescriptionListItem.TextProperty;
                yield return textDescriptionListItem.DescriptionProperty;
                yield break;
            }
        }

        /// <summary>
        /// Sorting follows the text property in both layouts and is null otherwise.
        /// </summary>
        private string? GetSortPropertyName(MdmEntityType entity)
        {
            if (entity.ListItemLayout is TextListItemLayout textListItem)
            {
                return textListItem.TextProperty;
            }

            if (entity.ListItemLayout is TextWithDescriptionListItemLayout textDescriptionListItem)
            {
                return textDescriptionListItem.TextProperty;
            }

            return null;
        }
    }
}
