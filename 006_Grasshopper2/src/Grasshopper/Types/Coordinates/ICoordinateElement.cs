using System;

using GrasshopperIO;

using Prose;

namespace Grasshopper.Types.Coordinates
{
    /// <summary>
    /// One input of a coordinate system, with its display name, info and symbol.
    /// </summary>
    public interface ICoordinateElement : IStorable
    {
        ElementType Type { get; }
        string Name { get; }
        string Info { get; }
        string Symbol { get; }

        /// <summary>
        /// Whether this element is NOT REQUIRED for generating a point or frame.
        /// </summary>
        bool Optional { get; }

        /// <summary>
        /// Default value if this <see cref="Optional"/> is <see langword="true"/>.
        /// </summary>
        object Default { get; }
    }
}
