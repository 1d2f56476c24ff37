using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Random;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Special
{
  /// <summary>Shows a number sequence.</summary>
  [IoId("00000000-DFA2-464E-A6C5-CE2E0F3D7CE7")]
  [Author("QuateNex")]
  public sealed class QuickGraphObject : Parameter<double>, ISolutionPriority, IPinCushion
  {
    /// <summary>Initializes a new instance of this type.</summary>
    public QuickGraphObject()
      : base("Params.Util.Quick Graph//A graphical representation of number sequences.", Access.Tree)
    {
      // Create some custom persistent values that draw a bell curve
      double sigma            = 1.0;
      // The default content is a normal curve sampled at 100 points from -4 sigma to +4 sigma, so
      // a new graph shows a bell shape.
      ContinuousDistribution n= ContinuousDistribution.CreateNormal(0, sigma);
      double[]               v= (-sigma * 4.0).ArrayTo(sigma * 4.0, 100);

      v= v.Convert(delegate (double s ){ return n.ProbabilityAt(s); });

      Random R= new Random();

      for (int i= 0; i < v.Length; i++)
        {
          // Jitter grows with the index: at i = 50 of 100 the offset is 0.005, so later samples
          // wobble more and the curve is not perfectly smooth.
          double offset= (0.01 * i)/v.Length;
          v[i]     += R.NextDouble(-offset, +offset);
        }

      // The jittered values become the persistent data, so each new instance gets a slightly
      // different curve.
      PersistentData= Garden.TreeFromList(v);
      Pins = new Pins(this);
    }
    /// <summary>Deserializes this instance from the specified reader.</summary>
    public QuickGraphObject(IReader reader) : base(reader) => Pins = new Pins(this, reader);

    /// <summary>
    /// Pins are written before the base data; the reading constructor must consume them in the
    /// matching order.
    /// </summary>
    public override void Store(IWriter writer)
    {
      Pins.Store(writer);
      base.Store(writer);
    }
    /// <summary>Create a new set of Attributes for this object.</summary>
    /// <returns>Attributes object.</returns>
    protected override IAttributes CreateAttributes() { return new QuickGraphAttributes(this); }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return DisplayGradientPin.Id;
      }
    }

    public Pins Pins { get; }

    /// <summary>Override this function to provide custom post-processing for the created data</summary>
    /// <param name="solution">Solution parameter.</param>
    /// <param name="intermediateResult">SolutionData that has just been deserialized from IO.</param>
    /// <returns>The immediately following SolutionData.</returns>
    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      CancellationToken cT=solution.Token;
      cT.ThrowIfCancellationRequested();

      // Collect
      Tree<double> tree      = intermediateResult.Tree() as Tree<double>;
      var          sequences = new List<QuickGraphSequence>(tree.PathCount);

      Tree<Gradient> pT;
      int pI;
      Gradient colourGradient = null;
      // Only the first non-null gradient from the pin is used; any further items are ignored.
      if (Pins.GetTree(solution, DisplayGradientPin.Id, out IParameter<Gradient>? pV, out pT) && pT.ItemCount > 0)
      {
        colourGradient = pT.NonNullItems.First();
      }
      if (colourGradient is null)
        colourGradient = StandardGradients.HappyHappy * 0.8f;
      // Remapping to the path count spreads the colours so the twig at index pI takes the colour
      // at pI along the gradient.
      colourGradient = colourGradient.Remap(0, tree.PathCount);

      // pI counts every twig, empty ones included, so colours stay tied to path position even when
      // a twig draws nothing.
      pI= -1;
      foreach (Twig<double> twig in tree.AllTwigs)
      {
        pI++;
        double[] values= twig.ToItemArray(ToArrayMethod.Always);
        bool[] nulls= twig.ToNullArray(ToArrayMethod.IfExists);

        // Empty twigs are skipped because a sequence rejects empty value arrays.
        if (twig.ItemCount > 0)
          sequences.Add(new QuickGraphSequence(colourGradient.ColourAt(pI), values, nulls));
      }

      // Cancellation is checked again before the results replace what the attributes currently
      // draw.
      cT=solution.Token;
      cT.ThrowIfCancellationRequested();

      // Bake and draw
      ((QuickGraphAttributes)Attributes).Sequences= sequences.ToArray();
      Attributes.InvalidateLayout();

      return intermediateResult;
    }

    /// <summary>
    /// Collect all sources and convert them into a tree of numbers.
    /// </summary>
    /// <param name="solution">Solution parameter.</param>
    /// <param name="stack">Call stack parameter.</param>
    /// <param name="inputs">Inputs parameter.</param>
    /// <returns>A new SolutionData object.</returns>
    protected override SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs)
    {
      var (tree, et)  = GraphTree(solution, stack, inputs);
      return (SolutionData.FromData(solution.Id, et, tree));
    }

    private (Tree<double> graph, TimeSpan et) GraphTree(Solution solution, CallStack stack, Guid[] inputs)
    {
      ITree[] allSourceData = GetAllSourceTrees(solution, stack, inputs);
      Stopwatch sW          = Stopwatch.StartNew();

      // When flattening, all sources merge into one flat tree, so the loop below sees a single
      // source at index 0.
      if (Modifiers.Flatten)
      {
        ITree allTrees = Garden.MergeITrees(allSourceData);
        allSourceData = new[] {allTrees.Flatten()};
      }

      var r     = new ConversionRecord();
      var paths = new List<Path>();
      var twigs = new List<Twig<double>>();

      for (int i= 0; i < allSourceData.Length; i++)
      {
        for (int j= 0; j < allSourceData[i].PathCount; j++)
        {
          Path p            = allSourceData[i].Paths[j];
          Twig<double> tU   = allSourceData[i].Twigs[j].TryConvert<double>(solution.Token, r);

          // Prefixing the source index keeps paths from different sources apart, so matching paths
          // do not collide.
          paths.Add(i+p);
          // A twig that fails to convert becomes an empty twig, keeping paths and twigs the same
          // length.
          twigs.Add(tU?? Twig<double>.Empty);
        }
      }

      Tree<double> gT= Garden.TreeFromTwigs(new Paths(paths), twigs);

      return (gT, sW.Elapsed);
    }
  }
}
