/*
 * Signals an unregistered module; the message names the module bundle id.
 */
namespace Cyriren.Mdm.Exceptions;

internal class UnregisteredModuleException : MdmException
{
    public UnregisteredModuleException(string moduleBundleId)
        : base($"Модуль {moduleBundleId} не зарегистрирован") { }
}
