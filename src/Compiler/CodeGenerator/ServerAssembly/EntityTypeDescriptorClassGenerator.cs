/*
 * Emits a "<Entity>EntityTypeDescriptor" class whose TypeName is the entity name. Its
 * SearchIndexDefinition is a new instance of the index class from EntitySearchIndexClassGenerator.
 * The generated BuildSimpleSearchQuery matches the term against every searchable token. The token
 * names must equal those the index generators declare, meaning plain property names and
 * "Parent_Child" for nested references.
 */
using Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly.Contexts;
using Cyriren.Mdm.Metadata;
using Cyriren.SearchEngine;
using System;
using System.Linq;
using System.Text;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly;

internal class EntityTypeDescriptorClassGenerator : CodeGenerator<ServerAssembly.Contexts.EntityAssociatedTypesScript, Mdm.Metadata.RootMdmEntityType>
{
    public override void Build(Contexts.EntityAssociatedTypesScript content, Metadata.RootMdmEntityType entity)
    {
        var mainType = CSharpCodeFactory.Class(entity.Name + "EntityTypeDescriptor")
            .Internal()
            .BaseType("EntityTypeDescriptor<" + entity.Name + ">")
            .WithProperties(
                CSharpCodeFactory.Property<string>("TypeName")
                    .Public()
                    .Override()
                    .GetWithExpression("\"" + entity.Name + "\""),
                CSharpCodeFactory.Property<ISearchIndexDefinition>("SearchIndexDefinition")
                    .Public()
                    .Override()
                    .Get()
                    .WithInitializer("new " + entity.Name + "Index()")
            );


        StringBuilder clauses = new();
        // A nested reference is searched through the tokens that the index declares for its nested
        // type's searchable properties, named "Parent_Child".
        var tokenNames = entity.Properties.Where(x => x.UseForSearch).SelectMany(x => x is MdmNestedTypeReferenceProperty
            ? x.FindReferenceType(entity)?.Properties.Where(p => p.UseForSearch).Select(p => $"{x.Name}_{p.Name}") ?? Enumerable.Empty<string>()
            : new[] { x.Name });
        // Clauses are joined with the | operator, one per line. With Name searchable and
        // Address→City searchable, the result is doc["Name"].ContainsText(term)|
        // doc["Address_City"].ContainsText(term).
        foreach (var tokenName in tokenNames)
        {
            if (clauses.Length != 0)
            {
                clauses.AppendLine("| ");
            }
            clauses.Append($"doc[\"{tokenName}\"].ContainsText(term)");
        }

        // A blank or null term produces the match-everything query, and so does any term when
        // there is no searchable property to look in.
        if (clauses.Length == 0) clauses.Append("doc.Any");
        // The clauses are spliced into the lambda body of the generated Query.Build call.
        mainType.AddMethod(CSharpCodeFactory.Func<Query>("BuildSimpleSearchQuery", true)
                .Public()
                .Override()
                .WithParameters(CSharpCodeFactory.MethodParameter<string>("term", true)
                )
                .WithBody($"""

                        var query = string.IsNullOrWhiteSpace(term)
                            ? Query.Build(x => x.Any)
                            : Query.Build(doc =>
                                {clauses}
                            );
                        return query;
""")
        );

        content.Using.Add(typeof(EntityTypeDescriptor<>).Namespace!);
        content.Types.Add(mainType);

    }
}
