/*
 * Orders a sequence of objects by the priority rules declared in class attributes on their runtime
 * types. Sort wraps each instance in a Node and turns each declared relation into paired edges
 * between nodes. Relations that name types with no node are applied later through deferred
 * initializers. It then rejects cycles and spreads the before-all and after-all flags along the
 * edges. Finally it emits the before-all group, the unflagged group and the after-all group, each
 * ordered topologically with ties broken by type name.
 */
using System.Reflection;

namespace Cyriren.Mdm.Utils.ContentBuilder;

internal class AttributeBasedPrioritySolver : IPrioritySolver
{
    public IEnumerable<T> Sort<T>(IEnumerable<T> sequence)
    {
        // Sequences with zero or one element are returned as given, and no attributes are read.
        if (sequence.Count() < 2)
        {
            //No sorting needed.
            return sequence;
        }

        // Nodes are keyed by each instance's runtime type, so two instances of the same type make
        // Add throw an ArgumentException.
        var nodes = new Dictionary<Type, Node>();
        foreach (var instance in sequence)
        {
            var node = new Node(instance!);
            nodes.Add(node.Type, node);
        }

        //This holds initializers for types which don't exist in initial nodes set.
        //If you have lower priority type which doesn't exist in types set - then it stored in unknown priorities as initializer for it's wanted priority type.
        var unknownTypePriorityInitializers = new Dictionary<Type, List<Action<Node>>>();

        // Each relation becomes two edges kept in step: if A runs before B, A.LowerPriorityTypes
        // gets B and B.HigherPriorityTypes gets A. The resolved sets only ever hold types that are
        // node keys, which is why the later nodes[...] lookups succeed.
        foreach (var node in nodes.Values)
        {
            foreach (var type in node.InstancePriority.LowerPriorityTypes)
            {
                // A relation to a type with no node is queued under that type. It is applied later
                // to every node whose type passes the Is check against it.
                if (!nodes.ContainsKey(type))
                {
                    var currentNode = node;
                    var unknownTypeInitializers = unknownTypePriorityInitializers
                        .GetOrAdd(type, _ => new List<Action<Node>>());
                    unknownTypeInitializers.Add(knownTypeNode =>
                    {
                        //Skip if unknown type was specified as lower than itself.
                        //If type knows about itself then specified priority rule doesn't make sense and will be ignored.
#pragma warning disable CS0252
                        if (currentNode == knownTypeNode)
#pragma warning restore CS0252
                        {
                            return;
                        }

                        currentNode.LowerPriorityTypes.Add(knownTypeNode.Type);
                        knownTypeNode.HigherPriorityTypes.Add(currentNode.Type);
                    });
                    continue;
                }

                // A type declared as running before itself is ignored.
                if (node.Type == type)
                {
                    continue;
                }

                node.LowerPriorityTypes.Add(type);
                nodes[type].HigherPriorityTypes.Add(node.Type);
            }

            foreach (var type in node.InstancePriority.HigherPriorityTypes)
            {
                // This mirrors the lower-priority pass: a deferred rule here makes the matching
                // node run before this one.
                if (!nodes.ContainsKey(type))
                {
                    var currentNode = node;
                    var unknownTypeInitializers = unknownTypePriorityInitializers
                        .GetOrAdd(type, _ => new List<Action<Node>>());
                    unknownTypeInitializers.Add(knownTypeNode =>
                    {
                        //Skip if unknown type was specified as higher than itself.
#pragma warning disable CS0252
                        if (currentNode == knownTypeNode)
#pragma warning restore CS0252
                        {
                            return;
                        }

                        currentNode.HigherPriorityTypes.Add(knownTypeNode.Type);
                        knownTypeNode.LowerPriorityTypes.Add(currentNode.Type);
                    });
                    continue;
                }

                if (node.Type == type)
                {
                    continue;
                }

                node.HigherPriorityTypes.Add(type);
                nodes[type].LowerPriorityTypes.Add(node.Type);
            }
        }

        if (unknownTypePriorityInitializers.Count > 0)
        {
            foreach (var node in nodes.Values)
            {
                foreach (var unknownTypeInitializer in unknownTypePriorityInitializers)
                {
                    if (node.Type.Is(unknownTypeInitializer.Key))
                    {
                        foreach (var initializer in unknownTypeInitializer.Value)
                        {
                            initializer(node);
                        }
                    }
                }
            }
        }

        //Types will be sorted in priority order, with the exception of those marked `BeforeAll` and `AfterAll`, which will appear at the start or end, respectively.
        //Ensure no types are marked as both 'BeforeAll' and 'AfterAll' to avoid conflicts.
        CheckCycles(nodes);

        // Flags are spread only after the cycle check, because these recursive walks follow edges
        // and would not end on a cycle. A before-all node pulls every node that must precede it
        // into its group, and an after-all node pushes every node that must follow it into its
        // group.
        foreach (var node in nodes.Values)
        {
            SetBeforeAllForHigherPriorityTypes(node, nodes);
            SetAfterAllForLowerPriorityTypes(node, nodes);
        }

        foreach (var node in nodes.Values)
        {
            // Example: X must run before Z, Z is marked before-all and X is marked after-all.
            // Spreading makes X before-all as well, so this throws.
            if (node.IsRunsBeforeAll && node.IsRunsAfterAll)
            {
                throw new Exception($"Type '{node.Type}' have priority conflict");
            }
        }

        // Each group is ordered on its own and the three results are joined, so edges between
        // groups never change the order within a group.
        var beforeAllNodes = nodes.Values.Where(x => x.IsRunsBeforeAll).ToList();
        var withoutPriorityNodes = nodes.Values.Where(x => !x.IsRunsAfterAll && !x.IsRunsBeforeAll).ToList();
        var afterAllNodes = nodes.Values.Where(x => x.IsRunsAfterAll).ToList();
        var instances = SolvePriority(beforeAllNodes);
        instances.AddRange(SolvePriority(withoutPriorityNodes));
        instances.AddRange(SolvePriority(afterAllNodes));
        // The cast runs lazily, when the caller enumerates the result.
        return instances.Select(x => (T)x.Instance);
    }

