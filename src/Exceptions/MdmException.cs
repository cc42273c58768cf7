/*
 * Common abstract base for the domain's exceptions, with an optional message.
 */
namespace Cyriren.Mdm.Exceptions;

internal abstract class MdmException : Exception
{
    public MdmException() { }

    public MdmException(string message) : base(message) { }
}
