/*
 * Captures, once at construction, a type's chain of base classes and the interfaces it implements.
 * The base classes run from the nearest one out to System.Object. Both are exposed as lazily
 * iterated sequences, either separately or as one sequence that starts with the type itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper2.Types
{
    public sealed class TypeHierarchy
    {
        private readonly Type[] _objects, _interfaces;

        public TypeHierarchy(Type type)
        {
            Type = type ?? throw new ArgumentNullException(nameof(type));

            var classes = new List<Type>(5);

            // Interfaces and System.Object have no base type, so for them this list is empty.
            for (Type current = type.BaseType; current != null; current = current.BaseType)
            {
                classes.Add(current);
            }

            _objects = classes.ToArray();

            // Reflection does not guarantee any particular order for this list.
            var interfaces = type.GetInterfaces();
            _interfaces = new Type[interfaces.Length];
            for (int i = 0; i < interfaces.Length; i++)
            {
                _interfaces[i] = interfaces[i];
            }
        }

        public Type Type { get; }

        public IEnumerable<Type> BaseClasses
        {
            get
            {
                for (int i = 0; i < _objects.Length; i++)
                {
                    yield return _objects[i];
                }
            }
        }

        public IEnumerable<Type> Interfaces
        {
            get
            {
                for (int i = 0; i < _interfaces.Length; i++)
                {
                    yield return _interfaces[i];
                }
            }
        }

        public IEnumerable<Type> CompleteHierarchy
        {
            get
            {
                // The order is the type, then its base classes nearest first, then its interfaces;
                // for string this yields string, object, then string's interfaces.
                yield return Type;
                
                for (int i = 0; i < _objects.Length; i++)
                {
                    yield return _objects[i];
                }

                for (int i = 0; i < _interfaces.Length; i++)
                {
                    yield return _interfaces[i];
                }
            }
        }
    }
}
