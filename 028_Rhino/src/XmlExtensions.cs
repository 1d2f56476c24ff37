using System.Collections.Generic;
using System.Linq;
using System.Xml;

/// <summary>Useful methods for manipulating XML.</summary>
internal static class XmlExtensions
{
    /// <summary>
    /// Gets all attributes for a node.
    /// </summary>
    /// <param name="node">The node.</param>
    /// <returns>A list of attributes.</returns>
    public static IEnumerable<XmlNode> GetAttributes(this XmlNode node)
    {
        // A null node or a node without an attribute collection (such as a text node) yields an
        // empty sequence instead of throwing.
        if (node?.Attributes is null)
            return [];

        // OfType filters the non-generic collection to typed nodes for LINQ callers.
        return node.Attributes.OfType<XmlNode>();
    }
}
