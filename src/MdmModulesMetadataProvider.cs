/*
 * Serves entity type descriptors from the loaded module runtimes. On first lookup, the AsyncLazy
 * builds one read-only map of every entity across all runtimes, and later calls reuse that map. A
 * build that throws is not cached, so the next call tries again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriren.Mdm
{
    internal class MdmModulesMetadataProvider : IMdmMetadataProvider
    {
        private readonly IMdmRuntimeService _runtimeService;
        private readonly AsyncLazy<IReadOnlyDictionary<string, IEntityTypeDescriptor>> _map;

        public MdmModulesMetadataProvider(IMdmRuntimeService runtimeService)
        {
            _runtimeService = runtimeService;
            _map = new AsyncLazy<IReadOnlyDictionary<string, IEntityTypeDescriptor>>(BuildMap);
        }

        public async Task<IEntityTypeDescriptor> GetEntityTypeDescriptor(string entityTypeName, CancellationToken cancellationToken)
        {
            var map = await _map.GetValue(cancellationToken);

            if (map is null)
            {
                return null;
            }

            // Lookup here is case-sensitive, unlike InCodeMdmMetadataProvider, because the map
            // uses the default string comparer.
            return map.TryGetValue(entityTypeName, out var descriptor) ? descriptor : null;
        }

        public async Task<IReadOnlyList<string>> GetSupportedEntityTypes(CancellationToken cancellationToken)
        {
            var map = await _map.GetValue(cancellationToken);

            if (map is null)
            {
                return Array.Empty<string>();
            }

            return map.Keys.ToImmutableArray();
        }

        private async Task<IReadOnlyDictionary<string, IEntityTypeDescriptor>> BuildMap(CancellationToken cancellationToken)
        {
            var result = new Dictionary<string, IEntityTypeDescriptor>();
            var runtimes = await _runtimeService.GetModules(cancellationToken);
            
            foreach (var runtime in runtimes)
            {
                foreach (var entityDescriptor in runtime.Entities)
                {
                    // Indexer assignment rather than Add: when two runtimes declare the same type
                    // name, the later runtime's descriptor replaces the earlier one instead of
                    // throwing.
                    result[entityDescriptor.TypeName] = entityDescriptor;
                }
            }

            // Wrapped read-only so that callers sharing the cached map cannot change it.
            return new ReadOnlyDictionary<string, IEntityTypeDescriptor>(result);
        }
    }
}
