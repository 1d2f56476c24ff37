/*
 * Turns numeric data trees into coloured histograms and supplies them to the parameter's
 * attributes for drawing. During a solution, CollectFromSources and DataTree convert every source
 * tree into one double tree. ProcessResult strips NaN and infinite values from each branch and
 * passes one list per branch to ComputeAndAssign. ComputeAndAssign resolves the range and bucket
 * rule from CustomValues, builds the histograms, colours them through ResolvePalette and caches
 * the lists in _mostRecentData. Changing the bucket count or range later rebuilds from that cache
 * directly, without a new solution, and the input panel edits all of these settings.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Standard;
using Grasshopper.Types;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Random;
using Grasshopper.UI.EntryGrid;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Toolbar;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Runtime;
using Action = System.Action;

namespace Grasshopper.Parameters.Special
{
  [IoId("00000000-993f-43be-979d-f7106dad4dc2")]
  public sealed class HistogramObject : Parameter<double>, IPinCushion, Doc.ISolutionPriority
  {
    /// <summary>
    /// Non-positive bucket counts are sentinels that select a sizing rule, while positive counts
    /// are taken literally; the BucketCount setter clamps anything below -6 up to
    /// BucketSturgesRounded.
    /// </summary>
    public const int BucketsIntegral = -1;
    public const int BucketsIntegralHalf = -2;
    public const int BucketsSquareRoot = -3;
    public const int BucketsCubeRoot = -4;
    public const int BucketsSturges = -5;
    public const int BucketSturgesRounded = -6;

    /// <summary>
    /// The display gradient pin is the only pin offered; ProcessResult reads gradients from it.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get { yield return DisplayGradientPin.Id; }
    }

    public Pins Pins { get; }

    /// <summary>An histogram of random numbers, to get things started as clean and tidy as possible.</summary>
    public HistogramObject() : base(new UI.Nomen(
      "Histogram",
      "A histogram representation of number distributions.",
      "Params", "Util", 0, UI.Rank.Obscure
      ), Access.Tree)
    {
      // Default data: 1000 normal samples with mean 5 and deviation 2, minus any outside [0, 10],
      // so slightly fewer than 1000 values remain.
      var dist = ContinuousDistribution.CreateNormal(5.0, 2.0);
      var samples = dist.CreateSampling(new Random(), 1000);
      samples = samples.RemoveAll(x => x < 0.0 || x > 10.0);
      PersistentData = Garden.TreeFromList(samples);
      // Pipe-separated colour names, later split and parsed by CreateCustomPalette and
      // ShowUserPaletteEditUi.
      CustomValues.Set("UserPalette", "Blue 3|Teal 3|Cyan 3|Lime 4");
      Pins = new Pins(this);
    }

    public HistogramObject(IReader reader) : base(reader)
    {
      Pins = new Pins(this, reader);
    }

    public override void Store(IWriter writer)
    {
      Pins.Store(writer);
      base.Store(writer);
    }

    protected override IAttributes CreateAttributes() => new HistogramAttributes(this);

    public HistogramStyle Style
    {
      // Sorted is used while no style has been stored.
      get => (HistogramStyle)CustomValues.Get("HistogramStyle", (int)HistogramStyle.Sorted);
      set => CustomValues.Set("HistogramStyle", (int)value);
    }

    public HistogramPalette Palette
    {
      get => (HistogramPalette)CustomValues.Get("HistogramPalette", (int)HistogramPalette.Gamut);
      // Only the colours of the existing bundle are replaced; the histograms are not rebuilt.
      // Without HistogramAttributes or a bundle, only the setting is stored.
      set
      {
        CustomValues.Set("HistogramPalette", (int)value);
        if (Attributes is HistogramAttributes h && h.Bundle is { } b)
        {
          var palette = ResolvePalette(b.States.Length);
          b.Recolour(palette);
          h.Invalidate();
          OnDisplayChanged();
        }
      }
    }

    /// <summary>
    /// Each pipe-separated entry yields exactly one colour. Entries that parse to an unexpected
    /// type become Pink8 and entries that fail to parse become Red8, so the palette length always
    /// equals the entry count.
    /// </summary>
    ExtendingPalette CreateCustomPalette(int count)
    {
      var strs = CustomValues.Get("UserPalette", string.Empty).Split('|');
      var colours = new Color[strs.Length];
      for (int i = 0; i < strs.Length; i++)
      {
        if (ValueObject.Interpret(strs[i], Parser.Colours, out var o) == Parser.Colours)
        {
          if (o is Color e)
            colours[i] = e;
          else if (o is Colour c)
            colours[i] = c.ToEto();
          else
            colours[i] = OpenColor.Pink8;
        }
        else colours[i] = OpenColor.Red8;
      }

      return new ExtendingPalette(colours);
    }

    public int BucketCount
    {
      // Sturges is the default when nothing is stored.
      get => CustomValues.Get("BucketCount", BucketsSturges);
      set
      {
        // Values below the last sentinel are clamped, e.g. -10 becomes -6 (Sturges Rounded); zero
        // passes through and later gets a single bucket.
        value = Math.Max(value, BucketSturgesRounded);
        // The comparison is taken before storing, so recomputation and redraw happen only on a
        // real change.
        var eq = BucketCount == value;
        CustomValues.Set("BucketCount", value);
        if (!eq)
        {
          // Rebuilds from the branches cached by the last solution instead of expiring the
          // solution; a null cache leaves the current bundle unchanged.
          ComputeAndAssign(_mostRecentData, CancellationToken.None);
          Attributes.Invalidate();
          OnDisplayChanged();
        }
      }
    }

    public string BucketCountText
    {
      get
      {
        switch (BucketCount)
        {
          case BucketsIntegral:
            return "Integral";
          case BucketsIntegralHalf:
            return "Integral Half";
          case BucketsSquareRoot:
            return "Square Root";
          case BucketsCubeRoot:
            return "Cube Root";
          case BucketsSturges:
            return "Sturges";
          case BucketSturgesRounded:
            return "Sturges Rounded";
          default:
            // Only values not matched above reach this line, such as zero, which is displayed as
            // "Sturges".
            return BucketCount > 0 ? BucketCount.ToString() : "Sturges";
        }
      }
    }

    public Interval BucketRange
    {
      get
      {
        // NaN at either end means that end is taken from the data.
        var lower = CustomValues.Get("LowerRange", double.NaN);
        var upper = CustomValues.Get("UpperRange", double.NaN);
        return new Interval(lower, upper);
      }
      set
      {
        // Treats NaN as equal to NaN, so a change from automatic to automatic is recognised as no
        // change.
        bool NaNEq(double d, double e)
        {
          if (double.IsNaN(d) && double.IsNaN(e)) return true;
          return d.Equals(e);
        }

        var lower = value.T0;
        var upper = value.T1;
        // Infinities and the extreme double values are normalised to NaN (automatic); e.g. the
        // blank-text range (-∞, +∞) is stored as (NaN, NaN).
        if (double.IsNaN(lower) || double.IsInfinity(lower) || lower == double.MinValue) lower = double.NaN;
        if (double.IsNaN(upper) || double.IsInfinity(upper) || upper == double.MaxValue) upper = double.NaN;
        // Both ends are sorted only when both are explicit, e.g. (8, 2) is stored as (2, 8).
        if (!double.IsNaN(lower) && !double.IsNaN(upper)) Maths.Sort(ref lower, ref upper);
        var old = BucketRange;
        // An unchanged range returns early, which skips the rebuild and the redraw.
        if (NaNEq(lower, old.T0) && NaNEq(upper, old.T1)) return;
        CustomValues.Set("LowerRange", lower);
        CustomValues.Set("UpperRange", upper);
        ComputeAndAssign(_mostRecentData, CancellationToken.None);
        Attributes.Invalidate();
        OnDisplayChanged();
      }
    }

    protected override SolutionData ProcessResult(
      Solution solution, SolutionData intermediateResult
    )
    {
      // Cancellation is checked before any gradient or histogram work starts.
      solution.Token.ThrowIfCancellationRequested();
      if (Pins.GetTree<Gradient>(solution, DisplayGradientPin.Id, out var pin, out Tree<Gradient> gs) && gs.ItemCount > 0)
      {
        var builtin = gs.NonNullItems.ToArray();
        intermediateResult.CustomData.Set("Gradients", builtin);
        // ResolvePalette reads gradients from the current State rather than from the intermediate
        // result, so they are written to both.
        State?.Data?.CustomData.Set("Gradients", builtin);
      }

      if (intermediateResult.Tree() is Tree<double> tree)
      {
        // One list per branch, in path order, so histogram i corresponds to branch i.
        var list = new IEnumerable<double>[tree.PathCount];
        for (int i = 0; i < tree.PathCount; i++)
        {
          var twig = tree.Twigs[i];
          // Nulls, NaN and infinities are removed so they cannot distort MeasureRange or the
          // bucket counts.
          list[i] = twig.NonNullItems.ToArray().RemoveAll(x => double.IsNaN(x) || double.IsInfinity(x));
        }

        ComputeAndAssign(list, solution.Token);
      }
      else
      {
        // A result that is not a double tree clears the cache while keeping the currently
        // displayed bundle.
        ComputeAndAssign(null, solution.Token);
      }

      return intermediateResult;
    }

    protected override SolutionData CollectFromSources(Solution solution, CallStack stack, Guid[] inputs)
    {
      var (d, span) = DataTree(solution, stack, inputs);
      return SolutionData.FromData(solution.Id, span, d);
    }

    (Tree<double>, TimeSpan) DataTree(Solution solution, CallStack stack, Guid[] inputs)
    {
      // The stopwatch starts after collection, so the reported span covers only merging and
      // conversion.
      var trees = GetAllSourceTrees(solution, stack, inputs);

      var stp = Stopwatch.StartNew();
      if (Modifiers.Flatten)
      {
        // Flatten merges all sources and collapses them into a single branch.
        var jmerge = Garden.MergeITrees(trees);
        trees = new[] { jmerge.Flatten() };
      }

      var conv = new ConversionRecord();
      var paths = new List<Path>();
      var twigs = new List<Twig<double>>();
      for (var i = 0; i < trees.Length; i++)
      for (var j = 0; j < trees[i].PathCount; j++)
      {
        var path = trees[i].Paths[j];
        var twig = trees[i].Twigs[j].TryConvert<double>(solution.Token, conv);
        // The source index is combined with each branch path so that branches from different
        // sources stay distinct.
        paths.Add(i + path);
        // A failed conversion becomes an empty twig, keeping paths and twigs aligned one to one.
        twigs.Add(twig ?? Twig<double>.Empty);
      }

      return (Garden.TreeFromTwigs(new Paths(paths), twigs), stp.Elapsed);
    }

    void ComputeAndAssign(IEnumerable<double>[] data, CancellationToken token)
    {
      if (data is null)
      {
        ColourAndAssign(null);
        _mostRecentData = data;
        return;
      }

      // Explicit range ends are kept and NaN ends are filled from the data. If every list is
      // empty, MeasureRange returns (+∞, −∞).
      var min = BucketRange.T0;
      var max = BucketRange.T1;
      if (double.IsNaN(min) || double.IsNaN(max))
      {
        var (calcMin, calcMax) = MeasureRange(data);
        if (double.IsNaN(min)) min = calcMin;
        if (double.IsNaN(max)) max = calcMax;
      }

      // Sorting guards against mixed ends, e.g. an explicit lower of 7 with a data maximum of 5
      // yields the range 5 to 7.
      Maths.Sort(ref min, ref max);

      Maths.HowManyBuckets hmb = null;
      var buckets = BucketCount;
      if (buckets > 0)
      {
        // A fixed count ignores both the range and the number of samples.
        hmb = (_, __, ___) => buckets;
      }
      else
      {
        switch (buckets)
        {
          case BucketsIntegral:
            // Integer-aligned buckets of width one. E.g. data from 0.3 to 9.6 becomes 0 to 10, and
            // the lambda computes 10 buckets from the bounds it receives.
            min = Math.Floor(min);
            max = Math.Ceiling(max);
            hmb = (min, max, _) => (int)max - (int)min;
            break;
          case BucketsIntegralHalf:
            // Bounds are widened to half-integers so that each bucket is centred on an integer.
            // E.g. 0.3 to 9.6 gives -0.5 to 10.5 and round(11) = 11 buckets.
            min = Math.Floor(min + 0.5) - 0.5;
            max = Math.Ceiling(max - 0.5) + 0.5;
            hmb = (min, max, _) => (int)Math.Round(max - min);
            break;
          case BucketsSquareRoot:
            // The third argument is truncated after the root, e.g. 1000 gives 31 buckets.
            hmb = (_, __, n) => (int)Math.Sqrt(n);
            break;
          case BucketsCubeRoot:
            hmb = (_, __, n) => (int)Maths.Cbrt(n);
            break;
          case BucketsSturges:
            hmb = (min, max, n) => Maths.Histogram.BucketsAccordingToSturges(min, max, n);
            break;
          case BucketSturgesRounded:
            hmb = (min, max, n) => Maths.Histogram.RoundBucketsToNiceNumber(
              Maths.Histogram.BucketsAccordingToSturges(min, max, n));
            break;
        }

        // Any other non-positive value, such as zero, falls back to a single bucket.
        if (hmb is null) hmb = (_, __, ___) => 1;
      }

      var histograms = Maths.Histogram.CreateMultiple(data, min, max, hmb);
      // The cache is updated only after both cancellation checks pass, so a cancelled run keeps
      // the previous data.
      token.ThrowIfCancellationRequested();
      ColourAndAssign(histograms);
      token.ThrowIfCancellationRequested();
      _mostRecentData = data;
    }

    /// <summary>
    /// Null or empty input leaves the current bundle untouched. Otherwise histogram i receives
    /// palette entry i.
    /// </summary>
    void ColourAndAssign(Maths.Histogram[] histograms)
    {
      if (histograms.IsNullOrEmpty()) return;
      var palette = ResolvePalette(histograms.Length);
      var colours = new Color[histograms.Length];
      for (var i = 0; i < colours.Length; i++) colours[i] = palette[i];
      // The bundle is attached only when the attributes are HistogramAttributes; with any other
      // attributes nothing is shown.
      if (Attributes is HistogramAttributes h)
      {
        h.Bundle = new HistogramBundle(histograms, colours);
        h.Invalidate();
      }
    }

    ExtendingPalette ResolvePalette(int count)
    {
      // A non-positive count yields a single pink palette.
      if (count <= 0)
        return new ExtendingPalette(OpenColor.Pink8);
      switch (Palette)
      {
        case HistogramPalette.Gamut:
          // The gamut palette does not depend on the count.
          return ExtendingPalette.CreateOpenColorPalette();
        case HistogramPalette.Custom:
          return CreateCustomPalette(count);
        case HistogramPalette.Gradient:
          Gradient[] gradients = null;
          // Reads the gradients stored by ProcessResult. Without any, the HappyHappy gradient is
          // used.
          State?.Data?.CustomData.Get<Gradient[]>("Gradients", out gradients);
          if (gradients.IsNullOrEmpty()) gradients = new[] { StandardGradients.HappyHappy };
          var returnHere = new Color[gradients.Length];
          for (var i = 0; i < gradients.Length; i++)
          {
            // When every gradient is constant, each one contributes its single colour. One varying
            // gradient switches to sampling the first gradient count times.
            if (gradients[i].IsConstant(out var c)) returnHere[i] = c.ToEto();
            else
            {
              returnHere = null;
              break;
            }
          }

          return returnHere is null
            ? ExtendingPalette.CreateGradientPalette(gradients[0], count)
            : new ExtendingPalette(returnHere);
        default:
          // A stored palette value outside the known cases falls back to Pink8-based colours for
          // the requested count.
          return new ExtendingPalette(OpenColor.Pink8.Create(count));
      }
    }

    /// <summary>
    /// Scans every value of every branch. With no values at all, the result is (+∞, −∞).
    /// </summary>
    static (double, double) MeasureRange(IEnumerable<double>[] data)
    {
      var min = double.PositiveInfinity;
      var max = double.NegativeInfinity;
      foreach (var list in data)
      foreach (var number in list)
      {
        min = Math.Min(min, number);
        max = Math.Max(max, number);
      }

      return (min, max);
    }

    /// <summary>
    /// The order of these calls sets the order of the sections in the panel.
    /// </summary>
    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendStateInput(panel, true, false);
      AppendStyle(panel);
      AppendColouring(panel);
      AppendBarControls(panel);
      AppendRangeControls(panel);
      AppendExpressionModifier(panel);
    }

    void AppendStyle(InputPanel panel)
    {
      using (panel.BeginCategory("Display"))
      {
        var bar = new Bar();
        // Makes the style buttons one and a half times the default height.
        bar.ElementHeight = (int)(bar.ElementHeight * 1.5);
        bar.Style = bar.Style.WithCategories();
        // Each tooltip string holds a dotted heading, then a description after the double slash.
        var tooltip1 = "Style.Style.Occluded Histogram//Bars of later histograms fully cover bars of earlier ones.";
        var tooltip2 = "Style.Style.Overlapping Histogram//Bars of earlier histograms can be seen through bars of later ones.";
        var tooltip3 = "Style.Style.Sorted Histogram//Shorter bars are drawn on top of longer bars.";
        var tooltip4 = "Style.Style.Stacked Histogram//Bars are stacked on top of each other.";
        var tooltip5 = "Style.Style.Box Plot//Numeric data are drawn as box-plots instead of histograms.";
        var icon1 = AbstractIcon.FromName("HistogramOcclude");
        var icon2 = AbstractIcon.FromName("HistogramOverlap");
        var icon3 = AbstractIcon.FromName("HistogramSorted");
        var icon4 = AbstractIcon.FromName("HistogramStacked");
        var icon5 = AbstractIcon.FromName("HistogramBoxplot");
        // Each option acts only when switched on. It redraws explicitly, because the Style setter
        // only stores the value.
        bar.AddPushOption(
          icon1, tooltip1, Style == HistogramStyle.Occlude,
          arg => { if (arg) { Style = HistogramStyle.Occlude; Attributes?.Invalidate(); OnDisplayChanged(); } });
        bar.AddPushOption(
          icon2, tooltip2, Style == HistogramStyle.Overlap,
          arg => { if (arg) { Style = HistogramStyle.Overlap; Attributes?.Invalidate(); OnDisplayChanged(); } });
        bar.AddPushOption(
          icon3, tooltip3, Style == HistogramStyle.Sorted,
          arg => { if (arg) { Style = HistogramStyle.Sorted; Attributes?.Invalidate(); OnDisplayChanged(); } });
        bar.AddPushOption(
          icon4, tooltip4, Style == HistogramStyle.Stacked,
          arg => { if (arg) { Style = HistogramStyle.Stacked; Attributes?.Invalidate(); OnDisplayChanged(); } });
        bar.AddPushOption(
          icon5, tooltip5, Style == HistogramStyle.BoxPlot,
          arg => { if (arg) { Style = HistogramStyle.BoxPlot; Attributes?.Invalidate(); OnDisplayChanged(); } });
        panel.Add(new BarControl(bar));
      }
    }

    void AppendColouring(InputPanel panel)
    {
      using (panel.BeginCategory("Display"))
      {
        var bar = new Bar();
        bar.Style = bar.Style.WithCategories();
        var tooltip1 = "Palette.Palette.Spectral//Colours for histograms are picked from the full colour gamut.";
        var tooltip2 = "Palette.Palette.Gradient//Colours of histograms are picked from a gradient.";
        var tooltip3 = "Palette.Palette.Custom//Apply user-defined colours.";
        var tooltip4 = "Palette.Palette.Edit Custom…//Edit the custom colour palette.";
        var icon1 = AbstractIcon.FromName("HistogramGamut");
        var icon2 = AbstractIcon.FromName("HistogramGradient");
        var icon3 = AbstractIcon.FromName("HistogramUserPalette");
        var icon4 = AbstractIcon.FromName("HistogramEditPalette");
        // No explicit redraw is needed here, since the Palette setter recolours and notifies by
        // itself.
        var toggle1 = bar.AddPushOption(icon1, tooltip1, Palette == HistogramPalette.Gamut,
          arg => { if (arg) Palette = HistogramPalette.Gamut; });
        toggle1.OnColour = OpenColor.Orange1;
        var toggle2 = bar.AddPushOption(icon2, tooltip2, Palette == HistogramPalette.Gradient,
          arg => { if (arg) Palette = HistogramPalette.Gradient; });
        toggle2.OnColour = OpenColor.Orange2;
        var toggle3 = bar.AddPushOption(icon3, tooltip3, Palette == HistogramPalette.Custom,
          arg => { if (arg) Palette = HistogramPalette.Custom; });
        toggle3.OnColour = OpenColor.Orange3;
        // A plain button rather than an option, because it opens the palette editor instead of
        // selecting a mode.
        var toggle4 = bar.AddPushButton(icon4, tooltip4, ShowUserPaletteEditUi);
        toggle4.OnColour = OpenColor.Orange4;
        panel.Add(new BarControl(bar));
      }
    }

    void AppendBarControls(InputPanel panel)
    {
      using (panel.BeginCategory("Statistics"))
      {
        var tooltip = "Bars.Bars.Bar Count//Number of bars to display, or the name of a preset method.";
        var text = new TextField(null, tooltip, BucketCountText, "Sturges");

        // Writes a method name into the field; the TextChanged handler below maps that name to a
        // sentinel.
        void SetMethod(string method)
        {
          text.SetText(method);
          text.Bar.InvalidateCallback?.Invoke();
        }

        text.TextChanged += (_, __) =>
        {
          var raw = text.Text.Text.Trim();
          // Any integer goes straight to BucketCount, so typing -3 selects Square Root and -9 is
          // clamped to Sturges Rounded.
          if (int.TryParse(raw, out var i))
          {
            BucketCount = i;
          }
          else
          {
            // Normalises the text, e.g. "Sturges-Rounded" and "sturges rounded" both become
            // "sturgesrounded". Unrecognised words fall through to Sturges.
            raw = raw.ToLowerInvariant();
            raw = raw.Replace(" ", string.Empty);
            raw = raw.Replace("-", string.Empty);
            switch (raw)
            {
              case "sturgesrounded":
                BucketCount = BucketSturgesRounded;
                break;
              case "integer":
              case "integral":
                BucketCount = BucketsIntegral;
                break;
              case "integerhalf":
              case "integralhalf":
                BucketCount = BucketsIntegralHalf;
                break;
              case "root":
              case "sqrt":
              case "square":
              case "squareroot":
                BucketCount = BucketsSquareRoot;
                break;
              case "cuberoot":
              case "cube":
              case "cbrt":
                BucketCount = BucketsCubeRoot;
                break;
              case "sturges":
              default:
                BucketCount = BucketsSturges;
                break;
            }
          }
        };
        // Opens a menu of the named methods, each of which writes its name into the field.
        var revert = new PushButton(AbstractIcon.FromName("HistogramMethod"),
          "Bars.Bars.Method//Select one of the available methods.", () =>
          {
            var m = new ContextMenu();
            m.AddItem(
              Cmd.Create("Integral", "Create bars between all integers.",
                (_, __) => SetMethod("Integral")));
            m.AddItem(
              Cmd.Create("Integral Half", "Create bars centred at integers.",
                (_, __) => SetMethod("Integral Half")));
            m.AddItem(
              Cmd.Create("Square Root", "Number of bars equals the square root of all samples.",
                (_, __) => SetMethod("Square Root")));
            m.AddItem(
              Cmd.Create("Cube Root", "Number of bars equals the cube root of all samples.",
                (_, __) => SetMethod("Cube Root")));
            m.AddItem(
              Cmd.Create("Sturges", "Use Sturges' algorithm to compute the number of bars.",
                (_, __) => SetMethod("Sturges")));
            m.AddItem(
              Cmd.Create("Sturges Rounded",
                "Use Sturges' algorithm and round the number of bars to a \"nice\" integer.",
                (_, __) => SetMethod("Sturges Rounded")));
            m.Show();
          });
        panel.AddBar(true, text, revert);
      }
    }

    void AppendRangeControls(InputPanel panel)
    {
      using (panel.BeginCategory("Statistics"))
      {
        var tooltip = "Range.Range.Range//Numeric range to sample using `a to b` notation, or leave blank to use the full data range.";
        var lower = "min";
        var upper = "max";
        var bucketRange = BucketRange;
        // The "R" format round-trips, so reparsing the shown text restores the same stored double.
        if (!double.IsNaN(bucketRange.T0)) lower = bucketRange.T0.ToString("R");
        if (!double.IsNaN(bucketRange.T1)) upper = bucketRange.T1.ToString("R");
        var text = new TextField(null, tooltip, $"{lower} to {upper}", "min to max");
        text.TextChanged += (_, __) =>
        {
          var contents = text.Text.Text.Trim().ToLowerInvariant();
          if (string.IsNullOrWhiteSpace(contents))
          {
            // Blank text sends infinities, which the BucketRange setter turns into automatic NaN
            // ends.
            BucketRange = new Interval(double.NegativeInfinity, double.PositiveInfinity);
          }
          else
          {
            // Text that does not split into exactly two pieces is ignored, keeping the previous
            // range, e.g. "5" alone changes nothing.
            var pieces = contents.Split(new[] { " to " }, StringSplitOptions.RemoveEmptyEntries);
            if (pieces.Length == 2)
            {
              lower = pieces[0].Trim();
              upper = pieces[1].Trim();
              var min = ParseBucketRangeEndpoint(pieces[0]);
              var max = ParseBucketRangeEndpoint(pieces[1]);
              BucketRange = new Interval(min, max);
            }
          }
        };
        var revert = new PushButton(AbstractIcon.FromName("HistogramMethod"),
          "Range.Range.Automatic//Revert to the automatic range.", () => text.SetText("min to max"));
        panel.AddBar(true, text, revert);
      }
    }

    /// <summary>
    /// Keywords and unparseable text both give NaN, i.e. an automatic end; e.g. "min to 4.5" yields
    /// (NaN, 4.5). Parsing uses the current culture.
    /// </summary>
    internal static double ParseBucketRangeEndpoint(string t)
    {
      var trim = t.Trim().ToLowerInvariant();
      if (trim == "min" || trim == "max" || trim == "auto" || trim == "lower" || trim == "upper")
        return double.NaN;
      if (double.TryParse(t, out var e))
        return e;
      return double.NaN;
    }

    void ShowUserPaletteEditUi()
    {
      // Stored entries that the colour assistant cannot parse are skipped, and the editor is not
      // opened at all when no assistant exists.
      var bundle = CustomValues.Get("UserPalette", string.Empty).Split('|');
      var assist = TypeAssistantServer.Find<Colour>();
      if (assist is null) return;
      var tree = Garden.TreeEmpty<Colour>();
      foreach (var s in bundle)
        if (!string.IsNullOrWhiteSpace(s) && assist.Parse(s, out var col, out _))
          tree = tree.Add(Path.Zero, col);
      var grid = new GridControl(tree, assist);

      // The undo record is added only on the first modification, capturing the palette before any
      // edit in this editor session.
      var queryUndo = true;
      grid.StateModified += (_, _) =>
      {
        if (queryUndo)
        {
          queryUndo = false;
          AddUndoRecord(
            new Undo.VerbNoun("Edit", "Palette"),
            new Undo.Actions.CustomValueAction(this, "UserPalette", Undo.Effects.ExpireSolution));
        }

        var strs = new List<string>();
        foreach (var entry in grid.Entries)
          if (entry is DataEntry d && !string.IsNullOrWhiteSpace(d.ItemText.Text))
            strs.Add(d.ItemText.Text);
        // Every edit rewrites the whole palette from the grid, dropping blank entries.
        CustomValues.Set("UserPalette", string.Join("|", strs));
        // Nudge to update palette
        Palette = Palette;
      };
      var idealSize = grid.IdealSize;
      // The form is centred on the mouse pointer and sized to the grid's ideal size.
      _paletteEditForm = new Form
      {
        Location = Mouse.Position.Move((SizeF)(-idealSize / 2)).ToPoint(),
        ClientSize = idealSize,
        MinimumSize = new Size(200, 300),
        ShowActivated = true,
        ShowInTaskbar = false,
        Title = $"Custom Palette in '{Nomen.Name}'",
        Content = grid,
        WindowStyle = HostUtils.RunningOnWindows ? WindowStyle.Utility : WindowStyle.Default,
        Owner = UI.Editor.ThisOrRhino,
      };

      // Unsubscribes itself and clears the field only when the closing form is the current one, so
      // a newer editor stays referenced.
      void FormClosed(object s, EventArgs e)
      {
        try
        {
          if (s is Form f) f.Closed -= FormClosed;
          if (s == _paletteEditForm) _paletteEditForm = null;
        }
        catch
        {
          // ignore
        }
      }

      _paletteEditForm.Closed += FormClosed;
      _paletteEditForm.Show();
    }

    /// <summary>
    /// Branch lists from the last computation, reused by the BucketCount and BucketRange setters;
    /// null after a result without a double tree.
    /// </summary>
    IEnumerable<double>[] _mostRecentData;
    Form _paletteEditForm;
  }
}
