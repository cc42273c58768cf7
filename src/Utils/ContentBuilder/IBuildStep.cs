namespace Cyriren.Mdm.Utils.ContentBuilder;

/// <summary>
/// One step of a content build for contexts of type CONTEXT; the arguments that follow the context
/// decide whether the step applies.
/// </summary>
public interface IBuildStep<CONTEXT>
{
    bool CanBuild(CONTEXT context, object? arg1, object? arg2, params object[] extraArgs);

    Continuation Build(CONTEXT context, object? arg1, object? arg2, params object[] extraArgs);

    Task<Continuation> BuildAsync(CONTEXT context, object? arg1, object? arg2, object[] extraArgs, CancellationToken cancellationToken);

    void SetContentBuilder(IContentBuilder builder);
}

public interface IContentBuilder : ISyncContentBuilder, IAsyncContentBuilder
{
}

public enum Continuation
{
    Continue,
    Break
}

internal interface IPrioritySolver
{
    IEnumerable<T> Sort<T>(IEnumerable<T> sequence);
}

internal interface IPriority
{
    IEnumerable<Type> LowerPriorityTypes { get; }

    IEnumerable<Type> HigherPriorityTypes { get; }

    bool IsRunsBeforeAll { get; }

    bool IsRunsAfterAll { get; }

    Type PrioritizedType { get; }
}
