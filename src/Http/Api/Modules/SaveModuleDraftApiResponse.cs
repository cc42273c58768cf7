/*
 * Reports whether saving a module draft succeeded, with optional error text.
 */
namespace Cyriren.Mdm.Http.Api.Modules;

internal record SaveModuleDraftApiResponse
{
    public required bool IsSuccess { get; init; }
    public string? ErrorMessage { get; init; }
}
