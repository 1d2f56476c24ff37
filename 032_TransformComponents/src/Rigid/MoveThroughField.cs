namespace TransformComponents.Rigid;

/// <summary>
/// Concrete Grasshopper component 'Move With Field' in the 'Rigid Motions' group of the 'Transform' Grasshopper tab.
/// </summary>
[IoId("00000000-ec0e-4a8c-8890-9a8ea627e42c")]
[Author("MarkT")]
public sealed class MoveThroughField : Component
{
  /// <summary>
  /// Caps the flow refinement at 4096 steps, reached after twelve doublings from one step.
  /// </summary>
  private const int MaximumFlowSteps = 4096;
  /// <summary>
  /// Relative tolerance, compared against the distance travelled rather than an absolute length.
  /// </summary>
  private const double FlowTolerance = 1E-06;

  // The stepping angle with which a Trajectory motion is traced. One degree makes the deflection
  // of the direction per polyline facet imperceptibly small.
  private static readonly Angle TrajectoryAngle = Angle.FromDegrees(1.0);

  /// <summary>
  /// Initializes a new Grasshopper component instance.
  /// </summary>
  public MoveThroughField()
    : base(
      new Nomen(
        "Move With Field",
        "Move a shape using the flow of a vector field, as measured at the centre of the shape bounding box.",
        "Transform", "Rigid", 0, Rank.Obscure))
  { }

  /// <summary>
  /// Deserialises a Grasshopper component instance.
  /// </summary>
  /// <param name="reader">Reader to deserialise with.</param>
  public MoveThroughField(IReader reader) : base(reader)
  { }

  /// <inheritdoc cref="Component.AddInputs(InputAdder)"/>
  protected override void AddInputs(InputAdder inputs)
  {
    // The default input is a 6 by 6 grid of points at integer coordinates in the world XY plane,
    // 36 points in all.
    var defaultField = new SimplexVectorField(Plane.WorldXY, 1, 1.0, 0.5, 5.0, 0.5);
    const int defaultGridSize = 6;

    var defaultPoints = new object[defaultGridSize * defaultGridSize];
    int addHere = 0;
    for (int i = 0; i < defaultGridSize; ++i)
      for (int j = 0; j < defaultGridSize; ++j)
        defaultPoints[addHere++] = new Point3d(i, j, 0.0);
        
    inputs.AddGeneric(
      "Shape", "Sh",
      "Shape to move.")
    .Set(defaultPoints);

    inputs.AddField(
      "Field", "Fl",
      "Field exerting a force on the shape.")
    .Set(defaultField);

    inputs.AddEnum("Motion", "Mt", "Motion type.", FieldMotion.Flow);

    inputs.AddNumber(
      "Strength", "St",
      "Motion strength. Single Step scales the field vector by it, Integrate reads it as the duration of the flow, and Trajectory reads it as the length of the trajectory. Negative values move the shape upstream.",
      new UiNumber(2, 1.0m, 0.0m, 100.0m));
  }

