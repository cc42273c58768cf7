/*
 * Compiles one metadata module twice, first as server code and then as client code. For each side,
 * a fresh script object is filled by the injected content builder from the module, rendered to
 * source text, and handed to the code compiler with that side's profile. The server pass is
 * awaited before the client pass starts. Both results are returned together whether or not either
 * compilation succeeded.
 */
using Cyriren.Mdm.Utils.ContentBuilder;

namespace Cyriren.Mdm.Compiler
{
    internal class MdmModuleCompilationResult
    {
        public required CodeCompilationResult ServerCodeCompilationResult { get; init; }
        public required CodeCompilationResult ClientCodeCompilationResult { get; init; }
    }

    internal class MdmModuleCompiler : IMdmModuleCompiler
    {
        private readonly ICodeCompiler _compiler;
        private readonly IContentBuilder _contentBuilder;

        public MdmModuleCompiler(IContentBuilder contentBuilder, ICodeCompiler compiler)
        {
            _compiler = compiler;
            _contentBuilder = contentBuilder;
        }

        public async Task<MdmModuleCompilationResult> Compile(Cyriren.Mdm.Metadata.MdmModule module, CancellationToken cancellationToken = default)
        {

            #region Server

            CodeGenerator.ServerAssembly.Contexts.ServerScript serverScript = new CodeGenerator.ServerAssembly.Contexts.ServerScript();
            // The content builder fills the script in place; BuildCodeText must run only after
            // this call, or the text would lack the module's namespaces and usings.
            _contentBuilder.Build(serverScript, module);
            var sourceCodeServer = serverScript.BuildCodeText();
            // Both sides use the same assembly name, "Plugin." plus the bundle id; only the source
            // and the profile differ between the two calls.
            CodeCompilationResult serverCompilationResult = await _compiler.Compile(sourceCodeServer, ("Plugin." + module.BundleId), CompilationProfile.Server, cancellationToken);

            #endregion

            #region Client

            CodeGenerator.ClientAssembly.Contexts.ClientScript clientScript = new CodeGenerator.ClientAssembly.Contexts.ClientScript();
            _contentBuilder.Build(clientScript, module);
            var sourceCodeClient = clientScript.BuildCodeText();
            CodeCompilationResult clientCompilationResult = await _compiler.Compile(sourceCodeClient, ("Plugin." + module.BundleId), CompilationProfile.Client, cancellationToken);

            #endregion

            return new MdmModuleCompilationResult() { ServerCodeCompilationResult = serverCompilationResult, ClientCodeCompilationResult = clientCompilationResult };
        }
        
    }
}
