/*
 * Signals an expired module version; it carries no custom message.
 */
namespace Cyriren.Mdm.Exceptions;

internal class ModuleVersionIsExpiredException : MdmException
{
    public ModuleVersionIsExpiredException() : base() { }
}
