/*
 * Reflection helpers that decide whether a type satisfies a target that may be open generic, for
 * example whether List<int> counts as IEnumerable<> or Dictionary<string,int> as
 * IDictionary<string,T>. The public Is rejects nulls and hands off to a recursive private
 * overload. That overload tries identity and plain assignability first, then matches generic
 * arguments position by position, checking open parameters against their constraints through the
 * array overload. GetGenericArguments supplies those arguments by searching the type, its
 * interfaces and its base classes for a given generic definition.
 */
using System.Collections.Generic;
using System.Reflection;

namespace System
{
    internal static class TypeExtensionMethods
    {
        public static bool Is(this Type type, Type baseType)
        {
            if (type is null || baseType is null)
            {
                return false;
            }

            return Is(type, baseType, null);
        }

        private static bool Is(this Type type, Type baseType, Type currentParamType)
        {
            if (type == baseType)
            {
                return true;
            }

            var typeInfo = type.GetTypeInfo();
            var baseTypeInfo = baseType.GetTypeInfo();


            // An open parameter such as T stands for any type that meets its constraints, so the
            // type is checked against the constraint list instead.
            if (baseType.IsGenericParameter)
            {
                return type.Is(baseTypeInfo.GetGenericParameterConstraints(), currentParamType);
            }

            // Closed targets need no argument matching, so ordinary assignability decides; for
            // example, List<int> against IEnumerable<int> is true.
            if (!baseTypeInfo.ContainsGenericParameters)
            {
                return baseTypeInfo.IsAssignableFrom(typeInfo);
            }

            if (baseTypeInfo.IsInterface)
            {
                if (baseTypeInfo.IsGenericTypeDefinition)
                {
                    // For an open interface definition such as IEnumerable<>, any implementation
                    // counts whatever its arguments; an empty result means none was found.
                    return type.GetGenericArguments(baseType).Length > 0;
                }
                else
                {
                    var baseTypeDefinition = baseType.GetGenericTypeDefinition();
                    var argList = type.GetGenericArguments(baseTypeDefinition);
                    if (argList.Length == 0)
                    {
                        return false;
                    }

                    var genericParameters = baseTypeInfo.GenericTypeArguments;
                    for (int i = 0; i < argList.Length; i++)
                    {
                        // Worked example: Dictionary<string,int> against IDictionary<string,T>
                        // gives the arguments string and int. string matches string by identity,
                        // and int against an unconstrained T passes because T's empty constraint
                        // list has nothing to fail. An argument equal to the currentParamType
                        // passed down from the outer comparison is accepted without recursing.
                        if (genericParameters[i] == currentParamType || argList[i].Is(genericParameters[i], genericParameters[i]))
                        {
                            continue;
                        }

                        return false;
                    }

                    return true;
                }
            }

            // An interface has no base class chain, so it cannot match an open class target.
            if (typeInfo.IsInterface)
            {
                return false;
            }

            var baseGenericDefinition = baseType.GetGenericTypeDefinition();
            var baseTypeCursor = typeInfo;

            // Walks base classes up to object looking for a generic class built from the target's
            // definition; for example, a class deriving from List<int> reaches List<int> when the
            // target is List<>.
            while (baseTypeCursor.AsType() != typeof(object))
            {
                if (!baseTypeCursor.IsGenericType || baseTypeCursor.GetGenericTypeDefinition() != baseGenericDefinition)
                {
                    baseTypeCursor = baseTypeCursor.BaseType.GetTypeInfo();
                    continue;
                }

                // For an open definition the match alone is enough; for a partly open target the
                // arguments are compared as in the interface branch.
                if (baseTypeInfo.IsGenericTypeDefinition)
                {
                    return true;
                }

                // compare type parameters
                var argList = baseTypeCursor.GenericTypeArguments;
                var genericParameters = baseTypeInfo.GenericTypeArguments;

                for (int i = 0; i < argList.Length; i++)
                {
                    if (genericParameters[i] == currentParamType || argList[i].Is(genericParameters[i], genericParameters[i]))
                    {
                        continue;
                    }

                    return false;
                }

                return true;
            }

            return false;
        }

        private static bool Is(this Type type, Type[] baseTypes, Type currentParamType)
        {
            var typeInfo = type.GetTypeInfo();

            if (type.IsGenericParameter)
            {
                var constraints = typeInfo.GetGenericParameterConstraints();

                // When the type is itself a generic parameter, it matches only if its constraints
                // equal the target's, in the same count and the same order.
                if (constraints.Length != baseTypes.Length)
                {
                    return false;
                }

                // compare constraints
                for (int i = 0; i < baseTypes.Length; i++)
                {
                    if (constraints[i] != baseTypes[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            // Otherwise the type must satisfy every constraint; when there are none, the loop
            // never fails and the result is true.
            foreach (var baseType in baseTypes)
            {
                if (!type.Is(baseType, currentParamType))
                {
                    return false;
                }
            }

            return true;
        }

        public static Type[] GetGenericArguments(this Type type, Type genericBase)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (genericBase == null)
            {
                throw new ArgumentNullException(nameof(genericBase));
            }

            // index 0: strip down type 
            var types = new List<Type> { type };

            // index n: strip down type + all implemented interfaces
            var typeInfo = type.GetTypeInfo();
            var baseTypeInfo = genericBase.GetTypeInfo();

            // genericBase must be an open definition such as IEnumerable<>, because candidates are
            // matched against their generic type definition.
            if (!baseTypeInfo.IsGenericTypeDefinition)
            {
                throw new ArgumentException("Type is not generic definition type", nameof(genericBase));
            }

            types.AddRange(typeInfo.ImplementedInterfaces);
            // index n + 1 - x: base class hierarchy
            while (typeInfo.BaseType != null)
            {
                typeInfo = typeInfo.BaseType.GetTypeInfo();

                types.Add(typeInfo.AsType());
            }

            foreach (var currentType in types)
            {
                var currentTypeInfo = currentType.GetTypeInfo();

                if (!currentTypeInfo.IsGenericType)
                {
                    continue;
                }

                if (currentType == genericBase)
                {
                    return currentTypeInfo.GenericTypeArguments;
                }

                // The first generic candidate built from genericBase supplies the arguments; for
                // example, List<int> with IEnumerable<> yields int from its implemented
                // IEnumerable<int>.
                if (currentType.GetGenericTypeDefinition() == genericBase)
                {
                    return currentType.GenericTypeArguments;
                }
            }

            // No match gives an empty array, which the Is overloads read as not found.
            return Type.EmptyTypes;
        }
    }
}
