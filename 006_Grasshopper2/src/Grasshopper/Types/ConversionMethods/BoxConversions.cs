/*
 * Turns points, planes, curves, surfaces, meshes and other Rhino geometry into a Box that encloses
 * them. Each overload first builds the box, either from the input's bounding box or as a zero-size
 * box at a location. It then formats a message from the runtime type name of the input and the
 * shared BoundsMessage sentence. All overloads report Merit.Plausible. The text-dot overload
 * reuses the point overload for the box and writes its own message.
 */
using System;
using System.Drawing;
using Rhino.Geometry;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Culture;
using Grasshopper.Types.Shapes;

namespace Grasshopper.Types.ConversionMethods
{
    public class BoxConversions : ConversionRepository
    {
        /// <summary>
        /// This is the shared explanation sentence. It is wrapped by FormatMessage on every call,
        /// rather than cached, because the source type name differs from one call to the next.
        /// </summary>
        static private readonly string BoundsMessage = "The axis-aligned bounding box is used.";
        
        public static Merit Convert(Point3d from, out Box to, out string message)
        {
            // All three intervals are [0, 0], so the box has no size and sits on a plane through
            // the point, aligned with the world X and Y axes.
            to = new Box(new Plane(from, Vector3d.XAxis, Vector3d.YAxis), new Interval(0.0, 0.0), new Interval(0.0, 0.0), new Interval(0.0, 0.0));
            // Naming.Format is given the runtime type in singular, lower-case form with no
            // article, so for a point the message names that type in lower case.
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }

        public static Merit Convert(TextDot from, out Box to, out string message)
        {
            string _;
            // The point overload builds the box from the dot's location, and its message is
            // discarded. This overload writes its own message so that it names the text-dot type
            // instead of the point type.
            Convert(from.Point, out to, out _);
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }

        public static Merit Convert(Plane from, out Box to, out string message)
        {
            // The box keeps the plane's own orientation and has zero-length intervals, so it
            // describes a single frame rather than a volume.
            to = new Box(from, new Interval(0.0, 0.0), new Interval(0.0, 0.0), new Interval(0.0, 0.0));
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }

        public static Merit Convert(Line from, out Box to, out string message)
        {
            // The line's bounding box is world-aligned, so a diagonal line gives a box whose
            // opposite corners are the line's end points.
            to = new Box(from.BoundingBox);
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }

        public static Merit Convert(Polyline from, out Box to, out string message)
        {
            to = new Box(from.BoundingBox);
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }

        public static Merit Convert(Rectangle3d from, out Box to, out string message)
        {
            to = new Box(from.BoundingBox);
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }

        public static Merit Convert(Triangle from, out Box to, out string message)
        {
            to = new Box(from.BoundingBox);
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }

        public static Merit Convert(Circle from, out Box to, out string message)
        {
            to = new Box(from.BoundingBox);
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }

        public static Merit Convert(Arc from, out Box to, out string message)
        {
            // Arc exposes BoundingBox as a method rather than a property, unlike the line, circle
            // and other value types here.
            to = new Box(from.BoundingBox());
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }

        public static Merit Convert(Curve from, out Box to, out string message)
        {
            // Passing true asks for an accurate bounding box rather than a quick estimate. Because
            // GetType returns the runtime subclass, the message names the actual curve kind, not
            // just "curve".
            to = new Box(from.GetBoundingBox(true));
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }

        public static Merit Convert(Surface from, out Box to, out string message)
        {
            to = new Box(from.GetBoundingBox(true));
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }

        public static Merit Convert(Brep from, out Box to, out string message)
        {
            // Breps, surfaces, SubDs and meshes follow the same pattern: an accurate world-aligned
            // bounding box, with a message built from the concrete runtime type.
            to = new Box(from.GetBoundingBox(true));
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }

        public static Merit Convert(SubD from, out Box to, out string message)
        {
            to = new Box(from.GetBoundingBox(true));
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }

        public static Merit Convert(Rhino.Geometry.Mesh from, out Box to, out string message)
        {
            to = new Box(from.GetBoundingBox(true));
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }

        public static Merit Convert(Sphere from, out Box to, out string message)
        {
            // The sphere's bounding box is a world-aligned cube twice the radius on each side,
            // centred on the sphere's centre.
            to = new Box(from.BoundingBox);
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }

        public static Merit Convert(Tube from, out Box to, out string message)
        {
            // The tube supplies its own BoundingBox property, so the extent depends on how that
            // type measures itself.
            to = new Box(from.BoundingBox);
            message = FormatMessage(Naming.Format(from.GetType(), Prose.GrammarNumber.Singular, Prose.GrammarArticle.None, Prose.GrammarCasing.Lower), "Box", BoundsMessage);
            return Merit.Plausible;
        }
    }
}
