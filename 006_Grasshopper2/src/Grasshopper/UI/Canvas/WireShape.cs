using System;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Eto.Drawing;

namespace Grasshopper.UI.Canvas
{
/// <summary>
/// Defines the various visual shapes that wires can take. The default
/// implementation loosely follows the reference implementation of a cubic
/// Bezier spline.
/// </summary>
public abstract class WireShape
{
#region Support
/// <summary>
/// Retrieve the bounding box that contains this shape.
/// </summary>
public abstract RectangleF Bounds { get; }

/// <summary>
/// Projects a point onto this shape such that the closest point of the shape
/// to the given point is returned.
/// </summary>
/// <param name="point">The query point.</param>
/// <returns>
/// The point in this shape that is closest to the query point.
/// </returns>
public abstract PointF Project(PointF point);

/// <summary>
/// Compute the distance between this shape and a given query point.
/// </summary>
/// <param name="point">The query point to measure the distance to.</param>
/// <returns>
/// The distance between this shape and <paramref name="point"/>.
/// </returns>
public abstract float DistanceTo(PointF point);

/// <summary>
/// Determine whether a bounding box intersects this shape.
/// </summary>
/// <param name="box">The box to test against.</param>
/// <returns>
/// True if the box intersects or even contains this shape; false otherwise.
/// </returns>
public abstract bool Intersects(RectangleF box);

/// <summary>
/// Draw this shape onto a draw context.
/// </summary>
/// <param name="graphics">The context to draw on.</param>
/// <param name="edge">The pen used to draw.</param>
public abstract void Draw(Graphics graphics, Pen edge);
#endregion

#region Constructor
/// <summary>
/// Null means the default bezier shape is used.
/// </summary>
private static Type _shapeType;

/// <summary>
/// Create a new shape with given endpoints.
/// </summary>
/// <param name="source">The source <see cref="IParameterAttributes"/>
/// from which the wire originates. The shape will resolve the
/// <see cref="IParameterAttributes.Outlet"/> point.</param>
/// <param name="target">
/// The target <see cref="IParameterAttributes"/> to which the wire is
/// being broadcast. The shape will resolve the
/// <see cref="IParameterAttributes.Inlet"/> point.
/// </param>
public static WireShape Create(IParameterAttributes source, IParameterAttributes target)
{
if (!source.HasOutlet)
throw new ArgumentException(@"Source parameter must have an outlet.");
if (!target.HasInlet)
throw new ArgumentException(@"Target parameter must have an inlet.");

PointF start = source.Outlet;
PointF finish = target.Inlet;

// A custom type needs a public constructor taking (PointF, PointF), or Activator throws.
return ShapeType is null
? new WireShapeDefault(start, finish)
: (WireShape)Activator.CreateInstance(ShapeType, start, finish);
}

/// <summary>
/// Create a new shape with given endpoints.
/// </summary>
/// <param name="source">The source location of the shape.</param>
/// <param name="target">The terminal location of the shape.</param>
public static WireShape Create(PointF source, PointF target)
{
return ShapeType is null
? new WireShapeDefault(source, target)
: (WireShape)Activator.CreateInstance(ShapeType, source, target);
}

/// <summary>
/// Create a new shape with given endpoints.
/// </summary>
/// <param name="source">The source location of the shape.</param>
/// <param name="target">The terminal location of the shape.</param>
protected WireShape(PointF source, PointF target)
{
Source = source;
Target = target;
}

/// <summary>
/// Gets or sets the wire shape to use across the application. By default, this is
/// null, indicating that the default Grasshopper bezier wire shape should be used.
/// The <see cref="ShapeType"/> must derive from <see cref="WireShape"/> and provide
/// a constructor that is identical to the second overload of the
/// <see cref="Create(PointF,PointF)"/> method.
/// </summary>
public static Type ShapeType
{
get => _shapeType;  
set
{
if (value is null)
{
_shapeType = null;
return;
}
// Assigning WireShapeDefault, or any base type it can be assigned to, is stored as null, so the
// direct constructor path is used.
if (value.IsAssignableFrom(typeof(WireShapeDefault)))
{
_shapeType = null;
return;
}
// Any other type must derive from WireShape, otherwise the assignment is rejected.
if (!typeof(WireShape).IsAssignableFrom(value))
throw new ArgumentException(@"The ShapeType property may only be assigned by a type which can be assigned to 'ShapeType'.");
_shapeType = value;
}
}

/// <summary>
/// Retrieves the location of the source endpoint of this wire shape.
/// </summary>
public PointF Source { get; }
/// <summary>
/// Retrieves the location of the terminal endpoint of this wire shape.
/// </summary>
public PointF Target { get; }
#endregion

/// <summary>
/// Determine whether a given point shares a coordinate location with this
/// shape. Use <see cref="DistanceTo"/> to measure the actual distance between
/// the shape and a <paramref name="point"/>.
/// </summary>
/// <param name="point">The query point.</param>
/// <param name="tolerance">The maximum distance between the
/// <paramref name="point"/> and this shape.</param>
/// <returns>
/// True if the distance between <paramref name="point"/> and this shape
/// is smaller than <paramref name="tolerance"/>. False otherwise.
/// </returns>
public bool IsCoincident(PointF point, float tolerance)
{
return DistanceTo(point) <= tolerance;
}
}
}
