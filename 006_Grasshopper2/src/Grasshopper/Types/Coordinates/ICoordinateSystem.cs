using System;

using GrasshopperIO;

using Rhino.Geometry;

using Grasshopper.Data;
using Grasshopper.UI;

namespace Grasshopper.Types.Coordinates
{
    /// <summary>
    /// Turns an ordered set of component values into a point or frame.
    /// </summary>
    public interface ICoordinateSystem : IStorable
    {
        /// <summary>
        /// Gets the Guid associated with this system, or <see cref="Guid.Empty"/>.
        /// </summary>
        Guid Id { get; }

        /// <summary>
        /// Gets the nomen associated with this type.
        /// </summary>
        Nomen Nomen { get; }
        /// <summary>
        /// The indexer is valid from 0 to ComponentCount minus one.
        /// </summary>
        int ComponentCount { get; }
        ICoordinateElement this[int index] { get; }

        /// <summary>
        /// The components follow the order of the indexer; returns false with a message on failure.
        /// </summary>
        bool PointAt(object[] components, out Point3d point, out string message);
        bool FrameAt(object[] components, out Plane frame, out string message);
        /// <summary>
        /// Returns a system and leaves this one as it is.
        /// </summary>
        ICoordinateSystem Transform(Transform transform);
    }
}
