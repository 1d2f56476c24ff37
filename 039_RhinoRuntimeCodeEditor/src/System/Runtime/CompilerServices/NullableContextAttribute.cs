#pragma warning disable CA1019 // Define accessors for attribute arguments

namespace System.Runtime.CompilerServices;

/// <summary>
/// Indicates the default nullability of references within the annotated context.
/// Prewired in CoreFX, this is not exposed as public.
/// </summary>
[global::System.AttributeUsage(
    global::System.AttributeTargets.Class |
    global::System.AttributeTargets.Struct |
    global::System.AttributeTargets.Method |
    global::System.AttributeTargets.Interface |
    global::System.AttributeTargets.Delegate,
    AllowMultiple = false,
    Inherited = false)]
internal sealed class NullableContextAttribute : global::System.Attribute
{
    /// <summary>
    /// Gives the default nullability for references inside the annotated member or type.
    /// </summary>
    public readonly byte Flag;

    /// <summary>
    /// Initializes the attribute with a single byte flag.
    /// </summary>
    /// <param name="a">The flag value, with a value of 0, 1, or 2.</param>
    public NullableContextAttribute(byte a)
    {
        // Holds 0, 1 or 2, as documented on the constructor parameter.
        Flag = a;
    }
}
