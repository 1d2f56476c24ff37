using System;
using System.IO;
using System.Numerics;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;

using GrasshopperIO;
using GrasshopperIO.DataBase;

using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;

namespace Grasshopper2.Types
{
    /// <summary>
    /// Generic type operations.
    /// </summary>
    public static class TypeUtility
    {
        #region NFI
        /// <summary>
        /// Used to tell Nullable&lt;T&gt; apart from ordinary structs, since both report
        /// IsValueType.
        /// </summary>
        private static readonly Type _nullableGenericType = typeof(Nullable<>);

        /// <summary>
        /// The Duplicate helpers below are private and static, so GetMethod needs these flags to
        /// find them.
        /// </summary>
        private const BindingFlags MethodFlags = BindingFlags.NonPublic | BindingFlags.Static;

        /// <summary>
        /// Each generic method definition is resolved once and closed over T later with
        /// MakeGenericMethod.
        /// </summary>
        private static readonly MethodInfo _methodStruct = typeof(TypeUtility).GetMethod(nameof(DuplicateStruct), MethodFlags);
        private static readonly MethodInfo _methodNullable = typeof(TypeUtility).GetMethod(nameof(DuplicateNullable), MethodFlags);
        private static readonly MethodInfo _methodIStorable = typeof(TypeUtility).GetMethod(nameof(DuplicateIStorable), MethodFlags);
        private static readonly MethodInfo _methodICloneable = typeof(TypeUtility).GetMethod(nameof(DuplicateICloneable), MethodFlags);
        private static readonly MethodInfo _methodISerializable = typeof(TypeUtility).GetMethod(nameof(DuplicateISerializable), MethodFlags);
        #endregion

        #region (determine flavour)
        /// <summary>
        /// Determine the flavour of a particular type.
        /// </summary>
        public static TypeFlavour DetermineFlavour<T>()
        {
            return DetermineFlavour(typeof(T));
        }

        /// <summary>
        /// Determine the flavour of a particular type.
        /// </summary>
        /// <param name="value">This is the value whose type is interrogated.
        /// This method can accept null values.</param>
        public static TypeFlavour DetermineFlavour(object value)
        {
            if (value == null)
                return TypeFlavour.Unset;
            return DetermineFlavour(value.GetType());
        }

        /// <summary>
        /// Determine the flavour of a particular type.
        /// </summary>
        public static TypeFlavour DetermineFlavour(Type type)
        {
            // Enums and primitives are value types too, so they are classed as Struct.
            if (type.IsValueType)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == _nullableGenericType)
                    return TypeFlavour.NullableStruct;
                return TypeFlavour.Struct;
            }

            // Interfaces are checked before IsClass because an interface type is not a class.
            if (type.IsInterface)
                return TypeFlavour.Interface;

            if (type.IsClass)
            {
                // Sealed is checked before Abstract; a static class, being both, reports Sealed.
                if (type.IsSealed)
                    return TypeFlavour.Sealed;
                if (type.IsAbstract)
                    return TypeFlavour.Abstract;
                return TypeFlavour.Class;
            }

