/*
 * Holds the single property declaration generated for one entity property, if any.
 */
namespace Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly.Contexts;

internal class EntityPropertyScript : BaseScriptWithUsing
{
    public CSharpCodeFactory.PropertyFactory? Property { set; get; }
}
