/*
 * Asynchronous build entry point. Its default overloads pack zero, one or two arguments into the
 * array form, and they can be called only through the interface type.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriren.Mdm.Utils.ContentBuilder
{
    public interface IAsyncContentBuilder
    {
        Task BuildAsync(object context, object[] args, CancellationToken cancellationToken);

        public Task BuildAsync(object context, CancellationToken cancellationToken)
        {
            return BuildAsync(context, Array.Empty<object>(), cancellationToken);
        }

        public Task BuildAsync(object context, object arg, CancellationToken cancellationToken)
        {
            return BuildAsync(context, new[] { arg }, cancellationToken);
        }

        public Task BuildAsync(object context, object arg1, object arg2, CancellationToken cancellationToken)
        {
            return BuildAsync(context, new[] { arg1, arg2 }, cancellationToken);
        }
    }
}
