/*
 * Class-only attributes read by AttributeBasedPrioritySolver.GetTypePriority to build a type's
 * Priority. Two of them mark the before-all and after-all groups, and two list the types to run
 * before or after.
 */
namespace Cyriren.Mdm.Utils.ContentBuilder;

[AttributeUsage(AttributeTargets.Class)]
public class RunsAfterAllAttribute : Attribute;

[AttributeUsage(AttributeTargets.Class)]
public class RunsAfterTypesAttribute : Attribute
{
    /// <summary>
    /// Stored exactly as passed, with no check for null or duplicate entries.
    /// </summary>
    public Type[] Types { get; private set; }

    public RunsAfterTypesAttribute(params Type[] types)
    {
        Types = types;
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class RunsBeforeAllAttribute : Attribute;

[AttributeUsage(AttributeTargets.Class)]
public class RunsBeforeTypesAttribute : Attribute
{
    public Type[] Types { get; private set; }

    public RunsBeforeTypesAttribute(params Type[] types)
    {
        Types = types;
    }
}
