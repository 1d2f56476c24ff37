/*
 * Blurs a mesh's vertex colours by repeatedly replacing each free vertex's colour with the plain
 * average of its connected vertices' colours. Process checks the colours, converts them to
 * alpha-premultiplied linear RGBA floats, and builds a neighbour list with a weight for each
 * vertex. It marks isolated and user-listed vertices as fixed, then runs the iterations in
 * parallel over two swapped buffers. The result is converted back to standard RGB and written onto
 * a duplicate of the input mesh, while an abort flag tied to the solution's cancellation token is
 * polled between stages.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using System.Linq;
namespace MeshComponents.Modifiers;

/// <summary>
/// Represents a <see cref="Component"/> that can blur mesh vertex colours.
/// </summary>
[IoId("00000000-CB3E-4A17-9668-56D9DDACD49B")]
[Author("TorlaVio")]
public sealed class BlurMeshVertexColours : Component
{
  #region construction

  /// <summary>
  /// Initializes a new instance of the <see cref="BlurMeshVertexColours"/> component.
  /// </summary>
  public BlurMeshVertexColours()
    : base(new Nomen("Blur Mesh", "Blur the vertex colours of a mesh.", "Mesh", "Modifiers", 7, Rank.Normal))
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="BlurMeshVertexColours"/> component
  /// using deserialization.
  /// </summary>
  /// <param name="reader">The reader to use to restore the state of the component.</param>
  public BlurMeshVertexColours(IReader reader)
    : base(reader)
  {
  }

  #endregion construction

  #region I/O

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    /* sample data */
    var mesh1 = Rhino.Geometry.Mesh.CreateFromPlane(Rhino.Geometry.Plane.WorldXY, new Rhino.Geometry.Interval(-5, 5), new Rhino.Geometry.Interval(-5, 5), 11, 11);
    // The 11 by 11 division plane has 12 by 12 = 144 vertices, and with a step of 10/11 none lies
    // on an axis, so each falls into exactly one quadrant colour.
    var vertexColours = new System.Drawing.Color[mesh1.Vertices.Count];

    for (int i = 0; i < mesh1.Vertices.Count; i++)
    {
      var vertex = mesh1.Vertices.Point3dAt(i);
      var colour = Grasshopper2.Eto.Drawing.OpenColor.Red8;

      if (vertex.X < 0 && vertex.Y < 0)
        colour = Grasshopper2.Eto.Drawing.OpenColor.Blue7;
      else if (vertex.X < 0 && vertex.Y > 0)
        colour = Grasshopper2.Eto.Drawing.OpenColor.Lime8;
      else if (vertex.X > 0 && vertex.Y > 0)
        colour = Grasshopper2.Eto.Drawing.OpenColor.Yellow9;

      vertexColours[i] = colour.ToGdi();
    }

    // One colour per vertex, which satisfies the count check in Process.
    mesh1.VertexColors.AddRange(vertexColours);

    /* actual inputs */
    inputs.AddMesh("Mesh", "Ms", "Mesh whose colours to blur.")
      .Set(mesh1);

    // MayBeMissing lets GetTwig report failure, in which case only isolated vertices are fixed.
    inputs.AddIndex("Fixed Vertices", "Fx", "Indices of vertices which should keep their colour fixed during blurring."
        , access: Access.Twig, requirement: Requirement.MayBeMissing);
    inputs.AddIndex("Iterations", "It", "Number of blurring iterations to perform.")
      .Set(5);
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddMesh("Mesh", "Ms", "Mesh with blurred colours.");
  }

  /// <inheritdoc/>
  protected override void Process(IDataAccess access)
  {
    // Access the mesh.
    access.GetItem(0, out Rhino.Geometry.Mesh mesh);

    // Don't blur vertex colours if...
    if (mesh.VertexColors.Count == 0)
    {
      // Without colours there is nothing to average, so the input mesh is passed through
      // unchanged.
      access.AddWarning("The input mesh does not have vertex colours."
        , "The mesh must first have colours assigned to the vertices before they can be blurred.");
      access.SetItem(0, mesh);
      return;
    }

    // Colours are addressed by vertex index below, so the two counts must match.
    if (mesh.VertexColors.Count != mesh.Vertices.Count)
    {
      access.AddWarning("Invalid Mesh."
        , "Valid meshes must have an equal number of vertices and colours.");
      access.SetItem(0, mesh);
      return;
    }

    int iterations = 0;
    access.GetItem(2, out iterations);
    // The count is kept within 0 to 1000000.
    access.RectifyDomain(ref iterations, new System.ValueTuple<int, int>(0, 1000000), "blurring iterations");

    // Zero iterations would reproduce the input, so the input mesh is returned without a copy.
    if (iterations == 0)
    {
      access.SetItem(0, mesh);
      return;
    }

    int vertexCount = mesh.Vertices.Count;

    // Cancellation may already be requested before the callback is registered, so the flag starts
    // from the token's current state.
    bool abort = access.Solution.Token.IsCancellationRequested;

    access.Solution.Token.Register(() =>
    {
      abort = true;
    });

    // Interleaved RGBA: vertex m uses slots 4m to 4m+3.
    var channels = new float[vertexCount * 4];

    // Extract channels and convert to linear values.
    for (var m = 0; m < vertexCount; m++)
    {
      if (abort) throw new System.OperationCanceledException();

      var mCol = mesh.VertexColors[m];

      // Convert rgb to Linear.
      ColourConversions.RgbStandard_RgbLinear(mCol.R / 255f, mCol.G / 255f, mCol.B / 255f
          , out float tmpRed, out float tmpGreen, out float tmpBlue);
      float a = mCol.A / 255f;

      // Premultiplying means a fully transparent neighbour adds nothing to the colour sums, so it
      // cannot tint the average.
      channels[4 * m] = tmpRed * a;
      channels[4 * m + 1] = tmpGreen * a;
      channels[4 * m + 2] = tmpBlue * a;
      channels[4 * m + 3] = a;
    }

    // Find topology.
    var neighbours = new int[vertexCount][];
    var weights = new float[vertexCount];

    for (var v = 0; v < vertexCount; v++)
    {
      if (abort) throw new System.OperationCanceledException();

      neighbours[v] = mesh.Vertices.GetConnectedVertices(v);
      // Averaging becomes the neighbour sum times this weight; with zero neighbours this is float
      // infinity rather than an exception.
      weights[v] = 1.0f / neighbours[v].Length;
    }

    var isFixedVertex = new bool[vertexCount];

    // Saying that vertices with no neighbours are fixed automatically also guards
    // us against divide-by-zero when the weights are calculated.
    for (var v = 0; v < vertexCount; v++)
      if (neighbours[v].Length == 0) isFixedVertex[v] = true;

    // Lock fixed vertices.
    if (access.GetTwig(1, out Grasshopper2.Data.Twig<int> twig))
    {
      var indices = twig.NonNullItems.ToArray();

      for (var i = 0; i < indices.Length; i++)
      {
        // Indices at or beyond the vertex count are warned about and ignored.
        if (indices[i] >= isFixedVertex.Length)
          access.AddWarning("Invalid index", "Index of vertex to fix cannot be higher than the number of vertices in the mesh");
        else
          isFixedVertex[indices[i]] = true;
      }
    }

    // Apply blurring iterations.
    var newChannels = new float[channels.Length];

    for (var i = 0; i < iterations; i++)
    {
      if (abort) throw new System.OperationCanceledException();

      // Each vertex reads only the previous iteration's buffer and writes only its own four slots,
      // so the parallel bodies do not interfere.
      ParallelBudget.For(0, vertexCount, access.Solution.Token, (v) =>
      {
        var ei = 4 * v;

        if (isFixedVertex[v])
        {
          // Fixed vertices copy their value so the swapped buffer stays complete.
          newChannels[ei] = channels[ei];
          newChannels[ei + 1] = channels[ei + 1];
          newChannels[ei + 2] = channels[ei + 2];
          newChannels[ei + 3] = channels[ei + 3];
          return;
        }

        float tmpRed = 0;
        float tmpGreen = 0;
        float tmpBlue = 0;
        float tmpAlpha = 0;

        // The vertex's own value is not included; for example, neighbour alphas 1, 1, 0 and 0 give
        // a new alpha of 0.5.
        foreach (var n in neighbours[v])
        {
          var en = 4 * n;
          tmpRed += channels[en];
          tmpGreen += channels[en + 1];
          tmpBlue += channels[en + 2];
          tmpAlpha += channels[en + 3];
        }

        var ew = weights[v];
        newChannels[ei] = tmpRed * ew;
        newChannels[ei + 1] = tmpGreen * ew;
        newChannels[ei + 2] = tmpBlue * ew;
        newChannels[ei + 3] = tmpAlpha * ew;
      });

      // Swap the buffers.
      var swap = channels;
      channels = newChannels;
      // After the swap, channels always holds the latest iteration's result.
      newChannels = swap;
    }

    var cols = new System.Drawing.Color[vertexCount];

    // Construct the blurred mesh colours.
    for (var m = 0; m < vertexCount; m++)
    {
      if (abort) throw new System.OperationCanceledException();

      var alpha = channels[4 * m + 3];
      // Zero alpha cannot be divided out, so such vertices become transparent black.
      if (alpha <= 0)
        cols[m] = System.Drawing.Color.FromArgb(0, 0, 0, 0);
      else
      {
        // Convert rgb to Standard.
        ColourConversions.RgbLinear_RgbStandard(channels[4 * m] / alpha, channels[4 * m + 1] / alpha
          , (float)(channels[4 * m + 2] / alpha), out float red, out float green, out float blue);

        // FromArgb takes alpha first.
        cols[m] = System.Drawing.Color.FromArgb(ToByte(alpha), ToByte(red), ToByte(green), ToByte(blue));
      }
    }

    // The input mesh is left untouched; only the copy's colours are replaced.
    var newMesh = mesh.DuplicateMesh();
    newMesh.VertexColors.Clear();
    newMesh.VertexColors.AddRange(cols);
    access.SetItem(0, newMesh);
  }

  private static int ToByte(float channel)
  {
    // Clamps to 0 to 1, scales to 0 to 255 and rounds; 0.5 gives 127.5, which rounds to even as
    // 128, and 1.3 clips to 255.
    return (int)System.Math.Round(255 * channel.Clip(0, 1));
  }
  #endregion I/O
}
