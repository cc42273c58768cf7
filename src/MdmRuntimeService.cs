/*
 * Exposes module runtime operations by passing each call to a ModuleRuntimesCollectionActor that
 * this instance creates and owns. Unloading a module maps to deactivating it in the actor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cyriren.Mdm.Compiler;

namespace Cyriren.Mdm
{
    internal class MdmRuntimeService : IMdmRuntimeService
    {
        private readonly ModuleRuntimesCollectionActor _modules;

        public MdmRuntimeService(IServiceProvider serviceProvider, IMdmModuleCompiler compiler, IMdmServerConfiguration configuration)
        {
            // Each MdmRuntimeService gets its own actor, so runtimes are shared only among callers
            // of the same service instance.
            _modules = new ModuleRuntimesCollectionActor(serviceProvider, compiler, configuration);
        }

        public async Task<IReadOnlyList<IMdmModuleRuntime>> GetModules(CancellationToken cancellationToken)
        {
            return await _modules.LoadAllRuntimes(cancellationToken);
        }

        public Task<IMdmModuleRuntime> ReloadModule(string bundleId, CancellationToken cancellationToken)
        {
            return _modules.ReloadModule(bundleId, cancellationToken);
        }

        public Task UnloadModule(string bundleId, CancellationToken cancellationToken)
        {
            return _modules.DeactivateModule(bundleId, cancellationToken);
        }
    }
}
