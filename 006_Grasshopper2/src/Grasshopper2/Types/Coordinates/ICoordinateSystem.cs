using System;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Coordinates;

/// <summary>A coordinate system composed of elements.</summary>
public interface ICoordinateSystem : IStorable
{
    /// <summary>Identifier of the coordinate system.</summary>
    Guid Id { get; }

    /// <summary>Name and description of the coordinate system.</summary>
    Nomen Nomen { get; }

    /// <summary>Number of elements.</summary>
    int ComponentCount { get; }

    /// <summary>Gets the element at the given index.</summary>
    ICoordinateElement this[int index] { get; }

    /// <summary>Computes the point for the given components.</summary>
    bool PointAt(object[] components, out Point3d point, out string message);

    /// <summary>Computes the frame for the given components.</summary>
    bool FrameAt(object[] components, out Plane frame, out string message);

    /// <summary>Returns a transformed copy of this coordinate system.</summary>
    ICoordinateSystem Transform(Rhino.Geometry.Transform transform);
}
