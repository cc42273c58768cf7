/*
 * Generates a search index class per root entity, derived from SearchIndex. Its constructor takes
 * options typed by the class itself and passes the entity name as a string literal to the base.
 * For entity Product it emits ProductIndex calling base("Product", options).
 */
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly
{
    class EntitySearchIndexClassGenerator : CodeGenerator<EntityAssociatedTypesScript, RootMdmEntityType>
    {
        public override void Build(EntityAssociatedTypesScript content, RootMdmEntityType entity)
        {
            var entityTypeResolverClass = Class($"{entity.Name}Index")
                .Internal()
                .BaseType("SearchIndex")
                .WithConstructor(Constructor()
                    .Public()
                    .WithParameters(MethodParameter("options", $"SearchIndexOptions<{entity.Name}Index>"))
                    .WithBaseInitializerArguments([$"\"{entity.Name}\"", "options"])
                    .WithEmptyBody());

            content.Types.Add(entityTypeResolverClass);
            content.Using.Add("Cyriren.Search");
        }
    }
}
