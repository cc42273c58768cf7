/*
 * Adapts an async-only build step to IBuildStep. Subclasses implement CanBuild and Build on the
 * context alone, and the explicit interface members turn them into steps that accept no extra
 * arguments and always return Continue.
 */
namespace Cyriren.Mdm.Utils.ContentBuilder;

public abstract class AsyncContentBuilder<CONTEXT> : IBuildStep<CONTEXT>
{
    protected IAsyncContentBuilder Builder { get; private set; } = NullContentBuilder.Instance;

    public abstract bool CanBuild(CONTEXT context);

    public abstract Task Build(CONTEXT context, CancellationToken cancellationToken);

    /// <summary>
    /// A step applies only when both arguments are null and no extra arguments are passed.
    /// </summary>
    private bool IsValidArgumentTypes(object? arg1, object? arg2, object[] extraArgs) => arg1 is null && arg2 is null && extraArgs.Length == 0;

    bool IBuildStep<CONTEXT>.CanBuild(CONTEXT context, object? arg1, object? arg2, params object[] extraArgs)
    {
        if(!IsValidArgumentTypes(arg1, arg2, extraArgs))
            return false;
        
        return CanBuild(context);
    }

    Continuation IBuildStep<CONTEXT>.Build(CONTEXT context, object? arg1, object? arg2, params object[] extraArgs)
    {
        // The synchronous path blocks on the async Build and passes no cancellation token.
        Build(context, default).Wait();

        return Continuation.Continue;
    }

    async Task<Continuation> IBuildStep<CONTEXT>.BuildAsync(CONTEXT context, object? arg1, object? arg2, object[] extraArgs, CancellationToken cancellationToken)
    {
        await Build(context, cancellationToken);

        return Continuation.Continue;
    }

    void IBuildStep<CONTEXT>.SetContentBuilder(IContentBuilder builder)
    {
        // The content builder can be assigned only once. Builder starts as the null builder, and a
        // second assignment throws InvalidOperationException.
        if (Builder is not NullContentBuilder)
        {
            throw new InvalidOperationException();
        }

        Builder = builder;
    }
}
