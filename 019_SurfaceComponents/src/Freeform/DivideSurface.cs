/*
 * Divides a surface, Brep or SubD into a grid of samples and outputs points, normals, frames and
 * surface loci as data trees, plus an optional graph linking neighbouring samples. Process reads
 * and clamps the inputs, builds a GridSink that records which optional outputs are visible, then
 * sends SubDs to DivideSubD and converts anything else to a Brep whose faces each go to
 * DivideFace. Both dividers push one row of samples per branch into the sink with AddRow, register
 * graph nodes with AddNode and link them with AddGridEdges; Emit writes everything once at the
 * end. For SubDs, QuadCells and NgonCells build keyed sample cells, and SubDOwnership picks the
 * single face that creates each node shared along a boundary. Saved components with four outputs
 * are migrated by VariableParameterMaintenance and RestoreLegacyVisibility, which insert Frames at
 * index 2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Rhino.Display;
using Rhino.Geometry;

namespace SurfaceComponents.Freeform;

[IoId("00000000-506d-4f8c-8b37-587e793c4971")]
[Author("EvvaLia")]
public sealed class DivideSurface : ModularComponent
  {
  #region build
  /// <summary>
  /// Output indices used by Emit and by the visibility checks; they follow the order in AddOutputs,
  /// with Frames at 2.
  /// </summary>
  const int PointsIndex = 0;
  const int NormalsIndex = 1;
  const int FramesIndex = 2;
  const int LociIndex = 3;
  const int GraphIndex = 4;

  public DivideSurface()
    : base(new Nomen("Divide Surface", "Divide a surface into a grid of UV points.", "Surface", "Modifier", 1, Rank.Important))
    {
    }

  /// <summary>
  /// After the base reads the saved state, visibility stored in the older four-output form is
  /// mapped onto the current outputs.
  /// </summary>
  public DivideSurface(IReader reader)
    : base(reader)
    {
    RestoreLegacyVisibility(reader);
    }

  protected override void AddInputs(ModularInputAdder inputs)
    {
    // The default input is a 10 by 10 plane surface on world XY, centred on the origin.
    inputs.RegularAdder.AddSurface("Surface", "Sf", "Surface to divide.", Access.Item)
          .Set(new PlaneSurface(Plane.WorldXY, new Interval(-5.0, 5.0), new Interval(-5.0, 5.0)));
    // The slider offers 1 to 20 with a default of 10, but Process accepts any count from 1 to
    // 10000.
    inputs.RegularAdder.AddInteger("U Count", "Cu", "Number of divisions in the surface U direction, or in both directions in case of SubD faces.", new UiInteger(10, 1, 20), Access.Item);
    inputs.RegularAdder.AddInteger("V Count", "Cv", "Number of divisions in the surface V direction. Ignored for SubDs.", new UiInteger(10, 1, 20), Access.Item);
    }

  // Frames is the third output; files saved with only four outputs get it inserted by VariableParameterMaintenance().
  protected override void AddOutputs(ModularOutputAdder outputs)
    {
    outputs.AddPoint("Points", "Pt", "Grid of points resulting from dividing the surface.", "Local", OpenColor.Lime4, Access.Tree);
    outputs.AddHiddenVector("Normals", "Nr", "Normal vectors at the grid points.", "Local", OpenColor.Lime5, Access.Tree);
    // Frames comes from CreateFramesParameter so that it has the same definition as the parameter
    // VariableParameterMaintenance inserts.
    outputs.AddHidden(CreateFramesParameter(), "Local", OpenColor.Lime6);
    outputs.AddSurfaceLocus("Loci", "Ls", "Surface loci along U and V directions.", "Local", OpenColor.Lime7, Access.Tree);
    outputs.AddHiddenGraph("Graph", "Gf", "Graph containing all points and their connections.", "Global", OpenColor.Orange5, Access.Item);
    }

  static PlaneParameter CreateFramesParameter()
    {
    PlaneParameter parameter = new PlaneParameter(new Nomen("Frames", "Surface frames at the grid points."), Access.Tree);
    parameter.UserName = "Fr";
    return parameter;
    }

  public override void VariableParameterMaintenance()
    {
    // Only an output list with exactly four entries is treated as the older layout, so a component
    // that already has five outputs is never given a second Frames.
    if (Parameters.OutputCount != 4)
      return;
    PlaneParameter parameter = CreateFramesParameter();
    // Marks the inserted parameter optional and hidden by default, in the Local category with the
    // Lime6 colour, matching the arguments given for Frames in AddOutputs.
    parameter.CustomValues.Set("__optional", true);
    parameter.CustomValues.Set("__hideByDefault", true);
    parameter.CustomValues.Set("__category", "Local");
    parameter.CustomValues.Set("__colour", OpenColor.Lime6);
    // Inserting at index 2 moves Loci and Graph to 3 and 4, which is where LociIndex and
    // GraphIndex expect them.
    Parameters.AddOutput(parameter, 2);
    }

  void RestoreLegacyVisibility(IReader reader)
    {
    if (!reader.HasItem("OutputVisibleList"))
      return;
    bool[] visible = reader.BooleanArray("OutputVisibleList");
    // Any other length is ignored and the default visibility is kept.
    if (visible is null || visible.Length != 4)
      return;
    // Legacy files stored the visibility of four outputs; those after Normals move up by one to make room for Frames.
    for (int i = 0; i < 4; i++)
      {
      // Maps old slots to new ones: 0 to 0 (Points), 1 to 1 (Normals), 2 to 3 (Loci), 3 to 4
      // (Graph); Frames at 2 keeps its default.
      int plug = i < 2 ? i : i + 1;
      if (visible[i])
        ModularOutputs.Show(plug);
      else
        ModularOutputs.Hide(plug);
      }
    }

  protected override void Process(IDataAccess access)
    {
    // The surface is read as an object because it may be a SubD, which takes its own path, or
    // anything SurfaceBroker can turn into a Brep.
    access.GetItem(0, out object surface);
    access.GetItem(1, out int uCount);
    access.GetItem(2, out int vCount);
    // The dividers divide by these counts, so they are brought into 1 to 10000 before use and a
    // zero count never reaches them.
    access.RectifyDomain(ref uCount, (1, 10000), "U-count");
    access.RectifyDomain(ref vCount, (1, 10000), "V-count");

    // Only visible optional outputs are computed; points and loci are always produced because they
    // drive row assembly.
    GridSink sink = new GridSink(ModularOutputs.IsVisible(NormalsIndex), ModularOutputs.IsVisible(FramesIndex), ModularOutputs.IsVisible(GraphIndex));
    if (surface is SubD subd)
      {
      // A SubD without faces is reported as an error and nothing is written to any output.
      if (subd.Faces.Count == 0)
        {
        access.AddError("Invalid SubD", "The SubD has no faces.");
        return;
        }
      // SubDs use only the U count, as the V Count input describes.
      DivideSubD(subd, uCount, access.Solution.Token, sink);
      }
    else
      {
      Brep brep = SurfaceBroker.ToBrep(surface);
      if (brep is null)
        {
        access.AddError("Invalid Surface", "Surface could not be converted into Rhino compliant geometry.");
        return;
        }
      // Each Brep face is divided separately and gets its own branches, keyed by face index.
      for (int mi = 0; mi < brep.Faces.Count; mi++)
        DivideFace(brep.Faces[mi], uCount, vCount, access.Solution.Token, sink);
      }
    // Emit runs once after every face is divided, so nodes from all faces end up in a single
    // graph.
    sink.Emit(access);
    }

  static void DivideFace(BrepFace face, int uCount, int vCount, CancellationToken token, GridSink sink)
    {
    Interval u = face.Domain(0);
    Interval v = face.Domain(1);
    int index = face.FaceIndex;
    // Maps each grid position to its graph node index; -1 marks positions without a node, and
    // AddGridEdges skips them.
    int[][] lut = sink.ComputeGraph ? ArrayEx.Create(-1, uCount + 1, vCount + 1) : null;

    for (int r = 0; r <= uCount; r++)
      {
      token.ThrowIfCancellationRequested();
      // r / uCount runs from 0 to 1 inclusive, so uCount divisions give uCount + 1 rows; for
      // example, 10 divisions of a domain [0, 2] sample 0, 0.2, ... 2.
      double p = u.ParameterAt(r / (double)uCount);
      Point3d[] points = new Point3d[vCount + 1];
      Vector3d[] normals = new Vector3d[vCount + 1];
      Plane[] frames = new Plane[vCount + 1];
      SurfaceLocus[] loci = new SurfaceLocus[vCount + 1];
      for (int column = 0; column <= vCount; column++)
        {
        double t = v.ParameterAt(column / (double)vCount);
        Point3d point = face.PointAt(p, t);
        // Invalid samples and samples outside a trimmed face are skipped, which leaves their locus
        // null; AddRow then marks them removed, and their lut entry stays -1.
        if (!point.IsValid || face.IsPointOnFace(p, t) == PointFaceRelation.Exterior)
          continue;
        points[column] = point;
        loci[column] = SurfaceLocus.FromIntrinsic(new Point2d(p, t), index);
        if (sink.ComputeNormals)
          {
          Vector3d normal = face.NormalAt(p, t);
          // An invalid normal becomes the zero vector, so the normal stays aligned with its point.
          normals[column] = normal.IsValid ? normal : Vector3d.Zero;
          }
        if (sink.ComputeFrames)
          {
          if (face.FrameAt(p, t, out Plane frame) && frame.IsValid)
            frames[column] = frame;
          else
            frames[column] = Plane.Unset;
          }
        if (sink.ComputeGraph)
          lut[r][column] = sink.AddNode(point, index, r, column);
        }
      // Each U row of each face becomes the branch (face index, row).
      sink.AddRow(new Path(index, r), points, normals, frames, loci);
      }
    if (sink.ComputeGraph)
      sink.AddGridEdges(lut);
    }

  // Divides every SubD face with a single count. Quad faces yield one grid, other faces one grid per corner.
  static void DivideSubD(SubD subd, int count, CancellationToken token, GridSink sink)
    {
    // Ownership is worked out over all faces before any face is processed, so every face makes the
    // same decision for a shared vertex or edge.
    var ownership = new SubDOwnership(subd);
    // Maps the key of a shared cell to the node index created by the face that owns it.
    var added = sink.ComputeGraph ? new Dictionary<(ShareKind kind, uint component, int step, int steps), int>() : null;
    // Each fragment keeps its cells and graph lut so shared boundary nodes can be resolved once all faces are processed.
    var graphs = sink.ComputeGraph ? new List<(SubDCell[][] relative, int[][] lut)>() : null;
    foreach (SubDFace face in subd.Faces)
      {
      token.ThrowIfCancellationRequested();
      // A quad face produces one grid fragment; any other face produces one fragment per corner.
      SubDCell[][][] fragments = face.EdgeCount == 4 ? new[] { QuadCells(face, count, ownership) } : NgonCells(face, count, ownership);
      int fragment = 0;
      foreach (SubDCell[][] cells in fragments)
        {
        // Fragments are rectangular, so the first row's length gives the width of every row.
        int[][] lut = sink.ComputeGraph ? ArrayEx.Create(-1, cells.Length, cells[0].Length) : null;
        for (int row = 0; row < cells.Length; row++)
          {
          token.ThrowIfCancellationRequested();

          // Phantom boundary cells are present only to let neighbouring fragments be connected in the graph so are not emitted
          if (cells[row][0].Phantom)
            continue;

          Point3d[] points = new Point3d[cells[row].Length];
          Vector3d[] normals = new Vector3d[cells[row].Length];
          Plane[] frames = new Plane[cells[row].Length];
          SurfaceLocus[] loci = new SurfaceLocus[cells[row].Length];
          for (int column = 0; column < cells[row].Length; column++)
            {
            SubDCell cell = cells[row][column];
            // The cell's corner and its S, T inside that corner's quadrant are turned into a SubD
            // face parameter.
            SubDComponentParameter parameter = SubDComponentParameter.CreateFaceParameter(face.Id, face.EdgeCount, cell.Corner, cell.S, cell.T);
            if (!parameter.IsSet)
              continue;
            // Quadrant-based frame alignment applies only to quads; n-gon fragments are evaluated
            // with quadrant 0.
            if (Evaluate(subd, parameter, sink.ComputeDerivatives, face.EdgeCount == 4 ? cell.Corner : 0,
                         out Point3d point, out Vector3d normal, out Plane frame))
              {
              points[column] = point;
              normals[column] = normal;
              frames[column] = frame;
              loci[column] = SurfaceLocus.FromSubDParameter(parameter);
              // Only owned cells create nodes. An unowned shared cell keeps -1 until the second
              // pass below swaps in the owner's index.
              if (sink.ComputeGraph && cell.Owned)
                {
                lut[row][column] = sink.AddNode(point, (int)face.Id, fragment, column);
                if (cell.IsShared)
                  added[cell.Key] = lut[row][column];
                }
              }
            }
          // The fragment counter increases once per emitted row across all fragments of a face, so
          // it acts as a running row number that gives each row its own branch (face id, row).
          sink.AddRow(new Path((int)face.Id, fragment), points, normals, frames, loci);
          fragment += 1;
          }
        if (sink.ComputeGraph)
          graphs.Add((cells, lut));
        }
      }
    // This second pass has to wait until all faces are processed, because the owner of a shared
    // node may come after a face that needs it.
    if (sink.ComputeGraph)
      foreach ((SubDCell[][] relative, int[][] lut) in graphs)
        {
        // Substitute the owning indices for boundary nodes that received indices once the faces were all collected
        for (int row = 0; row < relative.Length; row++)
          for (int column = 0; column < relative[row].Length; column++)
            {
            SubDCell cell = relative[row][column];
            // If the owner never created the node, for example because its evaluation failed, the
            // entry stays -1 and no edges are made to it.
            if (!cell.Owned && cell.IsShared && added.TryGetValue(cell.Key, out int index))
              lut[row][column] = index;
            }
        sink.AddGridEdges(lut);
        }
    }

  /// <summary>
  /// With derivatives requested, the fourth vector from the SubD evaluation is used as the normal.
  /// The frame takes a quadrant-adjusted derivative as its x-axis and that vector crossed with it
  /// as its y-axis. Without derivatives, only the position is evaluated.
  /// </summary>
  static bool Evaluate(SubD subd, SubDComponentParameter parameter, bool derivatives, int quadrant,
                       out Point3d point, out Vector3d normal, out Plane frame)
    {
    normal = Vector3d.Zero;
    frame = Plane.Unset;
    if (derivatives && subd.Evaluate(parameter, out point, out Vector3d sDerivative, out Vector3d tDerivative, out Vector3d curvature))
      {
      if (curvature.IsValid)
        normal = curvature;
      // Align the frame's x-axis with the quadrant of the face the parameter lies in
      Vector3d u = sDerivative;
      // Quadrant parameters run in rotated directions; in quadrant 1, for example, T = 1 - s, so
      // the face's own s direction is -tDerivative. The choice keeps every frame on a quad
      // pointing along the same face direction.
      if (quadrant == 1)
        u = -tDerivative;
      else if (quadrant == 2)
        u = -sDerivative;
      else if (quadrant == 3)
        u = tDerivative;
      Plane candidate = new Plane(point, u, Vector3d.CrossProduct(curvature, u));
      if (candidate.IsValid)
        frame = candidate;
      return point.IsValid;
      }
    return subd.Evaluate(parameter, out point) && point.IsValid;
    }

  // Kinds of boundary sharing keys. Edge steps are measured along the edge's own direction so adjacent faces agree on them.
  enum ShareKind { None, Vertex, Edge, Seam, Centre }

  /// <summary>
  /// The key holds only the vertex id, so every face meeting at a vertex produces the same key for
  /// it.
  /// </summary>
  static (ShareKind kind, uint component, int step, int steps) VertexKey(SubDFace face, int corner)
    => (ShareKind.Vertex, face.VertexAt(corner).Id, 0, 0);

  static (ShareKind kind, uint component, int step, int steps) EdgeKey(SubDFace face, int edge, int step, int steps)
    {
    uint id = face.EdgeAt(edge).Id;
    // Steps are flipped when the face runs against the edge. With 4 steps, step 1 becomes 3, so
    // the two faces sharing the edge, which run along it in opposite directions, get the same key.
    if (!face.EdgeDirectionMatchesFaceOrientation(edge))
      step = steps - step;
    return (ShareKind.Edge, id, step, steps);
    }

  /// <summary>
  /// Seam, centre and unkeyed cells lie inside one face, so the face always owns them; only vertex
  /// and edge keys are decided between faces.
  /// </summary>
  static bool OwnsKey(SubDOwnership ownership, (ShareKind kind, uint component, int step, int steps) key, uint face)
    => key.kind switch
       {
       ShareKind.Vertex => ownership.OwnsVertex(key.component, face),
       ShareKind.Edge => ownership.OwnsEdge(key.component, face),
       _ => true
       };

  // Generates the cells of a quad face. Each cell is evaluated in the quadrant of its nearest corner; cells on the
  // vertices and edges are keyed so they can be shared with the adjacent faces.
  static SubDCell[][] QuadCells(SubDFace face, int count, SubDOwnership ownership)
    {
    // A quad fragment has (count + 1) by (count + 1) cells covering the whole face.
    SubDCell[][] cells = ArrayEx.Create(new SubDCell(), count + 1, count + 1);
    for (int i = 0; i <= count; i++)
      {
      double s = i / (double)count;
      for (int j = 0; j <= count; j++)
        {
        double t = j / (double)count;
        SubDCell cell = new SubDCell();
        // Each sample is assigned to the nearest corner's quadrant; for example, with count 4, i =
        // 3 and j = 1 give s = 0.75 and t = 0.25, so corner 1 with S = 0.25 and T = 0.25.
        if (s <= 0.5 && t <= 0.5)
          {
          cell.Corner = 0;
          cell.S = s;
          cell.T = t;
          }
        else if (s > 0.5 && t <= 0.5)
          {
          cell.Corner = 1;
          cell.S = t;
          cell.T = 1.0 - s;
          }
        else if (s > 0.5 && t > 0.5)
          {
          cell.Corner = 2;
          cell.S = 1.0 - s;
          cell.T = 1.0 - t;
          }
        else
          {
          cell.Corner = 3;
          cell.S = 1.0 - t;
          cell.T = s;
          }

        // Corners 0 to 3 sit at (0,0), (1,0), (1,1), (0,1). Edges 2 and 3 are stepped from count -
        // i and count - j so that steps follow the boundary around the face. Interior cells keep
        // the None key.
        if (i == 0 && j == 0)
          cell.Key = VertexKey(face, 0);
        else if (i == count && j == 0)
          cell.Key = VertexKey(face, 1);
        else if (i == count && j == count)
          cell.Key = VertexKey(face, 2);
        else if (i == 0 && j == count)
          cell.Key = VertexKey(face, 3);
        else if (j == 0)
          cell.Key = EdgeKey(face, 0, i, count);
        else if (i == count)
          cell.Key = EdgeKey(face, 1, j, count);
        else if (j == count)
          cell.Key = EdgeKey(face, 2, count - i, count);
        else if (i == 0)
          cell.Key = EdgeKey(face, 3, count - j, count);

        cell.Owned = OwnsKey(ownership, cell.Key, face.Id);
        cells[i][j] = cell;
        }
      }
    return cells;
    }

  // Generates the cells of an n-gon face as n fragments, one per corner, each covering half the count in both directions.
  // With an even count the fragments meet along seams and at the centre. With an odd count the centre is not reached,
  // so each fragment receives its neighbour's last column as a phantom row which is used only to join the graph.
  static SubDCell[][][] NgonCells(SubDFace face, int count, SubDOwnership ownership)
    {
    // S and T are i / count and j / count for indices up to half, so a fragment reaches the
    // parameter 0.5 only when count is even; count 5 gives half 2 and stops at 0.4.
    int n = face.EdgeCount;
    int half = count / 2;
    bool odd = (count & 1) == 1;
    SubDCell[][][] fragments = new SubDCell[n][][];
    for (int k = 0; k < n; k++)
      {
      int preceding = (k + n - 1) % n;
      SubDCell[][] cells = ArrayEx.Create(new SubDCell(), half + 1, half + 1);
      SubDCell fresh = new SubDCell
        {
        Corner = k,
        Owned = true
        };
      for (int i = 0; i <= half; i++)
        for (int j = 0; j <= half; j++)
          {
          // SubDCell is a struct, so each cell is a fresh copy starting with corner k, owned, and
          // no key.
          SubDCell cell = fresh;
          cell.S = i / (double)count;
          cell.T = j / (double)count;
          // The j = 0 column lies on edge k leaving corner k, and the i = 0 row lies on the
          // preceding edge, counted back from its far end.
          if (i == 0 && j == 0)
            cell.Key = VertexKey(face, k);
          else if (j == 0)
            cell.Key = EdgeKey(face, k, i, count);
          else if (i == 0 && (odd || j < half))
            cell.Key = EdgeKey(face, preceding, count - j, count);
          else if (odd)
            {
            // With an odd count, only the far column (j = half) is keyed; the preceding fragment's
            // phantom row reuses these cells, and the key lets it link to the nodes made here.
            if (j == half)
              cell.Key = (ShareKind.Seam, face.Id, k, i);
            }
          else if (i == 0)
            {
            // With an even count, this cell is the midpoint of the preceding edge. It matches the
            // j = 0, i = half cell of the preceding fragment, which creates the node, so this copy
            // is unowned.
            cell.Key = EdgeKey(face, preceding, half, count);
            cell.Owned = false;
            }
          else if (i == half && j == half)
            {
            // The centre is common to all n fragments, and only fragment 0 creates its node.
            cell.Key = (ShareKind.Centre, face.Id, 0, 0);
            cell.Owned = k == 0;
            }
          else if (i == half)
            cell.Key = (ShareKind.Seam, face.Id, k, j);
          else if (j == half)
            {
            // This column coincides with the preceding fragment's i = half row, which owns those
            // seam nodes.
            cell.Key = (ShareKind.Seam, face.Id, preceding, i);
            cell.Owned = false;
            }

          // Only cells still owned within the face are then tested against ownership between
          // faces.
          if (cell.Owned)
            cell.Owned = OwnsKey(ownership, cell.Key, face.Id);
          cells[i][j] = cell;
          }
      fragments[k] = cells;
      }

    // Append the next fragment's last column to each fragment as an unowned phantom row.
    if (odd)
      {
      // Each extended fragment has half + 2 rows: its own half + 1 rows plus one phantom row. For
      // count 5 that is 3 rows plus 1.
      SubDCell[][][] extended = new SubDCell[n][][];
      for (int k = 0; k < n; k++)
        {
        SubDCell[][] neighbour = fragments[(k + 1) % n];
        SubDCell[] phantom = new SubDCell[half + 1];
        for (int i = 0; i <= half; i++)
          {
          // Copying the struct means marking the phantom does not change the neighbour's own cell.
          phantom[i] = neighbour[i][half];
          phantom[i].Owned = false;
          phantom[i].Phantom = true;
          }
        extended[k] = new SubDCell[half + 2][];
        Array.Copy(fragments[k], extended[k], half + 1);
        extended[k][half + 1] = phantom;
        }
      fragments = extended;
      }
    return fragments;
    }

  /// <summary>
  /// Gathers one twig per row for each tree output and, when the graph is wanted, its nodes, node
  /// metadata and deduplicated edges.
  /// </summary>
  sealed class GridSink
    {
    /// <summary>
    /// Edges are stored as (smaller, larger) pairs so a link between shared nodes, reached from two
    /// fragments or faces, is added only once.
    /// </summary>
    readonly HashSet<(int, int)> _links = new HashSet<(int, int)>();
    readonly List<Path> _paths = new List<Path>();
    readonly List<Twig<Point3d>> _points = new List<Twig<Point3d>>();
    readonly List<Twig<Vector3d>> _normals = new List<Twig<Vector3d>>();
    readonly List<Twig<Plane>> _frames = new List<Twig<Plane>>();
    readonly List<Twig<SurfaceLocus>> _loci = new List<Twig<SurfaceLocus>>();

    public GridSink(bool normals, bool frames, bool graph)
      {
      ComputeNormals = normals;
      ComputeFrames = frames;
      ComputeGraph = graph;
      // The graph lists exist only when the graph is computed; AddNode and AddGridEdges rely on
      // them, so they are only called under ComputeGraph.
      if (graph)
        {
        Nodes = new List<Node>();
        NodeMetas = new List<MetaData>();
        Edges = new List<Edge>();
        }
      }

    public bool ComputeNormals { get; }
    public bool ComputeFrames { get; }
    public bool ComputeGraph { get; }
    /// <summary>
    /// The SubD derivative evaluation is needed for either normals or frames.
    /// </summary>
    public bool ComputeDerivatives => ComputeNormals || ComputeFrames;
    public List<Node> Nodes { get; }
    public List<MetaData> NodeMetas { get; }
    public List<Edge> Edges { get; }

    public void AddRow(Path path, Point3d[] points, Vector3d[] normals, Plane[] frames, SurfaceLocus[] loci)
      {
      // A null locus marks a skipped sample. Frames are also removed when they are invalid, which
      // covers the Plane.Unset placeholders.
      bool[] removed = new bool[loci.Length];
      bool[] frameRemoved = new bool[loci.Length];
      MetaData[] metas = new MetaData[loci.Length];
      for (int i = 0; i < loci.Length; i++)
        {
        removed[i] = loci[i] is null;
        frameRemoved[i] = removed[i] || !frames[i].IsValid;
        // Normals carry their point as a display anchor so that each vector is drawn at its
        // sample.
        if (!removed[i])
          metas[i] = MetaData.Empty.Add(StandardNames.Display.Anchor, points[i]);
        }
      _paths.Add(path);
      _points.Add(Garden.TwigFromList(points, null, removed));
      _normals.Add(Garden.TwigFromList(normals, metas, removed));
      _frames.Add(Garden.TwigFromList(frames, null, frameRemoved));
      _loci.Add(Garden.TwigFromList(loci));
      }

    /// <summary>
    /// The node index is its position in Nodes. Its metadata records the face and the grid
    /// position; for SubDs the U value is the running row number.
    /// </summary>
    public int AddNode(Point3d point, int face, int row, int column)
      {
      int index = Nodes.Count;
      NodeMetas.Add(MetaData.Empty.Add("F", face).Add("U", row).Add("V", column));
      Nodes.Add(new Node(point, index));
      return index;
      }

    /// <summary>
    /// Each node links to its right neighbour with attribute 0 and its lower neighbour with
    /// attribute 1; these attributes select the U and V metadata entries in Emit.
    /// </summary>
    public void AddGridEdges(int[][] lut)
      {
      for (int i = 0; i < lut.Length; i++)
        for (int j = 0; j < lut[i].Length; j++)
          {
          int index = lut[i][j];
          if (index < 0)
            continue;
          if (j + 1 < lut[i].Length)
            AddLink(index, lut[i][j + 1], attribute: 0);
          if (i + 1 < lut.Length)
            AddLink(index, lut[i + 1][j], attribute: 1);
          }
      }

    void AddLink(int index0, int index1, int attribute)
      {
      // Missing neighbours and self-links are skipped; a self-link can arise when two lut entries
      // resolve to the same shared node.
      if (index1 < 0 || index0 == index1)
        return;
      // For example, links (7, 3) and (3, 7) both normalise to (3, 7), so the second is ignored.
      if (_links.Add((Math.Min(index0, index1), Math.Max(index0, index1))))
        Edges.Add(new Edge(index0, index1, true, attribute));
      }

    public void Emit(IDataAccess access)
      {
      // All four trees share the same paths, so a given branch in every output describes the same
      // row.
      Paths paths = new Paths(_paths.ToArray());
      access.SetTree(PointsIndex, Garden.TreeFromTwigs(paths, _points));
      access.SetTree(NormalsIndex, Garden.TreeFromTwigs(paths, _normals));
      access.SetTree(FramesIndex, Garden.TreeFromTwigs(paths, _frames));
      access.SetTree(LociIndex, Garden.TreeFromTwigs(paths, _loci));
      if (ComputeGraph)
        {
        // Edge attribute 0 maps to Dir U and attribute 1 to Dir V.
        MetaData[] data = [(MetaData.Empty.Add("Dir", "U")), (MetaData.Empty.Add("Dir", "V"))];
        Graph graph = new Graph(new Nodes(Nodes.ToArray(), NodeMetas.ToArray()), new Edges(Edges.ToArray(), data));
        access.SetItem(GraphIndex, graph);
        }
      }
    }

  // A sample cell: the face corner it is evaluated from, its parameters within that corner, its sharing key
  // and whether this face owns the shared component and therefore creates its graph node.
  struct SubDCell
    {
    public int Corner;
    public double S;
    public double T;
    public bool Owned;
    /// <summary>
    /// Marks a row copied from the neighbouring fragment; it is never emitted and only joins the
    /// graph.
    /// </summary>
    public bool Phantom;
    // Cells that produce the same node on a boundary between faces or fragments are given the same key.
    public (ShareKind kind, uint component, int step, int steps) Key;
    /// <summary>
    /// A default key has kind None, so cells that were never keyed count as unshared.
    /// </summary>
    public bool IsShared => Key.kind != ShareKind.None;
    }

  /// <summary>
  /// A vertex or edge belongs to the lowest face id that touches it; for example, an edge between
  /// faces 3 and 7 is owned by face 3.
  /// </summary>
  sealed class SubDOwnership
    {
    public Dictionary<uint, uint> Vertices { get; } = new Dictionary<uint, uint>();
    public Dictionary<uint, uint> Edges { get; } = new Dictionary<uint, uint>();

    public SubDOwnership(SubD subd)
      {
      foreach (SubDFace face in subd.Faces)
        for (int i = 0; i < face.EdgeCount; i++)
          {
          Claim(Vertices, face.VertexAt(i).Id, face.Id);
          Claim(Edges, face.EdgeAt(i).Id, face.Id);
          }
      }

    static void Claim(Dictionary<uint, uint> owners, uint component, uint face)
      {
      if (!owners.TryGetValue(component, out uint owner) || face < owner)
        owners[component] = face;
      }

    /// <summary>
    /// A component that was never registered has no owner, so the check fails for every face.
    /// </summary>
    public bool OwnsVertex(uint vertex, uint face) => Vertices.TryGetValue(vertex, out uint owner) && owner == face;
    public bool OwnsEdge(uint edge, uint face) => Edges.TryGetValue(edge, out uint owner) && owner == face;
    }
  #endregion
  }
