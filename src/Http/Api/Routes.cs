namespace Cyriren.Mdm.Http.Api;

/// <summary>
/// Routes under the server's prefix.
/// </summary>
internal static class Routes
{
    public static class Modules
    {
        public const string Save = "modules/save";
        public const string Publish = "modules/publish";
        public const string Runtimes = "modules/runtimes";
    }
}
