/*
 * Computes the rectangle, aligned to a chosen plane, that encloses a set of shapes, optionally
 * counting only the parts where each shape meets that plane. Process flattens the first input into
 * a list whatever access it arrives with. For each shape it gets x and y extents from
 * PlaneThroughShape's static FindLocalBounds or FindGlobalBounds and merges them with
 * PlaneThroughShape.Union. A shape of an unsupported type adds an error, but the remaining shapes
 * still count toward the result.
 */
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Prose;
using Grasshopper2.Types;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-543c-458f-b36f-7a1b0bc22c3d")]
    [Author("ObleDor")]
    public sealed class BoundingRectangle : Grasshopper2.Components.Component
    {
        #region Classes
        public BoundingRectangle() : base(new Nomen(name: "Bounding Rectangle",
                                                    description: "Create the bounding rectangle for a set of shapes within a plane.",
                                                    category: "Curve",
                                                    subCategory: "Analysis",
                                                    order: 0, rank: Rank.Secondary))
        { }
        public BoundingRectangle(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default is a slender box on a plane whose normal is (1,1,1), so it lies tilted
            // across the WorldXY default plane.
            inputs.AddGeneric("Shapes", "Sh", "Shapes to encompass.", Access.Twig, Requirement.Needed).Set(new Box(new Plane(Point3d.Origin, new Vector3d(1, 1, 1)), new Interval(-0.2, 0.2), new Interval(-0.2, 0.2), new Interval(-2, 2)));
            inputs.AddPlane("Plane", "Pl", "Plane for bounding rectangle.", Access.Item).Set(Plane.WorldXY);
            inputs.AddBoolean("Section", "Sc", "Compute the bounds only where the shapes intersect the plane.", ("Local", "Limit bounds to section plane."), ("Global", "Consider entire shape for bounding rectangle.")).Set(true);

            // Heterogeneous access lets this input arrive as an item, twig or tree, which is why
            // Process switches on AccessIn(0) instead of assuming twig access.
            inputs[0].AccessVariability = AccessVariability.Heterogeneous;
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddRectangle("Rectangle", "Rc", "Rectangle around shapes.");
        }
        protected override void Process(IDataAccess access)
        {
            var shapes = new List<object>();

            // Every access mode ends up in one flat list; twig and tree modes take only their
            // non-null items.
            switch (access.AccessIn(0))
            {
                case Access.Item:
                    access.GetItem(0, out object shape);
                    shapes.Add(shape);
                    break;
                case Access.Twig:
                    access.GetITwig(0, out ITwig twig);
                    shapes.AddRange(twig.NonNullItems);
                    break;
                case Access.Tree:
                    access.GetITree(0, out ITree tree);
                    shapes.AddRange(tree.NonNullItems);
                    break;
            }

            access.GetItem(1, out Plane plane);
            access.GetItem(2, out bool local);
            access.GetTolerance(out double tolerance);

            // Both intervals start Unset, so Union adopts the first valid interval unchanged; if
            // no shape yields a bound they stay invalid.
            Interval x = Interval.Unset;
            Interval y = Interval.Unset;
            foreach (object s in shapes)
                if (s != null)
                {
                    bool isAvailable;
                    Interval a, b;
                    // Local mode needs the tolerance because it decides which points lie on the
                    // plane; global mode projects the whole shape and needs none.
                    if (local)
                        isAvailable = PlaneThroughShape.FindLocalBounds(s, plane, tolerance, out a, out b);
                    else
                        isAvailable = PlaneThroughShape.FindGlobalBounds(s, plane, out a, out b);

                    if (isAvailable)
                    {
                        x = PlaneThroughShape.Union(x, a);
                        y = PlaneThroughShape.Union(y, b);
                    }
                    else
                        access.AddError("Unsupported Type", $"Values of type '{s.GetType().Format()}' cannot be used in section computations.");
                }

            // A shape can report success yet leave its intervals Unset, for example a point off
            // the plane in local mode, so both axes are checked before a rectangle is made.
            if (x.IsValid && y.IsValid)
                access.SetItem(0, new Rectangle3d(plane, x, y));
        }
        #endregion
    }
}
