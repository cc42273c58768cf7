namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;

/// <summary>
/// Output of a client entity-level generator: the generated types, in order, plus their usings.
/// </summary>
internal class EntityAssociatedTypesScript : BaseScriptWithUsing
{
    public List<CSharpCodeFactory.TypeFactory> Types { get; } = new List<CSharpCodeFactory.TypeFactory>();
}
