/*
 * Adapts asynchronous build steps taking one, two or three typed arguments to the untyped
 * IBuildStep<CONTEXT> contract that the content builder runs. The runner calls SetContentBuilder
 * first and then the explicit CanBuild. CanBuild checks argument count and types before casting
 * and handing off to the subclass's typed CanBuild. Build or BuildAsync follows only when that
 * returned true, which is why their casts go unchecked. Every step here returns
 * Continuation.Continue, so none of them can stop the steps after it. Builder starts as the null
 * builder and is swapped once for the running builder, so a subclass can call back into it for
 * nested content.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriren.Mdm.Utils.ContentBuilder
{
    /// <summary>
    /// Single-argument form: the call matches only when arg1 is an ARG and nothing else was passed.
    /// A null arg1 never matches, because a type pattern is false for null.
    /// </summary>
    public abstract class AsyncContentBuilder<CONTEXT, ARG> : IBuildStep<CONTEXT>
    {
        /// <summary>
        /// Holds the null builder until SetContentBuilder runs, so any call through it before then
        /// throws InvalidOperationException.
        /// </summary>
        protected IAsyncContentBuilder Builder { get; private set; } = NullContentBuilder.Instance;

        public abstract bool CanBuild(CONTEXT context, ARG arg);
        public abstract Task Build(CONTEXT context, ARG arg, CancellationToken cancellationToken);

        private bool IsValidArgumentTypes(object arg1, object arg2, object[] extraArgs)
        {
            return arg1 is ARG && arg2 == null && extraArgs.Length == 0;
        }

        bool IBuildStep<CONTEXT>.CanBuild(CONTEXT context, object arg1, object arg2, object[] extraArgs)
        {
            if (!IsValidArgumentTypes(arg1, arg2, extraArgs))
            {
                return false;
            }

            return CanBuild(context, (ARG)arg1);
        }

        Continuation IBuildStep<CONTEXT>.Build(CONTEXT context, object arg1, object arg2, object[] extraArgs)
        {
            // The synchronous path blocks on the task and passes no cancellation token. An
            // exception from the task surfaces wrapped in an AggregateException.
            Build(context, (ARG)arg1, default).Wait();
            return Continuation.Continue;
        }

        async Task<Continuation> IBuildStep<CONTEXT>.BuildAsync(CONTEXT context, object arg1, object arg2, object[] extraArgs, CancellationToken cancellationToken)
        {
            await Build(context, (ARG)arg1, cancellationToken);
            return Continuation.Continue;
        }

        void IBuildStep<CONTEXT>.SetContentBuilder(IContentBuilder builder)
        {
            // Allowed once per instance: when Builder is anything but the null builder, a second
            // call throws InvalidOperationException, even for the same builder.
            if (Builder is not NullContentBuilder)
            {
                throw new InvalidOperationException();
            }

            Builder = builder;
        }
    }

    /// <summary>
    /// Two-argument form: arg1 must be an ARG1 and arg2 an ARG2, with no extra arguments, so a call
    /// with three or more values is rejected.
    /// </summary>
    public abstract class AsyncContentBuilder<CONTEXT, ARG1, ARG2> : IBuildStep<CONTEXT>
    {
        protected IAsyncContentBuilder Builder { get; private set; } = NullContentBuilder.Instance;

        public abstract bool CanBuild(CONTEXT context, ARG1 arg1, ARG2 arg2);
        public abstract Task Build(CONTEXT context, ARG1 arg1, ARG2 arg2, CancellationToken cancellationToken);

        private bool IsValidArgumentTypes(object arg1, object arg2, object[] extraArgs)
        {
            return arg1 is ARG1 && arg2 is ARG2 && extraArgs.Length == 0;
        }

        bool IBuildStep<CONTEXT>.CanBuild(CONTEXT context, object arg1, object arg2, object[] extraArgs)
        {
            if (!IsValidArgumentTypes(arg1, arg2, extraArgs))
            {
                return false;
            }

            return CanBuild(context, (ARG1)arg1, (ARG2)arg2);
        }

        Continuation IBuildStep<CONTEXT>.Build(CONTEXT context, object arg1, object arg2, object[] extraArgs)
        {
            Build(context, (ARG1)arg1, (ARG2)arg2, default).Wait();
            return Continuation.Continue;
        }

        async Task<Continuation> IBuildStep<CONTEXT>.BuildAsync(CONTEXT context, object arg1, object arg2, object[] extraArgs, CancellationToken cancellationToken)
        {
            await Build(context, (ARG1)arg1, (ARG2)arg2, cancellationToken);
            return Continuation.Continue;
        }

        void IBuildStep<CONTEXT>.SetContentBuilder(IContentBuilder builder)
        {
            if (Builder is not NullContentBuilder)
            {
                throw new InvalidOperationException();
            }

            Builder = builder;
        }
    }

    /// <summary>
    /// Three-argument form: the third value arrives as the only element of extraArgs, because the
    /// runner puts every value after the second there. A four-argument call gives extraArgs a
    /// length of 2 and is rejected.
    /// </summary>
    public abstract class AsyncContentBuilder<CONTEXT, ARG1, ARG2, ARG3> : IBuildStep<CONTEXT>
    {
        protected IAsyncContentBuilder Builder { get; private set; } = NullContentBuilder.Instance;

        public abstract bool CanBuild(CONTEXT context, ARG1 arg1, ARG2 arg2, ARG3 arg3);
        public abstract Task Build(CONTEXT context, ARG1 arg1, ARG2 arg2, ARG3 arg3, CancellationToken cancellationToken);

        private bool IsValidArgumentTypes(object arg1, object arg2, object[] extraArgs)
        {
            return arg1 is ARG1 && arg2 is ARG2 && extraArgs.Length == 1 && extraArgs[0] is ARG3;
        }

        bool IBuildStep<CONTEXT>.CanBuild(CONTEXT context, object arg1, object arg2, object[] extraArgs)
        {
            if (!IsValidArgumentTypes(arg1, arg2, extraArgs))
            {
                return false;
            }

            return CanBuild(context, (ARG1)arg1, (ARG2)arg2, (ARG3)extraArgs[0]);
        }

        Continuation IBuildStep<CONTEXT>.Build(CONTEXT context, object arg1, object arg2, object[] extraArgs)
        {
            Build(context, (ARG1)arg1, (ARG2)arg2, (ARG3)extraArgs[0], default).Wait();
            return Continuation.Continue;
        }

        async Task<Continuation> IBuildStep<CONTEXT>.BuildAsync(CONTEXT context, object arg1, object arg2, object[] extraArgs, CancellationToken cancellationToken)
        {
            await Build(context, (ARG1)arg1, (ARG2)arg2, (ARG3)extraArgs[0], cancellationToken);
            return Continuation.Continue;
        }

        void IBuildStep<CONTEXT>.SetContentBuilder(IContentBuilder builder)
        {
            if (Builder is not NullContentBuilder)
            {
                throw new InvalidOperationException();
            }

            Builder = builder;
        }
    }
}
