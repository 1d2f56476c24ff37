/*
 * A Grasshopper component that outputs the rectangle, aligned to a given plane, that encloses a
 * set of shapes. Process reads the plane and the mode and gathers the shapes at whatever access
 * level the input arrived with. In local mode it first replaces each shape with its cut by the
 * plane, using intersection routines or type assistants. It then measures every remaining value in
 * the plane's own coordinates and maps the resulting rectangle back onto the plane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.Data;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using GrasshopperIO;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Rhino.Geometry.Intersect;

namespace CurveComponents.Polygons
{
    [IoId("00000000-543c-458f-b36f-7a1b0bc22c3d")]
    [Author("ObleDor")]
    public sealed class BoundingRectangle : Component
    {
        public BoundingRectangle()
          : base(new Grasshopper2.UI.Nomen("Bounding Rectangle", "Create the bounding rectangle for a set of shapes within a plane.", "Curve", "Analysis"))
        {
        }

        /// <summary>
        /// Rebuilds the component from stored data through the base class.
        /// </summary>
        public BoundingRectangle(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default value is a box on a plane through the origin with normal (1,1,1), sized
            // 0.4 by 0.4 by 4.
            inputs.AddGeneric("Shapes", "Sh", "Shapes to encompass.", Access.Twig).Set(new Box(new Plane(Point3d.Origin, new Vector3d(1, 1, 1)), new Interval(-0.2, 0.2), new Interval(-0.2, 0.2), new Interval(-2, 2)));
            inputs.AddPlane("Plane", "Pl", "Plane for bounding rectangle.").Set(Plane.WorldXY);
            inputs.AddBoolean("Section", "Sc", "Compute the bounds only where the shapes intersect the plane.", ("Local", "Limit bounds to section plane."), ("Global", "Consider entire shape for bounding rectangle.")).Set(true);
            // Lets the shapes input be supplied as item, twig or tree; Process switches on the
            // access level actually in use.
            inputs[0].AccessVariability = AccessVariability.ItemsAndTwigsAndTrees;
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddRectangle("Rectangle", "Rc", "Rectangle around shapes.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(1, out Plane plane);
            access.GetItem(2, out bool section);
            // Maps the plane's X, Y and normal axes onto world X, Y and Z. After this mapping, a
            // box's X and Y extents are the rectangle's extents in plane coordinates, and its Z
            // extent is ignored.
            Transform xform = Transform.PlaneToPlane(plane, Plane.WorldXY);
            List<object> shapes = new List<object>();

            // The twig and tree cases drop null items; the item case adds the value as it is.
            switch (access.AccessIn(0))
            {
                case Access.Item:
                    access.GetItem(0, out object s);
                    shapes.Add(s);
                    break;
                case Access.Twig:
                    access.GetITwig(0, out ITwig lt);
                    shapes.AddRange(lt.NonNullItems);
                    break;
                case Access.Tree:
                    access.GetITree(0, out ITree st);
                    shapes.AddRange(st.NonNullItems);
                    break;
            }

            ISurfaceAssistant srfHelper = null;

            if (section)
            {
                // Collects only what lies on the plane, so a shape that misses the plane
                // contributes nothing.
                List<object> sectioned = new List<object>();

                foreach (object o in shapes)
                {
                    if (o is Point3d)
                    {
                        Point3d p = (Point3d)o;
                        // A point is kept only within 0.001 of the plane: at distance 0.0005 it
                        // stays, at 0.002 it is dropped.
                        if (Math.Abs(plane.DistanceTo(p)) < 0.001)
                        {
                            sectioned.Add(p);
                        }
                    }
                    else if (o is Plane)
                    {
                        Plane p = (Plane)o;
                    }
                    else if (o is Mesh)
                    {
                        Mesh m = (Mesh)o;
                        var res = Intersection.MeshPlane(m, plane);
                        if (res != null)
                        {
                            sectioned.AddRange(res);
                        }
                    }
                    else
                    {
                        // The curve route is tried before the surface route, so a type that has
                        // both assistants is cut as a curve when that succeeds.
                        ICurveAssistant crvHelper;
                        TypeAssistantServer.FindCurveAssistant(o.GetType(), out crvHelper);
                        
                        if (crvHelper != null)
                        {
                            var crv = crvHelper.ConvertToRhinoCurve(o);
                            if (crv != null)
                            {
                                var res = Intersection.CurvePlane(crv, plane, 0.001);
                                if (res != null) 
                                {
                                    foreach (var e in res)
                                    {
                                        // A point event adds the crossing point. An overlap event
                                        // adds the piece of the curve trimmed to the overlapping
                                        // parameter interval, which lies in the plane.
                                        if (e.IsPoint)
                                        {
                                            sectioned.Add(e.PointA);
                                        }
                                        else if (e.IsOverlap)
                                        {
                                            sectioned.Add(crv.Trim(e.OverlapA));
                                        }
                                    }

                                    // Skips the surface attempt and the error. If the intersection
                                    // returns null, control instead falls through to the surface
                                    // attempt.
                                    continue;
                                }
                            }
                        }

                        // srfHelper is declared outside the loop and is overwritten for each value
                        // that reaches this line.
                        TypeAssistantServer.FindSurfaceAssistant(o.GetType(), out srfHelper);

                        if (srfHelper != null)
                        {
                            var brep = srfHelper.ConvertToBrep(o);
                            if (brep != null)
                            {
                                Intersection.BrepPlane(brep, plane, 0.001, out Curve[] sectionCurves, out Point3d[] sectionPoints);
                                if (sectionCurves != null)
                                {
                                    sectioned.AddRange(sectionCurves);
                                }
                                // Section curves have already been added, so a null point array
                                // only ends the work for this shape.
                                if (sectionPoints == null)
                                {
                                    continue;
                                }
                                sectioned.AddRange(ArrayEx.Convert<Point3d, object>(sectionPoints, pt => pt));
                                continue;
                            }
                        }

                        // Reached when no assistant exists or conversion fails. The value is
                        // dropped and the loop carries on.
                        access.AddError("Invalid Input", "An input value could not be sectioned.");
                    }
                }
                shapes = sectioned;
            }

            // Starts empty and grows by union. Each assistant applies xform itself, so the boxes
            // are already in plane coordinates.
            BoundingBox bounds = BoundingBox.Empty;
            foreach (object o in shapes)
            {
                ITypeAssistant? human = TypeAssistantServer.FindByValue(o);
                var gt = o.GetType();
                
                if (human == null)
                {
                    access.AddError("Unknown data type.", $"'{Grasshopper2.Types.Naming.Format(gt)}' is an unknown type and cannot be measured.");
                    continue;
                }

                if (!human.ZupportsTransformBox)
                {
                    access.AddWarning("Unmeasurable data type.", $"'{Grasshopper2.Types.Naming.Format(gt)}' do not have bounding boxes associated with them.");
                    continue;
                }

                bounds.Union(human.TransformBox(o, xform));
            }

            // With no input, no section hits, or only skipped types, bounds stays empty and no
            // rectangle is output.
            if (!bounds.IsValid)
            {
                return;
            }
            // For example, transformed bounds of x from -1 to 3 and y from 0 to 2 give a 4 by 2
            // rectangle on world XY. The next line moves that rectangle onto the input plane.
            var boundsRect = new Rectangle3d(Plane.WorldXY, new Interval(bounds.Min.X, bounds.Max.X), new Interval(bounds.Min.Y, bounds.Max.Y));
            boundsRect.Transform(Transform.PlaneToPlane(Plane.WorldXY, plane));
            
            access.SetItem(0, boundsRect);
        }
    }
}
