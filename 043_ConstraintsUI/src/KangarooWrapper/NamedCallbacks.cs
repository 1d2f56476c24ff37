/*
 * Exposes a Kangaroo solver through handlers that each take a NamedParametersEventArgs, read named
 * inputs from it and write named results back into the same object. Physical system wrappers and
 * goal objects are kept in two static Guid-keyed dictionaries. Create handlers make a new Guid,
 * store the object under it and return the Guid, and every later call refers to objects only by
 * those Guids. A typical sequence creates a system, adds particles to get their indices, creates
 * goals over those indices, attaches the goals by Guid, solves, then reads back particle positions
 * or goal output. When a required input is missing or a Guid is unknown, most handlers return
 * without writing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Runtime;
using KangarooSolver;
using KangarooSolver.Goals;

namespace ConstraintsUI.KangarooWrapper 
{
  /// <summary>
  /// Holds no instance state: every handler works only through the two shared dictionaries at the
  /// end of the class and the args object it is given.
  /// </summary>
  static class NamedCallbacks
  {
    // Physical systems

    public static void CreatePhysicalSystem(object sender, NamedParametersEventArgs args)
    {
      // Nothing is created, and no "physicalSystemId" is set, unless "particleTolerance" is
      // supplied as a double.
      if (args.TryGetDouble("particleTolerance", out double tolerance))
      {
        Guid psId = Guid.NewGuid();
        // The Guid is new for each call, so Add does not collide in practice; the caller must keep
        // the returned id, because it is the only handle to this system.
        PhysicalSystems.Add(psId, new PhysicalSystemWrapper(tolerance));
        args.Set("physicalSystemId", psId);
      }
    }

    public static void ReleasePhysicalSystem(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("physicalSystemId", out Guid psId))
      {
        // Removing an unknown id is a no-op for Dictionary.Remove, so releasing twice does no
        // harm; goals that were attached to the system stay in GoalObjects.
        PhysicalSystems.Remove(psId);
      }
    }

    public static void ReleaseGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("goalId", out Guid goalId))
      {
        // Drops only the registry entry; a physical system that already received this goal through
        // AddGoalToPhysicalSystem is not touched here, so detach it with RemoveGoal first if
        // needed.
        GoalObjects.Remove(goalId);
      }
    }

    public static void AddGoalToPhysicalSystem(object sender, NamedParametersEventArgs args)
    {
      // All four lookups must succeed, so an unknown system id or an unknown goal id makes the
      // call a silent no-op with no output written.
      if (args.TryGetGuid("physicalSystemId", out Guid psId) && 
          args.TryGetGuid("goalId", out Guid goalId) &&
          PhysicalSystems.TryGetValue(psId, out var ps) &&
          GoalObjects.TryGetValue(goalId, out var goal))
      {
        // The same GoalObject instance is shared, not copied: later Set* handlers that change this
        // goal affect every system it was added to.
        ps.AddGoal(goal);
      }
    }

    public static void AddTemporaryGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("physicalSystemId", out Guid psId) && 
          args.TryGetGuid("goalId", out Guid goalId) &&
          PhysicalSystems.TryGetValue(psId, out var ps) &&
          GoalObjects.TryGetValue(goalId, out var goal))
      {
        // Differs from AddGoalToPhysicalSystem only in which wrapper method it calls; what the
        // wrapper does with temporary goals, such as the UseTemporaryGoals flag below, is decided
        // inside PhysicalSystemWrapper.
        ps.AddTemporaryGoal(goal);
      }
    }

    public static void RemoveGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("physicalSystemId", out Guid psId) && 
          args.TryGetGuid("goalId", out Guid goalId) &&
          PhysicalSystems.TryGetValue(psId, out var ps) &&
          GoalObjects.TryGetValue(goalId, out var goal))
      {
        // The result of the wrapper's removal is returned as "rc"; if either id is unknown, no
        // "rc" is written at all, so callers should treat a missing "rc" as failure.
        var rc = ps.RemoveGoal(goal);
        args.Set("rc", rc);
      }
    }

    public static void PhysicalSystemGetTolerance(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("physicalSystemId", out Guid psId) && 
          PhysicalSystems.TryGetValue(psId, out var ps))
      {
        // Reads the wrapper's solver tolerance, which is separate from the particle tolerance
        // passed at creation.
        args.Set("solverTolerance", ps.SolverTolerance);
      }
    }

    public static void PhysicalSystemSetTolerance(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("physicalSystemId", out Guid psId) && 
          args.TryGetDouble("solverTolerance", out double solverTolerance) &&
          PhysicalSystems.TryGetValue(psId, out var ps))
      {
        // The value is stored as given, with no range check here.
        ps.SolverTolerance = solverTolerance;
      }
    }

    public static void PhysicalSystemGetMaxIterations(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("physicalSystemId", out Guid psId) && 
          PhysicalSystems.TryGetValue(psId, out var ps))
      {
        args.Set("maxIterations", ps.MaxIterations);
      }
    }

    public static void PhysicalSystemSetMaxIterations(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("physicalSystemId", out Guid psId) && 
          args.TryGetInt("maxIterations", out int maxIterations) &&
          PhysicalSystems.TryGetValue(psId, out var ps))
      {
        // Any int is accepted, including zero or negative values; how they are handled is left to
        // the wrapper's Solve.
        ps.MaxIterations = maxIterations;
      }
    }

    public static void PhysicalSystemSetUseTemporaryGoals(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("physicalSystemId", out Guid psId) && 
          args.TryGetBool("use", out bool use) &&
          PhysicalSystems.TryGetValue(psId, out var ps))
      {
        ps.UseTemporaryGoals = use;
      }
    }

    public static void SolvePhysicalSystem(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("physicalSystemId", out Guid psId) && 
          PhysicalSystems.TryGetValue(psId, out var ps))
      {
        // The solve runs synchronously inside this handler, so the caller blocks until the wrapper
        // returns.
        var success = ps.Solve();
        args.Set("success", success);
      }
    }

    public static void PhysicalSystemIsSolved(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("physicalSystemId", out Guid psId) && 
          PhysicalSystems.TryGetValue(psId, out var ps))
      {
        // Only reports state; it does not run the solver.
        args.Set("solved", ps.IsSolved());
      }
    }

    public static void PhysicalSystemAddParticle(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("physicalSystemId", out Guid psId) && 
          PhysicalSystems.TryGetValue(psId, out var ps) && 
          args.TryGetPoint("point", out Point3d point))
      {
        // Each particle is added at the given point with a fixed 1.0 as the second argument.
        ps.PhysicalSystem.AddParticle(point, 1.0);
        // The new index is taken as the last index after adding; for example, a system that held 3
        // particles returns index 3 for the one just added.
        var index = ps.PhysicalSystem.ParticleCount() - 1;
        args.Set("index", index);
      }
    }

    /// <summary>
    /// Adds a batch and reports each new index, in input order, so the returned list lines up
    /// one-to-one with the "points" array.
    /// </summary>
    public static void PhysicalSystemAddParticles(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("physicalSystemId", out Guid psId) && 
          PhysicalSystems.TryGetValue(psId, out var ps) && 
          args.TryGetPoints("points", out var points))
      {
        var pindices = new List<uint>();
        for (var i = 0; i < points.Length; i++)
        {
          ps.PhysicalSystem.AddParticle(points[i], 1.0);
          // Same last-index rule as the single-point handler; with 2 existing particles and 3
          // input points the result is [2, 3, 4].
          pindices.Add((uint)(ps.PhysicalSystem.ParticleCount() - 1));
        }
        args.Set("pindices", pindices);
      }
    }

    /// <summary>
    /// The output array always has the same length as "pindices", so results can be matched to
    /// requests by position.
    /// </summary>
    public static void PhysicalSystemGetParticles(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("physicalSystemId", out Guid psId) && 
          PhysicalSystems.TryGetValue(psId, out var ps) && 
          args.TryGetUints("pindices", out var pindices))
      {
        var points = new List<Point3d>();
        for (var i = 0; i < pindices.Length; i++)
        {
          // Comparing the uint index directly to Count rules out negative indices, and the cast to
          // int below only runs on in-range values.
          if (pindices[i] < ps.PhysicalSystem.Particles.Count)
          {
            points.Add(ps.PhysicalSystem.Particles[(int)pindices[i]].Position);
          }
          else
          {
            // An out-of-range index yields Point3d.Unset instead of failing, so one bad index does
            // not lose the rest of the results.
            points.Add(Point3d.Unset);
          }
        }
        args.Set("points", points.ToArray());
      }
    }


    // Goals

    public static void GoalGetPPos(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("goalId", out Guid goalId) && 
          GoalObjects.TryGetValue(goalId, out var goal))
      {
        // Returns the goal's current PPos as held by the goal object.
        args.Set("ppos", goal.PPos);
      }
    }

    public static void GoalGetPIndex(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("goalId", out Guid goalId) && 
          GoalObjects.TryGetValue(goalId, out var goal))
      {
        // The value set is a lazy LINQ sequence over the goal's current PIndex array, converted to
        // uint as it is read, not a materialized array.
        var pindex = goal.PIndex.Select(x => (uint)x);
        args.Set("pindex", pindex);
      }
    }

    public static void GoalSetPIndex(object sender, NamedParametersEventArgs args)
    {
      // "index" picks a slot in the goal's PIndex array and "pindex" is the particle index to
      // store there; the bounds check keeps the write inside the array.
      if (args.TryGetGuid("goalId", out Guid goalId) && 
          GoalObjects.TryGetValue(goalId, out var goal) &&
          args.TryGetInt("index", out var index) &&
          args.TryGetInt("pindex", out var newPIndex) &&
          index >= 0 && index < goal.PIndex.Length)
      {
        // Rewires which particle this goal acts on. The new particle index is not checked against
        // any system's particle count.
        goal.PIndex[index] = newPIndex;
        // Only success writes "rc"; a failed lookup or an out-of-range slot leaves "rc" unset, not
        // false.
        args.Set("rc", true);
      }
    }

    public static void GoalSetWeight(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("goalId", out Guid goalId) && 
          GoalObjects.TryGetValue(goalId, out var goal) &&
          args.TryGetDouble("weight", out var weight))
      {
        // The new array keeps the old length, so each per-particle weight gets the same value; for
        // example, a two-entry Weighting with weight 5 becomes [5, 5], and an empty Weighting
        // stays empty.
        var size = goal.Weighting.Length;
        goal.Weighting = Enumerable.Repeat(weight, size).ToArray();
      }
    }

    public static void CreateLengthGoal(object sender, NamedParametersEventArgs args)
    {
      // The particle indices are taken as given and are not checked against any system here; they
      // only have meaning once the goal is added to a system that has those particles.
      if (args.TryGetInt("startIndex", out int startIndex) && 
          args.TryGetInt("endIndex", out int endIndex) &&
          args.TryGetDouble("targetLength", out double targetLength))
      {
        // Creates a Spring between the two particle indices with the target length as its rest
        // length and a fixed 1.0 as the last argument; GoalSetWeight can change the weighting
        // later.
        var spring = new Spring(startIndex, endIndex, targetLength, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, spring);
        args.Set("goalId", goalId);
      }
    } 

    /// <summary>
    /// Unlike the create handlers, this setter always writes "rc": true when the goal exists and is
    /// a Spring, false for any missing input, unknown id or other goal type.
    /// </summary>
    public static void SetLengthGoalTargetLength(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("goalId", out Guid goalId) && 
          GoalObjects.TryGetValue(goalId, out var goal) &&
          goal is Spring spring &&
          args.TryGetDouble("targetLength", out var targetLength))
      {
        // Changes the goal in place, so every system holding this goal sees the new length on its
        // next solve.
        spring.RestLength = targetLength;
        args.Set("rc", true);
        return;
      }
      args.Set("rc", false);
    }

    public static void CreateAngleGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("p0", out int p0) && 
          args.TryGetInt("p1", out int p1) &&
          args.TryGetInt("p2", out int p2) && 
          args.TryGetInt("p3", out int p3) &&
          args.TryGetPlane("plane", out Plane plane) &&
          args.TryGetDouble("targetAngle", out double targetAngle))
      {
        // The four particle indices and the plane are passed in this order, with the target angle
        // before the plane, to the SignedAngle constructor.
        var angle = new SignedAngle(p0, p1, p2, p3, targetAngle, plane, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, angle);
        args.Set("goalId", goalId);
      }
    }

    public static void SetAngleGoalTargetAngle(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("goalId", out Guid goalId) && 
          GoalObjects.TryGetValue(goalId, out var goal) &&
          goal is SignedAngle angle &&
          args.TryGetDouble("targetAngle", out var targetAngle))
      {
        // Writes the goal's restAngle field directly; "rc" is false when the id does not name a
        // SignedAngle goal.
        angle.restAngle = targetAngle;
        args.Set("rc", true);
        return;
      }
      args.Set("rc", false);
    }

    public static void CreateAnchorGoalPIndex(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("index", out int index) && 
          args.TryGetPoint("point", out Point3d point))
      {
        // Anchors one particle, given by index, to the given point.
        var anchor = new Anchor(index, point, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, anchor);
        args.Set("goalId", goalId);
      }
    }

    public static void SetAnchorGoalTargetPoint(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("goalId", out Guid goalId) && 
          GoalObjects.TryGetValue(goalId, out var goal) &&
          goal is Anchor anchor &&
          args.TryGetPoint("targetPoint", out var targetPoint))
      {
        // Moves the anchor target in place; no solve is triggered here.
        anchor.Pt = targetPoint;
        args.Set("rc", true);
        return;
      }
      args.Set("rc", false);
    }

    public static void CreateEqualLengthGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetUints("starts", out var starts) && 
          args.TryGetUints("ends", out var ends))
      {
        // Pairs are cut to the shorter array, so 3 starts and 2 ends give 2 segments and the extra
        // start is ignored.
        var size = Math.Min(starts.Length, ends.Length);
        var intStarts = new int[size];
        var intEnds = new int[size];
        for (var i = 0; i < size; i++)
        {
          // These uint-to-int casts are unchecked by default in C#, so a value above int.MaxValue
          // wraps to a negative index.
          intStarts[i] = (int)starts[i];
          intEnds[i] = (int)ends[i];
        }
        var eqL = new EqualLength(intStarts, intEnds, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, eqL);
        args.Set("goalId", goalId);
      }
    }

    public static void CreateEqualAngleGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetUints("laStarts", out var laStarts) && 
          args.TryGetUints("laEnds", out var laEnds) && 
          args.TryGetUints("lbStarts", out var lbStarts) && 
          args.TryGetUints("lbEnds", out var lbEnds) && 
          args.TryGetPlane("plane", out Plane plane))
      {
        var intStartsA = new List<int>();
        var intEndsA = new List<int>();
        var intStartsB = new List<int>();
        var intEndsB = new List<int>();     
        // The loop length comes from laStarts alone, so the other three arrays must hold at least
        // that many entries or indexing them throws; entries beyond that length are ignored.
        for (var i = 0; i < laStarts.Length; i++)
        {
          intStartsA.Add((int)laStarts[i]);
          intEndsA.Add((int)laEnds[i]);
          intStartsB.Add((int)lbStarts[i]);
          intEndsB.Add((int)lbEnds[i]);
        }
        // Builds one goal from two lists of segments, A and B, each given by start and end
        // particle indices, measured in the given plane.
        var eqA = new KangarooSolver.Goals.EqualSignedAngle(intStartsA.ToArray(), intEndsA.ToArray(), intStartsB.ToArray(), intEndsB.ToArray(), plane, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, eqA);
        args.Set("goalId", goalId);
      }
    }

    public static void CreateCollinearGoal(object sender, NamedParametersEventArgs args)
    {
      // Any number of indices is accepted, including an empty array; the list is passed to
      // CoLinear unchanged apart from the int conversion.
      if (args.TryGetUints("pindices", out uint[] pindices))
      {
        var ints = new List<int>();
        for (var i = 0; i < pindices.Length; i++)
        {
          ints.Add((int)pindices[i]);
        }
        var coLinear = new CoLinear(ints, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, coLinear);
        args.Set("goalId", goalId);
      }
    }

    public static void CreateLengthRatioGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("p0", out int start1) && 
          args.TryGetInt("p1", out int end1) &&
          args.TryGetInt("p2", out int start2) && 
          args.TryGetInt("p3", out int end2) &&
          args.TryGetDouble("ratio", out double ratio))
      {
        // Inputs p0 and p1 form the first segment and p2 and p3 the second, passed with the ratio
        // to LengthRatio.
        var lengthRatio = new LengthRatio(start1, end1, start2, end2, ratio, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, lengthRatio);
        args.Set("goalId", goalId);
      }
    }

    public static void SetLengthRatioGoalTargetLengthRatio(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("goalId", out Guid goalId) && 
          GoalObjects.TryGetValue(goalId, out var goal) &&
          goal is LengthRatio lengthRatio &&
          args.TryGetDouble("targetRatio", out var targetRatio))
      {
        // Sets the Ratio property in place; "rc" reports whether the id named a LengthRatio goal.
        lengthRatio.Ratio = targetRatio;
        args.Set("rc", true);
        return;
      }
      args.Set("rc", false);
    }

    public static void CreateUnsignedAngleGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("p0", out int start1) && 
          args.TryGetInt("p1", out int end1) &&
          args.TryGetInt("p2", out int start2) && 
          args.TryGetInt("p3", out int end2) &&
          args.TryGetDouble("angle", out double angle))
      {
        // Angle2 takes its arguments in a different order from the other goals here: the fixed 1.0
        // and the angle come first, then the two segments as start and end pairs.
        var unsignedAngle = new Angle2(1.0, angle, start1, end1, start2, end2);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, unsignedAngle);
        args.Set("goalId", goalId);
      }
    }

    public static void CreateParallelGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetUints("starts", out uint[] starts) && 
          args.TryGetUints("ends", out uint[] ends))
      {
        // Like the equal-length goal, segments are paired up to the shorter of the two arrays.
        var size = Math.Min(starts.Length, ends.Length);
        var intStarts = new List<int>();
        var intEnds = new List<int>();
        for (var i = 0; i < size; i++)
        {
          intStarts.Add((int)starts[i]);
          intEnds.Add((int)ends[i]);
        }
        // This overload takes particle-index segments; CreateParallelGoalLines below uses the Line
        // overload instead.
        var parallelMultiple = new ParallelMultiple(intStarts, intEnds, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, parallelMultiple);
        args.Set("goalId", goalId);
      }
    }

    public static void CreateParallelGoalLines(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGeometry("lines", out GeometryBase[] geom))
      {
        var lines = new List<Line>();
        foreach (var g in geom)
        {
          // Only LineCurve geometry is used; any other geometry in the input, including polylines
          // or other curve types, is skipped without an error.
          if (g is LineCurve lc)
          {
            lines.Add(lc.Line);
          }
        }
        // At least two usable lines are needed; with fewer, no goal is created and no "goalId" is
        // written.
        if (lines.Count >= 2)
        {
          var parallelMultiple = new ParallelMultiple(lines, 1.0);
          var goalId = Guid.NewGuid();
          GoalObjects.Add(goalId, parallelMultiple);
          args.Set("goalId", goalId);
        }
      }
    }

    public static void CreateOnLineGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetUints("pindices", out uint[] pindices) && 
          args.TryGetLine("target", out Line target))
      {
        var ints = new List<int>();
        for (var i = 0; i < pindices.Length; i++)
        {
          ints.Add((int)pindices[i]);
        }
        // All listed particles share the one target line passed here.
        var onLine = new OnLine(ints, target, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, onLine);
        args.Set("goalId", goalId);
      }
    }

    public static void SetOnLineGoalTargetLine(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("goalId", out Guid goalId) && 
          GoalObjects.TryGetValue(goalId, out var goal) &&
          goal is OnLine onLine &&
          args.TryGetLine("targetLine", out var targetLine))
      {
        // Replaces the target line in place, keeping the same particle indices.
        onLine.Line = targetLine;
        args.Set("rc", true);
        return;
      }
      args.Set("rc", false);
    }

    public static void CreateDirectionGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("startIndex", out int startIndex) && 
          args.TryGetInt("endIndex", out int endIndex) &&
          args.TryGetVector("direction", out Vector3d direction))
      {
        // Creates the goal from two particle indices and a direction vector; the vector is passed
        // as given, without normalizing.
        var direction2 = new Direction2(startIndex, endIndex, direction, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, direction2);
        args.Set("goalId", goalId);
      }
    }

    public static void CreateOnPlaneGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetUints("pindices", out uint[] pindices) && 
          args.TryGetPlane("plane", out Plane plane))
      {
        var ints = new List<int>();
        for(var i = 0; i < pindices.Length; i++)
        {
          ints.Add((int)pindices[i]);
        }
        // All listed particles are tied to the one plane given here.
        var onPlane = new OnPlane(ints, plane, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, onPlane);
        args.Set("goalId", goalId);
      }
    }

    public static void CreateCoincidentGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("pointOne", out int pointOne) && 
          args.TryGetInt("pointTwo", out int pointTwo))
      {
        // Takes two particle indices and nothing else; the same index given twice is passed
        // through unchanged.
        var coin = new Coincident(pointOne, pointTwo, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, coin);
        args.Set("goalId", goalId);
      }
    }

    public static void CreatePointOnLineGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("pointIndex", out int pointIndex) && 
          args.TryGetInt("lineStartIndex", out int lineStartIndex) &&
          args.TryGetInt("lineEndIndex", out int lineEndIndex) && 
          args.TryGetDouble("parameter", out double parameter))
      {
        // The parameter is passed through unchanged, with no range check, to LineAtParameter along
        // with the point and the two line-end particle indices.
        var ptLine = new LineAtParameter(pointIndex, lineStartIndex, lineEndIndex, parameter, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, ptLine);
        args.Set("goalId", goalId);
      }
    }

    /// <summary>
    /// All eight inputs are required even when a flag is false, so a caller that turns off radius
    /// or angle must still send a value for it.
    /// </summary>
    public static void CreateArcGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("center", out int center) && 
          args.TryGetInt("start", out int start) &&
          args.TryGetInt("end", out int end) && 
          args.TryGetPlane("plane", out Plane plane) &&
          args.TryGetBool("setRadius", out bool setRadius) &&
          args.TryGetDouble("radius", out double radius) &&
          args.TryGetBool("setAngle", out bool setAngle) &&
          args.TryGetDouble("angle", out double angle))
      {
        // The setRadius and setAngle flags are stored on the goal and can be switched later by the
        // SetArcGoalConstrain* handlers without creating a new goal.
        var arcGoal = new KangarooSolver.Goals.ArcGoal(center, start, end, plane, setRadius, radius, setAngle, angle, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, arcGoal);
        args.Set("goalId", goalId);
      }
    }

    public static void GetArcGoalOutput(object sender, NamedParametersEventArgs args)
    {
      // Needs both the system and the goal, because the output is read from the system's state for
      // that goal, not from the goal alone.
      if (args.TryGetGuid("physicalSystemId", out var psId) && 
          PhysicalSystems.TryGetValue(psId, out var ps) && 
          args.TryGetGuid("goalId", out var goalId) && 
          GoalObjects.TryGetValue(goalId, out var goalObj))
      {
        var output = ps.PhysicalSystem.GetOutput(goalObj);
        // "arc" is written only when the output is an Arc; any other output, or a null one, leaves
        // it unset.
        if (output is Arc arc)
        {
          args.Set("arc", arc);
        }
      }
    }

    public static void SetArcGoalConstrainRadius(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("goalId", out Guid goalId) && 
          GoalObjects.TryGetValue(goalId, out var goal) &&
          goal is KangarooSolver.Goals.ArcGoal arcGoal &&
          args.TryGetBool("setRadius", out var setRadius))
      {
        // Toggles the radius flag in place; the stored radius value is kept and used again if the
        // flag is turned back on.
        arcGoal.setRadius = setRadius;
        args.Set("rc", true);
        return;
      }
      args.Set("rc", false);
    }

    public static void SetArcGoalTargetRadius(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("goalId", out Guid goalId) && 
          GoalObjects.TryGetValue(goalId, out var goal) &&
          goal is KangarooSolver.Goals.ArcGoal arcGoal &&
          args.TryGetDouble("radius", out var radius))
      {
        // Changes the target radius in place; whether it takes effect depends on the setRadius
        // flag above.
        arcGoal.radius = radius;
        args.Set("rc", true);
        return;
      }
      args.Set("rc", false);
    }

    public static void SetArcGoalConstrainAngle(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("goalId", out Guid goalId) && 
          GoalObjects.TryGetValue(goalId, out var goal) &&
          goal is KangarooSolver.Goals.ArcGoal arcGoal &&
          args.TryGetBool("setAngle", out var setAngle))
      {
        // Toggles the angle flag in place, leaving the stored angle unchanged.
        arcGoal.setAngle = setAngle;
        args.Set("rc", true);
        return;
      }
      args.Set("rc", false);
    }

    public static void SetArcGoalTargetAngle(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("goalId", out Guid goalId) && 
          GoalObjects.TryGetValue(goalId, out var goal) &&
          goal is KangarooSolver.Goals.ArcGoal arcGoal &&
          args.TryGetDouble("angle", out var angle))
      {
        // The "angle" input is written to the goal's restAngle field.
        arcGoal.restAngle = angle;
        args.Set("rc", true);
        return;
      }
      args.Set("rc", false);
    }

    public static void CreateAlignedLengthGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("startIndex", out int startIndex) && 
          args.TryGetInt("endIndex", out int endIndex) &&
          args.TryGetVector("direction", out Vector3d direction) &&
          args.TryGetDouble("targetLength", out double targetLength))
      {
        // The fifth constructor argument is always false here, and no input can change it.
        var alignedLength = new AlignedLength(startIndex, endIndex, direction, targetLength, false, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, alignedLength);
        args.Set("goalId", goalId);
      }
    }

    public static void CreateOffsetGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("p0", out int start1) && 
          args.TryGetInt("p1", out int end1) &&
          args.TryGetInt("p2", out int start2) && 
          args.TryGetInt("p3", out int end2) &&
          args.TryGetPlane("plane", out Plane plane) &&
          args.TryGetDouble("offsetDistance", out double offsetDistance))
      {
        // Inputs p0 and p1 form the first segment and p2 and p3 the second; the distance is passed
        // with the plane.
        var offset = new Offset(start1, end1, start2, end2, offsetDistance, plane, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, offset);
        args.Set("goalId", goalId);
      }
    }

    public static void CreateArcOffsetGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("p0", out int center1) && 
          args.TryGetInt("p1", out int start1) &&
          args.TryGetInt("p2", out int end1) && 
          args.TryGetInt("p3", out int center2) &&
          args.TryGetInt("p4", out int start2) && 
          args.TryGetInt("p5", out int end2) &&
          args.TryGetDouble("offsetDistance", out double offsetDistance))
      {
        // Inputs p0 to p2 are the center, start and end of the first arc, and p3 to p5 those of
        // the second.
        var arcOffset = new ArcOffset(center1, start1, end1, center2, start2, end2, offsetDistance, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, arcOffset);
        args.Set("goalId", goalId);
      }
    }

    public static void CreateToLineGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("pointIndex", out int pointIndex) && 
          args.TryGetInt("lineStartIndex", out int lineStartIndex) &&
          args.TryGetInt("lineEndIndex", out int lineEndIndex))
      {
        // Uses three particle indices: the point and the two line ends, with no fixed position.
        var toLine = new ToLine(pointIndex, lineStartIndex, lineEndIndex, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, toLine);
        args.Set("goalId", goalId);
      }
    }

    public static void CreateSignedPerpendicularGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("p0", out int p0) && 
          args.TryGetInt("p1", out int p1) &&
          args.TryGetInt("p2", out int p2) && 
          args.TryGetInt("p3", out int p3) &&
          args.TryGetPlane("plane", out Plane plane))
      {
        // Takes no target angle, only the four particle indices and the plane.
        var sp = new SignedPerpendicular(p0, p1, p2, p3, plane, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, sp);
        args.Set("goalId", goalId);
      }
    }

    public static void CreatePullToPointLimitedGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetPoint("point", out Point3d point) && 
          args.TryGetPoint("target", out Point3d target) &&
          args.TryGetDouble("maxLength", out double maxLength))
      {
        // This overload takes a point position, not a particle index;
        // CreatePullToPointLimitedGoalPIndex builds the same goal type from an index.
        var ptpl = new PullToPointLimited(point, target, maxLength, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, ptpl);
        args.Set("goalId", goalId);
      }
    }

    public static void SetPullToPointLimitedTarget(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetGuid("goalId", out Guid goalId) && 
          GoalObjects.TryGetValue(goalId, out var goal) &&
          goal is PullToPointLimited ptpl &&
          args.TryGetPoint("target", out var target))
      {
        // Changes only the target point; the max length set at creation stays as it was.
        ptpl.Pt = target;
        args.Set("rc", true);
        return;
      }
      args.Set("rc", false);
    }

    public static void CreateClampLengthGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("startIndex", out int startIndex) && 
          args.TryGetInt("endIndex", out int endIndex) &&
          args.TryGetDouble("minLength", out double minLength) &&
          args.TryGetDouble("maxLength", out double maxLength))
      {
        // The inputs are read as min then max, but the constructor receives maxLength before
        // minLength; keep this order if either side changes.
        var cl = new ClampLength(startIndex, endIndex, maxLength, minLength, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, cl);
        args.Set("goalId", goalId);
      }
    }

    public static void CreateLengthLimitedGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("startIndex", out int startIndex) && 
          args.TryGetInt("endIndex", out int endIndex) &&
          args.TryGetDouble("targetLength", out double targetLength) &&
          args.TryGetDouble("maxMove", out double maxMove))
      {
        // Unlike the other create handlers, no trailing 1.0 is passed to this constructor.
        var ll = new LengthLimited(startIndex, endIndex, targetLength, maxMove);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, ll);
        args.Set("goalId", goalId);
      }
    }

    public static void CreateOnCurveGoal(object sender, NamedParametersEventArgs args)
    {
      // Exactly one geometry item is needed; zero or several items give no goal and no "goalId".
      if (args.TryGetUints("pindices", out uint[] pindices) && 
          args.TryGetGeometry("curve", out GeometryBase[] curveGeometry) && 
          curveGeometry.Length == 1)
      {
        // The single item must be a Curve, or nothing is created.
        if (curveGeometry[0] is Curve curve)
        {
          var ints = new List<int>();
          foreach (var pindex in pindices) 
          {
            ints.Add((int)pindex);
          }
          var onCurve = new OnCurve(ints, curve, 1.0); 
          var goalId = Guid.NewGuid();
          GoalObjects.Add(goalId, onCurve);
          args.Set("goalId", goalId);
        }
      }
    }

    public static void CreateOnArcGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("pointIndex", out int pointIndex) && 
          args.TryGetInt("arcStartIndex", out int arcStart) &&
          args.TryGetInt("arcCenterIndex", out int arcCenter) && 
          args.TryGetInt("arcEndIndex", out int arcEnd) &&
          args.TryGetPlane("plane", out Plane plane))
      {
        // The argument order is point, arc start, arc center, arc end, then plane, matching the
        // input names.
        var onArc = new OnArc(pointIndex, arcStart, arcCenter, arcEnd, plane, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, onArc);
        args.Set("goalId", goalId);
      }
    }

    public static void CreateAlongArcGoal(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("pointIndex", out int pointIndex) && 
          args.TryGetInt("arcStartIndex", out int arcStart) &&
          args.TryGetInt("arcCenterIndex", out int arcCenter) && 
          args.TryGetInt("arcEndIndex", out int arcEnd) &&
          args.TryGetDouble("t", out double t) &&
          args.TryGetPlane("plane", out Plane plane))
      {
        // The t input is read before the plane but passed after it in the constructor.
        var alArc = new AlongArc(pointIndex, arcStart, arcCenter, arcEnd, plane, t, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, alArc);
        args.Set("goalId", goalId);
      }
    }

    public static void CreatePullToPointLimitedGoalPIndex(object sender, NamedParametersEventArgs args)
    {
      if (args.TryGetInt("pindex", out int pindex) && 
          args.TryGetPoint("target", out Point3d target) &&
          args.TryGetDouble("maxLength", out double maxLength))
      {
        // Same goal type as CreatePullToPointLimitedGoal, built from a particle index instead of a
        // point position.
        var ptpl = new PullToPointLimited(pindex, target, maxLength, 1.0);
        var goalId = Guid.NewGuid();
        GoalObjects.Add(goalId, ptpl);
        args.Set("goalId", goalId);
      }
    }

    /// <summary>
    /// Shared registry of physical systems by Guid; entries stay until ReleasePhysicalSystem
    /// removes them. Dictionary is not synchronized and nothing here locks it.
    /// </summary>
    public static Dictionary<Guid, PhysicalSystemWrapper> PhysicalSystems = new Dictionary<Guid, PhysicalSystemWrapper>();
    /// <summary>
    /// Shared registry of goals by Guid, separate from the systems, so one goal can be added to
    /// several systems and outlives any of them until ReleaseGoal removes it.
    /// </summary>
    public static Dictionary<Guid, GoalObject> GoalObjects = new Dictionary<Guid, GoalObject>();
  }
}