    /// <summary>
    /// At least one node must have nothing above it. The check walks down from each such root and
    /// fails if a walk meets a node still on its own path, or if some node is never reached.
    /// Example: with A before B, B before A and an unrelated C, only C is a root, so only C is
    /// marked and the exception lists "A; B; ".
    /// </summary>
    private void CheckCycles(Dictionary<Type, Node> nodes)
    {
        if (nodes.Count == 0)
        {
            return;
        }

        var zeroLevelNodes = nodes.Values.Where(x => x.HigherPriorityTypes.Count == 0);
        if (!zeroLevelNodes.Any())
        {
            throw new Exception("Sequence have cyclic priority dependencies. Root level types aren't founded.");
        }

        var state = new Dictionary<Type, int>();
        foreach (var node in zeroLevelNodes)
        {
            CheckCycles(node, state, nodes);
        }

        if (state.Count != nodes.Count)
        {
            var remainingTypes = new List<Type>(nodes.Keys.Where(x => !state.ContainsKey(x)));
            var message = string.Empty;
            remainingTypes.ForEach(x => message += x.Name + "; ");
            throw new Exception("Sequence have cyclic priority dependencies for types " + message);
        }
    }

    /// <summary>
    /// Depth-first walk along lower-priority edges. State 1 marks a node on the current path and
    /// state 2 a node whose descendants are all checked, so a shared descendant is walked once and
    /// only a return to state 1 signals a cycle.
    /// </summary>
    private void CheckCycles(Node node, Dictionary<Type, int> state, Dictionary<Type, Node> nodes)
    {
        var nodeState = state.GetOrDefault(node.Type);
        if (nodeState == 2)
        {
            //Already processed node.
            return;
        }

        if (nodeState == 1)
        {
            throw new Exception($"Sequence have cyclic priority dependencies for type '{node.Type}'");
        }

        state[node.Type] = 1;
        foreach (var lowerPriorityType in node.LowerPriorityTypes)
        {
            CheckCycles(nodes[lowerPriorityType], state, nodes);
        }

        state[node.Type] = 2;
    }

    /// <summary>
    /// Within one group, the walk starts from nodes that have none of their higher-priority types
    /// in that group, sorted by name and then namespace so the output is stable. Example: A and C
    /// both run before B, so the roots are A and then C. B is skipped while visiting A because C is
    /// not yet emitted, and is added after C, giving A, C, B.
    /// </summary>
    private List<Node> SolvePriority(List<Node> nodes)
    {
        if (nodes.Count == 0)
        {
            return nodes;
        }

        var typeNodes = nodes.ToDictionary(x => x.Type);
        var zeroLevelNodes = nodes.Where(x => x.HigherPriorityTypes.All(t => !typeNodes.ContainsKey(t))).OrderBy(x => x.Type.Name + "_" + x.Type.Namespace);
        var result = new List<Node>();
        foreach (var zeroLevelNode in zeroLevelNodes)
        {
            SolvePriority(zeroLevelNode, result, typeNodes);
        }

        return result;
    }

