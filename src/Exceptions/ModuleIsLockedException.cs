/*
 * Signals a locked module; its message names the module and the lock holder.
 */
namespace Cyriren.Mdm.Exceptions;

internal class ModuleIsLockedException : MdmException
{
    public ModuleIsLockedException(string moduleBundleId, string locker)
        : base($"Модуль {moduleBundleId} заблокирован пользователем {locker}") { }
}
