/*
 * Declares three internal attribute types in the namespaces where they are looked up by name: a
 * marker attribute that tags each of them, and two attributes that record nullability as bytes.
 * Each nullability attribute only stores the flags handed to its constructor.
 */
namespace Microsoft.CodeAnalysis
{
    [global::Microsoft.CodeAnalysis.Embedded]
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
    }
}
namespace System.Runtime.CompilerServices
{
    [global::Microsoft.CodeAnalysis.Embedded]
    [global::System.AttributeUsage(
          global::System.AttributeTargets.Class
        | global::System.AttributeTargets.Property
        | global::System.AttributeTargets.Field
        | global::System.AttributeTargets.Event
        | global::System.AttributeTargets.Parameter
        | global::System.AttributeTargets.ReturnValue
        | global::System.AttributeTargets.GenericParameter
        , AllowMultiple = false, Inherited = false
        )]
    internal sealed class NullableAttribute : global::System.Attribute
    {
        /// <summary>
        /// Holds one flag per annotated part of the target's type.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte flags)
        {
            // A single flag is wrapped in a one-element array, so readers always get an array.
            this.NullableFlags = new byte[] { flags };
        }

        public NullableAttribute(byte[] flags)
        {
            // The caller's array is stored as given, without a copy.
            this.NullableFlags = flags;
        }
    }

    [global::Microsoft.CodeAnalysis.Embedded]
    [global::System.AttributeUsage(
          global::System.AttributeTargets.Class
        | global::System.AttributeTargets.Struct
        | global::System.AttributeTargets.Delegate
        | global::System.AttributeTargets.Method
        | global::System.AttributeTargets.Interface
        , AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : global::System.Attribute
    {
        /// <summary>
        /// One flag covering the whole annotated target.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte flag)
        {
            this.Flag = flag;
        }
    }
}
