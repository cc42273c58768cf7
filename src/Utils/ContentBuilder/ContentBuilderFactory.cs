/*
 * Finds, orders and creates the build steps for a context object's runtime type from a
 * dependency-injection container. The first request for a type walks up from it through its base
 * classes and collects every IBuildStep<T> registered for each. It sorts them with the priority
 * solver and caches one wrapper factory per step, and later requests for that type reuse the
 * cached order. Each pass over GetBuildSteps' result resolves new step instances from the provider
 * passed in. It wraps them behind a non-generic interface so the runner can call them with an
 * object context.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace Cyriren.Mdm.Utils.ContentBuilder
{
    internal sealed class ContentBuilderFactory
    {
        private readonly IPrioritySolver _prioritySolver;

        private readonly ConcurrentDictionary<Type, List<IBuildStepWrapperFactory>> _prioritizedStepTypesMap = new();

        public ContentBuilderFactory(IEnumerable<IBuildStep> buildParts, IPrioritySolver prioritySolver)
        {
            _prioritySolver = prioritySolver;
        }

        public IEnumerable<IBuildStep> GetBuildSteps(object context, IServiceProvider serviceProvider)
        {
            var contextType = context.GetType();

            // Keyed by concrete type, so a subclass gets its own list that includes its base
            // types' steps. Under concurrent first calls the discovery lambda may run more than
            // once, and only one result is kept.
            var wrapperFactories = _prioritizedStepTypesMap.GetOrAdd(contextType, key =>
            {
                var services = new List<object>();

                Type? baseType = key;

                // Example: for a context of type Derived that derives from Base, this asks for
                // IBuildStep<Derived>, then IBuildStep<Base>, then IBuildStep<object>, and stops
                // when BaseType is null.
                while (baseType != null)
                {
                    var serviceType = typeof(IBuildStep<>).MakeGenericType(baseType);
                    var serviceList = serviceProvider.GetServices(serviceType);

                    if (serviceList != null)
                    {
                        services.AddRange(serviceList);
                    }

                    baseType = baseType.BaseType;
                }

                // The instances resolved during discovery supply only type and order; the steps
                // that actually run are resolved again on each call.
                services = _prioritySolver.Sort(services).ToList();

                return services.Select(step =>
                {
                    var buildStepType = step.GetType();

                    // The wrapper's CONTEXT is the type argument of the step's IBuildStep<>
                    // implementation, not the context's runtime type, so the wrapper's cast also
                    // succeeds for derived contexts.
                    var wrapperFactoryType = typeof(BuildStepWrapperFactory<>).MakeGenericType(buildStepType.GetGenericArguments(typeof(IBuildStep<>)));

                    return (IBuildStepWrapperFactory)Activator.CreateInstance(wrapperFactoryType, buildStepType)!;
                })
                .ToList()
                ;
            })
            ;

            return wrapperFactories.Select(factory => factory.CreateBuildStep(serviceProvider));
        }

        private static void SolveDependencyAndReorder(List<IBuildStep> builders, IPrioritySolver prioritySolver)
        {
            var temp = builders.ToArray();

            builders.Clear();

            builders.AddRange(prioritySolver.Sort(temp));
        }

        private class BuildStepWrapperFactory<CONTEXT> : IBuildStepWrapperFactory
        {
            private readonly Type _stepType;

            public BuildStepWrapperFactory(Type stepType)
            {
                _stepType = stepType;
            }

            public IBuildStep CreateBuildStep(IServiceProvider serviceProvider)
            {
                // Resolves by the step's concrete type, so that type must be resolvable from the
                // provider on its own, not only as IBuildStep<T>.
                return new BuildStepWrapper<CONTEXT>((IBuildStep<CONTEXT>)serviceProvider.GetService(_stepType)!);
            }
        }

        /// <summary>
        /// Lets the runner call a generic step with an object context by casting the context to
        /// CONTEXT on every call.
        /// </summary>
        private class BuildStepWrapper<CONTEXT> : IBuildStep
        {
            private readonly IBuildStep<CONTEXT> _buildStep;

            public BuildStepWrapper(IBuildStep<CONTEXT> buildStep)
            {
                _buildStep = buildStep;
            }

            public Continuation Build(object context, object? arg1, object? arg2, object[] extraArgs)
            {
                return _buildStep.Build((CONTEXT)context, arg1, arg2, extraArgs);
            }

            public Task<Continuation> BuildAsync(object context, object? arg1, object? arg2, object[] extraArgs, CancellationToken cancellationToken)
            {
                return _buildStep.BuildAsync((CONTEXT)context, arg1, arg2, extraArgs, cancellationToken);
            }

            public bool CanBuild(object context, object? arg1, object? arg2, object[] extraArgs)
            {
                return _buildStep.CanBuild((CONTEXT)context, arg1, arg2, extraArgs);
            }

            public void SetContentBuilder(IContentBuilder builder)
            {
                _buildStep.SetContentBuilder(builder);
            }
        }

        internal interface IBuildStep
        {
            bool CanBuild(object context, object? arg1, object? arg2, object[] extraArgs);
            Continuation Build(object context, object? arg1, object? arg2, object[] extraArgs);
            Task<Continuation> BuildAsync(object context, object? arg1, object? arg2, object[] extraArgs, CancellationToken cancellationToken);
            void SetContentBuilder(IContentBuilder builder);
        }

        private interface IBuildStepWrapperFactory
        {
            IBuildStep CreateBuildStep(IServiceProvider serviceProvider);
        }
    }
}
