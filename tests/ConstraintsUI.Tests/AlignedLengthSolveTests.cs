using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Rhino.Geometry;
using Rhino.Runtime;

// The Kangaroo callbacks keep their systems in one shared table, as the host calls them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Part 043's Kangaroo blending: an aligned length goal solved in a few steps.</summary>
public class AlignedLengthSolveTests
{
    // The plug-in registers its Kangaroo callbacks when the host loads it (ConstraintsUITests does that once).
    static AlignedLengthSolveTests() => RuntimeHelpers.RunClassConstructor(typeof(ConstraintsUITests).TypeHandle);

    [Fact]
    public void AlignedLengthAcrossTheAlignmentSolvesInAFewBlendSteps()
    {
        var args = new NamedParametersEventArgs();
        args.Set("particleTolerance", 0.001);
        Assert.True(HostUtils.ExecuteNamedCallback("Kangaroo.CreatePhysicalSystem", args));
        // The two particles lie across the alignment direction, so their aligned length is 0.
        args.Set("points", new[] { new Point3d(0, 0, 0), new Point3d(0, 2, 0) });
        HostUtils.ExecuteNamedCallback("Kangaroo.PhysicalSystemAddParticles", args);
        args.Set("startIndex", 0);
        args.Set("endIndex", 1);
        args.Set("direction", Vector3d.XAxis);
        args.Set("targetLength", 20.0);
        HostUtils.ExecuteNamedCallback("Kangaroo.CreateAlignedLengthGoal", args);
        HostUtils.ExecuteNamedCallback("Kangaroo.AddGoalToPhysicalSystem", args);

        var solve = Task.Run(() => HostUtils.ExecuteNamedCallback("Kangaroo.SolvePhysicalSystem", args));
        Assert.True(solve.Wait(TimeSpan.FromSeconds(10)), "the blend did not end");
        Assert.True(args.TryGetBool("success", out var success) && success);
    }
}
