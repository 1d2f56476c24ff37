/*
 * Holds a SubD shape with a plane and a scale. Its bounding box is computed once, in the
 * constructor, by mapping the shape from world XY to that plane; the scale is not applied.
 */
using Rhino.Geometry;

namespace Grasshopper2.Display
{
	public sealed class DisplayWidget
	{
		internal SubD _shape;

		public DisplayWidget(Plane orientation, double scale, SubD shape)
		{
			_shape = shape;

			Scale = scale;
			Orientation = orientation;
			BoundingBox = shape.GetBoundingBox(
				Transform.PlaneToPlane(Plane.WorldXY, orientation));
		}

		public double Scale { get; }
		public Plane Orientation { get; }
		public BoundingBox BoundingBox { get; }
	}
}
