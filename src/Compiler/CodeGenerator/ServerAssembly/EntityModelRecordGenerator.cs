/*
 * Emits an internal record for an entity, with one property per metadata property built through
 * Builder. Nested types are built recursively into their own scripts, and their records are
 * flattened into this script's Types ahead of the main record. The script's usings absorb every
 * child script's usings.
 */
using System;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly;

internal class EntityModelRecordGenerator : CodeGenerator<ServerAssembly.Contexts.EntityAssociatedTypesScript, Mdm.Metadata.MdmEntityType>
{
    public override void Build(Contexts.EntityAssociatedTypesScript content, Metadata.MdmEntityType entity)
    {
        var mainType = CSharpCodeFactory.Record(entity.Name)
            .Internal();

        // Only root entities carry a Guid Id, which the generated search index uses as the
        // document id.
        if (entity is Metadata.RootMdmEntityType)
        {
            mainType = mainType
                .WithProperties(CSharpCodeFactory.Property<Guid>("Id")
                    .Public()
                    .Get()
                    .Init());
        }

        content.Using.Add(typeof(Guid).Namespace!);

        for (var i = 0; i < entity.Properties.Count; i++)
        {

            var propertyContent = new ServerAssembly.Contexts.EntityPropertyScript();
            Builder.Build(propertyContent, entity.Properties[i]);

            // A property build may leave Property null, and such a property is skipped together
            // with its usings.
            if (propertyContent.Property != null)
            {
                content.MergeUsing(propertyContent);
                mainType.AddProperty(propertyContent.Property);
            }
        }

        if (entity.NestedTypes != null)
        {
            for (var i = 0; i < entity.NestedTypes.Count; i++)
            {

                var nestedTypeContent = new ServerAssembly.Contexts.EntityAssociatedTypesScript();
                Builder.Build(nestedTypeContent, entity.NestedTypes[i]);

                content.MergeUsing(nestedTypeContent);
                // Nested records are added before the parent, so a nesting depth of two puts
                // grandchild records first.
                foreach (var nestedType in nestedTypeContent.Types)
                {
                    content.Types.Add(nestedType);
                }
            }
        }

        content.Types.Add(mainType);

    }
}
