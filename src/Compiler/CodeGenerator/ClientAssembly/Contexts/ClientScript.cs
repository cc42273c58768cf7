namespace Cyriren.Mdm.Compiler.CodeGenerator.ClientAssembly.Contexts;

/// <summary>
/// Top-level output holding the module namespace of the client assembly.
/// </summary>
internal class ClientScript : BaseRootScript
{
}
