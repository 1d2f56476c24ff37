/*
 * Provides Grasshopper's general handling of Line values: comparison, display text, storage,
 * validation, parsing of typed text, interactive picking and conversion to geometry, plus measures
 * such as boxes and nearest or furthest points. Write stores the two endpoints in a child writer
 * at the given location, and Read looks for the same two keys there, so both methods depend on
 * IoPoint0Key and IoPoint1Key. Parse binds its text against the shared _syntax table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Rhino.Collections;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using Rhino.Input.Custom;

namespace Grasshopper2.Types.Assistants
{
  public sealed class LineTypeAssistant : TypeAssistant<Line>
  {
    private const string IoPoint0Key = "a";
    private const string IoPoint1Key = "b";
    
    public override IIcon Icon { get; } = StandardIcons.Parameters.Line;
    
    public LineTypeAssistant()
      : base("line")
    {
    }

    public override bool Same(Line a, Line b) => a.Equals(b);

    /// <summary>
    /// Lines are ordered by length alone, so two different lines of equal length compare as equal.
    /// </summary>
    public override int Sort(Line a, Line b) => a.Length.CompareTo(b.Length);

    public override Prose.Text Text(Line instance) => Prose.Text.Create("curve length:", instance.Length,
      " start:", instance.From, " end:", instance.To);

    /// <summary>
    /// Line is a struct, so returning the parameter already gives an independent copy.
    /// </summary>
    public override Line Copy(Line instance) => instance;

    public override void Draw(Pear<Line> pear, DisplayBag bag) => bag.AddCurve(pear);

    public override bool Write(IWriter writer, Name location, Line instance)
    {
      // The endpoints go into a child writer named by location, not into the writer that was
      // passed in.
      writer = writer.CreateWriter(location);
      writer.Point3d(IoPoint0Key, instance.From);
      writer.Point3d(IoPoint1Key, instance.To);
      return true;
    }

    public override bool Read(IReader reader, Name location, out Line instance)
    {
      reader = reader.FindReader(location);
      // A missing child reader or a missing endpoint key means there is no line. The method
      // returns false with a default value.
      if (reader == null || !reader.HasItem(IoPoint0Key) || !reader.HasItem(IoPoint1Key))
      {
        instance = default;
        return false;
      }
      
      var p0 = reader.Point3d(IoPoint0Key);
      var p1 = reader.Point3d(IoPoint1Key);
      instance = new Line(p0, p1);
      return true;
    }

    public override bool Test(Line instance, out string invalidReason)
    {
      if (instance.IsValid)
      {
        invalidReason = null;
        return true;
      }

      // For an invalid line the reasons are collected into a sentence. The method reports success
      // only if that sentence ends up empty.
      var sentence = new Sentence();
      Validity.Describe(sentence, instance);
      invalidReason = (string)sentence;
      return sentence.Count == 0;
    }

    public override string DescribePrimary(Pear<Line> pear) => Format(pear.Item);

    public override string DescribeSecondary(Pear<Line> pear)
    {
      // Referenced lines are labelled as such before validity or length are checked.
      if (pear.Meta.HasReferenceId())
        return "referenced";

      if (!pear.Item.IsValid)
        return "invalid";
      
      // Lengths below 1e-32 are shown as point-like rather than as a tiny number.
      if (pear.Item.Length < 1e-32)
        return "point-like";

      return "l:" + FormatMin.Format(pear.Item.Length);
    }

    public override string Format(Line instance)
    {
      var f11 = FormatMin.Format(instance.FromX);
      var f21 = FormatMin.Format(instance.FromY);
      var f31 = FormatMin.Format(instance.FromZ);
      var f12 = FormatMin.Format(instance.ToX);
      var f22 = FormatMin.Format(instance.ToY);
      var f32 = FormatMin.Format(instance.ToZ);
      
      // When both Z values are within 1e-8 of zero, only X and Y are printed.
      if (Math.Abs(instance.FromZ) < 1e-8 && Math.Abs(instance.ToZ) < 1e-8) 
        return "a:(" + f11 + ", " + f21 + ") b:(" + f12 + ", " + f22 + ")";
      
      return "a:(" + f11 + ", " + f21 + ", " + f31 + ") b:(" + f12 + ", " + f22 + ", " + f32 + ")";      
    }

    public override Result<Line> Parse(string constructor, string text, Pear<Line> existing)
    {
      // With no existing value, the starting line is a unit line from the origin along world Z. If
      // a later step fails, the partly updated line is returned with the error.
      var line = existing?.Item ?? new Line(Point3d.Origin, Point3d.Origin + Vector3d.ZAxis);
      // The outer brackets are stripped via Reduced.InnerContent, and the arguments are matched to
      // _syntax. args[2] is null when no length was given.
      if (!Interpret.Bind(Fragments.Create(text).Reduced.InnerContent, _syntax, out var args, out Result<Line> failure))
        return failure;

      var start = Interpret.Point3(args[0].Value);
      if(!start.Success)
        return start.WithValue(line);
          
      line.From = start.Value;
      var end = Interpret.Point3(args[1].Value);
      if(!end.Success)
        return end.WithValue(line);
          
      line.To = end.Value;
      if (args[2] != null)
      {
        var length = Interpret.Number(args[2].Value);
        if(!length.Success)
          return length.WithValue(line);
        
        // A line whose ends coincide within 1e-12 has no direction, so asking for a non-zero
        // length is an error. A length of 0 is allowed.
        if (length.Value != 0.0 && line.From.EpsilonEquals(line.To, 1e-12))
          return Result<Line>.Fail("Zero length lines cannot be constrained to a length.", text);
        
        // The end is rebuilt from the start along the original direction. For example, start
        // (0,0,0), end (3,4,0) and length 10 give an end of (6,8,0); a negative length points the
        // line the other way.
        line = new Line(line.From, line.UnitTangent * length.Value);
      }

      return Result<Line>.Succeed(line, text);
    }

    public override IEnumerable<string> Constructors
    {
      get
      {
        yield return "ln";
        yield return "line";
      }
    }

    public override BoundingBox BoundingBox(Line instance)
    {
      if (instance.IsValid)
      {
        var minx = Math.Min(instance.From.X, instance.To.X);
        var maxx = Math.Max(instance.From.X, instance.To.X);
        var miny = Math.Min(instance.From.Y, instance.To.Y);
        var maxy = Math.Max(instance.From.Y, instance.To.Y);
        var minz = Math.Min(instance.From.Z, instance.To.Z);
        var maxz = Math.Max(instance.From.Z, instance.To.Z);
        // The box is built from the component-wise minima and maxima of the two endpoints.
        return new BoundingBox(minx, miny, minz, maxx, maxy, maxz);
      }

      return Rhino.Geometry.BoundingBox.Unset;
    }

    public override BoundingBox TransformBox(Line instance, Transform transformation)
    {
      // t is a separate struct copy, so transforming it leaves instance untouched.
      var t = instance;
      t.Transform(transformation);
      return t.BoundingBox;
    }

    public override bool Length(Line instance, out double length)
    {
      if (instance.IsValid)
      {
        length = instance.Length;
        return true;
      }

      length = double.NaN;
      return false;
    }

    public override bool Area(Line instance, out double area)
    {
      if (instance.IsValid)
      {
        // The reported area is the length squared, and the volume below is the length cubed. For
        // example, a length of 3 gives 9 and 27.
        area = instance.Length * instance.Length;
        return true;
      }
      
      area = double.NaN;
      return false;
    }

    public override bool Volume(Line instance, out double volume)
    {
      if (instance.IsValid)
      {
        volume = instance.Length * instance.Length * instance.Length;
        return true;
      }

      volume = double.NaN;
      return false;
    }

    public override bool ClosestPoint(Line instance, Point3d locus, out Point3d site)
    {
      // Passing true limits the result to the segment instead of the infinite line.
      site = instance.ClosestPoint(locus, true);
      return site.IsValid;
    }

    public override bool FurthestPoint(Line instance, Point3d locus, out Point3d site)
    {
      if (!instance.IsValid || !locus.IsValid)
      {
        site = Point3d.Origin;
        return false;
      }

      // On a segment the furthest point is always an endpoint. On a tie, To is chosen.
      var frontSquared = instance.From.DistanceToSquared(locus);
      var backSquared = instance.To.DistanceToSquared(locus);
      if (frontSquared > backSquared)
        site = instance.From;
      else
        site = instance.To;

      return true;
    }

    public override bool Pick(Pear<Line> existing, out Pear<Line> pear)
    {
      // Zero-length picks are rejected and all variations of the line getter are enabled. Any
      // metadata from the existing value is carried over to the new pear.
      var get = new GetLine { AcceptZeroLengthLine = false };
      get.EnableAllVariations(true);
      if (get.Get(out var line) == Result.Success)
      {
        pear = Pear<Line>.Create(line, existing?.Meta);
        return true;
      }

      pear = null;
      return false;
    }

    public override IEnumerable<GeometryBase> ToGeometry(Pear<Line> pear)
    {
      // An invalid line yields no geometry at all, rather than a null entry.
      if (pear.Item.IsValid)
        yield return new LineCurve(pear.Item);
    }

    public override object Transform(Line instance, Transform matrix)
    {
      // instance is a copy, so the caller's line is unchanged. The transformed copy is returned
      // boxed as an object.
      instance.Transform(matrix);
      return instance;
    }

    public override object Deform(Line instance, SpaceMorph morph)
    {
      // Morphing needs a curve object, so the line becomes a NURBS curve and the result is that
      // curve, not a Line. Null means the morph failed.
      var curve = instance.ToNurbsCurve();
      return morph.Morph(curve) ? curve : null;
    }

    /// <summary>
    /// Each entry gives a display name followed by the aliases that typed text may use. The entry
    /// order sets the args indices that Parse reads.
    /// </summary>
    private static readonly ArgumentSyntax[] _syntax =
    {
      ArgumentSyntax.Required("line start", "a", "s", "start", "from"),
      ArgumentSyntax.Required("line end", "b", "e", "end", "to"),
      ArgumentSyntax.Optional("line length", "l", "length", "span"),
    };
  }
}
