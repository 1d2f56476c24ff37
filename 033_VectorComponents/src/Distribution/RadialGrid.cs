/*
 * Builds a polar grid on a plane: Process turns the circle count, size and metric into a list of
 * ring radii starting at 0, and Create turns those radii into nodes, cell outlines, spokes and
 * rings. Each item is tagged with integer metadata under the "R" key (spoke index) and the "C" key
 * (ring index). Depending on the Structure setting from the base class, points and cells are
 * output either flat or grafted into one branch per ring or per spoke using those tags. Spokes and
 * rings are always output flat.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.UI;

using GH = Grasshopper2.Eto.Drawing;

using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace VectorComponents.Distribution
{
  [IoId("00000000-b570-4f8c-8573-e76b15a5d46d")]
  [Author("ObleDor")]
  public sealed class RadialGrid : ModularGridComponent
  {

    #region Metadata keys

    public const string RadialName    = "R";
    public const string ConcentricName = "C";

    #endregion

    #region Structors

    public RadialGrid() : base(new Nomen("Radial Grid", "Generate a two-dimensional grid consisting of radial lines and concentric circles.", "Vector", "Spread", 0, Rank.Obscure)) { }
    public RadialGrid(IReader reader) : base(reader) { }

    #endregion

    #region Options

    protected override void AddInputs(ModularInputAdder inputs)
    {
      inputs.RegularAdder.AddPlane("Plane", "Pl", "Grid origin and orientation plane.").Set(Plane.WorldXY);
      inputs.RegularAdder.AddInteger("Lines", "Ln", "Number of radial spokes.").Set(12);
      inputs.RegularAdder.AddNumber("Circles", "Cn", "Number of concentric circles.").Set(5d);
      inputs.RegularAdder.AddNumber("Size", "Sz", "Size unit value.").Set(1d);
      inputs.RegularAdder.AddEnum<RadialUnitMetric>("Metric", "Mt", "Metric to apply to the size value.", RadialUnitMetric.Length);
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      // The point output starts with its preview hidden.
      var pointOU = (DocumentObject)outputs.RegularAdder.AddPoint("Points", "Pt", "Points on the grid. Point structuring (flat, radial, or concentric) can be modified from the component menu.", Access.Twig);
      pointOU.Display = ObjectDisplay.Hidden;

      outputs.RegularAdder.AddCurve("Cells", "Cl", "Grid cell outlines. Cell structuring (flat, radial, or concentric) can be modified from the component menu.", Access.Twig);

      outputs.AddHiddenLine("Lines", "Ln", "Radial lines.", "Grid Elements", GH.OpenColor.Teal6, Access.Twig);
      outputs.AddHiddenCircle("Circles", "Ci", "Concentric circles.", "Grid Elements", GH.OpenColor.Yellow7, Access.Twig);
    }
    /// <summary>
    /// Only the points and cells outputs follow the flat, rings or spokes structure option.
    /// </summary>
    protected override IEnumerable<int> StructureOutputIndices { get { yield return 0; yield return 1; } }
    protected override string RowsName => "Rings";
    protected override string ColumnsName => "Spokes";
    protected override string RowsInfo => "concentric rings";
    protected override string ColumnsInfo => "radial spokes";

    #endregion

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Plane plane);
      access.GetItem(1, out int count);
      access.GetItem(2, out double circles);
      access.GetItem(3, out double unit);
      access.GetItem(4, out RadialUnitMetric metric);

      access.RectifyPositive(ref count, "lines");
      access.RectifyPositive(ref circles, "circles");
      access.RectifyPositive(ref unit, "unit");

      // A fractional circle count adds one partial ring. Example with the Length metric and size
      // 1: 2.5 circles gives radii 0, 1, 2, 2.5.
      int r = (int)circles.IntegralPart();
      double R = circles.FractionalPart();

      var keepLast = true;
      // Fractions within 1e-6 of 1 count as a whole extra ring, and fractions within 1e-6 of 0 add
      // no partial ring; both guard against floating-point residue such as 4.9999999.
      if (R > 0.999999)
      {
        r++;
        keepLast = false;
      }
      else if (R < 0.000001)
      {
        keepLast = false;
      }

      // Slot 0 holds radius 0 for the centre, so r rings need r+1 entries.
      var radii = new double[r + 1]; // store radii of concentric circles

      radii[0] = 0; // middle point

      for (int i = 1; i < radii.Length; i++)
      {
        var radius = radii[i - 1];

        if (metric == RadialUnitMetric.Area)
          radius = NextAreaRadius(radius, count, unit);
        else
          radius += unit;

        radii[i] = radius;
      }

      if (keepLast)
      {
        var last = radii.Last();

        // The partial ring uses the same metric with the size scaled by the fraction.
        if (metric == RadialUnitMetric.Area)
          last = NextAreaRadius(last, count, unit * R);
        else
          last += unit * R;

        radii = radii.Append(last);
      }

      List<Pear<Point3d>> nodes;
      List<Pear<PolyCurve>> cells;
      List<Pear<Line>> lines;
      List<Pear<Circle>> rings;

      Create(plane, count, radii, RadialName, ConcentricName, out nodes, out cells, out lines, out rings);

      // Rings grafts by the "C" tag, giving one branch per ring, and Columns grafts by the "R"
      // tag, giving one branch per spoke. The iteration index is prefixed to keep paths from
      // separate solutions apart.
      switch (Structure)
      {
        case GridStructure.Flat:
          access.SetTwig(0, Garden.TwigFromPears(nodes));
          access.SetTwig(1, Garden.TwigFromPears(cells));
          break;

        case GridStructure.Rows:
          Tree<Point3d> nodesT = Garden.TreeFromTwigs(nodes.GraftIntegersInMetaData(ConcentricName));
          Tree<PolyCurve> cellsT = Garden.TreeFromTwigs(cells.GraftIntegersInMetaData(ConcentricName));
          access.SetTree(0, nodesT.WithPathPrefix(access.Index));
          access.SetTree(1, cellsT.WithPathPrefix(access.Index));
          break;

        case GridStructure.Columns:
          Tree<Point3d> nodesT2 = Garden.TreeFromTwigs(nodes.GraftIntegersInMetaData(RadialName));
          Tree<PolyCurve> cellsT2 = Garden.TreeFromTwigs(cells.GraftIntegersInMetaData(RadialName));
          access.SetTree(0, nodesT2.WithPathPrefix(access.Index));
          access.SetTree(1, cellsT2.WithPathPrefix(access.Index));
          break;
      }

      access.SetTwig(2, Garden.TwigFromPears(lines));
      access.SetTwig(3, Garden.TwigFromPears(rings));
    }

    /// <summary>
    /// Returns the radius whose disc exceeds the inner disc by area·lines, so each of the lines
    /// sectors of the new band has the given area; the constant is 1/π. Example: inner 0, 12 lines,
    /// area 1 gives √(12/π) ≈ 1.954.
    /// </summary>
    private static double NextAreaRadius(double inner, int lines, double area)
    {
      area *= lines; // full area multiplied by line count
      return Maths.Sqrt((Math.PI * inner * inner + area) * 0.3183098861837907);
    }

    /// <param name="concentricKey">Metadata key name for circular index.</param>
    internal static void Create
    (
      Plane                                   plane,
      int                                     lineCount,
      double[]                                circleRadii,
      string                                  radialKey,
      string                                  concentricKey,
      out List<Pear<Point3d>>                 nodes,
      out List<Pear<PolyCurve>>               cells,
      out List<Pear<Line>>                    lines,
      out List<Pear<Circle>>                  rings
    )
    {
      nodes   = new List<Pear<Point3d>>();
      cells   = new List<Pear<PolyCurve>>();
      lines   = new List<Pear<Line>>();
      rings   = new List<Pear<Circle>>();

      // A radius below 1e-6 yields a single centre node tagged 0/0 and no ring; any other radius
      // yields a ring plus one node per spoke.
      for (int i = 0; i < circleRadii.Length; i++)
      {
        if (circleRadii[i] < 1e-06)
          nodes.Add(Pear<Point3d>.Create(plane.Origin, MetaData.Empty.Add(radialKey, 0).Add(concentricKey, 0)));
        else
          AppendNodesAndRings(new Circle(plane, circleRadii[i]), i, nodes, rings);
      }

      // One band of cells lies between each pair of consecutive radii, so n radii give n−1 bands.
      for (int i = 0; i < circleRadii.Length - 1; i++)
      {
        Circle circleC = new Circle(plane, circleRadii[i]);          
        Circle circleO = new Circle(plane, circleRadii[i + 1]);

        AppendCells(circleC, circleO, i, cells);
      }

      // Spokes run from the first radius to the last; with Process's radii they start at the
      // centre.
      var innR = circleRadii[0]; // inner radius
      var outR = circleRadii.Last(); // outer radius

      // radial lines
      for (int i = 0; i < lineCount; i++)
      {
        var interval = 2d * Math.PI * i / lineCount; // polar angle

        Point3d ptStart = plane.PointAt(innR * Math.Cos(interval), innR * Math.Sin(interval));
        Point3d ptEnd   = plane.PointAt(outR * Math.Cos(interval), outR * Math.Sin(interval));

        Line line = new Line(ptStart, ptEnd);
        lines.Add(Pear<Line>.Create(line, MetaData.Empty.Add(radialKey, i)));
      }

      void AppendNodesAndRings(Circle circle, int concentricIndex, List<Pear<Point3d>> ns, List<Pear<Circle>> rs)
      {
        var meta = MetaData.Empty.Add(concentricKey, concentricIndex);

        rs.Add(Pear<Circle>.Create(circle, meta));

        for (int i = 0; i < lineCount; i++)
        {
          // Node angles match the spoke angles in Create, so node k lies on spoke k.
          Double phi = 2 * Math.PI * ((Double)i / (Double)lineCount);

          var node = circle.PointAt(phi);

          ns.Add(Pear<Point3d>.Create(node, meta.Add(radialKey, i)));
        }
      }

      void AppendCells(Circle inner, Circle outer, int concentricIndex, List<Pear<PolyCurve>> cs)
      {
        var meta = MetaData.Empty.Add(concentricKey, concentricIndex);

        // A single spoke cannot split a band into sectors, so the whole annulus (or disc, when the
        // inner radius is near zero) becomes one cell tagged spoke 0.
        if (lineCount == 1)
        {
          PolyCurve pc = new PolyCurve();
          
          if (inner.Radius < 1e-06)
          {
            pc.Append(new ArcCurve(outer));
          }
          else
          {
            // The spoke segment is added only when the two radii are more than 64 representable
            // doubles apart, so equal or nearly equal radii give no near-zero-length line.
            if (inner.Radius.NumbersBetween(outer.Radius) > 64u) pc.Append(new Line(inner.PointAt(0), outer.PointAt(0)));
            pc.Append(new Arc(outer, new Interval(0, Math.PI)));
            pc.Append(new Arc(outer, new Interval(Math.PI, Math.PI * 2)));
            if (inner.Radius.NumbersBetween(outer.Radius) > 64u) pc.Append(new Line(outer.PointAt(0), inner.PointAt(0)));
            if (inner.Radius > 1e-12)
            {
              // The inner circle is traversed backwards over two halves so the outline returns to
              // its start.
              pc.Append(new Arc(inner, new Interval(Math.PI * 2, Math.PI)));
              pc.Append(new Arc(inner, new Interval(Math.PI, 0)));
            }
          }
          
          meta = meta.Add(radialKey, 0);
          cs.Add(Pear<PolyCurve>.Create(pc, meta));
          return;
        }

        for (int i = 0; i < lineCount; i++)
        {
          Double p0 = 2 * Math.PI * ((i + 0d) / lineCount);
          Double p1 = 2 * Math.PI * ((i + 1d) / lineCount);

          PolyCurve pc = new PolyCurve();
          // Each cell is a closed loop: out along spoke p0, along the outer arc to p1, back along
          // spoke p1 and back along the inner arc. With a zero inner radius the inner arc is
          // omitted, leaving a pie wedge.
          if (inner.Radius.NumbersBetween(outer.Radius) > 64u) pc.Append(new Line(inner.PointAt(p0), outer.PointAt(p0)));
          pc.Append(new Arc(outer, new Interval(p0, p1)));
          if (inner.Radius.NumbersBetween(outer.Radius) > 64u) pc.Append(new Line(outer.PointAt(p1), inner.PointAt(p1)));
          if (inner.Radius > 1e-12) pc.Append(new Arc(inner, new Interval(p1, p0)));

          var cellMeta = meta.Add(radialKey, i);
          cs.Add(Pear<PolyCurve>.Create(pc, cellMeta));
        }
      }
    }
  }
}
