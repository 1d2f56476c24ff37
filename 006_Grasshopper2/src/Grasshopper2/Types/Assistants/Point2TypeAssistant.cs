/*
 * Provides the Grasshopper2 handling of RhinoCommon Point2d values: comparing, sorting,
 * formatting, parsing, file read and write, validation, picking in the Rhino viewport, relinking
 * to referenced document points, and geometry queries. Most geometric operations convert to
 * Point3d with To3d, work in 3D, and convert back with To2d where a 2D result is needed. Picking
 * and relinking both tie a value to a Rhino point object through a reference id stored in its
 * metadata. Link later uses that id to refresh the coordinates from the document.
 */
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using static Grasshopper2.Prose;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Collections.Generic;
using System;

namespace Grasshopper2.Types.Assistants
{
  public class Point2TypeAssistant : TypeAssistant<Point2d>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.Point2;

    public Point2TypeAssistant() : base("point2")
    {
    }

    public override bool Same(Point2d a, Point2d b)
    {
      return a.Equals(b);
    }

    public override int Sort(Point2d a, Point2d b)
    {
      return a.CompareTo(b);
    }

    public override Text Text(Point2d instance)
    {
      return Prose.Text.Create(new object[] { "point:", instance });
    }

    public override Point2d Copy(Point2d instance)
    {
      return instance; // Structs are always copied
    }

    /// <summary>
    /// Refreshes a referenced value from the document. It only succeeds when the metadata holds a
    /// reference id, that id resolves to an object, and the object's geometry is a Point. Every
    /// other case returns Failed and hands back the existing pear unchanged.
    /// </summary>
    public override LinkResult Link(Pear<Point2d> existing, out IPear relinked, RhinoDoc document)
    {
      if (existing is not null && existing.Meta.HasReferenceId(out Guid id)
        && document.Objects.FindId(id) is RhinoObject rhinoObject
        && rhinoObject.Geometry is Point point)
      {
        // Metadata is rebuilt from the object's current attributes first, so that changes to user
        // strings alone also count when deciding whether anything changed.
        MetaData meta = RelinkMetaDataFromUserStrings(existing.Meta, rhinoObject.Attributes, true);
        // When both the 2D location and the rebuilt metadata match the stored ones, the original
        // pear is reused and reported as Unchanged rather than allocating a new one.
        if (Relinking.IsUnchanged(existing.Item, existing.Meta, point.Location.To2d(), meta))
        {
          relinked = existing;
          return LinkResult.Unchanged;
        }

        // Garden.Pear may return null; that case is reported as Failed even though the referenced
        // object was found.
        relinked = Garden.Pear(point.Location.To2d(), meta);
        if (relinked is not null)
          return LinkResult.Relinked;

        return LinkResult.Failed;
      }

      relinked = existing;
      return LinkResult.Failed;
    }

    public override IValueDisplay Show(Pear<Point2d> pear)
    {
      // The base display comes from DescribeLazyBoth. Per-coordinate details are added only when
      // there is a pear to read from.
      var proxy = new DefaultValueDisplay<Point2d>(pear, this.DescribeLazyBoth(pear));
      if (pear is not null)
      {
        string x = FormatMax.Format(pear.Item.X);
        string y = FormatMax.Format(pear.Item.Y);
        AddCoordinateDetail(proxy, 0, x, pear.Item.X);
        // The Y fragment starts after the X text plus the two characters of the ", " separator
        // that Format puts between them. For example, an X of "12.5" puts Y at offset 6.
        AddCoordinateDetail(proxy, x.Length + 2, y, pear.Item.Y);
      }

      return proxy;
    }

    /// <summary>
    /// Attaches the full round-trip text of a coordinate to its span in the display, so a shortened
    /// value can be inspected at full precision.
    /// </summary>
    private static void AddCoordinateDetail(DefaultValueDisplay<Point2d> proxy, int start, string fragment,
      double value)
    {
      string roundTrip = value.ToString("R");
      // If the "R" text is no longer than the displayed fragment, the fragment already shows every
      // digit and no detail is added.
      if (roundTrip.Length <= fragment.Length)
        return;

      proxy.AddDetail(start, fragment, roundTrip);
    }

    public override bool Write(IWriter writer, Name location, Point2d instance)
    {
      writer.Point2d(location, instance);
      return true;
    }

    /// <summary>
    /// A missing item yields the default point (0,0) together with false, so callers must check the
    /// return value rather than the point.
    /// </summary>
    public override bool Read(IReader reader, Name location, out Point2d instance)
    {
      if (reader.HasItem(location))
      {
        instance = reader.Point2d(location);
        return true;
      }

      instance = default;
      return false;
    }

    public override bool Test(Point2d instance, out string invalidReason)
    {
      if (instance.IsValid)
      {
        invalidReason = null;
        return true;
      }

      // Only reached for invalid points. Validity.Describe writes the reasons into the sentence,
      // which becomes the reason string.
      var sentence = new Sentence();
      Validity.Describe(sentence, instance);
      invalidReason = sentence;
      return sentence.Count == 0;
    }

    public override string DescribePrimary(Pear<Point2d> pear)
    {
      return Format(pear.Item);
    }

