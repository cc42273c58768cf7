/*
 * Generates the internal record that models an entity on the client. Root entities get an
 * init-only Guid Id. Every property is run through the shared builder and added when it yields a
 * property. Nested types are built recursively, and their types are emitted ahead of the owning
 * record.
 */
using System;
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly
{
    class EntityModelRecordGenerator : CodeGenerator<EntityAssociatedTypesScript, MdmEntityType>
    {
        public override void Build(EntityAssociatedTypesScript content, MdmEntityType entity)
        {
            var entityModelRecord = Record(entity.Name)
                .Internal();
            
            // Entity to have an Id
            if (entity is RootMdmEntityType)
            {
                entityModelRecord = entityModelRecord.WithProperties(
                    Property<Guid>("Id")
                        .Public()
                        .Get()
                        .Init());
            }

            
            // typeof(Guid).Namespace is System; it is added for every entity, including nested
            // ones that have no Id.
            content.Using.Add(typeof(Guid).Namespace!);

            for (int i = 0; i < entity.Properties.Count; i++)
            {
                var property = entity.Properties[i];
                var propertyScript = new EntityPropertyScript();
                Builder.Build(propertyScript, property);
                
                // A property whose build leaves Property null is skipped, together with its
                // usings.
                if (propertyScript.Property is not null)
                {
                    content.MergeUsing(propertyScript);
                    entityModelRecord.AddProperty(propertyScript.Property);    
                }
            }

            if (entity.NestedTypes is not null)
            {
                for (int i = 0; i < entity.NestedTypes.Count; i++)
                {
                    var nestedType = entity.NestedTypes[i];
                    var nestedTypeScript = new EntityAssociatedTypesScript();
                    Builder.Build(nestedTypeScript, nestedType);

                    content.MergeUsing(nestedTypeScript);

                    // Each nested build may yield several types; all are added before the parent
                    // record is added at the end, so nested types precede their owner in the
                    // output.
                    foreach (var type in nestedTypeScript.Types)
                    {
                        content.Types.Add(type);
                    }
                }    
            }

            content.Types.Add(entityModelRecord);
        }
    }
}
