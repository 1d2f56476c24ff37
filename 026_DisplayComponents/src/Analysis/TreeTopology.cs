/*
 * Draws a data tree as a 3D diagram: a Bézier curve and a path-labelled dot for every node of the
 * path hierarchy. Root nodes sit on circles spread over a half sphere. The children of each node
 * are packed hexagonally inside its circle and pushed outward, so each deeper level lies further
 * from the centre. Nodes are coloured by their path index on a gradient, and nodes whose path does
 * not exist in the tree are dashed. All geometry is built around a unit start circle at z = -1,
 * then moved onto the chosen plane and scale.
 */
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Runtime;

namespace DisplayComponents.Analysis;

[IoId("00000000-c501-48c2-b3fa-cba04a8b14cd")]
[Author("ObleDor")]
public sealed class TreeTopology : Component, IPinCushion
{
  public TreeTopology()
    : base(new Nomen("Tree Diagram",
      "Draw a diagrammatical representation of a data tree.",
      "Display", "Analysis",
      rank: Rank.Normal)) { }
  public TreeTopology(IReader reader)
    : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddGeneric("Tree", "Tr", "Tree to diagram.", Access.Tree);
    inputs.AddPlane("Plane", "Pl", "Orientation plane for diagram.")
      .Set(Plane.WorldXY);
    inputs.AddNumber("Scale", "Sc", "Diagram scaling factor.")
      .Set(5.0);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddCurve("Twigs", "Tw", "Twig curves.", Access.Twig);
    outputs.AddDot("Paths", "Pt", "Twig paths.", Access.Twig);
  }

  /// <summary>
  /// Declares the display-gradient pin; Process falls back to the Phase gradient when the pin gives
  /// no value.
  /// </summary>
  public IEnumerable<System.Guid> SupportedPins
  {
    get { yield return DisplayGradientPin.Id; }
  }

  protected override void Process(IDataAccess access)
  {
    access.GetITree(0, out var tree);
    access.GetItem(1, out Plane basePlane);
    access.GetItem(2, out double scale);
    if (!access.GetItem(DisplayGradientPin.Id, out Gradient gradient))
      gradient = StandardGradients.Phase;

    var root = tree.Paths.ToNodeHierarchy();

    // A Fibonacci half-sphere point set gives one evenly spread direction per root node, and the
    // circles placed on those points become the root discs.
    PseudoRandom.FibonacciHalfSphere(root.Count, out var uCoordinates, out var vCoordinates, out var wCoordinates);
    var rootCircles = PseudoRandom.CirclesOnSphericalPoints(
      uCoordinates, vCoordinates, wCoordinates, access.Solution.Token, 1.0);
    for (int i = 0; i < root.Count; i++)
      Recurse(root[i], new Circle(new Point3d(0.0, 0.0, -1.0), 1.0), rootCircles[i]);
    // Gradient positions run from 0 to the last path index, so node colours follow the order of
    // paths in the tree.
    gradient = gradient.Remap(0.0, tree.PathCount - 1);
    foreach (var node in root.AllNodes)
    {
      int index = tree.Paths.Index(node.Path);
      if (index >= 0)
        node.DiagramColour = gradient.ColourAt(index);
    }
    root.ResolveColour();

    var twigs = new List<Pear<Curve>>();
    var paths = new List<Pear<TextDot>>();
    var x = Transform.Translation(0.0, 0.0, 1.0);
    var y = Transform.Scale(Point3d.Origin, scale);
    // Transforms compose right to left: first lift by 1 in z, then scale about the origin, then
    // map world XY onto the base plane.
    var z = Transform.PlaneToPlane(Plane.WorldXY, basePlane) * y * x;
    foreach (var node in root.AllNodes)
    {
      var meta = MetaData.Empty.Add(StandardNames.Display.Colour, node.DiagramColour);
      // Nodes created only as ancestors have no real path in the tree and are drawn dashed.
      if (!tree.Paths.Exists(node.Path))
        meta = meta.Add(StandardNames.Display.Dashes, "short");

      node.DiagramCurve?.Transform(z);
      node.DiagramDot?.Transform(z);
      twigs.Add(Garden.Pear<Rhino.Geometry.Curve>(node.DiagramCurve!, meta));
      paths.Add(Garden.Pear<TextDot>(node.DiagramDot!, meta));
    }

    access.SetTwig(0, Garden.TwigFromPears(twigs));
    access.SetTwig(1, Garden.TwigFromPears(paths));

    // The inner handles point along each circle's normal, with a length of half the distance
    // between the centres, so curves leave and enter the discs perpendicular to them.
    static Curve Bezier(Circle circleA, Circle circleB)
    {
      // Create a standard Bézier curve with four control points.
      var scale = 0.5 * circleA.Center.DistanceTo(circleB.Center);
      return Curve.CreateControlPointCurve(
        [
          circleA.Center,
          circleA.Center + scale * circleA.Normal,
          circleB.Center - scale * circleB.Normal,
          circleB.Center
        ], 3);
    }

    // Assigns the node's curve and its dot at the curve end, then places the children on discs
    // inside this one and recurses, using this disc as their starting circle.
    void Recurse(PathNode node, Circle parent, Circle disc)
    {
      var curve = Bezier(parent, disc);
      node.DiagramCurve = curve;
      node.DiagramDot = new TextDot(node.Path.ToString(string.Empty, string.Empty, ";"), curve.PointAtEnd);

      if (node.Count > 0)
      {
        var circles = PseudoRandom.CirclesOnDiscHexagonal(disc, node.Count, access.Solution.Token);
        for (int i = 0; i < circles.Length; i++)
        {
          var circleDisc = circles[i];

          var direction = new Vector3d(circleDisc.Center.X, circleDisc.Center.Y, circleDisc.Center.Z);
          direction.Unitize();
          // The direction from the origin to the child's centre is scaled to length Path.Length +
          // 1, and the radius grows by the same factor; children of a node with a 2-element path
          // land 3 units out.
          direction *= node.Path.Length + 1.0;

          circleDisc.Plane = new Plane(Point3d.Origin + direction, direction);
          circleDisc.Radius *= node.Path.Length + 1.0;
          Recurse(node[i], disc, circleDisc);
        }
      }
    }
  }
}
