using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Data;
using Grasshopper.Display;
using Grasshopper.UI.Icon;
using Grasshopper.Preview;
using Grasshopper.Types.Numeric;

using GrasshopperIO;

using Prose;

using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Geometry.Collections;
using Rhino.Runtime;

namespace Grasshopper.Types.Assistant
{
    /// <summary>
    /// Describes an interface for all Assistants.
    /// 
    /// Do not directly inherit this interface, use ITypeAssistant&lt;T&gt; instead.
    /// </summary>
    public interface ITypeAssistant
    {
        /// <summary>
        /// Gets the data type with which this assistant can work.
        /// </summary>
        Type Type { get; }

        /// <summary>
        /// Gets the name of this assistant.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// When true, ReimplementationBase names the assistant whose behaviour this one replaces.
        /// </summary>
        bool IsReimplementation { get; }
        ITypeAssistant ReimplementationBase { get; }

        /// <summary>
        /// Each Zupports flag says whether the matching operation below is meaningful for this
        /// type; callers should check the flag before calling it.
        /// </summary>
        bool ZupportsDraw { get; }
        bool ZupportsBake { get; }
        bool ZupportsLink { get; }
        bool ZupportsPick { get; }
        bool ZupportsReadWrite { get; }
        /// <summary>
        /// Full round tripping means Write followed by Read gives back an equal instance.
        /// </summary>
        bool ZupportsFullRoundTripping { get; }
        /// <summary>
        /// Gets whether this assistant persists but loses some information when asked to write.
        /// </summary>
        bool ZupportsPartialRoundTripping { get; }
        bool ZupportsDeform { get; }
        bool ZupportsTransform { get; }
        /// <summary>
        /// Gets whether this assistant has control point support.
        /// </summary>
        bool ZupportsControlPoints { get; }
        /// <summary>
        /// BoundingBox and TransformBox have separate flags, so a type may offer one without the
        /// other.
        /// </summary>
        bool ZupportsBoundingBox { get; }
        bool ZupportsTransformBox { get; }
        bool ZupportsLength { get; }
        bool ZupportsArea { get; }
        bool ZupportsAreaCentroid { get; }
        bool ZupportsVolume { get; }
        bool ZupportsVolumeCentroid { get; }
        bool ZupportsClosestPoint { get; }
        bool ZupportsFurthestPoint { get; }

        /// <summary>
        /// Attempts to produce a new, structurally independent instance from an existing instance.
        /// </summary>
        object Copy(object instance);
        /// <summary>
        /// Produces a signed 32-bit integer that provides a system specific sorting key for instance of this type.
        /// </summary>
        int Sort(object a, object b);
        /// <summary>
        /// Equality test that backs Hash: instances that are Same should also Hash equally.
        /// </summary>
        bool Same(object a, object b);

        /// <summary>
        /// Attempts to produce a generic Prose node of an instance of this type.
        /// </summary>
        Text Text(object instance);
        /// <summary>
        /// Must agree with Same, or hash-based lookups will miss equal instances.
        /// </summary>
        int Hash(object instance);
        bool Test(object instance);
        /// <summary>
        /// Overload that also explains why the instance failed the test.
        /// </summary>
        bool Test(object instance, out string invalidReason);
        string Format(object instance);
        /// <summary>
        /// Returns false with a ParseFailure rather than throwing on bad text.
        /// </summary>
        bool Parse(string text, out object instance, out ParseFailure failure);

        string FormatPartial(object instance);
        /// <summary>
        /// Parses text against an existing instance, so text that names only some fields can keep
        /// the rest from existing.
        /// </summary>
        bool ParsePartial(string text, object existing, out object instance, out ParseFailure failure);

        string DescribePrimary(IPear pear);
        string DescribeSecondary(IPear pear);

        /// <summary>
        /// Returns false when nothing was picked; pear is then not a usable result.
        /// </summary>
        bool Pick(IPear existing, out IPear pear);
        bool Link(IPear existing, out IPear relinked, RhinoDoc document);

        /// <summary>
        /// Location names where in the writer the instance goes; Read must use the same location to
        /// get it back.
        /// </summary>
        bool Write(IWriter writer, Name location, object instance);
        bool Read(IReader reader, Name location, out object instance);

        IDisplayProxy Show(IPear pear);
        void Draw(IPear pear, PreviewBag bag);
        IEnumerable<GeometryBase> ToGeometry(IPear pear);
        /// <summary>
        /// Receives the initial attributes and returns the ones to bake with, which may be the same
        /// object changed or a new one.
        /// </summary>
        ObjectAttributes ModifyBakeAttributes(IPear pear, RhinoDoc document, ObjectAttributes initial);

