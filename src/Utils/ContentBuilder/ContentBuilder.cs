/*
 * Runs the registered build steps that match a context object and its arguments, in the order the
 * factory supplies. It also provides the base classes for synchronous steps that never stop a run.
 * On each call the runner gets step instances from the factory and splits the argument array into
 * a first value, a second value and the rest. For each step it assigns itself as the step's
 * builder and asks CanBuild, and runs Build or BuildAsync only if the answer is true. A step
 * answering Continuation.Break ends the loop; later steps are neither checked nor run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyriren.Mdm.Utils.ContentBuilder
{
    /// <summary>
    /// Steps get this instance as their Builder, so nested builds they start resolve steps from the
    /// same provider.
    /// </summary>
    internal sealed class ContentBuilder : IContentBuilder
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly ContentBuilderFactory _factory;

        public ContentBuilder(IServiceProvider serviceProvider, ContentBuilderFactory factory)
        {
            _factory = factory;
            _serviceProvider = serviceProvider;
        }

        public void Build(object context, object[] args)
        {
            // The factory's sequence is lazy: each step is resolved from the provider only when
            // the loop reaches it, so steps after a Break are never created.
            var buildSteps = _factory.GetBuildSteps(context, _serviceProvider);

            var extraArgs = ExtractArguments(args, out var arg1, out var arg2);

            foreach (var buildStep in buildSteps)
            {
                // Assigned before the check, so even skipped steps receive it. The step base
                // classes accept only one assignment per instance, so a step instance that already
                // holds a builder throws here.
                buildStep.SetContentBuilder(this);

                if (!buildStep.CanBuild(context, arg1, arg2, extraArgs))
                {
                    continue;
                }

                // Break stops the whole run, not only this step.
                if (buildStep.Build(context, arg1, arg2, extraArgs) == Continuation.Break)
                {
                    break;
                }
            }
        }

        public async Task BuildAsync(object context, object[] args, CancellationToken cancellationToken)
        {
            var buildSteps = _factory.GetBuildSteps(context, _serviceProvider);

            var extraArgs = ExtractArguments(args, out var arg1, out var arg2);

            foreach (var buildStep in buildSteps)
            {
                buildStep.SetContentBuilder(this);

                if (!buildStep.CanBuild(context, arg1, arg2, extraArgs))
                {
                    continue;
                }

                // Steps are awaited one at a time, so each finishes before the next is checked.
                if (await buildStep.BuildAsync(context, arg1, arg2, extraArgs, cancellationToken) == Continuation.Break)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Example: [a, b, c, d] gives arg1 = a, arg2 = b and a new array [c, d]. [a] gives arg1 =
        /// a, arg2 = null and the shared empty array. A lone null value therefore looks the same as
        /// no argument, and it matches argument-free steps.
        /// </summary>
        private static object[] ExtractArguments(object[] args, out object? arg1, out object? arg2)
        {
            if (args.Length == 0)
            {
                arg1 = null;
                arg2 = null;
                return Array.Empty<object>();
            }

            if (args.Length == 1)
            {
                arg1 = args[0];
                arg2 = null;
                return Array.Empty<object>();
            }

            if (args.Length == 2)
            {
                arg1 = args[0];
                arg2 = args[1];
                return Array.Empty<object>();
            }

            arg1 = args[0];
            arg2 = args[1];
            var extraArgs = new object[args.Length - 2];
            Array.Copy(args, 2, extraArgs, 0, args.Length - 2);
            return extraArgs;
        }
    }

    /// <summary>
    /// Argument-free synchronous step: matches when arg1 and arg2 are null and there are no extra
    /// arguments. Its run always continues.
    /// </summary>
    public abstract class ContentBuilder<CONTEXT> : IBuildStep<CONTEXT>
    {
        protected ISyncContentBuilder Builder { get; private set; } = NullContentBuilder.Instance;

        public abstract bool CanBuild(CONTEXT context);

        public abstract void Build(CONTEXT context);

        private bool IsValidArgumentTypes(object? arg1, object? arg2, object[] extraArgs)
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
            Build(context);
            return Continuation.Continue;
        }

        /// <summary>
        /// Runs Build synchronously and checks cancellation only afterwards, throwing rather than
        /// returning.
        /// </summary>
        Task<Continuation> IBuildStep<CONTEXT>.BuildAsync(CONTEXT context, object arg1, object arg2, object[] extraArgs, CancellationToken cancellationToken)
        {
            Build(context);
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(Continuation.Continue);
        }

        /// <summary>
        /// One assignment per instance; any later call throws InvalidOperationException.
        /// </summary>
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
    /// One-argument form: a null argument fails the type test and so never matches.
    /// </summary>
    public abstract class ContentBuilder<CONTEXT, ARG> : IBuildStep<CONTEXT>
    {
        protected ISyncContentBuilder Builder { get; private set; } = NullContentBuilder.Instance;

        public abstract bool CanBuild(CONTEXT context, ARG arg);

        public abstract void Build(CONTEXT context, ARG arg);

        private bool IsValidArgumentTypes(object arg1, object? arg2, object[] extraArgs)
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
            Build(context, (ARG)arg1);
            return Continuation.Continue;
        }

        Task<Continuation> IBuildStep<CONTEXT>.BuildAsync(CONTEXT context, object arg1, object arg2, object[] extraArgs, CancellationToken cancellationToken)
        {
            Build(context, (ARG)arg1);
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(Continuation.Continue);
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
    /// Two-argument form: both values must be non-null and of the given types, with no third value.
    /// </summary>
    public abstract class ContentBuilder<CONTEXT, ARG1, ARG2> : IBuildStep<CONTEXT>
    {
        protected ISyncContentBuilder Builder
        {
            get;
            private set;
        }
            = NullContentBuilder.Instance;

        public abstract bool CanBuild(CONTEXT context, ARG1 arg1, ARG2 arg2);

        public abstract void Build(CONTEXT context, ARG1 arg1, ARG2 arg2);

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
            Build(context, (ARG1)arg1, (ARG2)arg2);
            return Continuation.Continue;
        }

        Task<Continuation> IBuildStep<CONTEXT>.BuildAsync(CONTEXT context, object arg1, object arg2, object[] extraArgs, CancellationToken cancellationToken)
        {
            Build(context, (ARG1)arg1, (ARG2)arg2);
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(Continuation.Continue);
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
    /// Three-argument form: the third value comes from extraArgs, which must have exactly one
    /// element.
    /// </summary>
    public abstract class ContentBuilder<CONTEXT, ARG1, ARG2, ARG3> : IBuildStep<CONTEXT>
    {
        protected ISyncContentBuilder Builder
        {
            get;
            private set;
        }
            = NullContentBuilder.Instance;

        public abstract bool CanBuild(CONTEXT context, ARG1 arg1, ARG2 arg2, ARG3 arg3);

        public abstract void Build(CONTEXT context, ARG1 arg1, ARG2 arg2, ARG3 arg3);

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
            Build(context, (ARG1)arg1, (ARG2)arg2, (ARG3)extraArgs[0]);
            return Continuation.Continue;
        }

        Task<Continuation> IBuildStep<CONTEXT>.BuildAsync(CONTEXT context, object arg1, object arg2, object[] extraArgs, CancellationToken cancellationToken)
        {
            Build(context, (ARG1)arg1, (ARG2)arg2, (ARG3)extraArgs[0]);
            cancellationToken.ThrowIfCancellationRequested();
            return Task.FromResult(Continuation.Continue);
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