    /// <summary>
    /// A node is emitted only once all of its in-group predecessors are in the list. A node reached
    /// too early is dropped here and reached again from the lower-type loop of its last
    /// predecessor.
    /// </summary>
    private void SolvePriority(Node node, List<Node> stack, Dictionary<Type, Node> nodes)
    {
        if (stack.Contains(node))
        {
            return;
        }

        foreach (var higherNodeType in node.HigherPriorityTypes)
        {
            if (nodes.ContainsKey(higherNodeType) && !stack.Contains(nodes[higherNodeType]))
            {
                return;
            }
        }

        stack.Add(node);

        // Lower types outside this group are skipped, and the rest are visited in name order.
        foreach (var lowerType in node.LowerPriorityTypes.OrderBy(x => x.Name + "_" + x.Namespace))
        {
            if (nodes.ContainsKey(lowerType))
            {
                SolvePriority(nodes[lowerType], stack, nodes);
            }
        }
    }

    /// <summary>
    /// Once a node is before-all, every node above it, directly or transitively, is marked too. The
    /// walk ends at nodes with no higher-priority types, which the earlier cycle check guarantees
    /// exist.
    /// </summary>
    private void SetBeforeAllForHigherPriorityTypes(Node node, Dictionary<Type, Node> nodes)
    {
        if (!node.IsRunsBeforeAll)
        {
            return;
        }

        foreach (var higherPriorityType in node.HigherPriorityTypes)
        {
            nodes[higherPriorityType].IsRunsBeforeAll = true;
            SetBeforeAllForHigherPriorityTypes(nodes[higherPriorityType], nodes);
        }
    }

    /// <summary>
    /// Marks every node below an after-all node, directly or transitively, mirroring the before-all
    /// walk.
    /// </summary>
    private void SetAfterAllForLowerPriorityTypes(Node node, Dictionary<Type, Node> nodes)
    {
        if (!node.IsRunsAfterAll)
        {
            return;
        }

        foreach (var lowerPriorityType in node.LowerPriorityTypes)
        {
            nodes[lowerPriorityType].IsRunsAfterAll = true;
            SetAfterAllForLowerPriorityTypes(nodes[lowerPriorityType], nodes);
        }
    }

    /// <summary>
    /// Builds a Priority from the type's attributes. Attributes on base classes are included,
    /// because inherit is true and these attributes keep the default inheritable usage. Attributes
    /// of other kinds are ignored.
    /// </summary>
    public static Priority GetTypePriority(Type type)
    {
        var typeAttributes = type.GetTypeInfo().GetCustomAttributes(inherit: true);
        var priority = new Priority(type);
        foreach (var typeAttribute in typeAttributes)
        {
            if (typeAttribute is RunsBeforeAllAttribute)
            {
                priority.BeforeAll();
                continue;
            }

            if (typeAttribute is RunsAfterAllAttribute)
            {
                priority.AfterAll();
                continue;
            }

            if (typeAttribute is RunsBeforeTypesAttribute beforeTypesAttribute)
            {
                priority.Before(beforeTypesAttribute.Types);
                continue;
            }

            if (typeAttribute is RunsAfterTypesAttribute afterTypesAttribute)
            {
                priority.After(afterTypesAttribute.Types);
            }
        }

        return priority;
    }

    /// <summary>
    /// A working copy of one instance's priority. The declared relations stay in InstancePriority,
    /// while the two sets and the two flags hold the resolved edges and group membership that Sort
    /// changes.
    /// </summary>
    private class Node
    {
        public readonly IPriority InstancePriority;
        public readonly Type Type;
        public readonly object Instance;
        /// <summary>
        /// Types of nodes that must come before this one.
        /// </summary>
        public readonly HashSet<Type> HigherPriorityTypes;
        /// <summary>
        /// Types of nodes that must come after this one.
        /// </summary>
        public readonly HashSet<Type> LowerPriorityTypes;
        public bool IsRunsBeforeAll;
        public bool IsRunsAfterAll;

        public Node(object instance)
        {
            HigherPriorityTypes = new HashSet<Type>();
            LowerPriorityTypes = new HashSet<Type>();
            Instance = instance;
            InstancePriority = GetPriority(instance);
            Type = InstancePriority.PrioritizedType;
            IsRunsBeforeAll = InstancePriority.IsRunsBeforeAll;
            IsRunsAfterAll = InstancePriority.IsRunsAfterAll;
        }

        private IPriority GetPriority(object instance)
        {
            return GetTypePriority(instance.GetType()) ?? new Priority(instance.GetType());
        }
    }
}
