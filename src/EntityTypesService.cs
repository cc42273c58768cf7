/*
 * Finds an entity type descriptor by name by asking each metadata provider in turn. It returns the
 * first non-null result, or null when no provider knows the name.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriren.Mdm
{
    internal class EntityTypesService : IEntityTypesService
    {
        private readonly List<IMdmMetadataProvider> _metadataProviders;

        public EntityTypesService(InCodeMdmMetadataProvider inCodeMetadataProvider, MdmModulesMetadataProvider mdmModulesMetadataProvider)
        {
            // Order matters: module-defined types are checked before in-code ones, so a module
            // type wins over an in-code type of the same name.
            _metadataProviders = new List<IMdmMetadataProvider>
            {
                mdmModulesMetadataProvider,
                inCodeMetadataProvider
            };
        }

        public async Task<IEntityTypeDescriptor> GetEntityTypeDescriptor(string entityTypeName, CancellationToken cancellationToken)
        {
            foreach (var metadataProvider in _metadataProviders)
            {
                var descriptor = await metadataProvider.GetEntityTypeDescriptor(entityTypeName, cancellationToken);

                if (descriptor is not null)
                {
                    return descriptor;
                }
            }

            return null;
        }
    }
}
