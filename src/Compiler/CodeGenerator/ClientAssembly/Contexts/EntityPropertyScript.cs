namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;

/// <summary>
/// Output of a client property generator; Property stays null when nothing is declared.
/// </summary>
internal class EntityPropertyScript : BaseScriptWithUsing
{
    public CSharpCodeFactory.PropertyFactory? Property { set; get; }
}
