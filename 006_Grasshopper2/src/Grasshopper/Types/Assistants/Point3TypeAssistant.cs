/*
 * Adapts RhinoCommon's Point3d to the TypeAssistant framework: equality, ordering, formatting and
 * parsing, persistence, validity, display, interactive picking and geometric queries for 3D
 * points. Metadata may carry a Rhino object id: Pick stores it when the user references an
 * existing point, Link reads it to fetch the current location from the document, and
 * DescribeSecondary marks such points as referenced. Parsing accepts two or three coordinates,
 * filling a missing Z with zero. Spatial queries treat the point as a zero-size object that is its
 * own bounding box and its own closest and furthest site.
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

public class Point3TypeAssistant : TypeAssistant<Point3d> {

  public Point3TypeAssistant() : base("Point") { }

  /// <summary>
  /// Equality and ordering delegate to Point3d.Equals and CompareTo.
  /// </summary>
  public override bool Same(Point3d a, Point3d b) => a.Equals(b);

  public override int Sort(Point3d a, Point3d b) => a.CompareTo(b);

  public override Prose.Text Text(Point3d instance) => Prose.Text.Create("point:", instance);

  /// <summary>
  /// Point3d is a struct, so returning the argument already copies it.
  /// </summary>
  public override Point3d Copy(Point3d instance) => instance;

  /// <summary>
  /// Looks up the stored reference id; if it still resolves to a Rhino point object, a fresh pear
  /// takes that object's current location and the original metadata.
  /// </summary>
  public override bool Link(Pear<Point3d> existing, out IPear relinked, Rhino.RhinoDoc document) {
    if (existing.Meta.HasReferenceId(out var id)) {
      var ro = document.Objects.FindId(id);
      if (ro?.Geometry is Rhino.Geometry.Point point) {
        relinked = Garden.Pear(point.Location, existing.Meta);
        return !relinked.IsEmpty;
      }
    }

    // Without an id, or when the object is gone or is no longer a point, the original pear is
    // returned with false.
    relinked = existing;
    return false;
  }

  public override IDisplayProxy Show(Pear<Point3d> pear) {
    var alt = (string?)null;
    if (!pear.IsEmpty) {
      // Round-trip formatting exposes every digit; it becomes a subscript only when it differs
      // from Format's output.
      alt = string.Format("({0:R}, {1:R}, {2:R})", pear.Item.X, pear.Item.Y, pear.Item.Z);
      if (string.Equals(alt, this.Format(pear.Item))) {
        alt = null;
      }
    }

    return new DefaultDescriptionDisplayProxy<Point3d>(pear, this.DescribeLazyBoth(pear)) { Subscript = alt };
  }

  public override bool Write(IWriter writer, Name location, Point3d instance) {
    writer.Point3d(location, instance);
    return true;
  }

  /// <summary>
  /// An absent item gives default, the origin, and false.
  /// </summary>
  public override bool Read(IReader reader, Name location, out Point3d instance) {
    if (reader.HasItem(location)) {
      instance = reader.Point3d(location);
      return true;
    }

    instance = default;
    return false;
  }

  /// <summary>
  /// Invalid points fail with an empty reason string.
  /// </summary>
  public override bool Test(Point3d instance, out string? invalidReason) {
    if (instance.IsValid) {
      invalidReason = null;
      return true;
    }

    invalidReason = string.Empty;
    return false;
  }

  /// <summary>
  /// Uses _formatLow for the description, while Format uses _formatMid.
  /// </summary>
  public override string DescribePrimary(Pear<Point3d> pear) {
    var x = _formatLow.Format(pear.Item.X);
    var y = _formatLow.Format(pear.Item.Y);
    var z = _formatLow.Format(pear.Item.Z);
    return $"({x}, {y}, {z})";
  }

  public override string? DescribeSecondary(Pear<Point3d> pear) {
    // 'invalid' takes precedence over 'referenced'; null means there is nothing to add.
    if (!pear.Item.IsValid) {
      return "invalid";
    }

    if (pear.Meta.HasReferenceId()) {
      return "referenced";
    }

    return null;
  }

  public override string Format(Point3d instance) {
    var x = _formatMid.Format(instance.X);
    var y = _formatMid.Format(instance.Y);
    var z = _formatMid.Format(instance.Z);
    return $"({x}, {y}, {z})";
  }

  public override bool Parse(string text, out Point3d instance, out ParseFailure failure) => TryParse(text, out instance, out failure);

  /// <summary>
  /// Attempts to parse 3-tuple coordinate notation.
  /// </summary>
  /// <param name="text">The text to parse.</param>
  /// <param name="point">A point, if parsing succeeds, otherwise <see cref="Point3d.Unset"/>.</param>
  /// <param name="failure">Information about the failure, if parsing fails, otherwise null.</param>
  /// <returns>True if parsing succeeded, otherwise false.</returns>
  public static bool TryParse(string text, out Point3d point, out ParseFailure failure) {

    // point stays Unset on every failure path.
    point = Point3d.Unset;

    text ??= string.Empty;
    text = text.RemoveSurroundingBraces('(', ')', " ");
    text = text.RemoveSurroundingBraces('[', ']', " ");
    text = text.RemoveSurroundingBraces('{', '}', " ");

    // Two or three parts are accepted; with two, coordinates[2] keeps its initial zero, so '1,2'
    // parses to (1,2,0).
    var parts = text.Split(',');
    if (parts.Length == 1) {
      failure = new ParseFailure("Coordinate notation must consist of two or three comma-separated numeric values.", 0, text.Length - 1);
      return false;
    }

    if (parts.Length > 3) {
      failure = new ParseFailure("Coordinate notation must consist of no more than three comma-separated numeric values.", 0, text.Length - 1);
      return false;
    }

    var coordinates = new double[3];
    var start = 0;

    // start accumulates each part's length plus its comma to give the failure span; for '1,2,q'
    // the bad part spans 4 to 5.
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
    point = new Point3d(coordinates[0], coordinates[1], coordinates[2]);
    return true;
  }

  /// <summary>
  /// Follows the 2D pick flow but without a plane constraint: click a point, or switch to Reference
  /// to select a Rhino point object and back again with Coordinate.
  /// </summary>
  public override bool Pick(Pear<Point3d> existing, out Pear<Point3d> pear) {
    pear = default;
    GetPoint point;
    GetObject reference;
    do {
      point = new GetPoint();
      // A valid existing point becomes the base point, with a rubber-band line drawn from it.
      if (!existing.IsEmpty) {
        if (existing.Item.IsValid) {
          point.SetBasePoint(existing.Item, false);
          point.DrawLineFromPoint(existing.Item, true);
        }
      }

      point.SetCommandPrompt("Pick a point.");
      point.AddOption("Reference");
      switch (point.Get()) {
        case GetResult.Point: {
            pear = new Pear<Point3d>(point.Point());
            return true;
          }

        case GetResult.Option: {
            // Any option other than Reference abandons the pick.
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
            // The picked object's id goes into the metadata, so Link can later refresh this value
            // from the document.
            pear = new Pear<Point3d>(met.Point().Location, MetaData.Empty.AddRhinoId(met.ObjectId));
            return true;
          }

        case GetResult.Option:
          break;

        // Cancel or any other result ends the pick with nothing.
        default:
          return false;
      }

    } while (reference.Option().EnglishName == "Coordinate"); // Don't use != here. Magic `Null` value.

    // Reached when selection ends on an option other than Coordinate.
    return false;
  }

  public override BoundingBox BoundingBox(Point3d instance) => new BoundingBox(instance, instance);

  /// <summary>
  /// point is a by-value copy, so transforming it leaves the caller's value untouched, and the box
  /// holds only the transformed point.
  /// </summary>
  public override BoundingBox TransformBox(Point3d instance, Rhino.Geometry.Transform transformation) {
    var point = instance;
    point.Transform(transformation);
    return new BoundingBox(point, point);
  }

  /// <summary>
  /// Length and Area are zero for valid points and NaN with false otherwise; Volume is zero and
  /// true regardless.
  /// </summary>
  public override bool Length(Point3d instance, out double length) {
    if (instance.IsValid) {
      length = 0;
      return true;
    }

    length = double.NaN;
    return false;
  }

  public override bool Area(Point3d instance, out double area) {
    if (instance.IsValid) {
      area = 0;
      return true;
    }

    area = double.NaN;
    return false;
  }

  public override bool Volume(Point3d instance, out double volume) {
    volume = 0;
    return true;
  }

  /// <summary>
  /// locus is ignored: the point itself is both the nearest and the furthest site; ClosestPoint
  /// fails for invalid points, FurthestPoint never does.
  /// </summary>
  public override bool ClosestPoint(Point3d instance, Point3d locus, out Point3d site) {
    site = instance;
    return site.IsValid;
  }

  public override bool FurthestPoint(Point3d instance, Point3d locus, out Point3d site) {
    site = instance;
    return true;
  }

  public override IEnumerable<GeometryBase> ToGeometry(Pear<Point3d> pear) {
    // Invalid points yield no geometry.
    if (pear.Item.IsValid) {
      yield return new Point(pear.Item);
    }
  }

  public override void Draw(Pear<Point3d> pear, PreviewBag bag) {
    bag.AddPoint(pear);
  }

  /// <summary>
  /// Point3d.Transform changes the by-value parameter in place, and that changed value is returned
  /// boxed as object.
  /// </summary>
  public override object Transform(Point3d instance, Rhino.Geometry.Transform matrix) {
    instance.Transform(matrix);
    return instance;
  }

  /// <summary>
  /// MorphPoint returns the deformed point, which replaces the parameter before it is returned.
  /// </summary>
  public override object Deform(Point3d instance, Rhino.Geometry.SpaceMorph morph) {
    instance = morph.MorphPoint(instance);
    return instance;
  }
}
