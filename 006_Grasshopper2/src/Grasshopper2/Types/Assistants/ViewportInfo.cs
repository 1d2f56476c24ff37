/*
 * Handles Rhino viewport descriptions as data. They are read and written as common objects, copied
 * and transformed through fresh instances, described by projection type and lens or angle, and
 * relinked to a document by their Rhino id. Draw turns a viewport into a frustum picture: dashed
 * capture lines, a solid frame and a target crosshair, built once and captured by two draw
 * callbacks. The first callback draws the lines and the second draws a shaded camera widget sized
 * to the screen. Both callbacks skip the viewport the camera itself belongs to, and both take
 * colour and stroke from metadata, the standard guise or the selected guise. The widget shape and
 * its material are static, created lazily and shared by every draw.
 */
namespace Grasshopper2.Types.Assistants
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using Eto.Drawing;
    using Rhino;
    using Rhino.Display;
    using Rhino.DocObjects;
    using Rhino.FileIO;
    using Rhino.Geometry;
    using Rhino.Runtime;
    using GrasshopperIO;
    using Grasshopper2.Data;
    using Grasshopper2.Data.Meta;
    using Grasshopper2.Display;
    using Grasshopper2.Extensions;
    using Grasshopper2.Types.Assistant;
    using Grasshopper2.Types.Shapes;
    using Grasshopper2.UI.Icon;

    public sealed class
    ViewportInfoTypeAssistant : TypeAssistant<ViewportInfo>
    {
        public ViewportInfoTypeAssistant()
            : base("view")
        {
        }

        public override IIcon Icon => Grasshopper2.UI.Icon.StandardIcons.Parameters.View;

        public override bool Write(IWriter writer, Name location, ViewportInfo instance)
        {
            writer.CommonObject(location, instance);
            return true;
        }

        public override bool Read(IReader reader, Name location, out ViewportInfo instance)
        {
            instance = reader.CommonObject(location) as ViewportInfo;
            return instance is not null;
        }

        public override ViewportInfo Copy(ViewportInfo instance)
        {
            return new ViewportInfo(instance);
        }

        /// <summary>
        /// The box spans only the camera location and target point, not the full frustum frame.
        /// </summary>
        public override BoundingBox BoundingBox(ViewportInfo instance)
        {
            return new BoundingBox(new Point3d[] { instance.CameraLocation, instance.TargetPoint });
        }

        public override string DescribePrimary(Pear<ViewportInfo> pear)
        {
            UI.Sentence sentence = new UI.Sentence(", ", null);

            // Symmetry in either direction is enough for the "symmetric" adjective. The projection
            // adjectives are exclusive, with parallel checked first.
            if (pear.Item.IsFrustumLeftRightSymmetric || pear.Item.IsFrustumTopBottomSymmetric)
            {
                sentence.Adjective("symmetric");
            }

            if (pear.Item.IsParallelProjection)
            {
                sentence.Adjective("parallel");
            }
            else if (pear.Item.IsTwoPointPerspectiveProjection)
            {
                sentence.Adjective("2-point perspective");
            }
            else if (pear.Item.IsPerspectiveProjection)
            {
                sentence.Adjective("perspective");
            }

            sentence.Clause("camera");
            return sentence.ToString();
        }

        public override string DescribeSecondary(Pear<ViewportInfo> pear)
        {
            // Parallel views report the camera angle in degrees with one decimal, so π/4 radians
            // gives "45.0°". Both perspective kinds report the 35 mm lens length instead, and any
            // other projection returns null.
            if (pear.Item.IsParallelProjection)
            {
                return string.Format(
                    "{0:0.0}°",
                    RhinoMath.ToDegrees(pear.Item.CameraAngle));
            }

            if (pear.Item.IsTwoPointPerspectiveProjection)
            {
                return string.Format(
                    "{0}mm",
                    pear.Item.Camera35mmLensLength);
            }

            if (pear.Item.IsPerspectiveProjection)
            {
                return string.Format(
                    "{0}mm",
                    pear.Item.Camera35mmLensLength);
            }

            return null;
        }

        public override object Transform(
            ViewportInfo instance,
            Transform matrix)
        {
            // The copy keeps the incoming viewport unchanged when the camera is moved.
            instance = new ViewportInfo(instance);
            instance.TransformCamera(matrix);
            return instance;
        }

        public override LinkResult Link(
            Pear<ViewportInfo> existing,
            out IPear relinked,
            RhinoDoc document)
        {
            // Setting relinked to the original first means that every failure path still leaves
            // the caller with a usable pear.
            relinked = existing;

            if (!existing.TryMeta(
                StandardNames.Rhino.Id,
                out System.Guid id))
            {
                return LinkResult.Failed;
            }

            ViewportInfo replacement = Resolve(document, id);
            if (replacement is null)
            {
                return LinkResult.Failed;
            }

            // The new pear carries over the existing metadata, including the id used to find it.
            relinked = Garden.Pear(replacement, existing.Meta);
            return LinkResult.Relinked;
        }

        /// <summary>
        /// The lookup order is document views, then detail objects, then named views, and the first
        /// match wins. Each hit is wrapped in a new ViewportInfo, so the result is a separate
        /// object. A null document or empty id returns null without searching.
        /// </summary>
        internal static ViewportInfo Resolve(RhinoDoc document, Guid id)
        {
            if (document is null || id == Guid.Empty)
            {
                return null;
            }

            RhinoView view = document.Views.Find(id);
            if (view is not null)
            {
                return new ViewportInfo(view.MainViewport);
            }

            if (document.Objects.FindId(id) is DetailViewObject detail)
            {
                return new ViewportInfo(detail.Viewport);
            }

            foreach (ViewInfo named in document.NamedViews)
            {
                if (named.NamedViewId == id)
                {
                    return new ViewportInfo(named.Viewport);
                }
            }

            return null;
        }

        static ViewportInfoTypeAssistant()
        {
            // If the dash pattern cannot be built, the field stays null, and Draw then falls back
            // to undashed capture lines.
            FrustumDashes = Dash8.TryConstruct(6, out Dash8 dashes, out _) ? dashes : null;
        }

        private static readonly Dash8 FrustumDashes;

        private static DisplayMaterial _frustumMaterial;

        private static DisplayMaterial FrustumMaterial
        {
            get
            {
                if (_frustumMaterial is null)
                {
                    System.Drawing.Color black = System.Drawing.Color.Black;
                    // Diffuse, specular and ambient are all black with zero shine and
                    // transparency, so the shaded widget's visible colour comes only from the
                    // Emission value each draw sets.
                    _frustumMaterial = new DisplayMaterial(black, black, black, black, 0, 0);
                }
                return _frustumMaterial;
            }
        }

        private static SubD _spectacles;

        private static SubD Spectacles
        {
            get
            {
                // Because ??= is used, a failed load leaves null and is retried on the next
                // access.
                _spectacles ??= MiniMesh.FromName("CameraWidget.minimesh")?.ToSubD();
                return _spectacles;
            }
        }

        public override void Draw(Pear<ViewportInfo> pear, DisplayBag bag)
        {
            ViewportInfo v = pear.Item;

            // Corners lie on the frame plane at the target distance. The frame edges below link
            // them 0–1, 1–3, 3–2 and 2–0, so corners 0 and 3 are diagonal.
            Point3d[] corners = v.GetFramePlaneCorners(v.TargetDistance(true));
            var lines = new List<Line>(capacity: 5);
            if (v.IsParallelProjection)
            {
                // In a parallel view each capture line runs from a corner by the full
                // camera-minus-target offset, so it ends in the camera's plane.
                Vector3d direction = v.CameraLocation - v.TargetPoint;
                for (int i = 0; i < 4; i++)
                {
                    lines.Add(new Line(corners[i], direction));
                }
            }
            else if (v.IsTwoPointPerspectiveProjection)
            {
                // Corners are projected onto the infinite line through the camera along its y
                // axis. The fifth line joins the projections of corners 0 and 3, spanning the
                // vertical extent there.
                var cameray = new Line(v.CameraLocation, v.CameraY);
                for (int i = 0; i < 4; i++)
                {
                    lines.Add(new Line(cameray.ClosestPoint(corners[i], limitToFiniteSegment: false), corners[i]));
                }
                lines.Add(new Line(cameray.ClosestPoint(corners[0], limitToFiniteSegment: false), cameray.ClosestPoint(corners[3], limitToFiniteSegment: false)));
            }
            else if (v.IsPerspectiveProjection)
            {
                for (int i = 0; i < 4; i++)
                {
                    lines.Add(new Line(v.CameraLocation, corners[i]));
                }
            }

            // For a projection of none of the three kinds, lines stays empty and only this frame
            // and the crosshair are drawn.
            var solid = new List<Line>(capacity: 6)
            {
                new Line(corners[0], corners[1]),
                new Line(corners[1], corners[3]),
                new Line(corners[3], corners[2]),
                new Line(corners[2], corners[0]),
            };

            // Crosshair at the target point along the camera's x & y.
            Point3d end = v.TargetPoint;
            // The crosshair half-length is the smallest of 2% of the diagonal and 40% of either
            // edge. For a 10 by 6 frame the diagonal is about 11.66, so the values are 0.233, 4
            // and 2.4, and the arms reach 0.233 each side of the target.
            double multiplier = Maths.Min(
                corners[0].DistanceTo(corners[3]) * .02,
                corners[0].DistanceTo(corners[1]) * .4,
                corners[0].DistanceTo(corners[2]) * .4);
            solid.Add(new Line(end - multiplier * v.CameraX, end + multiplier * v.CameraX));
            solid.Add(new Line(end - multiplier * v.CameraY, end + multiplier * v.CameraY));

            // The bounds cover the frame corners, camera and target so that every drawn line falls
            // inside them.
            var wire = new BoundingBox(corners);
            wire.Union(v.CameraLocation);
            wire.Union(end);

            System.Guid reference = System.Guid.Empty;
            // The Rhino id takes precedence, and IdOrigin is only consulted when no id is stored.
            // If neither exists, the reference stays empty and IsOwnViewport falls back to
            // matching the camera pose.
            if (!pear.TryMeta(StandardNames.Rhino.Id, out reference))
            {
                pear.TryMeta(StandardNames.Rhino.IdOrigin, out reference);
            }

            var camera = new Plane(v.CameraLocation, v.CameraX, v.CameraY);
            SubD shape = Spectacles;
            System.Drawing.Color? metaColour = null;
            float? metaStroke = null;
            Dash8 dashes = FrustumDashes;
            if (!pear.Meta.IsNullOrEmpty())
            {
                // Either spelling of the colour key is accepted. Stroke is tried as a double first
                // and then as an int. A dashes entry replaces the default only if it converts
                // successfully.
                if (pear.Meta.Get(
                    StandardNames.Display.Colour,
                    StandardNames.Display.Color,
                    out global::Eto.Drawing.Color meta))
                {
                    metaColour = meta.ToGdi();
                }

                if (pear.Meta.Get(
                    StandardNames.Display.Stroke,
                    out double strokeDouble))
                {
                    metaStroke = (float)strokeDouble;
                }
                else if (pear.Meta.Get(
                    StandardNames.Display.Stroke,
                    out int strokeInt))
                {
                    metaStroke = (float)strokeInt;
                }

                if (pear.Meta.Get(
                    StandardNames.Display.Dashes,
                    out object dashesRaw) && Dash8.TryConstruct(dashesRaw, out Dash8 dashedOverlide, out _))
                {
                    dashes = dashedOverlide;
                }
            }

            // The arrays are fixed here so the callbacks capture finished geometry and do no
            // rebuilding per frame.
            Line[] dashedLines = lines.ToArray();
            Line[] solidLines = solid.ToArray();

            bag.AddDrawCall(
                args =>
                {
                    // Skipping the matching viewport stops a camera from drawing its own frustum
                    // into the view it describes.
                    if (IsOwnViewport(args.Pipeline.Viewport, reference, v))
                    {
                        return;
                    }

                    float thickness = CurveGuise(args, metaStroke, metaColour, out System.Drawing.Color colour);
                    float px = args.Pipeline.DpiScale;

                    if (dashedLines.Length > 0)
                    {
                        // Stroke width and dash lengths are both multiplied by the DPI scale,
                        // because the pen measures patterns in pixels rather than world units.
                        args.Pipeline.DrawLines(dashedLines, Pen(colour, thickness * px, dashes?.ToArray(px)));
                    }

                    args.Pipeline.DrawLines(solidLines, Pen(colour, thickness * px, null));
                },
                args =>
                {
                    // Shape the origin of the frustum capture lines with the camera widget.
                    if (shape is null || IsOwnViewport(args.Pipeline.Viewport, reference, v))
                    {
                        return;
                    }

                    CurveGuise(args, metaStroke, metaColour, out System.Drawing.Color colour);
                    DisplayMaterial material = FrustumMaterial;
                    // The shared material is overwritten with this draw's colour every time, so no
                    // earlier colour carries over between draws.
                    material.Emission = colour;

                    double screenScale = 0;
                    args.Pipeline.Viewport.GetWorldToScreenScale(camera.Origin, out screenScale);

                    // GetWorldToScreenScale gives pixels per world unit, so scaling by 2.5 over
                    // that value makes one widget model unit about 2.5 pixels at the camera,
                    // whatever the zoom. The product applies the scale first and then maps world
                    // XY onto the camera plane.
                    Transform scaling = Rhino.Geometry.Transform.Scale(Point3d.Origin, 2.5 / screenScale);
                    Transform harmony = Rhino.Geometry.Transform.PlaneToPlane(Plane.WorldXY, camera);

                    // The finally block pops the pushed transform even if shading throws, so later
                    // draw calls see an unchanged model transform.
                    args.Pipeline.PushModelTransform(harmony * scaling);
                    try
                    {
                        args.Pipeline.DrawSubDShaded(shape, material);
                    }
                    finally
                    {
                        args.Pipeline.PopModelTransform();
                    }
                },
                wire);
        }

        /// <summary>
        /// A matching id identifies the view directly. Otherwise location, direction and up must
        /// each agree within 1e-6 for the pose to count as the same camera.
        /// </summary>
        private static bool IsOwnViewport(RhinoViewport viewport, System.Guid reference, ViewportInfo view)
        {
            if (reference != System.Guid.Empty && viewport.Id == reference)
            {
                return true;
            }

            // Fall back to matching the camera pose.
            return viewport.CameraLocation.EpsilonEquals(view.CameraLocation, 0.000001) &&
                   viewport.CameraDirection.EpsilonEquals(view.CameraDirection, 0.000001) &&
                   viewport.CameraUp.EpsilonEquals(view.CameraUp, 0.000001);
        }

        /// <summary>
        /// Precedence runs from the standard guise, to metadata overrides, to the selected guise's
        /// colour or stroke, where present, when the object is selected. The second callback uses
        /// only the colour.
        /// </summary>
        private static float CurveGuise(
            DisplayCallArgs args,
            float? metaStroke,
            System.Drawing.Color? metaColour,
            out System.Drawing.Color colour)
        {
            GuiseCurve standard = args.Guises.Standard.Curves;
            float thickness = metaStroke ?? standard.Stroke;
            colour = metaColour ?? standard.Colour.ToGdi();

            if (args.Selected)
            {
                GuiseCurve selected = args.Guises.Selected.Curves;
                if (selected.HasColour)
                {
                    colour = selected.Colour.ToGdi();
                }
                if (selected.HasStroke)
                {
                    thickness = selected.Stroke;
                }
            }

            return thickness;
        }

        private static DisplayPen Pen(System.Drawing.Color colour, float thickness, float[] pattern)
        {
            var pen = new DisplayPen();
            pen.Color = colour;
            pen.Thickness = thickness;
            pen.CapStyle = Rhino.DocObjects.LineCapStyle.Round;
            pen.JoinStyle = Rhino.DocObjects.LineJoinStyle.Round;

            // A pattern is applied only when it has entries; a null or empty pattern leaves a
            // continuous pen.
            if (!pattern.IsNullOrEmpty())
            {
                pen.SetPattern(pattern);
                pen.PatternBySegment = false;
                pen.PatternLengthInWorldUnits = false;
            }

            return pen;
        }
    }
}
