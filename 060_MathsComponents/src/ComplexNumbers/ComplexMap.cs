/*
 * Samples a complex function f(z) on a 101 by 101 grid spread over two input intervals and outputs
 * the images as a graph. Process compiles the expression and evaluates it at each grid point. It
 * records each point's node index in a lookup array, then joins neighbouring points along every
 * tenth row and column with edges. Finally it wraps the nodes and edges with display metadata. A
 * grid point gets no node and no edges if its result is not a finite complex value or its
 * evaluation throws.
 */
using System.Collections.Generic;
using System.Numerics;
using Eto.Drawing;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Expressions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MathsComponents.ComplexNumbers;

/// <summary>
/// Draw the mapping of a complex function.
/// </summary>
[IoId("00000000-aa21-4f9b-83a7-2c8f75431c7f")]
[Author("ObleDor")]
public sealed class ComplexMap : Component
{
  /// <summary>
  /// Initialise a new instance of the <see cref="ComplexMap"/> class.
  /// </summary>
  public ComplexMap() : base(new Nomen("Complex Map", "Draw the mapping of a complex function $f(z)$.", "Maths", "Complex", 1)) { }

  /// <summary>
  /// Deserialise this instance.
  /// </summary>
  /// <param name="reader">Data reader.</param>
  public ComplexMap(IReader reader) : base(reader) { }

  /// <summary>
  /// Append the component's input parameters.
  /// </summary>
  /// <param name="inputs">Input parameter collection.</param>
  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddText("Complex Function", "Fz", "Complex function of $z$.", Access.Item).Set("ln(z)");
    inputs.AddInterval("Real Interval", "Ri", "Real number interval to map.", Access.Item).Set(new Interval(-2, 2));
    inputs.AddInterval("Imaginary Interval", "Ii", "Imaginary number interval to map.", Access.Item).Set(new Interval(-2, 2));
  }

  /// <summary>
  /// Append the component's output parameters.
  /// </summary>
  /// <param name="outputs">Output parameter collection.</param>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddGraph("Map", "Mp", "Visual representation of the complex mapping.");
  }

  /// <summary>
  /// Process data.
  /// </summary>
  /// <param name="access">Data access.</param>
  protected override void Process(IDataAccess access)
  {
    // Gather input ...
    access.GetItem(0, out string code);
    access.GetItem(1, out Interval ivl_r);
    access.GetItem(2, out Interval ivl_i);

    // Reject bad input ...
    Expression expression = Expression.TryCreate(code);

    // A null result means the code could not be parsed, so the component reports an error and
    // stops before any sampling.
    if (expression is null)
    {
      access.AddError("Invalid Expression", "The provided expression code cannot be compiler.");
      return;
    }

    // Sample the complex space ...
    var planes = new int[101, 101];
    // 101 × 101 = 10201 grid points is the most nodes that can be produced.
    var nodes = new List<Node>(101 * 101);

    for (int i = 0; i <= 100; i++)
    {
      for (int j = 0; j <= 100; j++)
      {
        // -1 marks a grid point without a node; the edge loops test for it before connecting.
        planes[i, j] = -1;

        // The index runs 0..100, so the parameter runs 0..1 in steps of 0.01. For example, with
        // the default interval -2..2, i = 25 gives r = -1.
        var r = ivl_r.ParameterAt(i * 0.01);
        var i_ = ivl_i.ParameterAt(j * 0.01);
        var z = new Complex(r, i_);

        try
        {
          object output = expression.Evaluate(Resolver.Empty.Append("z", z));

          // Results that are not complex, or that are NaN or infinite in either part, are dropped
          // so no node lies at a non-finite position.
          if (output is Complex fz && !double.IsNaN(fz.Real) && !double.IsNaN(fz.Imaginary) && !double.IsInfinity(fz.Real) && !double.IsInfinity(fz.Imaginary))
          {
            var node = new Node(new Point3d(fz.Real, fz.Imaginary, 0), 0);
            // The count is read before the Add, so it equals the index the new node will occupy.
            planes[i, j] = nodes.Count;
            nodes.Add(node);
          }
        }
        catch
        {
          planes[i, j] = -1;
        }
      }
    }

    // Define edges/wires ...
    var edges = new List<Edge>(100 * 11 * 2);

    // Rows i = 0, 10, …, 100 give 11 lines of 100 segments each; both passes together give the
    // 2200 edges reserved above.
    for (int i = 0; i <= 100; i += 10)
    {
      for (int j = 0; j < 100; j++)
      {
        int n = planes[i, j];
        int m = planes[i, j + 1];

        // An edge is made only when both ends produced a node, so gaps appear where f(z) failed.
        if (n >= 0 && m >= 0)
        {
          var edge = new Edge(n, m, true, 0);
          edges.Add(edge);
        }
      }
    }

    for (int j = 0; j < 100; j++)
    {
      for (int i = 0; i <= 100; i += 10)
      {
        // Here the first index advances and the second stays fixed on a multiple of ten, drawing
        // the perpendicular set of lines.
        int n = planes[j, i];
        int m = planes[j + 1, i];

        if (n >= 0 && m >= 0)
        {
          var edge = new Edge(n, m, true, 0);
          edges.Add(edge);
        }
      }
    }

    // Build graph ...
    var mdn = MetaData.Empty;
    mdn = mdn.Add(StandardNames.Display.Size, 3);
    mdn = mdn.Add(StandardNames.Display.Colour, OpenColor.Teal9);

    var mde = MetaData.Empty;
    mde = mde.Add(StandardNames.Display.Colour, OpenColor.Teal3);

    var graph = new Graph(new Nodes(nodes.ToArray(), new[] { mdn }), new Edges(edges.ToArray(), new[] { mde }));

    // Produce output ...
    access.SetItem(0, graph);
  }
}
