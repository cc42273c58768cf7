/*
 * Declares the compiler contracts: one compiles source text under a given assembly name and
 * profile, server or client; the other compiles a whole MDM module.
 */
using Cyriren.Mdm.Metadata;

namespace Cyriren.Mdm.Compiler;

internal enum CompilationProfile
{
    Server,
    Client
}

internal interface ICodeCompiler
{
    Task<CodeCompilationResult> Compile(string source, string assemblyName, CompilationProfile profile, CancellationToken cancellationToken = default);
}

internal interface IMdmModuleCompiler
{
    Task<MdmModuleCompilationResult> Compile(MdmModule module, CancellationToken cancellationToken = default);
}
