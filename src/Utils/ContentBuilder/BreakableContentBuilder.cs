/*
 * Adapts synchronous build steps with zero to three typed arguments to the untyped
 * IBuildStep<CONTEXT> contract, and lets the subclass's Build return the Continuation itself.
 * Returning Continuation.Break makes the running content builder skip every later step in its
 * ordered list, so these steps can end a build early. The explicit CanBuild checks argument count
 * and types before casting, and Build and BuildAsync rely on that check having passed. Builder
 * starts as the null builder and is set once by SetContentBuilder, which the runner calls before
 * it checks the step.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriren.Mdm.Utils.ContentBuilder
{
    /// <summary>
    /// Argument-free form: matches only when no argument at all was passed, so any call carrying a
    /// non-null first or second value, or any third value, skips this step.
    /// </summary>
    public abstract class BreakableContentBuilder<CONTEXT> : IBuildStep<CONTEXT>
    {
        /// <summary>
        /// Replaced once by SetContentBuilder; calls through it before then throw
        /// InvalidOperationException.
        /// </summary>
        protected ISyncContentBuilder Builder { get; private set; } = NullContentBuilder.Instance;

        public abstract bool CanBuild(CONTEXT context);
        public abstract Continuation Build(CONTEXT context);

        private bool IsValidArgumentTypes(object arg1, object arg2, object[] extraArgs)
        {
            return arg1 == null && arg2 == null && extraArgs.Length == 0;
        }

        bool IBuildStep<CONTEXT>.CanBuild(CONTEXT context, object arg1, object arg2, object[] extraArgs)
        {
            if (!IsValidArgumentTypes(arg1, arg2, extraArgs))
            {
                return false;
            }
            return CanBuild(context);
        }

        Continuation IBuildStep<CONTEXT>.Build(CONTEXT context, object arg1, object arg2, object[] extraArgs)
        {
            return Build(context);
        }

        /// <summary>
        /// The async path still runs Build synchronously on the caller's thread. The token is
        /// checked only after Build returns, so cancellation does not interrupt the work. Instead
        /// it throws OperationCanceledException, and the Break or Continue result is discarded.
        /// </summary>
        Task<Continuation> IBuildStep<CONTEXT>.BuildAsync(CONTEXT context, object arg1, object arg2, object[] extraArgs, CancellationToken cancellationToken)
        {
            Continuation result = Build(context);
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(result);
        }

        void IBuildStep<CONTEXT>.SetContentBuilder(IContentBuilder builder)
        {
            // One assignment per instance: after the first, every call throws
            // InvalidOperationException, whatever builder is passed.
            if (Builder is not NullContentBuilder)
            {
                throw new InvalidOperationException();
            }

            Builder = builder;
        }
    }

    /// <summary>
    /// One-argument form: arg1 must be a non-null ARG, with arg2 null and no extra arguments.
    /// </summary>
    public abstract class BreakableContentBuilder<CONTEXT, ARG> : IBuildStep<CONTEXT>
    {
        protected ISyncContentBuilder Builder { get; private set; } = NullContentBuilder.Instance;

        public abstract bool CanBuild(CONTEXT context, ARG arg);
        public abstract Continuation Build(CONTEXT context, ARG arg);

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
            return Build(context, (ARG)arg1);
        }

        Task<Continuation> IBuildStep<CONTEXT>.BuildAsync(CONTEXT context, object arg1, object arg2, object[] extraArgs, CancellationToken cancellationToken)
        {
            Continuation result = Build(context, (ARG)arg1);
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(result);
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
    /// Two-argument form: a null in either position is rejected, because a type pattern never
    /// matches null.
    /// </summary>
    public abstract class BreakableContentBuilder<CONTEXT, ARG1, ARG2> : IBuildStep<CONTEXT>
    {
        protected ISyncContentBuilder Builder { get; private set; } = NullContentBuilder.Instance;

        public abstract bool CanBuild(CONTEXT context, ARG1 arg1, ARG2 arg2);
        public abstract Continuation Build(CONTEXT context, ARG1 arg1, ARG2 arg2);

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
            return Build(context, (ARG1)arg1, (ARG2)arg2);
        }

        Task<Continuation> IBuildStep<CONTEXT>.BuildAsync(CONTEXT context, object arg1, object arg2, object[] extraArgs, CancellationToken cancellationToken)
        {
            Continuation result = Build(context, (ARG1)arg1, (ARG2)arg2);
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(result);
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
    /// Three-argument form: the third argument is read from extraArgs[0], and extraArgs must hold
    /// exactly that one element, of type ARG3.
    /// </summary>
    public abstract class BreakableContentBuilder<CONTEXT, ARG1, ARG2, ARG3> : IBuildStep<CONTEXT>
    {
        protected ISyncContentBuilder Builder { get; private set; } = NullContentBuilder.Instance;

        public abstract bool CanBuild(CONTEXT context, ARG1 arg1, ARG2 arg2, ARG3 arg3);
        public abstract Continuation Build(CONTEXT context, ARG1 arg1, ARG2 arg2, ARG3 arg3);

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
            // Example: a call with values a, b, c arrives here as arg1 = a, arg2 = b and extraArgs
            // = [c].
            return CanBuild(context, (ARG1)arg1, (ARG2)arg2, (ARG3)extraArgs[0]);
        }

        Continuation IBuildStep<CONTEXT>.Build(CONTEXT context, object arg1, object arg2, object[] extraArgs)
        {
            return Build(context, (ARG1)arg1, (ARG2)arg2, (ARG3)extraArgs[0]);
        }

        Task<Continuation> IBuildStep<CONTEXT>.BuildAsync(CONTEXT context, object arg1, object arg2, object[] extraArgs, CancellationToken cancellationToken)
        {
            Continuation result = Build(context, (ARG1)arg1, (ARG2)arg2, (ARG3)extraArgs[0]);
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(result);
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
