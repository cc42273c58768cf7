/*
 * Base for generators of a root entity's list item class. It builds the class with a required
 * init-only Guid Id and Id-based equality, and leaves the other properties and one extra method to
 * subclasses through two abstract hooks, called in that order.
 */
using System.Collections.Generic;
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;
using System;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly
{
    internal abstract class ListItemModelGenerator : CodeGenerator<EntityAssociatedTypesScript, RootMdmEntityType>
    {
        protected abstract IEnumerable<PropertyFactory> BuildProperties(MdmEntityType entity);

        protected abstract MethodFactory BuildFromModelMethod(MdmEntityType entity);

        public sealed override void Build(EntityAssociatedTypesScript content, RootMdmEntityType entity)
        {
            var type = Class($"{entity.Name}ListItemModel")
                .Internal()
                .WithProperties(Property<Guid>("Id")
                    .Public()
                    .Required()
                    .Get()
                    .Init());

            foreach (var property in BuildProperties(entity))
            {
                type.AddProperty(property);
            }

            type.AddMethod(BuildFromModelMethod(entity));

            // The generated GetHashCode and Equals both look only at Id, so two items with the
            // same Id but different text compare equal and hash alike; Equals returns false for
            // null or any other type.
            type.AddMethod(Func<int>("GetHashCode")
                .Public()
                .Override()
                .WithBody("return Id.GetHashCode();"));

            type.AddMethod(Func<bool>("Equals")
                .Public()
                .Override()
                .WithParameters(MethodParameter("obj", "object?"))
                .WithBody(
                    $@"return obj is {entity.Name}ListItemModel other
                        && Id.Equals(other.Id);"));
            content.Using.Add(typeof(Guid).Namespace!);
            content.Types.Add(type);
        }
    }
}
