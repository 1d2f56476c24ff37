using GrasshopperIO;
using System;
using System.CodeDom;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Grasshopper.Types.Assistant;

namespace Grasshopper.Types
{
    /// <summary>
    /// Provides utility methods for working with types using reflection.
    /// </summary>
    public static class TypeUtility
    {
        /// <summary>The type of the <see cref="System.Nullable{T}"/> class.</summary>
        static readonly Type _nullableGenericType = typeof(Nullable<>);

        /// <summary>The method info for the <see cref="DuplicateStruct{T}"/> method.</summary>
        static readonly MethodInfo _methodStruct = typeof(TypeUtility)
          .GetMethod(nameof(DuplicateStruct), BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>The method info for the <see cref="DuplicateNullable{T}"/> method.</summary>
        static readonly MethodInfo _methodNullable = typeof(TypeUtility)
          .GetMethod(nameof(DuplicateNullable), BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>The method info for the <see cref="DuplicateIStorable{T}"/> method.</summary>
        static readonly MethodInfo _methodIStorable = typeof(TypeUtility)
          .GetMethod(nameof(DuplicateIStorable), BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>The method info for the <see cref="DuplicateICloneable{T}"/> method.</summary>
        static readonly MethodInfo _methodICloneable = typeof(TypeUtility)
          .GetMethod(nameof(DuplicateICloneable), BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>The method info for the <see cref="DuplicateISerializable{T}"/> method.</summary>
        static readonly MethodInfo _methodISerializable = typeof(TypeUtility)
          .GetMethod(nameof(DuplicateISerializable), BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>The binding flags for any non-public static method.</summary>
        private const BindingFlags MethodFlags = BindingFlags.NonPublic | BindingFlags.Static;

        /// <summary>
        /// Determines the flavour of a type. Flavours are a simplification of the
        /// dotnet type system to categories different types into something usable
        /// by GH2.
        /// </summary>
        /// <typeparam name="T">The type to determine flavour of.</typeparam>
        /// <returns>Flavour of the type.</returns>
        public static TypeFlavour DetermineFlavour<T>() => DetermineFlavour(typeof(T));

        /// <summary>
        /// Determines the flavour of a type. Flavours are a simplification of the
        /// dotnet type system to categories different types into something usable
        /// by GH2.
        /// </summary>
        /// <param name="value">The object to determine flavour of.</param>
        /// <returns>Flavour of the object.</returns>
        public static TypeFlavour DetermineFlavour(object value)
        {
            // A null value has no runtime type to inspect, so it is reported as Unset instead of
            // throwing.
            if (value == null)
                return TypeFlavour.Unset;

            return DetermineFlavour(value.GetType());
        }

        /// <summary>
        /// Determines the flavour of a type. Flavours are a simplification of the
        /// dotnet type system to categories different types into something usable
        /// by GH2.
        /// </summary>
        /// <param name="type">The type to determine flavour of.</param>
        /// <returns>Flavour of the type.</returns>
        public static TypeFlavour DetermineFlavour(Type type)
        {
            // Value types are tested first, so Nullable<T> (itself a struct) becomes
            // NullableStruct and never Class.
            if (type.IsValueType)
            {
                // Only a closed Nullable<T> matches here, since the generic definition is compared
                // against typeof(Nullable<>).
                if (type.IsGenericType && type.GetGenericTypeDefinition() == _nullableGenericType)
                    return TypeFlavour.NullableStruct;

                return TypeFlavour.Struct;
            }

            // Interfaces are reference types but are neither classes nor value types, so they get
            // their own flavour.
            if (type.IsInterface)
                return TypeFlavour.Interface;

            if (type.IsClass)
            {
                // A sealed type is reported as Sealed even if it is also abstract, as static
                // classes are; order matters here.
                if (type.IsSealed)
                    return TypeFlavour.Sealed;

                if (type.IsAbstract)
                    return TypeFlavour.Abstract;

                return TypeFlavour.Class;
            }

            // Pointer types and other non-class, non-interface reference types fall through to
            // Unset.
            return TypeFlavour.Unset;
        }

        /// <summary>
        /// Checks if the type is nullable, i.e. either a class or nullable struct.
        /// </summary>
        /// <typeparam name="T">The type of the object you wish to check.</typeparam>
        /// <returns>True if this object is nullable false otherwise</returns>
        public static bool IsNullable<T>() =>
          DetermineFlavour<T>() != TypeFlavour.Struct;

        /// <summary>
        /// Tries to create a copy of the value. Just plain values are copied by-value,
        /// other objects are replicated based on their type.
        /// </summary>
        /// <param name="value">Value to copy.</param>
        /// <returns>Null on failure, duplicate value on success.</returns>
        public static object TryDuplicateObject(object value) =>
          TryDuplicateObject(value, DuplicationMethods.All);

        /// <summary>
        /// Tries to create a copy of the value. Just plain values are copied by-value,
        /// other objects are replicated based on their type.
        /// </summary>
        /// <param name="value">Value to copy.</param>
        /// <param name="filter">Duplicaiton methods to prefer.</param>
        /// <returns>Null on failure, duplicate value on success.</returns>
        public static object TryDuplicateObject(object value, DuplicationMethods filter)
        {
            // Check simple types first
            if (filter.HasFlag(DuplicationMethods.Struct)
              && value is ValueType valueType)
                return valueType;

            // By default we prefer the assistant duplication
            if (filter.HasFlag(DuplicationMethods.IAssistant))
            {
                // The reimplementation flag asks the server to create an assistant when none is
                // registered yet; without it only existing ones are used.
                if (filter.HasFlag(DuplicationMethods.IAssistantReimplementation))
                {
                    // Called even for a null value; a null result falls through to the
                    // interface-based methods below.
                    var assistant = TypeAssistantServer.FindOrMake(value);
                    if (assistant != null)
                        return assistant.Copy(value);
                }
                else if (TypeAssistantServer.FindByValue(value) is ITypeAssistant assistant)
                {
                    // Assistant copy is preferred over ICloneable and serialization when the
                    // filter allows both.
                    return assistant.Copy(value);
                }
            }

            // If explicit interface exists, use that next
            if (filter.HasFlag(DuplicationMethods.IClonable)
              && value is ICloneable cloneable)
                return cloneable.Clone();

            // The least fidelity we will accept is via binary serialization
            // Both .NET and Grasshopper have serialization interface defintions
            if (filter.HasFlag(DuplicationMethods.ISerializable)
              && value is ISerializable serializable)
            {
                // Serialize and deserialize through memory to get a deep copy; the stream is
                // rewound before reading back.
                using (var stream = new MemoryStream())
                {
                    var formatter = new BinaryFormatter();
                    formatter.Serialize(stream, serializable);
                    // Without rewinding, Deserialize would start reading at the end of the written
                    // data.
                    stream.Position = 0x0L;
                    return formatter.Deserialize(stream);
                }
            }

            // IStorable is tried last; a value matching no enabled method yields null, so null can
            // mean failure or a null input.
            if (filter.HasFlag(DuplicationMethods.IStorable)
              && value is IStorable storable)
                return IO.Duplicate(storable);

            // Otherwise tough luck
            return null;
        }

        /// <summary>
        /// Gets a method that is capable of duplicating any instance of given type.
        /// </summary>
        /// <typeparam name="T">The type to return duplication method for.</typeparam>
        /// <returns>Duplication method, or null if this type cannot be duplicated.</returns>
        public static Func<T, T> GetDuplicationDelegate<T>() =>
          GetDuplicationDelegate<T>(DuplicationMethods.All);

        /// <summary>
        /// Gets a method that is capable of duplicating any instance of given type.
        /// </summary>
        /// <typeparam name="T">The type to return duplication method for.</typeparam>
        /// <param name="filter">Duplication methods to prefer.</param>
        /// <returns>Duplication method, or null if this type cannot be duplicated.</returns>
        public static Func<T, T> GetDuplicationDelegate<T>(DuplicationMethods filter)
        {
            // Flavour is computed from the static type T, not from any instance, so the returned
            // delegate fits every value of T.
            var flavour = DetermineFlavour<T>();
            Type type = typeof(T);
            // All duplicators are closed over T and bound as open static delegates of this
            // signature.
            Type delegateType = typeof(Func<T, T>);

            // Shortest route possible - flavour is struct, we don't need to
            // bind delegate to object, just use generic struct duplicator
            if (filter.HasFlag(DuplicationMethods.Struct) && flavour == TypeFlavour.Struct)
                return (Func<T, T>)_methodStruct.MakeGenericMethod(type).CreateDelegate(delegateType);

            // Nullable structs copy by value too, but the Nullable flag controls them separately
            // from Struct.
            if (filter.HasFlag(DuplicationMethods.Nullable) &&
              flavour == TypeFlavour.NullableStruct)
                return (Func<T, T>)_methodNullable.MakeGenericMethod(type).CreateDelegate(delegateType);

            // The assistant branches mirror TryDuplicateObject, so the object and delegate paths
            // pick the same method for the same filter.
            if (filter.HasFlag(DuplicationMethods.IAssistant))
            {
                // If we want reimplementation, grab it before checking regular
                if (filter.HasFlag(DuplicationMethods.IAssistantReimplementation))
                {
                    // FindOrMake may create and register an assistant as a side effect of asking
                    // for a delegate.
                    TypeAssistantServer.FindOrMake<T>(out var assistant);
                    if (assistant != null)
                        return assistant.Copy;
                }
                else if (TypeAssistantServer.Find<T>() is ITypeAssistant<T> assistant)
                    return assistant.Copy;
            }

            // Check in decreasing order of performance/fidelity
            if (filter.HasFlag(DuplicationMethods.IClonable) && typeof(ICloneable).IsAssignableFrom(type))
                return (Func<T, T>)_methodICloneable.MakeGenericMethod(type).CreateDelegate(delegateType);

            // ICloneable is checked before ISerializable, so a type implementing both is cloned
            // rather than serialized.
            if (filter.HasFlag(DuplicationMethods.ISerializable) && typeof(ISerializable).IsAssignableFrom(type))
                return (Func<T, T>)_methodISerializable.MakeGenericMethod(type).CreateDelegate(delegateType);

            // IStorable copies go through a GrasshopperIO node round trip; see DuplicateIStorable.
            if (filter.HasFlag(DuplicationMethods.IStorable) && typeof(IStorable).IsAssignableFrom(type))
                return (Func<T, T>)_methodIStorable.MakeGenericMethod(type).CreateDelegate(delegateType);

            // Sadness, no duplication
            return null;
        }

        /// <summary>
        /// Uses every duplication method; see the Type overload for the order of checks.
        /// </summary>
        public static bool CanDuplicate(object value) => CanDuplicate(value, DuplicationMethods.All);

        /// <summary>
        /// Decides from the runtime type of the value, which must be non-null for GetType to be
        /// called.
        /// </summary>
        public static bool CanDuplicate(object value, DuplicationMethods filter) =>
          CanDuplicate(value.GetType(), filter);

        public static bool CanDuplicate<T>() => CanDuplicate<T>(DuplicationMethods.All);

        public static bool CanDuplicate<T>(DuplicationMethods filter) =>
          CanDuplicate(typeof(T), filter);

        /// <summary>
        /// Must follow the same checks and order as GetDuplicationDelegate so a true result matches
        /// a non-null delegate.
        /// </summary>
        static bool CanDuplicate(Type type, DuplicationMethods filter)
        {
            var flavour = DetermineFlavour(type);

            if (filter.HasFlag(DuplicationMethods.Struct) && flavour == TypeFlavour.Struct)
                return true;

            if (filter.HasFlag(DuplicationMethods.Nullable)
              && flavour == TypeFlavour.NullableStruct)
                return true;

            if (filter.HasFlag(DuplicationMethods.IAssistant))
            {
                if (filter.HasFlag(DuplicationMethods.IAssistantReimplementation))
                {
                    // As in GetDuplicationDelegate, this may create an assistant just to answer
                    // the question.
                    TypeAssistantServer.FindOrMake(type, out var assistant);
                    if (assistant != null)
                        return true;
                }
                else if (TypeAssistantServer.FindByType(type) != null)
                    return true;
            }

            if (filter.HasFlag(DuplicationMethods.IClonable) && typeof(ICloneable).IsAssignableFrom(type))
                return true;

            if (filter.HasFlag(DuplicationMethods.ISerializable) && typeof(ISerializable).IsAssignableFrom(type))
                return true;

            if (filter.HasFlag(DuplicationMethods.IStorable) && typeof(IStorable).IsAssignableFrom(type))
                return true;

            return false;
        }

        /// <summary>
        /// Structs are copied by value on return, so returning the argument is already a duplicate.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static T DuplicateStruct<T>(T instance) where T : struct => instance;

        /// <summary>
        /// Covers Nullable&lt;T&gt;; a null input returns null, which is a valid copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static T DuplicateNullable<T>(T instance) => instance;

        /// <summary>
        /// Null instances short-circuit, so a null reference-type value duplicates to default
        /// instead of failing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static T DuplicateIStorable<T>(T instance) where T : IStorable
        {
            if (instance == null)
                return default;

            // Writes the value under the empty name into a fresh node, then reads it back under
            // the same name.
            var node = DataBase.Node.Create(Name.Empty);
            node.Storable(Name.Empty, instance);
            // The cast to IReader selects the reading side of the node; the key must match the one
            // written just above.
            return ((IReader)node).Storable<T>(Name.Empty);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static T DuplicateICloneable<T>(T instance) where T : ICloneable
        {
            // ICloneable.Clone returns object; the cast assumes Clone returns a T.
            if (instance == null)
                return default;

            return (T)instance.Clone();
        }

        /// <summary>
        /// Duplicate a value that implements ISerializable.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static T DuplicateISerializable<T>(T instance) where T : ISerializable
        {
            if (instance == null)
                return default;

            // Same memory round trip as in TryDuplicateObject, but typed to T.
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, instance);
                stream.Position = 0x0L;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
