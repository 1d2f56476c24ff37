/*
 * Adapts RhinoCommon's Point2d to the TypeAssistant framework, providing equality, ordering, text
 * formatting and parsing, persistence, validity checks, display, interactive picking and geometric
 * queries for 2D points. A point's metadata may carry a Rhino object id: Pick stores it when the
 * user references an existing point object, Link reads it to pull the object's current location
 * from the document, and DescribeSecondary labels such points as referenced. Geometric operations
 * lift the point to 3D with To3d, work on it there and, where a Point2d comes back, reduce it
 * again with To2d. Measures treat the point as having no length, area or volume.
 */
namespace Grasshopper.Types.Assistants;

using System;
using System.Collections.Generic;
using Assistant;
using Data;
using Data.Meta;
using Display;
using Extensions;
using GrasshopperIO;
using Preview;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

public class Point2TypeAssistant : TypeAssistant<Point2d> {

  public Point2TypeAssistant() : base("Point2") { }

  /// <summary>
  /// Equality and ordering delegate to Point2d.Equals and CompareTo, with no tolerance passed in.
  /// </summary>
  public override bool Same(Point2d a, Point2d b) => a.Equals(b);

  public override int Sort(Point2d a, Point2d b) => a.CompareTo(b);

  public override Prose.Text Text(Point2d instance) => Prose.Text.Create("point:", instance);

  /// <summary>
  /// Point2d is a value type, so returning the argument already yields an independent copy.
  /// </summary>
  public override Point2d Copy(Point2d instance) => instance;

  /// <summary>
  /// Refreshes a referenced point by looking up the id stored in the metadata; if it still names a
  /// Rhino point object, a new pear is built from that object's current location via To2d, keeping
  /// the same metadata.
  /// </summary>
  public override bool Link(Pear<Point2d> existing, out IPear relinked, Rhino.RhinoDoc document) {
    if (existing.Meta.HasReferenceId(out var id)) {
      var ro = document.Objects.FindId(id);
      if (ro?.Geometry is Rhino.Geometry.Point point) {
        relinked = Garden.Pear(point.Location.To2d(), existing.Meta);
        // Reports success only when the rebuilt pear is not empty.
        return !relinked.IsEmpty;
      }
    }

    // A missing id, a missing object or geometry that is not a point all leave the pear unchanged
    // and report false.
    relinked = existing;
    return false;
  }

  public override IDisplayProxy Show(Pear<Point2d> pear) {
    var alt = (string?)null;
    // The subscript shows the round-trip ('R') form of both coordinates, so every digit is visible
    // when Format rounds them.
    if (!pear.IsEmpty) {
      alt = string.Format("({0:R}, {1:R})", pear.Item.X, pear.Item.Y);
      // When Format already gives the same text, the subscript would only repeat the main display,
      // so it is dropped.
      if (string.Equals(alt, this.Format(pear.Item))) {
        alt = null;
      }
    }

    return new DefaultDescriptionDisplayProxy<Point2d>(pear, this.DescribeLazyBoth(pear)) { Subscript = alt };
  }

  public override bool Write(IWriter writer, Name location, Point2d instance) {
    writer.Point2d(location, instance);
    return true;
  }

  /// <summary>
  /// An absent item yields default, which is (0,0), and false rather than throwing.
  /// </summary>
  public override bool Read(IReader reader, Name location, out Point2d instance) {
    if (reader.HasItem(location)) {
      instance = reader.Point2d(location);
      return true;
    }

    instance = default;
    return false;
  }

  public override bool Test(Point2d instance, out string? invalidReason) {
    if (instance.IsValid) {
      invalidReason = null;
      return true;
    }

    invalidReason = string.Empty;
    return false;
  }

  /// <summary>
  /// Uses _formatLow, while Format uses _formatMid, so this description and the Format text may
  /// differ in precision.
  /// </summary>
  public override string DescribePrimary(Pear<Point2d> pear) {
    var x = _formatLow.Format(pear.Item.X);
    var y = _formatLow.Format(pear.Item.Y);
    return $"({x}, {y})";
  }

  public override string? DescribeSecondary(Pear<Point2d> pear) {
    // Invalidity is checked first, so an invalid referenced point reads 'invalid'; null means
    // there is no secondary line.
    if (!pear.Item.IsValid) {
      return "invalid";
    }

    if (pear.Meta.HasReferenceId()) {
      return "referenced";
    }

    return null;
  }

  public override string Format(Point2d instance) {
    var x = _formatMid.Format(instance.X);
    var y = _formatMid.Format(instance.Y);
    return $"({x}, {y})";
  }

  public override bool Parse(string text, out Point2d instance, out ParseFailure failure) => TryParse(text, out instance, out failure);

  /// <summary>
  /// Attempts to parse 2-tuple coordinate notation.
  /// </summary>
  /// <param name="text">The text to parse.</param>
  /// <param name="point">A point, if parsing succeeds, otherwise <see cref="Point2d.Unset"/>.</param>
  /// <param name="failure">Information about the failure, if parsing fails, otherwise null.</param>
  /// <returns>True if parsing succeeded, otherwise false.</returns>
  public static bool TryParse(string text, out Point2d point, out ParseFailure failure) {

    point = Point2d.Unset;

    // Null is treated as empty text, then RemoveSurroundingBraces is applied in turn for round,
    // square and curly brackets.
    text ??= string.Empty;
    text = text.RemoveSurroundingBraces('(', ')', " ");
    text = text.RemoveSurroundingBraces('[', ']', " ");
    text = text.RemoveSurroundingBraces('{', '}', " ");

    // Exactly two comma-separated parts are required; for example '(3,4)' is stripped to '3,4' and
    // splits into '3' and '4'.
    var parts = text.Split(',');
    if (parts.Length == 1) {
      failure = new ParseFailure("A single number does not represent a valid uv coordinate.", 0, text.Length - 1);
      return false;
    }

    if (parts.Length > 2) {
      failure = new ParseFailure("Coordinate notation must consist of two comma separated coordinates.", 0, text.Length - 1);
      return false;
    }

    var coordinates = new double[2];
    var start = 0;

    // start tracks the offset of the current part within the stripped text, advancing by the part
    // length plus one for its comma; for '1,x' the failure spans 2 to 3.
    for (var i = 0; i < parts.Length; ++i) {
      if (Maths.Parse(parts[i], out var c)) {
        coordinates[i] = c;
        start += parts[i].Length + 1;
      } else {
        failure = new ParseFailure($"The '{parts[i]}' part of the notation cannot be converted into a number.", start, start + parts[i].Length);
        return false;
      }
    }

    failure = null;
    point = new Point2d(coordinates[0], coordinates[1]);
    return true;
  }

