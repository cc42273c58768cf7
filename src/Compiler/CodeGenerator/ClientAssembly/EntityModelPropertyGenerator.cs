/*
 * Turns one entity property into a public auto-property with get and set accessors, using the
 * property's name and its C# type from the metadata, and hands it back through the script's
 * Property slot.
 */
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;
using static Cyriren.Mdm.Compiler.CSharpCodeFactory;

namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly
{
    class EntityModelPropertyGenerator : CodeGenerator<EntityPropertyScript, MdmEntityProperty>
    {
        public override void Build(EntityPropertyScript content, MdmEntityProperty property)
        {
            var propertyName = property.Name;
            var propertyType = property.GetCSharpPropertyType();

            content.Property = Property(propertyName, propertyType)
                .Public()
                .Get()
                .Set();
        }
    }
}
