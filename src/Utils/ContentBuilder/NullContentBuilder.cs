/*
 * Placeholder that steps hold until SetContentBuilder runs. Both methods throw
 * InvalidOperationException, so building through a step's Builder before assignment fails at once.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriren.Mdm.Utils.ContentBuilder
{
    internal class NullContentBuilder : IContentBuilder
    {
        /// <summary>
        /// The single shared instance; the step base classes test their Builder against this type
        /// to allow exactly one assignment.
        /// </summary>
        public static readonly IContentBuilder Instance = new NullContentBuilder();

        private NullContentBuilder() { }

        public void Build(object content, object[] args)
        {
            throw new InvalidOperationException();
        }

        public Task BuildAsync(object content, object[] args, CancellationToken cancellationToken)
        {
            throw new InvalidOperationException();
        }
    }
}