  /// <summary>
  /// The user either clicks a point constrained to the world XY plane or switches to the Reference
  /// option to select an existing Rhino point object.
  /// </summary>
  public override bool Pick(Pear<Point2d> existing, out Pear<Point2d> pear) {
    pear = default;
    GetPoint point;
    GetObject reference;
    do {
      point = new GetPoint();
      point.Constrain(Plane.WorldXY, false);
      // With a valid existing value, picking starts from it and draws a rubber-band line back to
      // it.
      if (!existing.IsEmpty) {
        if (existing.Item.IsValid) {
          point.SetBasePoint(existing.Item.To3d(), false);
          point.DrawLineFromPoint(existing.Item.To3d(), true);
        }
      }

      point.SetCommandPrompt("Pick a 2D point.");
      point.AddOption("Reference");
      switch (point.Get()) {
        case GetResult.Point: {
            pear = new Pear<Point2d>(point.Point().To2d());
            return true;
          }

        // Only the Reference option continues to object selection; any other option ends the pick
        // with no result.
        case GetResult.Option: {
            if (!(point.Option().EnglishName == "Reference")) { // Don't use != here. Magic `Null` value.
              return false;
            }

            break;
          }
      }

      reference = new GetObject();
      reference.SetCommandPrompt("Select a point to reference.");
      reference.AddOption("Coordinate");
      reference.GeometryFilter = Rhino.DocObjects.ObjectType.Point;
      switch (reference.Get()) {
        case GetResult.Object: {
            var met = reference.Object(0);
            // The selected object's id is stored in the metadata, so Link can later refresh the
            // coordinates from the document.
            pear = new Pear<Point2d>(met.Point().Location.To2d(), MetaData.Empty.AddRhinoId(met.ObjectId));
            return true;
          }

        // Choosing Coordinate returns to point picking through the loop condition.
        case GetResult.Option:
          break;

        default:
          return false;
      }

    } while (reference.Option().EnglishName == "Coordinate"); // Don't use != here. Magic `Null` value.

    // Reached when the selection step ends on an option other than Coordinate.
    return false;
  }

  /// <summary>
  /// The bounding box is degenerate: both corners are the lifted point itself.
  /// </summary>
  public override BoundingBox BoundingBox(Point2d instance) => new BoundingBox(instance.To3d(), instance.To3d());

  /// <summary>
  /// Transforms the lifted point itself and boxes the result, so the box stays a single point.
  /// </summary>
  public override BoundingBox TransformBox(Point2d instance, Rhino.Geometry.Transform transformation) {
    var point = instance.To3d();
    point.Transform(transformation);
    return new BoundingBox(point, point);
  }

  /// <summary>
  /// Length and Area are zero for a valid point; invalid points give NaN and false.
  /// </summary>
  public override bool Length(Point2d instance, out double length) {
    if (instance.IsValid) {
      length = 0;
      return true;
    }

    length = double.NaN;
    return false;
  }

  public override bool Area(Point2d instance, out double area) {
    if (instance.IsValid) {
      area = 0;
      return true;
    }

    area = double.NaN;
    return false;
  }

  /// <summary>
  /// Volume is zero and succeeds even for invalid points, unlike Length and Area.
  /// </summary>
  public override bool Volume(Point2d instance, out double volume) {
    volume = 0;
    return true;
  }

  /// <summary>
  /// locus is ignored because the point is its own closest and furthest site; only ClosestPoint
  /// reports failure for an invalid point.
  /// </summary>
  public override bool ClosestPoint(Point2d instance, Point3d locus, out Point3d site) {
    site = instance.To3d();
    return site.IsValid;
  }

  public override bool FurthestPoint(Point2d instance, Point3d locus, out Point3d site) {
    site = instance.To3d();
    return true;
  }

  public override IEnumerable<GeometryBase> ToGeometry(Pear<Point2d> pear) {
    // Invalid points produce an empty sequence instead of Rhino geometry.
    if (pear.Item.IsValid) {
      yield return new Point(pear.Item.To3d());
    }
  }

  public override void Draw(Pear<Point2d> pear, PreviewBag bag) {
    bag.AddPoint(pear);
  }

  /// <summary>
  /// The matrix is applied in 3D and the result reduced with To2d, so the returned object is a
  /// Point2d.
  /// </summary>
  public override object Transform(Point2d instance, Rhino.Geometry.Transform matrix) {
    var point = instance.To3d();
    point.Transform(matrix);
    return point.To2d();
  }

  /// <summary>
  /// Deformation takes the same route through SpaceMorph.MorphPoint.
  /// </summary>
  public override object Deform(Point2d instance, Rhino.Geometry.SpaceMorph morph) {
    var point = instance.To3d();
    point = morph.MorphPoint(point);
    return point.To2d();
  }
}
