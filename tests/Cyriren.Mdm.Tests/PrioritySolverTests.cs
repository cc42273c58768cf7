/*
 * Checks that the attribute-based solver orders steps by their run-before and run-after markers,
 * and that it throws on a cycle or on a contradictory marking.
 */
using Cyriren.Mdm.Utils.ContentBuilder;

namespace Cyriren.Mdm.Tests;

/// <summary>
/// The order rules of the content builder's steps, which put the plugin generator after the types
/// that it registers.
/// </summary>
public class PrioritySolverTests
{
    [RunsBeforeAll] private class Zero;
    [RunsBeforeTypes(typeof(Second))] private class First;
    private class Second;
    [RunsAfterAll] private class Last;
    [RunsAfterTypes(typeof(CycleB))] private class CycleA;
    [RunsAfterTypes(typeof(CycleA))] private class CycleB;
    /// <summary>
    /// Marked to run both first and last, so no order can satisfy it.
    /// </summary>
    [RunsBeforeAll, RunsAfterAll] private class Both;

    [Fact]
    public void Sort_OrdersByAttributes_AndRefusesCyclesAndConflicts()
    {
        var solver = new AttributeBasedPrioritySolver();

        var sorted = solver.Sort(new object[] { new Last(), new Second(), new First(), new Zero() });
        Assert.Equal([typeof(Zero), typeof(First), typeof(Second), typeof(Last)], sorted.Select(x => x.GetType()));

        // xUnit's Throws expects exactly Exception, not a subclass; ToList enumerates the result
        // so that a Sort which defers its work still throws inside the lambda.
        Assert.Throws<Exception>(() => solver.Sort(new object[] { new CycleA(), new CycleB() }).ToList());
        Assert.Throws<Exception>(() => solver.Sort(new object[] { new Both(), new Second() }).ToList());
    }
}
