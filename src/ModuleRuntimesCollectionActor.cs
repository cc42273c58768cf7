/*
 * Keeps one actor per published module and builds each module's runtime lazily. The collection
 * reads all module publications from scoped storage only once, on first use, and makes an actor
 * for each. An actor, on first request, deserializes its publication JSON and compiles it. It
 * loads the server assembly into a collectible load context and creates the entity type
 * descriptors the module declares. Reload swaps in a fresh publication and unloads the old
 * context, while deactivation marks the actor inactive and unloads it. Bundles published after
 * that first load are not picked up here, since the actor list is built once.
 */
using System.Collections.Immutable;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Cyriren.Mdm.Compiler;
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Storage;

namespace Cyriren.Mdm;

internal class ModuleRuntimesCollectionActor
{
    /// <summary>
    /// Filled once by `Initialize` on the first call to any public method; it holds one actor per
    /// publication that existed at that moment.
    /// </summary>
    private AsyncLazy<List<ModuleRuntimeActor>> _runtimesActors;
    private readonly IServiceProvider _serviceProvider;
    private readonly IMdmModuleCompiler _compiler;
    private readonly IMdmServerConfiguration _configuration;

    public ModuleRuntimesCollectionActor(IServiceProvider serviceProvider, IMdmModuleCompiler compiler, IMdmServerConfiguration configuration)
    {
        _runtimesActors = new AsyncLazy<List<ModuleRuntimeActor>>(Initialize);
        _compiler = compiler;
        _serviceProvider = serviceProvider;
        _configuration = configuration;
    }

    public async Task<List<ModuleRuntimeActor>> Initialize(CancellationToken cancellationToken)
    {
        var modules = new List<ModuleRuntimeActor>();

        // A new scope is created because the storage service is resolved per scope, while this
        // collection outlives any single request.
        using var scope = _serviceProvider.CreateScope();
        var storage = scope.ServiceProvider.GetRequiredService<IModulesStorage>();

        var publications = await storage.LoadAllPublishedModules(cancellationToken);

        foreach (var publication in publications)
        {
            modules.Add(new ModuleRuntimeActor(publication, _compiler, _configuration));
        }
        
        return modules;
    }

    /// <summary>
    /// Returns null when the bundle had no actor at first load or is no longer among the published
    /// modules. Publications are re-read so the actor gets the current content.
    /// </summary>
    internal async Task<IMdmModuleRuntime?> ReloadModule(string bundleId, CancellationToken cancellationToken)
    {
        var runtimeActors = await _runtimesActors.GetValue(cancellationToken);
        var moduleActor = runtimeActors?.FirstOrDefault(x => x?.BundleId == bundleId);
        if (moduleActor == null)
        {
            return null;
        }

        using var scope = _serviceProvider.CreateScope();
        var storage = scope.ServiceProvider.GetRequiredService<IModulesStorage>();

        var publications = await storage.LoadAllPublishedModules(cancellationToken);
        var publication = publications.FirstOrDefault(x => x.ModuleBundleId == bundleId);
        if (publication == null)
        {
            return null;
        }
        
        // If the bundle was deactivated earlier, the result is null, because `ReloadRuntime` never
        // clears `Inactive` and `Initialize` refuses to build for an inactive actor.
        return await moduleActor.ReloadRuntime(publication, cancellationToken);
    }

    internal async Task DeactivateModule(string bundleId, CancellationToken cancellationToken)
    {
        var runtimeActors = await _runtimesActors.GetValue(cancellationToken);
        var moduleActor = runtimeActors?.FirstOrDefault(x => x?.BundleId == bundleId);
        if (moduleActor == null)
        {
            return;
        }
      
        // An unknown bundle id is ignored without error.
        await moduleActor.UnloadRuntime(cancellationToken);
    }

    public async Task<IReadOnlyList<IMdmModuleRuntime>> LoadAllRuntimes(CancellationToken cancellationToken)
    {
        var runtimeActors = await _runtimesActors.GetValue(cancellationToken);

        // Loads for all active actors start together and run concurrently through `Task.WhenAll`,
        // instead of compiling modules one after another.
        var loadRuntimeTasks = runtimeActors
            .Where(x => !x.Inactive)
            .Select(x => x.LoadRuntime(cancellationToken))
            .ToList();
        
        var runtimes = await Task.WhenAll(loadRuntimeTasks);

        // Modules that failed to deserialize or compile, or became inactive mid-load, come back
        // null and are dropped here. The rest are sorted by `BundleId` so callers see a stable
        // order.
        return runtimes
            .Where(x => x != null)
            .OrderBy(x => x!.BundleId)
            .ToList()!;
    }
}

internal class ModuleRuntimeActor
{
    /// <summary>
    /// Lazily built runtime for the current `_publication`. Null means the module could not be
    /// built or the actor is inactive.
    /// </summary>
    private readonly AsyncLazy<MdmModuleRuntime?> _moduleRuntime;
    private ModulePublicationEntity _publication;
    private readonly IMdmModuleCompiler _compiler;
    private readonly IMdmServerConfiguration _configuration;

    /// <summary>
    /// Set only by `UnloadRuntime`, and never cleared.
    /// </summary>
    public bool Inactive { get; private set; }
    public string BundleId => _publication.ModuleBundleId;

