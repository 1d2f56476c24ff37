/*
 * Defines per-type services. ITypeAssistant works on untyped objects and IPear values and covers
 * copying, comparison, text, parsing, picking, linking, file IO, display, baking, transformation
 * and measurement. ITypeAssistant<T> adds overloads typed on T, Pear<T> and Result<T>.
 * ITypeModifier and the capability flags come into play alongside these members.
 */
namespace Grasshopper2.Types.Assistant
{
  using System;
  using System.Collections.Generic;
  using Rhino;
  using Rhino.DocObjects;
  using Rhino.Geometry;
  using GrasshopperIO;
  using Grasshopper2.Data;
  using Grasshopper2.Display;
  using Grasshopper2.Parsing;
  using Grasshopper2.UI.Icon;

  public interface ITypeAssistant
  {
    Type Type { get; }
    string Name { get; }
    IIcon Icon { get; }

    bool IsReimplementation { get; }
    ITypeAssistant ReimplementationBase { get; }

    /// <summary>
    /// Seventeen capability flags. Most of them share a name with an operation below, such as Draw,
    /// Link, Pick, Transform and Length. ZupportsRoundTripping has no member with a matching name.
    /// </summary>
    bool ZupportsDraw { get; }
    bool ZupportsBake { get; }
    bool ZupportsLink { get; }
    bool ZupportsPick { get; }
    bool ZupportsReadWrite { get; }
    bool ZupportsRoundTripping { get; }
    bool ZupportsDeform { get; }
    bool ZupportsTransform { get; }
    bool ZupportsBoundingBox { get; }
    bool ZupportsTransformBox { get; }
    bool ZupportsLength { get; }
    bool ZupportsArea { get; }
    bool ZupportsAreaCentroid { get; }
    bool ZupportsVolume { get; }
    bool ZupportsVolumeCentroid { get; }
    bool ZupportsClosestPoint { get; }
    bool ZupportsFurthestPoint { get; }

    object Copy(object instance);
    int Sort(object a, object b);
    bool Same(object a, object b);
    Prose.Text Text(object instance);
    int Hash(object instance);
    bool Test(object instance);
    /// <summary>
    /// This overload also returns the reason an instance is invalid through invalidReason.
    /// </summary>
    bool Test(object instance, out string invalidReason);

    string Format(object instance);
    /// <summary>
    /// Parse is given a constructor name, taken from Constructors, together with the text and an
    /// existing pear. It returns an untyped IResult.
    /// </summary>
    IResult Parse(string constructor, string text, IPear existing);
    IEnumerable<string> Constructors { get; }

    string DescribePrimary(IPear pear);
    string DescribeSecondary(IPear pear);

    bool Pick(IPear existing, out IPear pear);
    /// <summary>
    /// Link needs a RhinoDoc. It reports Failed, Unchanged or Relinked and passes out the relinked
    /// pear.
    /// </summary>
    LinkResult Link(IPear existing, out IPear relinked, RhinoDoc document);

    bool Write(IWriter writer, Name location, object instance);
    bool Read(IReader reader, Name location, out object instance);

    IValueDisplay Show(IPear pear);
    void Draw(IPear pear, DisplayBag bag);

    IEnumerable<GeometryBase> ToGeometry(IPear pear);
    ObjectAttributes ModifyBakeAttributes(IPear pear, RhinoDoc document, ObjectAttributes initial);
    /// <summary>
    /// Unlike the generic interface, the untyped one has a second overload that targets a File3dm
    /// instead of a RhinoDoc.
    /// </summary>
    ObjectAttributes ModifyBakeAttributes(IPear pear, Rhino.FileIO.File3dm file, ObjectAttributes initial);

    object Transform(object instance, Transform matrix);
    object Deform(object instance, SpaceMorph morph);

    BoundingBox BoundingBox(object instance);
    BoundingBox TransformBox(object instance, Transform transformation);

    /// <summary>
    /// Each measurement returns a bool for success and passes its value out. The centroid variants
    /// also pass out the point.
    /// </summary>
    bool Length(object instance, out double length);
    bool Area(object instance, out double area);
    bool Volume(object instance, out double volume);
    bool AreaCentroid(object instance, out double area, out Point3d centroid);
    bool VolumeCentroid(object instance, out double volume, out Point3d centroid);

    bool ClosestPoint(object instance, Point3d locus, out Point3d site);
    bool FurthestPoint(object instance, Point3d locus, out Point3d site);
  }

  /// <summary>
  /// Adds members typed on T that sit beside the object-based ones. An implementation therefore
  /// supplies both forms of each operation.
  /// </summary>
  public interface ITypeAssistant<T> : ITypeAssistant
  {
    T Copy(T instance);
    Prose.Text Text(T instance);
    int Hash(T instance);
    bool Test(T instance);
    bool Test(T instance, out string invalidReason);
    bool Same(T a, T b);
    int Sort(T a, T b);

    string Format(T instance);
    Result<T> Parse(string constructor, string text, Pear<T> existing);

    string DescribePrimary(Pear<T> pear);
    string DescribeSecondary(Pear<T> pear);

    bool Pick(Pear<T> existing, out Pear<T> pear);
    /// <summary>
    /// Even in the typed form, the relinked value comes back as an untyped IPear.
    /// </summary>
    LinkResult Link(Pear<T> existing, out IPear relinked, RhinoDoc document);

    bool Write(IWriter writer, Name location, T instance);
    bool Read(IReader reader, Name location, out T instance);

    IEnumerable<GeometryBase> ToGeometry(Pear<T> pear);
    ObjectAttributes ModifyBakeAttributes(Pear<T> pear, RhinoDoc document, ObjectAttributes initial);

    IValueDisplay Show(Pear<T> pear);
    void Draw(Pear<T> pear, DisplayBag bag);

    /// <summary>
    /// Transform and Deform return object even here, so their results are not typed as T.
    /// </summary>
    object Transform(T instance, Transform matrix);
    object Deform(T instance, SpaceMorph morph);

    BoundingBox BoundingBox(T instance);
    BoundingBox TransformBox(T instance, Transform transformation);

    bool Length(T instance, out double length);
    bool Area(T instance, out double area);
    bool Volume(T instance, out double volume);
    bool AreaCentroid(T instance, out double area, out Point3d centroid);
    bool VolumeCentroid(T instance, out double volume, out Point3d centroid);

    bool ClosestPoint(T instance, Point3d locus, out Point3d site);
    bool FurthestPoint(T instance, Point3d locus, out Point3d site);
  }

  /// <summary>
  /// Failed is zero, so an unset LinkResult reads as Failed.
  /// </summary>
  public enum LinkResult
  {
    Failed,
    Unchanged,
    Relinked,
  }
}
