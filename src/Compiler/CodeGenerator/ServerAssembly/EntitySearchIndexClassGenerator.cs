/*
 * Emits a "<Entity>Index" class derived from SearchIndexDefinition for a root entity. Customer,
 * for example, yields CustomerIndex with IndexName "Customer" and version 1. Its Build method
 * registers the document with Id and the BuildTokens iterator. Each property is handed to Builder
 * with a SearchIndexTokensDeclarationScript carrying the root entity, and the yield statements
 * collected from those scripts become the BuildTokens body in property order.
 */
using Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly.Contexts;
using Cyriren.Mdm.Metadata;
using Cyriren.SearchEngine;
using System;
using System.Collections.Generic;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly;

internal class EntitySearchIndexClassGenerator : CodeGenerator<ServerAssembly.Contexts.EntityAssociatedTypesScript, Mdm.Metadata.RootMdmEntityType>
{
    public override void Build(Contexts.EntityAssociatedTypesScript content, Metadata.RootMdmEntityType entity)
    {
        var mainType = CSharpCodeFactory.Class(entity.Name + "Index")
            .Internal()
            .BaseType<SearchIndexDefinition>()
            .WithProperties(CSharpCodeFactory.Property<string>("IndexName")
                .Public()
                .Override()
                .GetWithExpression("\"" + entity.Name + "\""), CSharpCodeFactory.Property<int>("IndexVersionNumber")
                .Public()
                .Override()
                .GetWithExpression("1")
            )
            .AddMethod(CSharpCodeFactory.Action("Build")
                .Protected()
                .Override()
                .WithParameters(CSharpCodeFactory.MethodParameter<ISearchIndexDefinitionBuilder>("builder")
                )
                .WithBody("builder.Document<" + entity.Name + ">().Id(x => x.Id).Tokens(BuildTokens).X_document!.Build(this);"));

        List<string> tokenStatements = new List<string>();
        for (var i = 0; i < entity.Properties.Count; i++)
        {

            // A fresh script per property keeps its statements and usings separate until they are
            // merged. EntityType is required because the nested token generator looks up reference
            // types on the root.
            var propertyContent = new ServerAssembly.Contexts.SearchIndexTokensDeclarationScript()
            {
                EntityType = entity
            };
            
            Builder.Build(propertyContent, entity.Properties[i]);

                content.MergeUsing(propertyContent);
            tokenStatements.AddRange(propertyContent.TokenStatements);
            
        }

        // With no searchable properties "yield break" keeps the generated method an iterator.
        if (tokenStatements.Count == 0) tokenStatements.Add("yield break;");
        // The element and parameter types are generic over the entity name, so they must match the
        // record emitted by EntityModelRecordGenerator.
        mainType.AddMethod(CSharpCodeFactory.Func("BuildTokens", "IEnumerable<ITokenDefinitionBuilder<" + entity.Name + ">>")
            .Private()
            .WithParameters(CSharpCodeFactory.MethodParameter("builder", "ITokenDefinitionsBuilder<" + entity.Name + ">"))
            .WithBody(tokenStatements));


        content.Types.Add(mainType);

        // Adds the namespaces for SearchIndexDefinition and IEnumerable that the generated class
        // refers to.
        content.Using.Add(typeof(SearchIndexDefinition).Namespace!);
        content.Using.Add(typeof(IEnumerable<>).Namespace!);

    }
}