    public override string DescribeSecondary(Pear<Point2d> pear)
    {
      // A reference takes priority over invalidity, so a referenced invalid point is still
      // described as "referenced".
      if (pear.Meta.HasReferenceId())
        return "referenced";

      if (!pear.Item.IsValid)
        return "invalid";

      return null;
    }

    public override string Format(Point2d instance)
    {
      string x = FormatMax.Format(instance.X);
      string y = FormatMax.Format(instance.Y);
      return x + ", " + y;
    }

    public override Result<Point2d> Parse(string constructor, string text, Pear<Point2d> existing)
    {
      // Only the text is used; the constructor name and the existing pear do not affect the
      // result.
      return Interpret.Point2(Fragments.Create(text, Fragmentation.Default));
    }

    /// <summary>
    /// Runs a loop that alternates between picking a coordinate and selecting a point object to
    /// reference. The Reference and Coordinate options switch between the two modes, and the loop
    /// ends on a pick, a selection, or any other option or result that returns false.
    /// </summary>
    public override bool Pick(Pear<Point2d> existing, out Pear<Point2d> pear)
    {
      pear = null;
      while (true)
      {
        var getPoint = new GetPoint();
        // Constraining to the world XY plane keeps the picked point in that plane before it is
        // reduced to 2D.
        getPoint.Constrain(Plane.WorldXY, false);
        if (existing is not null && existing.Item is { IsValid: true })
        {
          getPoint.SetBasePoint(existing.Item.To3d(), false);
          getPoint.DrawLineFromPoint(existing.Item.To3d(), true);
        }

        getPoint.SetCommandPrompt("Pick a 2D point.");
        getPoint.AddOption("Reference");
        // Any result not matched here, including the Reference option, leaves the switch and
        // continues to object selection below.
        switch (getPoint.Get())
        {
          case GetResult.Option when getPoint.Option().EnglishName == "Reference":
            break;

          case GetResult.Option:
            return false;

          case GetResult.Point:
            pear = Pear<Point2d>.Create(getPoint.Point().To2d());
            return true;
        }

        var getObject = new GetObject();
        getObject.SetCommandPrompt("Select a point to reference.");
        getObject.AddOption("Coordinate");
        getObject.GeometryFilter = ObjectType.Point;
        switch (getObject.Get())
        {
          case GetResult.Object:
            var objRef = getObject.Object(0);
            // A selected object becomes a referenced value: the point's location is reduced to 2D
            // and its Rhino id and attributes go into the metadata that Link reads later.
            pear = Pear<Point2d>.Create(
              objRef.Point().Location.To2d(),
              MetaData.Empty.AddRhinoId(objRef.ObjectId, objRef.Object().Attributes));
            return true;

          // Choosing Coordinate breaks out of this switch, and the loop starts a new point pick.
          case GetResult.Option when getObject.Option().EnglishName == "Coordinate":
            break;

          default:
            return false;
        }
      }
    }

    public override BoundingBox BoundingBox(Point2d instance)
    {
      return new BoundingBox(instance.To3d(), instance.To3d());
    }

    public override BoundingBox TransformBox(Point2d instance, Transform transformation)
    {
      var point = instance.To3d();
      point.Transform(transformation);
      return new BoundingBox(point, point);
    }

    /// <summary>
    /// A valid point has zero extent, so its length is 0. An invalid one gives NaN and false. Area
    /// below follows the same rule.
    /// </summary>
    public override bool Length(Point2d instance, out double length)
    {
      if (instance.IsValid)
      {
        length = 0;
        return true;
      }

      length = double.NaN;
      return false;
    }

    public override bool Area(Point2d instance, out double area)
    {
      if (instance.IsValid)
      {
        area = 0;
        return true;
      }

      area = double.NaN;
      return false;
    }

    /// <summary>
    /// Volume is 0 and reported as successful whether or not the point is valid.
    /// </summary>
    public override bool Volume(Point2d instance, out double volume)
    {
      volume = 0;
      return true;
    }

    /// <summary>
    /// A point is its own closest and furthest point, whatever the locus; this method succeeds only
    /// if the 3D form is valid.
    /// </summary>
    public override bool ClosestPoint(Point2d instance, Point3d locus, out Point3d site)
    {
      site = instance.To3d();
      return site.IsValid;
    }

    public override bool FurthestPoint(Point2d instance, Point3d locus, out Point3d site)
    {
      site = instance.To3d();
      return true;
    }

    public override IEnumerable<GeometryBase> ToGeometry(Pear<Point2d> pear)
    {
      // Invalid points yield an empty sequence instead of a Point object.
      if (pear.Item.IsValid)
        yield return new Point(pear.Item.To3d());
    }

    public override void Draw(Pear<Point2d> pear, DisplayBag bag)
    {
      bag.AddPoint(pear);
    }

    /// <summary>
    /// The transformation acts on the 3D form of the point, and the result is returned as a Point2d
    /// obtained with To2d.
    /// </summary>
    public override object Transform(Point2d instance, Transform matrix)
    {
      var point = instance.To3d();
      point.Transform(matrix);
      return point.To2d();
    }

    public override object Deform(Point2d instance, SpaceMorph morph)
    {
      var point = instance.To3d();
      point = morph.MorphPoint(point);
      return point.To2d();
    }
  }
}
