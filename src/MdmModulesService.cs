/*
 * Stores and publishes module definitions as JSON through IModulesStorage. Drafts are saved per
 * current user. Publishing takes that user's draft, writes it as a new numbered publication,
 * reloads the module's runtime and then notifies clients. Loading published modules deserializes
 * each stored JSON with the configured options and keeps the order that storage returns.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Cyriren.Mdm.Events;
using Cyriren.Mdm.Exceptions;
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Storage;

namespace Cyriren.Mdm
{
    internal class MdmModulesService : IMdmModulesService
    {
        private readonly IModulesStorage _storage;
        private readonly IMdmClientsManager _clientsManager;
        private readonly Mdm.IMdmRuntimeService _runtimeService;
        private readonly IMdmServerConfiguration _configuration;
        private readonly IRequestContextService _requestContextService;
        private readonly ILogger _logger;

        public MdmModulesService(IRequestContextService requestContextService, IModulesStorage storage, IMdmClientsManager clientsManager, Mdm.IMdmRuntimeService runtimeService, IMdmServerConfiguration configuration, ILogger<MdmModulesService> logger)
        {
            _requestContextService = requestContextService;
            _storage = storage;
            _clientsManager = clientsManager;
            _runtimeService = runtimeService;
            _configuration = configuration;
            _logger = logger;
        }

        public async Task<IReadOnlyList<MdmModule>> LoadAllPublishedModules(CancellationToken cancellationToken)
        {
            var modulesInfo = await _storage.LoadAllPublishedModules(cancellationToken);

            var result = new List<MdmModule>();

            foreach (var moduleInfo in modulesInfo)
            {
                // Deserialized with the server's JSON options, which include case-insensitive
                // names and enums as strings, the same options SaveDraft normally writes with.
                var module = JsonSerializer.Deserialize<MdmModule>(moduleInfo.ContentJson, _configuration.Value.JsonOptions);

                result.Add(module);
            }
            
            return result;
        }

        public async Task Publish(string moduleBundleId, CancellationToken cancellationToken)
        {
            // Drafts are looked up by bundle id and the current user name, so only a draft this
            // user saved through SaveDraft can be published; if none is found,
            // UnregisteredModuleException is thrown.
            var draftEntity = await _storage.LoadDraft(moduleBundleId, _requestContextService.UserName, cancellationToken);

            if (draftEntity is null)
            {
                throw new UnregisteredModuleException(moduleBundleId);
            }

            // The new version number is the draft's base version plus one; for example, a draft
            // edited from version 3 is published as version 4.
            var publication = new ModulePublicationEntity
            {
                ModuleBundleId = draftEntity.ModuleBundleId,
                ModuleName = draftEntity.ModuleName,
                ContentJson = draftEntity.ContentJson,
                VersionNumber = draftEntity.BaseVersionNumber + 1,
                Publisher = _requestContextService.UserName
            };

            // Saved first, so if saving fails nothing is reloaded or announced. If the reload then
            // fails, the publication stays stored but no client event is sent.
            await _storage.SaveModulePublication(publication, cancellationToken);

            await _runtimeService.ReloadModule(publication.ModuleBundleId, cancellationToken);
            
            await _clientsManager.SendModuleEvent(new ModuleEventMessage()
            {
                EventType = ModuleEventType.Published,
                ModuleBundleId = publication.ModuleBundleId
            }, cancellationToken);
        }

        public async Task SaveDraft(MdmModule module, CancellationToken cancellationToken)
        {
            // If the configuration value is null, the options become null and System.Text.Json
            // falls back to its defaults.
            var moduleJson = JsonSerializer.Serialize(module, _configuration.Value?.JsonOptions);

            var draftEntity = new ModuleDraftEntity
            {
                ModuleBundleId = module.BundleId,
                ModuleName = module.Name,
                BaseVersionNumber = module.BaseVersionNumber,
                ContentJson = moduleJson,
                Owner = _requestContextService.UserName
            };
            
            await _storage.SaveModuleDraft(draftEntity, cancellationToken);
        }
    }
}