            // Pointer types and generic parameters reach this point.
            return TypeFlavour.Unset;
        }
        #endregion

        #region (nullable)
        /// <summary>
        /// Determine if a type is nullable. Reference types are *always* nullable.
        /// </summary>
        public static bool IsNullable<T>()
        {
            // NullableStruct, Unset and every reference flavour all count as nullable; only plain
            // structs do not.
            return !(DetermineFlavour<T>() == TypeFlavour.Struct);
        }
        #endregion

        #region (duplication abstraction)
        public static object TryDuplicateObject(object value)
        {
            return TryDuplicateObject(value, DuplicationMethods.All);
        }

        public static object TryDuplicateObject(object value, DuplicationMethods filter)
        {
            if (filter.HasFlag(DuplicationMethods.Struct))
            {
                // Returning the already boxed value hands back the same box, so a caller that
                // mutates it through an interface also changes the source.
                if (value is ValueType vt)
                    return vt; // boxed creates copy
            }
            if (filter.HasFlag(DuplicationMethods.IAssistant))
            {
                // The reimplementation flag widens the search by letting the server make an
                // assistant when none is registered.
                if (filter.HasFlag(DuplicationMethods.IAssistantReimplementation))
                {
                    var assistant = TypeAssistantServer.FindOrMake(value);
                    if (assistant != null)
                        return assistant.Copy(value);
                }
                else
                {
                    var assistant = TypeAssistantServer.FindByValue(value);
                    if (assistant != null)
                        return assistant.Copy(value);
                }
            }
            if (filter.HasFlag(DuplicationMethods.IClonable))
            {
                // Whether Clone is deep or shallow depends on the type's own implementation.
                if (value is ICloneable ic)
                    return ic.Clone();
            }
            if (filter.HasFlag(DuplicationMethods.ISerializable))
            {
                if (value is System.Runtime.Serialization.ISerializable iserializable)
                {
                    // A serialise and deserialise round trip makes a deep copy, but it throws when
                    // the object graph holds a member that cannot be serialised.
                    using (var stream = new MemoryStream())
                    {
                        var formatter = new BinaryFormatter();
                        formatter.Serialize(stream, iserializable);
                        stream.Position = 0;
                        return formatter.Deserialize(stream);
                    }
                }
            }
            if (filter.HasFlag(DuplicationMethods.IStorable))
            {
                if (value is IStorable istorable)
                    return IO.Duplicate(istorable);
            }
            // Null is returned both for a null input and when no allowed method fits.
            return null;
        }
        #endregion

        #region (get delegates)
        /// <summary>
        /// Create a Duplication function for this type using the specified filters.
        /// </summary>
        /// <returns>A delegate to use for duplication, or equals <see langword="null"/> if no duplication is available.</returns>
        public static Func<T, T> GetDuplicationDelegate<T>()
        {
            return GetDuplicationDelegate<T>(DuplicationMethods.All);
        }

        /// <summary>
        /// Create a Duplication function for this type using the specified filters.
        /// </summary>
        /// <param name="filter">A logical set of filters to apply to compatible duplication systems.
        /// This allows for intentional limits to be placed on the duplication system in use.</param>
        /// <returns>A delegate to use for duplication, or equals <see langword="null"/> if no duplication is available.</returns>
        public static Func<T, T> GetDuplicationDelegate<T>(DuplicationMethods filter)
        {
            // The checks run in a fixed order, so when several methods apply the earliest allowed
            // one wins, e.g. Struct before ICloneable.
            var flavour = DetermineFlavour<T>();    // Required
            var type = typeof(T);                   // Required
            var delegateType = typeof(Func<T, T>);  // Required

            // Try using the private generic static methods if possible

            // Explicit Implementation Methods
            if (filter.HasFlag(DuplicationMethods.Struct) && (flavour == TypeFlavour.Struct))
                return (Func<T, T>)_methodStruct.MakeGenericMethod(type).CreateDelegate(delegateType);

            if (filter.HasFlag(DuplicationMethods.Nullable) && (flavour == TypeFlavour.NullableStruct))
                return (Func<T, T>)_methodNullable.MakeGenericMethod(type).CreateDelegate(delegateType);

            if (filter.HasFlag(DuplicationMethods.IAssistant))
            {
                if (filter.HasFlag(DuplicationMethods.IAssistantReimplementation))
                {
                    // This can create and register an assistant as a side effect.
                    TypeAssistantServer.FindOrMake<T>(out var taT);
                    if (taT != null)
                        return taT.Copy;
                }
                else
                {
                    var taT = TypeAssistantServer.Find<T>();
                    if (taT != null)
                        return taT.Copy;
                }
            }

            // Implicit Interface Methods
            if (filter.HasFlag(DuplicationMethods.IClonable) && typeof(ICloneable).IsAssignableFrom(type))
                return (Func<T, T>)_methodICloneable.MakeGenericMethod(type).CreateDelegate(delegateType);

            if (filter.HasFlag(DuplicationMethods.ISerializable) && typeof(System.Runtime.Serialization.ISerializable).IsAssignableFrom(type))
                return (Func<T, T>)_methodISerializable.MakeGenericMethod(type).CreateDelegate(delegateType);

            if (filter.HasFlag(DuplicationMethods.IStorable) && typeof(IStorable).IsAssignableFrom(type))
                return (Func<T, T>)_methodIStorable.MakeGenericMethod(type).CreateDelegate(delegateType);

            // Unable to Find Duplication Method
            return null;
        }
        #endregion

        #region (can duplicate)
        /// <summary>
        /// Is this type duplicable using any method?
        /// </summary>
        public static bool CanDuplicate(object value)
        {
            return CanDuplicate(value, DuplicationMethods.All);
        }
        /// <summary>
        /// Is this type duplicable using any method?
        /// </summary>
        public static bool CanDuplicate(object value, DuplicationMethods filter)
        {
            // This throws on a null value, unlike DetermineFlavour(object).
            return CanDuplicate(value.GetType(), filter);
        }

        /// <summary>
        /// Is this type duplicable using any method?
        /// </summary>
        public static bool CanDuplicate<T>()
        {
            return CanDuplicate<T>(DuplicationMethods.All);
        }
        /// <summary>
        /// Is this type duplicable using any method?
        /// </summary>
        public static bool CanDuplicate<T>(DuplicationMethods filter)
        {
            return CanDuplicate(typeof(T), filter);
        }

        /// <summary>
        /// Is this type duplicable using any method?
        /// </summary>
        private static bool CanDuplicate(Type type, DuplicationMethods filter)
        {
            // The order mirrors GetDuplicationDelegate so both agree on whether a method exists.
            var flavour = DetermineFlavour(type);
            if (filter.HasFlag(DuplicationMethods.Struct) && flavour == TypeFlavour.Struct)
                return true;

            if (filter.HasFlag(DuplicationMethods.Nullable) && flavour == TypeFlavour.NullableStruct)
                return true;

            if (filter.HasFlag(DuplicationMethods.IAssistant))
            {
                if (filter.HasFlag(DuplicationMethods.IAssistantReimplementation))
                {
                    TypeAssistantServer.FindOrMake(type, out var ta);
                    if (ta != null)
                        return true;
                }
                else
                {
                    var ta = TypeAssistantServer.FindByType(type);
                    if (ta != null)
                        return true;
                }
            }
            if (filter.HasFlag(DuplicationMethods.IClonable) && typeof(ICloneable).IsAssignableFrom(type))
                return true;

            if (filter.HasFlag(DuplicationMethods.ISerializable) && typeof(System.Runtime.Serialization.ISerializable).IsAssignableFrom(type))
                return true;

            if (filter.HasFlag(DuplicationMethods.IStorable) && typeof(IStorable).IsAssignableFrom(type))
                return true;

            return false;
        }
        #endregion

        #region (logic)
        /// <summary>
        /// Method used to duplicate structs/enums...
        /// </summary>
        private static T DuplicateStruct<T>(T instance) where T : struct
        {
            // The parameter is passed by value, so returning it is already a copy; reference
            // fields inside it are still shared.
            return instance;
        }

        /// <summary>
        /// Method used to duplicate nullables...
        /// </summary>
        private static T DuplicateNullable<T>(T instance)
        {
            return instance;
        }

        /// <summary>
        /// Method used to duplicate IStorables...
        /// </summary>
        private static T DuplicateIStorable<T>(T instance) where T : IStorable
        {
            if (instance == null)
                return default;
            // The instance is written into a fresh node and read back under the same empty name,
            // so the write and the read must use one key.
            var node = Node.Create(Name.Empty);
            node.Storable(Name.Empty, instance);
            return ((IReader)node).Storable<T>(Name.Empty);
        }

        /// <summary>
        /// Method used to duplicate ICloneables...
        /// </summary>
        private static T DuplicateICloneable<T>(T instance) where T : ICloneable
        {
            // A null reference is passed through as default rather than calling Clone on it.
            if (instance == null)
                return default;
            return (T)instance.Clone();
        }

        /// <summary>
        /// Method used to duplicate ISerializables...
        /// </summary>
        private static T DuplicateISerializable<T>(T instance) where T : System.Runtime.Serialization.ISerializable
        {
            if (instance == null)
                return default;
            using (var mem = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(mem, instance);
                // The stream must be rewound before reading, or Deserialize starts at the end and
                // fails.
                mem.Position = 0;
                return (T)formatter.Deserialize(mem);
            }
        }
        #endregion
    }
}
