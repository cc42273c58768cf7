/*
 * Synchronous entry point whose default overloads pack zero, one or two arguments into the array
 * form that the runner splits.
 */
using System;

namespace Cyriren.Mdm.Utils.ContentBuilder
{
    public interface ISyncContentBuilder
    {
        void Build(object context, object[] args);

        public void Build(object context)
        {
            Build(context, Array.Empty<object>());
        }

        public void Build(object context, object arg)
        {
            Build(context, [arg]);
        }

        public void Build(object context, object arg1, object arg2)
        {
            Build(context, [arg1, arg2]);
        }
    }
}
