/*
 * Empty request body record, with no fields; the runtimes endpoint binds it from the POST body.
 */
using Cyriren.Mdm.Metadata;

namespace Cyriren.Mdm.Http.Api.Modules;

internal record LoadModulesApiRequest
{
}
