/*
 * Turns one entity property into a public model property with get and init accessors, typed by
 * GetCSharpPropertyType, so a Date property becomes DateOnly?.
 */
namespace Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly;

internal class EntityModelPropertyGenerator : CodeGenerator<ServerAssembly.Contexts.EntityPropertyScript, Mdm.Metadata.MdmEntityProperty>
{
    public override void Build(Contexts.EntityPropertyScript content, Metadata.MdmEntityProperty property)
    {
        var name = property.Name;
        var type = property.GetCSharpPropertyType();

        content.Property = CSharpCodeFactory.Property(name, type)
            .Public()
            .Get()
            .Init();
    }
}