        /// <summary>
        /// Attempts to produce a new instance by transforming the provided instance using the provided matrix.
        /// </summary>
        object Transform(object instance, Transform matrix);
        /// <summary>
        /// Attempts to produce a new instance by transforming the provided instance using the provided SpaceMorph.
        /// </summary>
        object Deform(object instance, SpaceMorph morph);
        /// <summary>
        /// Extract and Assign are meant as a pair: the points handed to Assign are expected in the
        /// order Extract gave them.
        /// </summary>
        ControlPoint[] ControlPointsExtract(object instance);
        object ControlPointsAssign(object instance, ControlPoint[] points);
        /// <summary>
        /// Attempts to produce a world axis aligned bounding box of the instance of this type.
        /// </summary>
        BoundingBox BoundingBox(object instance);
        /// <summary>
        /// Box of the instance after the transform, without having to transform the instance first.
        /// </summary>
        BoundingBox TransformBox(object instance, Transform transformation);
        /// <summary>
        /// Each evaluation returns false when the quantity is undefined for the instance, and the
        /// out value should then be ignored.
        /// </summary>
        bool Length(object instance, out double length);
        bool Area(object instance, out double area);

        bool Volume(object instance, out double volume);
        bool AreaCentroid(object instance, out double area, out Point3d centroid);
        bool VolumeCentroid(object instance, out double volume, out Point3d centroid);
        /// <param name="locus">Point for whom a close site should be sought.</param>
        /// <param name="site">Closest point on boundary of the instance, or otherwise a the instance that lies closest to <paramref name="locus"/>.</param>
        bool ClosestPoint(object instance, Point3d locus, out Point3d site);
        /// <summary>
        /// Counterpart of ClosestPoint, giving the site at the greatest distance from locus.
        /// </summary>
        bool FurthestPoint(object instance, Point3d locus, out Point3d site);
    }

    /// <summary>
    /// Interface that provides general access to primitive operations on instances of type 
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface ITypeAssistant<T> : ITypeAssistant
    {
        /// <summary>
        /// Attempts to produce a new, structurally independent instance from an existing instance.
        /// </summary>
        T Copy(T instance);
        /// <summary>
        /// Attempts to produce a generic Prose node of an instance of this type.
        /// </summary>
        Text Text(T instance);

        /// <summary>
        /// The typed members below repeat the untyped ones so implementers can work with T
        /// directly.
        /// </summary>
        int Hash(T instance);
        bool Test(T instance);
        bool Test(T instance, out string invalidReason);

        #region Comparisons

        bool Same(T a, T b);
        int Sort(T a, T b);

        #endregion

        #region Parsing

        /// <summary>
        /// Produces a string that represents an instance of this type.
        /// </summary>
        string Format(T instance);
        bool Parse(string text, out T instance, out ParseFailure failure);

        string FormatPartial(T instance);
        bool ParsePartial(string text, T existing, out T instance, out ParseFailure failure);

        #endregion

        #region Intercation

        string DescribePrimary(Pear<T> pear);
        string DescribeSecondary(Pear<T> pear);

        bool Pick(Pear<T> existing, out Pear<T> pear);
        /// <summary>
        /// Relinked is untyped, so relinking may give a pear of another type.
        /// </summary>
        bool Link(Pear<T> existing, out IPear relinked, RhinoDoc document);

        #endregion

        #region Input/Output

        bool Write(IWriter writer, Name location, T instance);
        bool Read(IReader reader, Name location, out T instance);

        IEnumerable<GeometryBase> ToGeometry(Pear<T> pear);
        ObjectAttributes ModifyBakeAttributes(Pear<T> pear, RhinoDoc document, ObjectAttributes initial);

        #endregion

        #region Graphics

        IDisplayProxy Show(Pear<T> pear);
        void Draw(Pear<T> pear, PreviewBag bag);

        #endregion

        #region Transformation

        /// <summary>
        /// Attempts to produce a new instance by transforming the provided instance using the provided matrix.
        /// </summary>
        object Transform(T instance, Transform matrix);
        /// <summary>
        /// Attempts to produce a new instance by transforming the provided instance using the provided SpaceMorph.
        /// </summary>
        object Deform(T instance, SpaceMorph morph);
        ControlPoint[] ControlPointsExtract(T instance);
        object ControlPointsAssign(T instance, ControlPoint[] points);
        /// <summary>
        /// Attempts to produce a world axis aligned bounding box of the instance of this type.
        /// </summary>
        BoundingBox BoundingBox(T instance);
        BoundingBox TransformBox(T instance, Transform transformation);

        #endregion

        #region Evaluation

        bool Length(T instance, out double length);
        bool Area(T instance, out double area);

        bool Volume(T instance, out double volume);
        bool AreaCentroid(T instance, out double area, out Point3d centroid);
        bool VolumeCentroid(T instance, out double volume, out Point3d centroid);
        /// <param name="locus">Point for whom a close site should be sought.</param>
        /// <param name="site">Closest point on boundary of the instance, or otherwise a the instance that lies closest to <paramref name="locus"/>.</param>
        bool ClosestPoint(T instance, Point3d locus, out Point3d site);
        bool FurthestPoint(T instance, Point3d locus, out Point3d site);

        #endregion
    }

    /// <summary>
    /// A named action shown with an icon and info text, which takes a pear and gives back a changed
    /// one.
    /// </summary>
    public interface ITypeModifier
    {
        string Name { get; }
        string Info { get; }
        IIcon Icon { get; }
        IPear Modify(IPear pear);
    }

    public interface ITypeModifier<T> : ITypeModifier
    {
        /// <summary>
        /// Hides the untyped Modify with one typed on T.
        /// </summary>
        new Pear<T> Modify(Pear<T> pear);
    }
}
