/*
 * Serves entity type descriptors registered in code as already-completed tasks, from a dictionary
 * keyed by type name regardless of case.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriren.Mdm
{
    internal class InCodeMdmMetadataProvider : IMdmMetadataProvider
    {
        private readonly List<IEntityTypeDescriptor> _descriptors;
        private readonly Dictionary<string, IEntityTypeDescriptor> _map;

        public InCodeMdmMetadataProvider(IEnumerable<IEntityTypeDescriptor> declaredDescriptors)
        {
            _descriptors = new List<IEntityTypeDescriptor>(declaredDescriptors);
            // ToDictionary throws if two descriptors share a name, including names that differ
            // only in case.
            _map = _descriptors.ToDictionary(x => x.TypeName, StringComparer.OrdinalIgnoreCase);
        }

        public Task<IEntityTypeDescriptor> GetEntityTypeDescriptor(string name, CancellationToken cancellationToken)
        {
            // An unknown name gives null, which lets EntityTypesService move on to the next
            // provider.
            return Task.FromResult(_map.GetValueOrDefault(name));
        }

        public Task<IReadOnlyList<string>> GetSupportedEntityTypes(CancellationToken cancellationToken)
        {
            return Task.FromResult((IReadOnlyList<string>)_map.Keys.ToImmutableArray());
        }
    }
}
