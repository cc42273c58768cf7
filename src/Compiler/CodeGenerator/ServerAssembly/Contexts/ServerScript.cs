/*
 * Root script that receives the module namespaces and usings from ServerScriptGenerator.
 */
namespace Cyriren.Mdm.Compiler.CodeGenerator.ServerAssembly.Contexts;

internal class ServerScript : BaseRootScript
{
}
