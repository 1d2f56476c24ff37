#pragma warning disable CA1019 // Define accessors for attribute arguments

namespace System.Runtime.CompilerServices;

/// <summary>
/// Indicates the nullability of a reference type.
/// Prewired in CoreFX, this is not exposed as public.
/// </summary>
[global::System.AttributeUsage(
    global::System.AttributeTargets.Class |
    global::System.AttributeTargets.Property |
    global::System.AttributeTargets.Field |
    global::System.AttributeTargets.Event |
    global::System.AttributeTargets.Parameter |
    global::System.AttributeTargets.ReturnValue |
    global::System.AttributeTargets.GenericParameter,
    AllowMultiple = false,
    Inherited = false)]
internal sealed class NullableAttribute : global::System.Attribute
{
    /// <summary>
    /// One flag for the whole type, or one flag for each type in a nested or generic reference.
    /// </summary>
    public readonly byte[] NullableFlags;

    /// <summary>
    /// Initializes the attribute with a single byte flag.
    /// </summary>
    /// <param name="a">The flag value, with a value of 0, 1, or 2.</param>
    public NullableAttribute(byte a)
    {
        // A single flag covers the whole type.
        NullableFlags = new byte[] { a };
    }

    /// <summary>
    /// Initializes the attribute with a list of byte flags.
    /// </summary>
    /// <param name="a">A list of flag values.</param>
    public NullableAttribute(byte[] a)
    {
        // The array is stored as given, not copied, so a caller that changes it afterwards changes
        // this attribute.
        NullableFlags = a;
    }
}
