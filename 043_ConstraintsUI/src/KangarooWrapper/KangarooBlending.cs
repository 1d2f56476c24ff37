/*
 * Splits large length changes of Spring and AlignedLength goals into gradual steps.
 * BlendersForGoals wraps each such goal in a blender that records where its length starts and
 * where it should end; other goals get no blender. A caller can ask whether the change is big
 * enough to blend and how many steps to take, then set each step by a parameter t, which rewrites
 * the goal's own target.
 */
namespace ConstraintsUI.KangarooWrapper
{
  using KangarooSolver;
  using KangarooSolver.Goals;
  using Rhino.Geometry;
  using System.Collections.Generic;

  class KangarooGoalBlender
  {
    protected PhysicalSystemWrapper SystemWrapper { get; private set; }

    public KangarooGoalBlender(PhysicalSystemWrapper wrapper)
    {
      SystemWrapper = wrapper;
    }

    /// <summary>
    /// The base defaults are no blend and one step, and setting a step does nothing.
    /// </summary>
    public virtual bool NeedsBlend()
    {
      return false;
    }

    public virtual int DesiredSteps()
    {
      return 1;
    }

    public virtual void SetCurrentStep(double t)
    {

    }
    
    public static List<KangarooGoalBlender> BlendersForGoals(PhysicalSystemWrapper wrapper, IEnumerable<IGoal> goals)
    {
      var blenders = new List<KangarooGoalBlender>();

      foreach (var goal in goals)
      {
        if (goal is Spring spring)
          blenders.Add(new KangarooSpringGoalBlender(wrapper, spring));
        else if (goal is AlignedLength alignedLength)
          blenders.Add(new KangarooAlignedLengthGoalBlender(wrapper, alignedLength));
      }

      return blenders;
    }
  }

  class KangarooSpringGoalBlender : KangarooGoalBlender
  {
    private Spring spring;
    Interval interval = Interval.Unset;

    public KangarooSpringGoalBlender(PhysicalSystemWrapper wrapper, Spring spring)
    : base(wrapper)
    {
      this.spring = spring;

      // The span runs from the length measured at creation to the rest length set at that time.
      // SetCurrentStep overwrites RestLength, so the final value is kept only in this interval. A
      // t of 0 gives the current length and 1 gives the original rest length.
      interval = new Interval(spring.CurrentLength(SystemWrapper), spring.RestLength);
    }

    public override bool NeedsBlend()
    {
      return System.Math.Abs(interval.Length) > 8.0;
    }

    /// <summary>
    /// Rounds a quarter of the span. A span of 20 (from 10 to 30) exceeds 8 and gives 5 steps.
    /// </summary>
    public override int DesiredSteps()
    {
      return (int)(System.Math.Abs(interval.Length / 4.0) + 0.5);
    }

    public override void SetCurrentStep(double t)
    {
      spring.RestLength = interval.ParameterAt(t);
    }
  }

  class KangarooAlignedLengthGoalBlender : KangarooGoalBlender
  {
    private AlignedLength alignedLength;
    Interval interval = Interval.Unset;
    Interval unalignedInterval = Interval.Unset;

    public KangarooAlignedLengthGoalBlender(PhysicalSystemWrapper wrapper, AlignedLength alignedLength)
    : base(wrapper)
    {
      this.alignedLength = alignedLength;

      interval = new Interval(alignedLength.CurrentAlignedLength(SystemWrapper), alignedLength.TargetLength);

      var currUnaligned = alignedLength.CurrentUnalignedLength(SystemWrapper);
      var currAligned = alignedLength.CurrentAlignedLength(SystemWrapper);

      // Scales the target into unaligned length so the blend test and step count use the real
      // distance. A ratio of 1 is used when the current aligned length is 0.
      double ratio = currAligned != 0.0 ? currUnaligned / currAligned : 1.0;

      // Example: an aligned length of 5, an unaligned length of 10 and a target of 25 give ratio 2
      // and an unaligned span from 10 to 50, so the blend takes 10 steps. The steps still set the
      // aligned target between 5 and 25.
      unalignedInterval = new Interval(currUnaligned, alignedLength.TargetLength * ratio);
    }

    public override bool NeedsBlend()
    {
      return System.Math.Abs(unalignedInterval.Length) > 8.0;
    }

    public override int DesiredSteps()
    {
      return (int)(System.Math.Abs(unalignedInterval.Length / 4.0) + 0.5);
    }

    public override void SetCurrentStep(double t)
    {
      alignedLength.TargetLength = interval.ParameterAt(t);
    }
  }
}
