/*
 * Collects one type's ordering rules through chained calls. Before records the types this one must
 * precede, After records the types that must precede it, and BeforeAll and AfterAll set the group
 * flags. The sets drop repeated types, and the solver reads the results only through the
 * explicitly implemented IPriority members.
 */
namespace Cyriren.Mdm.Utils.ContentBuilder;

internal class Priority : IPriority
{
    private readonly HashSet<Type> _lowerPriorityTypes;
    private readonly HashSet<Type> _higherPriorityTypes;
    private bool _isRunsBeforeAll;
    private bool _isRunsAfterAll;
    private readonly Type _prioritizedType;

    public Priority(Type prioritizedType)
    {
        _lowerPriorityTypes = new HashSet<Type>();
        _higherPriorityTypes = new HashSet<Type>();
        _prioritizedType = prioritizedType;
    }

    private ICollection<Type> LowerPriorityTypes => _lowerPriorityTypes;

    private ICollection<Type> HigherPriorityTypes => _higherPriorityTypes;

    /// <summary>
    /// Each call adds to what earlier calls recorded, and nothing is ever removed.
    /// </summary>
    public Priority Before(params Type[] types)
    {
        foreach (var type in types)
        {
            LowerPriorityTypes.Add(type);
        }

        return this;
    }

    public Priority Before<T>()
    {
        LowerPriorityTypes.Add(typeof(T));

        return this;
    }

    public Priority After(params Type[] types)
    {
        foreach (var type in types)
        {
            HigherPriorityTypes.Add(type);
        }

        return this;
    }

    public Priority After<T>()
    {
        HigherPriorityTypes.Add(typeof(T));

        return this;
    }

    public Priority BeforeAll()
    {
        _isRunsBeforeAll = true;
        return this;
    }

    public Priority AfterAll()
    {
        _isRunsAfterAll = true;
        return this;
    }

    IEnumerable<Type> IPriority.LowerPriorityTypes => _lowerPriorityTypes;

    IEnumerable<Type> IPriority.HigherPriorityTypes => _higherPriorityTypes;

    bool IPriority.IsRunsBeforeAll => _isRunsBeforeAll;

    bool IPriority.IsRunsAfterAll => _isRunsAfterAll;

    Type IPriority.PrioritizedType => _prioritizedType;
}
