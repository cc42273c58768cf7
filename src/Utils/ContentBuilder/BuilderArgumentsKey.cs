/*
 * Identifies an argument list by the runtime types of its values, position by position, for use as
 * a dictionary or set key. Hashes mix random seeds drawn once per process, so they are not stable
 * between runs. Equality compares the type arrays element by element.
 */
using System;

namespace Cyriren.Mdm.Utils.ContentBuilder
{
    public class BuilderArgumentsKey : IEquatable<BuilderArgumentsKey>
    {
        private static readonly int _emptyKeyHash;
        private static readonly int[] _hashCodePool;

        public readonly Type[] _argTypes;


        /// <summary>
        /// Each seed comes from a new GUID. The pool gives each of the first ten positions its own
        /// value, used in place of a missing type.
        /// </summary>
        static BuilderArgumentsKey()
        {
            _emptyKeyHash = Guid.NewGuid().GetHashCode();

            _hashCodePool = new int[10];

            for (int n = 0; n < _hashCodePool.Length; n++)
            {
                _hashCodePool[n] = Guid.NewGuid().GetHashCode();
            }
        }

        public BuilderArgumentsKey(object[] args)
        {
            _argTypes = new Type[args.Length];

            for (int n = 0; n < args.Length; n++)
            {
                _argTypes[n] = args[n].GetType();
            }
        }

        public override int GetHashCode()
        {
            if (_argTypes == null)
            {
                return _emptyKeyHash;
            }

            int hashCode = _emptyKeyHash;

            for (int n = 0; n < _argTypes.Length; n++)
            {
                // XOR ignores order and cancels repeats. [int, string] and [string, int] hash
                // alike but are not equal, and [int, int] hashes to the same seed as an empty key.
                hashCode ^= _argTypes[n] == null ? _hashCodePool[n] : _argTypes[n].GetHashCode();
            }

            return hashCode;
        }

        public bool Equals(BuilderArgumentsKey? other)
        {
            if (other == null)
            {
                return false;
            }

            Type[] otherTypes = other._argTypes;

            // A null type array and an empty one count as equal, which agrees with both hashing to
            // the bare seed.
            if (_argTypes == null && otherTypes == null)
            {
                return true;
            }

            if (_argTypes == null)
            {
                return otherTypes.Length == 0;
            }

            if (otherTypes == null)
            {
                return _argTypes.Length == 0;
            }

            if (_argTypes.Length != otherTypes.Length)
            {
                return false;
            }

            for (int n = 0; n < _argTypes.Length; n++)
            {
                if (_argTypes[n] != otherTypes[n])
                {
                    return false;
                }
            }

            return true;
        }

        public override bool Equals(object? obj)
        {
            return obj is BuilderArgumentsKey other && Equals(other);
        }
    }
}
