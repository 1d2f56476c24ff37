/*
 * Provides the Grasshopper2 handling of RhinoCommon Point3d values: equality, ordering, text and
 * display, persistence, validation, interactive picking, relinking to referenced document points,
 * and geometric queries. A value picked from a Rhino point object carries that object's id in its
 * metadata. Link uses that id to look the object up again and refresh both the location and the
 * user-string metadata. Display helpers pair a compact coordinate format with round-trip details
 * for digits the format leaves out.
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
  public class Point3TypeAssistant : TypeAssistant<Point3d>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.Point;

    public Point3TypeAssistant() : base("point3")
    {
    }

    public override bool Same(Point3d a, Point3d b)
    {
      return a.Equals(b);
    }

    public override int Sort(Point3d a, Point3d b)
    {
      return a.CompareTo(b);
    }

    public override Text Text(Point3d instance)
    {
      return Prose.Text.Create(new object[] { "point:", instance });
    }

    public override Point3d Copy(Point3d instance)
    {
      return instance; // Structs are always copied
    }

    /// <summary>
    /// Refreshes a referenced value from the current document. The reference id must resolve to an
    /// object whose geometry is a Point. Otherwise the existing pear is returned with Failed.
    /// </summary>
    public override LinkResult Link(Pear<Point3d> existing, out IPear relinked, RhinoDoc document)
    {
      if (existing.Meta.HasReferenceId(out Guid id)
        && document.Objects.FindId(id) is RhinoObject rhinoObject
        && rhinoObject.Geometry is Point point)
      {
        // Metadata is rebuilt from the object's attributes before the comparison, so edits to user
        // strings are detected even if the location did not move.
        MetaData meta = RelinkMetaDataFromUserStrings(existing.Meta, rhinoObject.Attributes, true);
        // Reuses the stored pear and reports Unchanged when both location and metadata match;
        // otherwise a new pear is built from the document's current location.
        if (Relinking.IsUnchanged(existing.Item, existing.Meta, point.Location, meta))
        {
          relinked = existing;
          return LinkResult.Unchanged;
        }

        relinked = Garden.Pear(point.Location, meta);
        // A null result from Garden.Pear is reported as Failed.
        if (relinked is not null)
          return LinkResult.Relinked;

        return LinkResult.Failed;
      }

      relinked = existing;
      return LinkResult.Failed;
    }

    public override IValueDisplay Show(Pear<Point3d> pear)
    {
      // Builds the default display and then, for a non-null pear, marks each coordinate span that
      // can show extra precision.
      var proxy = new DefaultValueDisplay<Point3d>(pear, this.DescribeLazyBoth(pear));
      if (pear is not null)
      {
        string x = FormatMax.Format(pear.Item.X);
        string y = FormatMax.Format(pear.Item.Y);
        string z = FormatMax.Format(pear.Item.Z);
        AddCoordinateDetail(proxy, 0, x, pear.Item.X);
        AddCoordinateDetail(proxy, x.Length + 2, y, pear.Item.Y);
        // The offsets follow the "x, y, z" layout from Format, with two characters for each ", ".
        // For example, with "1" and "20" the Y span starts at 3 and the Z span at 1 + 2 + 4 = 7.
        AddCoordinateDetail(proxy, x.Length + y.Length + 4, z, pear.Item.Z);
      }

      return proxy;
    }

    /// <summary>
    /// Adds the "R" round-trip text of a coordinate as a detail over its displayed fragment.
    /// Nothing is added when the fragment is already at least as long as the round-trip text.
    /// </summary>
    private static void AddCoordinateDetail(DefaultValueDisplay<Point3d> proxy, int start, string fragment,
      double value)
    {
      string roundTrip = value.ToString("R");
      if (roundTrip.Length <= fragment.Length)
        return;

      proxy.AddDetail(start, fragment, roundTrip);
    }

    public override bool Write(IWriter writer, Name location, Point3d instance)
    {
      writer.Point3d(location, instance);
      return true;
    }

    /// <summary>
    /// Reports false and leaves the default origin when nothing is stored under the location.
    /// </summary>
    public override bool Read(IReader reader, Name location, out Point3d instance)
    {
      if (reader.HasItem(location))
      {
        instance = reader.Point3d(location);
        return true;
      }

      instance = default;
      return false;
    }

    public override bool Test(Point3d instance, out string invalidReason)
    {
      if (instance.IsValid)
      {
        invalidReason = null;
        return true;
      }

      // Reached only for invalid points. The reason text is whatever Validity.Describe writes into
      // the sentence.
      var sentence = new Sentence();
      Validity.Describe(sentence, instance);
      invalidReason = sentence;
      return sentence.Count == 0;
    }

    public override string DescribePrimary(Pear<Point3d> pear)
    {
      if (pear is null)
        return "null";

      return Format(pear.Item);
    }

    /// <summary>
    /// Referenced values are labelled "referenced" even when invalid. Plain valid points get no
    /// secondary text.
    /// </summary>
    public override string DescribeSecondary(Pear<Point3d> pear)
    {
      if (pear.Meta.HasReferenceId())
        return "referenced";

      if (!pear.Item.IsValid)
        return "invalid";

      return null;
    }

    public override string Format(Point3d instance)
    {
      string x = FormatMax.Format(instance.X);
      string y = FormatMax.Format(instance.Y);
      string z = FormatMax.Format(instance.Z);
      return x + ", " + y + ", " + z;
    }

    public override Result<Point3d> Parse(string constructor, string text, Pear<Point3d> existing)
    {
      return Interpret.Point3(Fragments.Create(text, Fragmentation.Default));
    }

    /// <summary>
    /// Loops between point picking and object referencing. The Reference option switches to object
    /// selection, the Coordinate option switches back, and any other option or object-selection
    /// outcome returns false.
    /// </summary>
    public override bool Pick(Pear<Point3d> existing, out Pear<Point3d> pear)
    {
      pear = null;
      while (true)
      {
        var getPoint = new GetPoint();
        // A valid existing point becomes the base point, with a rubber-band line drawn from it to
        // the cursor.
        if (existing is not null)
        {
          var point = existing.Item;
          if (point.IsValid)
          {
            getPoint.SetBasePoint(existing.Item, false);
            getPoint.DrawLineFromPoint(existing.Item, true);
          }
        }

        getPoint.SetCommandPrompt("Pick a point.");
        getPoint.AddOption("Reference");
        // Results not listed here, including the Reference option, fall through to object
        // selection.
        switch (getPoint.Get())
        {
          case GetResult.Option when getPoint.Option().EnglishName == "Reference":
            break;

          case GetResult.Option:
            return false;

          case GetResult.Point:
            pear = Pear<Point3d>.Create(getPoint.Point());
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
            // The referenced object's location becomes the value, and its Rhino id and attributes
            // are stored so that Link can find the object again.
            pear = Pear<Point3d>.Create(
              objRef.Point().Location,
              MetaData.Empty.AddRhinoId(objRef.ObjectId, objRef.Object().Attributes));
            return true;

          case GetResult.Option when getObject.Option().EnglishName == "Coordinate":
            break;

          default:
            return false;
        }
      }
    }

    public override BoundingBox BoundingBox(Point3d instance)
    {
      return new BoundingBox(instance, instance);
    }

    /// <summary>
    /// The local copy is transformed, so the caller's point is left as it was. The box is a
    /// degenerate box at the transformed location.
    /// </summary>
    public override BoundingBox TransformBox(Point3d instance, Transform transformation)
    {
      var point = instance;
      point.Transform(transformation);
      return new BoundingBox(point, point);
    }

    /// <summary>
    /// A valid point has zero length, and Area below works the same way. Invalid points give NaN
    /// and false.
    /// </summary>
    public override bool Length(Point3d instance, out double length)
    {
      if (instance.IsValid)
      {
        length = 0;
        return true;
      }

      length = double.NaN;
      return false;
    }

    public override bool Area(Point3d instance, out double area)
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
    /// Always reports a volume of 0 with success, whatever the point's validity.
    /// </summary>
    public override bool Volume(Point3d instance, out double volume)
    {
      volume = 0;
      return true;
    }

    /// <summary>
    /// The only point on a point is the point itself, so the locus is ignored. ClosestPoint fails
    /// for invalid points, while FurthestPoint reports success regardless.
    /// </summary>
    public override bool ClosestPoint(Point3d instance, Point3d locus, out Point3d site)
    {
      site = instance;
      return site.IsValid;
    }

    public override bool FurthestPoint(Point3d instance, Point3d locus, out Point3d site)
    {
      site = instance;
      return true;
    }

    public override IEnumerable<GeometryBase> ToGeometry(Pear<Point3d> pear)
    {
      // Yields no geometry at all for an invalid point.
      if (pear.Item.IsValid)
        yield return new Point(pear.Item);
    }

    public override void Draw(Pear<Point3d> pear, DisplayBag bag)
    {
      bag.AddPoint(pear);
    }

    /// <summary>
    /// The parameter is a struct copy, so transforming or morphing it in place here does not change
    /// the caller's value.
    /// </summary>
    public override object Transform(Point3d instance, Transform matrix)
    {
      instance.Transform(matrix);
      return instance;
    }

    public override object Deform(Point3d instance, SpaceMorph morph)
    {
      instance = morph.MorphPoint(instance);
      return instance;
    }
  }
}
