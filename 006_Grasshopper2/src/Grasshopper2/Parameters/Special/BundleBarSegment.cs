/*
 * Holds plain, immutable data for a bar drawn as coloured segments. Each BundleBarSegment pairs an
 * integer histogram value with a vertical position and a colour. Each BundleBar groups an array of
 * those segments with an index and a lower and an upper bound. Neither type computes anything from
 * its values.
 */
#region Using directives

using System;

using Eto.Drawing;

using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;

#endregion

namespace Grasshopper2.Parameters.Special;

#region BundleBarSegment

internal readonly struct BundleBarSegment
  {
    public BundleBarSegment(int histogram, int y, Color colour)
      {
        this.Y = y;
        this.C = colour;
        this.H = histogram;
      }

    public int H { get; } /* Histogram */

    public int Y { get; }
    public Color C { get; } /* Colour */
  }

#endregion

#region BundleBar

internal sealed class BundleBar
  {
    /// <summary>
    /// Only the array reference is readonly: the constructor keeps the caller's array rather than a
    /// copy, so slots can still be replaced through either reference.
    /// </summary>
    public readonly BundleBarSegment[] Segments;
    public readonly int Index;
    public readonly double Lower;
    public readonly double Upper;

    public BundleBar(int index, double lower, double upper, BundleBarSegment[] segments)
      {
        this.Segments = segments;
        this.Index = index;
        this.Lower = lower;
        this.Upper = upper;
      }
  }

#endregion
