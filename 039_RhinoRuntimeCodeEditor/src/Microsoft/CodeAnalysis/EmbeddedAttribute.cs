/*
 * An empty, internal, sealed attribute declared in the Microsoft.CodeAnalysis namespace.
 */
namespace Microsoft.CodeAnalysis;

internal sealed class EmbeddedAttribute : global::System.Attribute
{
}
