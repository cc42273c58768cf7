/*
 * Generates, for each root entity, a resolver implementing IMdmEntityTypeResolver that maps
 * between the entity's record type and an EntityType descriptor named after it. Both generated
 * lookups compare against one cached descriptor, and each returns null when the input is not this
 * entity's.
 */
using System;
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly
{
    class EntityTypeResolverClassGenerator : CodeGenerator<EntityAssociatedTypesScript, RootMdmEntityType>
    {
        public override void Build(EntityAssociatedTypesScript content, RootMdmEntityType entity)
        {
            var entityTypeResolverClass = Class($"{entity.Name}MdmEntityTypeResolver")
                .Internal()
                .BaseType("IMdmEntityTypeResolver");

            // The id delegate casts the object to the entity record and reads Id, which the record
            // generator adds to root entities only.
            entityTypeResolverClass.AddField(Field("_entityType", "EntityType")
                .Private()
                .Readonly()
                .WithInitializer(
                    $@"new EntityType
                {{
                    TypeName = ""{entity.Name}"",
                    GetEntityIdDelegate = x => (({entity.Name})x).Id
                }}"));

            entityTypeResolverClass.AddMethod(Func("GetEntityType", "EntityType?")
                .Public()
                .WithParameters(
                    MethodParameter<Type>("objectType"))
                .WithBody($@"
                        if (objectType == typeof({entity.Name}))
                            return _entityType;
                        return null;"));

            // The reverse lookup matches the name by exact string equality, so for entity Product
            // only "Product" yields typeof(Product).
            entityTypeResolverClass.AddMethod(Func("GetObjectType", "Type?")
                .Public()
                .WithParameters(
                    MethodParameter<string>("entityType"))
                .WithBody($@"
                        if (entityType == _entityType.TypeName)
                            return typeof({entity.Name});
                        return null;"));

            content.Types.Add(entityTypeResolverClass);
            content.Using.Add("Cyriren.Mdm");
        }
    }
}
