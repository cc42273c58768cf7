namespace Cyriren.Mdm.Http.Api.Modules;

internal record SaveModuleDraftApiRequest
{
    /// <summary>
    /// The module arrives as a JSON string, not as a nested object.
    /// </summary>
    public required string ModuleJson { get; init; }
}

internal record PublishModuleApiRequest
{
    public required string ModuleBundleId { get; init; }
}

internal record PublishModuleApiResponse
{
    public required bool IsSuccess { get; init; }
}

internal record LoadModulesApiResponse
{
    public required List<MdmClientModule> Modules { get; init; }

    internal record MdmClientModule
    {
        public required string Id { get; init; }
        public required string Name { get; init; }
        public required MdmClientModuleRuntime Runtime { get; init; }
    }

    /// <summary>
    /// Assembly is the compiled client assembly, sent as base64 in JSON.
    /// </summary>
    internal record MdmClientModuleRuntime
    {
        public required bool Invalid { get; init; }
        public required IReadOnlyList<string> Errors { get; init; }
        public required byte[] Assembly { get; init; }
    }
}