    public ModuleRuntimeActor(ModulePublicationEntity publication, IMdmModuleCompiler compiler, IMdmServerConfiguration configuration)
    {
        _publication = publication;
        _compiler = compiler;
        _configuration = configuration;
        _moduleRuntime = new AsyncLazy<MdmModuleRuntime?>(Initialize);
    }

    public async Task<IMdmModuleRuntime?> LoadRuntime(CancellationToken cancellationToken)
    {
        return await _moduleRuntime.GetValue(cancellationToken);
    }

    public async Task<IMdmModuleRuntime?> ReloadRuntime(ModulePublicationEntity publication, CancellationToken cancellationToken)
    {
        // The publication is replaced first so that the rebuild in `LoadRuntime` compiles the new
        // content.
        _publication = publication;
        
        // The current value is awaited before resetting, so any build in progress completes and
        // its load context can be unloaded, not leaked.
        var runtime = await _moduleRuntime.GetValue(cancellationToken);
        _moduleRuntime.Reset();

        if (runtime != null)
        {
            // Unload works only because the context was created collectible. The assembly is freed
            // only once nothing else still references its types.
            runtime.ServerAssemblyLoadContext.Unload();
            runtime = null;
        }
        
        return await LoadRuntime(cancellationToken);
    }

    public async Task UnloadRuntime(CancellationToken cancellationToken)
    {
        // Set before awaiting, so a build that starts from here on returns null in `Initialize`.
        Inactive = true;

        var runtime = await _moduleRuntime.GetValue(cancellationToken);
        _moduleRuntime.Reset();

        runtime?.ServerAssemblyLoadContext.Unload();
    }
    
    private async Task<MdmModuleRuntime?> Initialize(CancellationToken cancellationToken)
    {
        if (Inactive)
        {
            return null;
        }

        // Returns null when the JSON deserializes to null. Malformed JSON throws from the
        // deserializer and is not caught here.
        var moduleModel = JsonSerializer.Deserialize<MdmModule>(_publication.ContentJson, _configuration.Value?.JsonOptions);
        if (moduleModel == null)
        {
            return null;
        }

        var compilationResult = await _compiler.Compile(moduleModel, cancellationToken);

        // Both server and client code must compile, or no runtime is produced. Compiler errors are
        // not carried into the result.
        if (!compilationResult.ServerCodeCompilationResult.Success)
        {
            return null;
        }

        if (!compilationResult.ClientCodeCompilationResult.Success)
        {
            return null;
        }

        // Named after the module. Collectible, so a reload or deactivation can unload the compiled
        // server code.
        var assemblyLoadingContext = new MdmModuleRuntimeLoadContext(moduleModel.Name);
        var assembly = assemblyLoadingContext.LoadFromStream(new MemoryStream(compilationResult.ServerCodeCompilationResult.Assembly));
        if (assembly == null)
        {
            return null;
        }
        
        // Descriptors are found by simple type name, ignoring namespace. For example, an entity
        // named `Customer` matches a type named `CustomerEntityTypeDescriptor`.
        var types = new HashSet<string>(moduleModel.Entities.Select(entity => entity.Name + "EntityTypeDescriptor"));
        // Each match needs a public parameterless constructor. The `Cast` throws if a matching
        // type does not implement `IEntityTypeDescriptor`.
        var typeDescriptors = assembly.DefinedTypes
            .Where(x=> types.Contains(x.Name))
            .Select(x => Activator.CreateInstance(x)!)
            .Where(x => x != null)
            .Cast<IEntityTypeDescriptor>()
            .ToImmutableArray();

        return new MdmModuleRuntime
        {
            BundleId = moduleModel.BundleId,
            Name = moduleModel.Name,
            Entities = typeDescriptors,
            ServerAssemblyLoadContext = assemblyLoadingContext,
            ClientAssembly = compilationResult.ClientCodeCompilationResult.Assembly,
        };
    }

    private class MdmModuleRuntimeLoadContext : AssemblyLoadContext
    {
        public MdmModuleRuntimeLoadContext(string moduleName) : base(moduleName, isCollectible: true)
        {
        }

        /// <summary>
        /// Returning null lets the runtime fall back to the default load context for dependencies,
        /// so modules share the host's framework and library assemblies.
        /// </summary>
        protected override Assembly? Load(AssemblyName assemblyName)
        {
            return null;
        }
    }
    
    private record MdmModuleRuntime : IMdmModuleRuntime
    {
        public required string BundleId { get; init; }
        public required string Name { get; init; }
        public required IReadOnlyList<IEntityTypeDescriptor> Entities { get; init; }

        public required MdmModuleRuntimeLoadContext ServerAssemblyLoadContext { get; init; }
        public required byte[] ClientAssembly { get; init; }

        /// <summary>
        /// `Initialize` sets neither `Errors` nor `Invalid`, so runtimes built here report no
        /// errors and are not marked invalid.
        /// </summary>
        public IReadOnlyList<string> Errors { get; init; } = [];

        public byte[] GetClientRuntimeAssembly()
        {
            return ClientAssembly;
        }

        public bool Invalid { get; init; }
    }
}
