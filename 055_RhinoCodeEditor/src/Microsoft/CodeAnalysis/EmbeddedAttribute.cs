using System;

namespace Microsoft.CodeAnalysis
{
  /// <summary>
  /// Indicates that this type should be embedded by the compiler. It is
  /// used to guard against inadvertent re-use of generated source code
  /// across modules / assemblies.
  /// </summary>
  internal sealed class EmbeddedAttribute : Attribute
  {
    public EmbeddedAttribute() { }
  }
}