  /// <inheritdoc cref="Component.AddOutputs(OutputAdder)"/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddGeneric(
      "Dragged Shape", "Sh",
      "Shape moved by the field.",
      Access.Item);
  
    outputs.AddTransform(
      "Transformation", "Tr",
      "Motion transformation.",
      Access.Item);
  } 

  /// <inheritdoc cref="Component.Process(IDataAccess)"/>
  protected override void Process(IDataAccess access)
  {
    access.GetIPearWithTypeAssistant(0, out var pear, out var assistant);
    access.GetItem(1, out Field field);
    access.GetItem(2, out FieldMotion motion);
    access.GetItem(3, out double strength);

    if (!assistant.ZupportsBoundingBox)
    {
      access.AddError("Unsupported data type", $"The '{access.NameIn(0)}' input contains a data type which does not have a bounding box.");
      Identity(access, pear);
      return;
    }

    var box = assistant.BoundingBox(pear.Item);
    var tail = box.Center;
    // A box can exist but be invalid, for example for empty geometry, so both the box and its
    // centre are checked.
    if (!box.IsValid || !tail.IsValid)
    {
      access.AddError("Invalid value", $"The '{access.NameIn(0)}' input contains a value with an invalid bounding box.");
      Identity(access, pear);
      return;
    }

    // Infinite or NaN strength would poison every motion type, so it is rejected before any
    // tracing.
    if (double.IsNaN(strength) || double.IsInfinity(strength))
    {
      access.AddError("Invalid value", $"The '{access.NameIn(3)}' input is not a valid number.");
      Identity(access, pear);
      return;
    }

    var fetch = tail;
    // Zero strength skips the field entirely and yields an identity translation, even if the field
    // is undefined at the centre.
    if (strength != 0.0)
      switch (motion)
      {
        // The magnitude of the field decides how far the shape travels. The direction is the
        // direction of the field alone.
        case FieldMotion.Step:
          fetch = tail + strength * field.VectorAt(tail);
          break;

        // Hold the field steady, and march with it for the duration. Doubling the number of
        // steps and watching when the answer stops moving detects convergence without a fixed
        // step size.
        case FieldMotion.Flow:
          fetch = Flow(field, tail, strength, out bool settled);
          if (!settled)
            access.AddWarning("Unsettled Flow", "The flow through the field did not settle on a stable answer, the final motion is approximate.");
          break;

        // Step along the streamline until the shape has travelled the requested distance. The
        // field strength only shapes the trajectory, the shape crosses equal lengths of it in
        // equal steps and therefore moves at the same speed wherever it is.
        case FieldMotion.Trajectory:
          fetch = Trace(field, tail, strength, access.Solution.Token, out double covered);
          if (covered < Math.Abs(strength))
            access.AddWarning("Short Trajectory", "The trajectory fell short of the requested length, possibly due to a field discontinuity or an inert region.");
          break;
      }

    // Covers a field that returns an invalid vector or trace at the centre.
    if (!fetch.IsValid)
    {
      access.AddError("Invalid fField", $"The '{access.NameIn(1)}' input does not yield a valid motion from the shape centre.");
      Identity(access, pear);
      return;
    }

    // The whole shape moves rigidly by the displacement of its bounding box centre; the field is
    // never sampled anywhere else.
    var transformation = Transform.Translation(fetch - tail);
    access.SetPear(0, access.TryTransform(pear, transformation));
    access.SetItem(1, transformation);
  }

  private static void Identity(IDataAccess access, Grasshopper2.Data.IPear shape)
  {
    access.SetPear(0, shape);
    access.SetItem(1, Transform.Identity);
  }

  // Where a constant field, held fixed, carries a starting point after a given time.
  private static Point3d Flow(Field field, Point3d start, double time, out bool settled)
  {
    // The single step answer seeds the comparison; each following pass doubles the step count.
    var answer = Advance(field, start, time, 1, out _);
    for (int steps = 2; steps <= MaximumFlowSteps; steps *= 2)
    {
      var refined = Advance(field, start, time, steps, out double reach);
      // An invalid refinement stops refining and keeps the last valid answer, reported as
      // unsettled.
      if (!refined.IsValid)
        break;

      // Settled when two successive refinements agree within one millionth of the distance
      // travelled; a mass that barely moves therefore needs a very close agreement.
      if (answer.DistanceTo(refined) <= reach * FlowTolerance)
      {
        settled = true;
        return refined;
      }

      answer = refined;
    }

    settled = false;
    return answer;
  }

  // Advance a single mass along a constant field for a constant time, taking the given number
  // of equal steps. Also measure how far the mass travels, so that the convergence is
  // judged on relative rather than absolute movement.
  private static Point3d Advance(Field field, Point3d start, double time, int steps, out double path)
  {
    var mass = start;
    path = 0.0;

    foreach (var reached in field.Trace(start, time / steps, DifferentialSolver.RungeKutta4))
    {
      path += mass.DistanceTo(reached);
      mass = reached;

      // Stops after the requested number of steps, since the trace would otherwise continue. A
      // shorter trace ends early and returns the last point reached.
      if (--steps == 0)
        break;
    }

    return mass;
  }

  // Follow a field line, starting at a point, until the given distance has been travelled. A
  // negative distance follows the line backwards.
  //
  // There is no fixed number of steps, the trace stops as soon as the travelled distance
  // reaches the requested length. The angle between the directions of two successive segments
  // is held constant, so the shape travels at the same speed wherever the magnitude of the
  // field changes, and the path is always smooth.
  //
  // The trace may end before the requested length is reached. The covered distance reports the
  // shortfall so that the caller can say as much.
  private static Point3d Trace(Field field, Point3d start, double length, System.Threading.CancellationToken token, out double covered)
  {
    if (length < 0.0)
    {
      // Reversing the field turns a backward trace into a forward one of positive length.
      field = field * -1.0;
      length = -length;
    }

    var tail = start;
    var remainder = length;
    covered = 0.0;

    foreach (var head in field.Trace(start, TrajectoryAngle, DifferentialSolver.RungeKutta4))
    {
      // Check in every segment, not once in Process. The field is independent per element,
      // so a long trajectory for every element of a large set is the one place this could run
      // for a long time.
      token.ThrowIfCancellationRequested();

      double segment = tail.DistanceTo(head);
      // The last segment is cut by linear interpolation so the total travelled equals the length
      // exactly; with 0.4 remaining on a 1.0 segment the point lies 40 percent along it.
      if (segment >= remainder)
      {
        covered = length;
        return tail + (head - tail) * (remainder / segment);
      }

      remainder -= segment;
      covered += segment;
      tail = head;
    }

    // Reached only when the trace ends early; covered then holds less than the requested length.
    return tail;
  }
}
