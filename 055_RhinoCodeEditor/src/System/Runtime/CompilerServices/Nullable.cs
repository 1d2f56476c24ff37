/*
 * Defines attributes the C# compiler emits to record nullable annotations, for targets whose
 * framework does not include them. Both are internal and sealed and hold only their byte flags.
 */
using System;

// Polyfills for nullable annotations in .NET 4.8.

namespace System.Runtime.CompilerServices
{
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
  internal sealed class NullableContextAttribute : Attribute
  {
    public readonly byte Flag;

    /// <summary>
    /// This attribute holds a single flag that applies as the default for the whole annotated
    /// member or type.
    /// </summary>
    public NullableContextAttribute(byte a) { Flag = a; }
  }

  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
  internal sealed class NullableAttribute : Attribute
  {
    public readonly byte[] NullableFlags;

    /// <summary>
    /// A single byte is wrapped in a one-element array, so NullableFlags is an array whichever
    /// constructor runs.
    /// </summary>
    public NullableAttribute(byte a) { NullableFlags = new byte[] { a }; }
    public NullableAttribute(byte[] a) { NullableFlags = a; }
  }
}
