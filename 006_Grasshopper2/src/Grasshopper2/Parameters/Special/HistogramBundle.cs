/*
 * Merges several histograms that share bucket counts and limits into bars for one of four display
 * styles. Each bar lists segments holding a histogram index (H), a height (Y) and a colour (C).
 * The constructor validates the inputs and records the tallest single bucket count and the tallest
 * per-bucket total, which are used to scale heights. Bars keeps the last result keyed on the style
 * and a string joined from the states, and Recolour clears that cache after assigning palette
 * colours.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Canvas;
using static Grasshopper2.Maths;

namespace Grasshopper2.Parameters.Special;

internal sealed class HistogramState
{
  public HistogramState(Histogram histogram, Color colour)
  {
    Colour = colour;
    Histogram = histogram;
  }

  /// <summary>
  /// Settable so Recolour can reassign colours without rebuilding the bundle.
  /// </summary>
  public Color Colour { get; set; }
  public Histogram Histogram { get; }
}

internal sealed class HistogramBundle
{
  public readonly int HighestBar;
  public readonly int HighestStack;
  public readonly HistogramState[] States;
  private (HistogramStyle, string, BundleBar[])? _cache;

  public HistogramBundle(Histogram[] histograms, Color[] colours)
  {
    HighestBar = 0;
    HighestStack = 0;
    if (histograms.IsNullOrEmpty())
    {
      States = []; 
      return; 
    }

    // The colour array may be longer than the histogram array; extra colours are ignored.
    if (colours.Length < histograms.Length)
      throw new ArgumentException("The colour array must be at least as long as the histogram array.");

    States = new HistogramState[histograms.Length];
    for (int i = 0; i < histograms.Length; i++)
      States[i] = new HistogramState(histograms[i], colours[i]);

    Histogram h = histograms[0];
    for (int i = 1; i < histograms.Length; i++)
    {
      Histogram b = histograms[i];
      if (h.BucketCount != b.BucketCount)
        throw new ArgumentException("All the histograms in a bundle must have the same number of buckets.");

      // The limits match when the summed absolute differences of both ends are at most 1e-7.
      if (Math.Abs(h.LowerLimit - b.LowerLimit) + Math.Abs(h.UpperLimit - b.UpperLimit) > 1e-7)
        throw new ArgumentException("All the histograms in a bundle must have the same limits.");
    }

    // HighestBar is the largest single count, and HighestStack the largest total across histograms
    // at one bucket. For example, counts 3 and 5 in one bucket give at least 5 and at least 8.
    for (int i = 0; i < h.BucketCount; i++)
    {
      int bundleCount = 0;
      for (int j = 0; j < States.Length; j++)
      {
        Histogram b = histograms[j];
        int count = b[i].Count;
        HighestBar = Math.Max(HighestBar, count);
        bundleCount += count;
      }

      HighestStack = Math.Max(HighestStack, bundleCount);
    }
  }

  /// <summary>
  /// Takes precomputed maxima as given, without the validation or scanning done above.
  /// </summary>
  internal HistogramBundle(HistogramState[] states, int maxBar, int maxStack)
  {
    States = states;
    HighestBar = maxBar;
    HighestStack = maxStack;
  }

  public void Recolour(ExtendingPalette palette)
  {
    if (States.IsNullOrEmpty())
      return;

    for (int i = 0; i < States.Length; i++)
      States[i].Colour = palette[i];

    _cache = null;
  }

  public BundleBar[] Bars(HistogramStyle style)
  {
    // With no states, null is returned; CreateSegments treats that as no bars.
    if (States.IsNullOrEmpty())
      return null!;

    var cacheCheck = _cache;
    // The cache is reused only when both the style and this joined string match the stored ones.
    string hah = string.Join<HistogramState>(string.Empty, States);
    if (cacheCheck is not null
      && cacheCheck.Value.Item1 == style
      && _cache!.Value.Item3 is not null
      && string.Equals(hah, cacheCheck.Value.Item2))
    {
      return cacheCheck.Value.Item3;
    }

    BundleBar[] bars;
    switch (style)
    {
      case HistogramStyle.Occlude:
        bars = BarsOcclude();
        break;
      case HistogramStyle.Overlap:
        bars = BarsOverlay();
        break;
      case HistogramStyle.Sorted:
        bars = BarsSorted();
        break;
      case HistogramStyle.Stacked:
        bars = BarsStacked();
        break;
      default:
        throw new ArgumentException("Unknown histogram styling: " + style.ToString());
    }

    _cache = (style, hah, bars);
    return bars;
  }

  private Histogram Hλ(int index) => States[index].Histogram;
  private HistogramBucket Bλ(int histogramIndex, int bucketIndex) => States[histogramIndex].Histogram[bucketIndex];
  private Color Cλ(int index) => States[index].Colour;

  /// <summary>
  /// Walks the histograms from last to first and keeps a segment only when its count exceeds every
  /// count seen so far, so heights ascend. For example, counts 4, 7, 2 for indices 0, 1, 2 yield
  /// segments (2, 2) then (1, 7), and index 0 is hidden.
  /// </summary>
  private BundleBar[] BarsOcclude()
  {
    var bars = new BundleBar[Hλ(0).BucketCount];
    for (int i = 0; i < bars.Length; i++)
    {
      int max = 0;
      var pushed = new List<BundleBarSegment>();
      for (int j = States.Length - 1; j >= 0; j--)
      {
        var bucket = Bλ(j, i);
        if (bucket.Count > max)
        {
          max = bucket.Count;
          pushed.Add(new BundleBarSegment(j, max, Cλ(j)));
        }
      }

      bars[i] = new BundleBar(i, Bλ(0, i).Lower, Bλ(0, i).Upper, pushed.ToArray());
    }

    return bars;
  }

  /// <summary>
  /// Starts from the sorted bars and walks from the tallest segment down, multiplying colours from
  /// white. Each lower segment therefore blends the colours of every histogram that reaches at
  /// least that height.
  /// </summary>
  private BundleBar[] BarsOverlay()
  {
    var bars = BarsSorted();
    for (int i = 0; i < bars.Length; i++)
    {
      BundleBar bar = bars[i];
      Color accum = Colors.White;
      for (int j = bar.Segments.Length - 1; j >= 0; j--)
      {
        BundleBarSegment bundle = bar.Segments[j];
        accum = accum.MultiplyLinear(bundle.C);
        bar.Segments[j] = new BundleBarSegment(bundle.H, bundle.Y, accum);
      }
    }

    return bars;
  }

  /// <summary>
  /// Zero counts are dropped. The rest are sorted by count, with ties broken by histogram index, so
  /// each segment spans the gap above the previous one.
  /// </summary>
  private BundleBar[] BarsSorted()
  {
    var bars = new BundleBar[Hλ(0).BucketCount];
    for (int barIndex = 0; barIndex < bars.Length; barIndex++)
    {
      var pushed = new List<BundleBarSegment>();
      for (int histIndex = 0; histIndex < States.Length; histIndex++)
      {
        HistogramBucket bucket = Bλ(histIndex, barIndex);
        if (bucket.Count > 0)
          pushed.Add(new BundleBarSegment(histIndex, bucket.Count, Cλ(histIndex)));
      }

      pushed.Sort((a, b) =>
      {
        int cmp = a.Y.CompareTo(b.Y);
        if (cmp == 0)
          cmp = a.H.CompareTo(b.H);

        return cmp;
      });
      bars[barIndex] = new BundleBar(barIndex, Bλ(0, barIndex).Lower, Bλ(0, barIndex).Upper, pushed.ToArray());
    }

    return bars;
  }

  /// <summary>
  /// Y holds the running total, so each segment stacks on the one before; zero counts add no
  /// segment.
  /// </summary>
  private BundleBar[] BarsStacked()
  {
    var bars = new BundleBar[Hλ(0).BucketCount];
    for (int i = 0; i < bars.Length; i++)
    {
      int s = 0;
      var pushed = new List<BundleBarSegment>();
      for (int j = 0; j < States.Length; j++)
      {
        var bucket = Bλ(j, i);
        if (bucket.Count > 0)
        {
          s += bucket.Count;
          pushed.Add(new BundleBarSegment(j, s, Cλ(j)));
        }
      }

      bars[i] = new BundleBar(i, Bλ(0, i).Lower, Bλ(0, i).Upper, pushed.ToArray());
    }

    return bars;
  }
}
