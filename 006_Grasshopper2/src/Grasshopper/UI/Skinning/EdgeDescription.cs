/*
 * Describes how an outline stroke is drawn (width, end cap and an optional dash pattern), applies
 * it to an Eto Pen, blends two descriptions for transitions, and round-trips through IStorable.
 * Instances are immutable. Blending builds new ones through the public constructors, so the width
 * floor and the even-length dash rule hold for every blended result. A null description is treated
 * as a hairline, round-capped solid stroke when blended.
 */
using System;

using Eto.Drawing;

using Grasshopper.Extensions;

using GrasshopperIO;

namespace Grasshopper.UI.Skinning
{
  public sealed class EdgeDescription : IStorable
  {
    private const string IoCapKey = "cap";
    private const string IoWidthKey = "width";
    private const string IoOffsetKey = "offset";
    private const string IoPatternKey = "pattern";

    public EdgeDescription(float width, PenLineCap cap)
      : this(width, cap, null, 0f)
    {
    }

    public EdgeDescription(float width, PenLineCap cap, float[] dashPattern, float dashOffset)
    {
      // Widths below 0.1 are raised to 0.1, so a zero or negative width still draws a thin line.
      Width = Math.Max(width, 0.1f);
      Cap = cap;

      if (!(dashPattern.IsNullOrEmpty()))
      {
        // An odd-length pattern is doubled so dash and gap entries keep alternating; [3, 1, 2]
        // becomes six entries. Without a pattern Dash stays null and the edge counts as solid.
        if (dashPattern.Length % 2 == 1)
          dashPattern = dashPattern.Insert(0, dashPattern);

        Dash = new DashStyle(dashOffset, dashPattern);
      }
    }

    public float Width { get; }

    public PenLineCap Cap { get; }

    public DashStyle Dash { get; }

    public bool IsSolid => (Dash is null) || Dash.IsSolid;

    public void AssignToPen(Pen pen)
    {
      if (pen is null) throw new ArgumentNullException(nameof(pen));

      pen.Thickness = Width;
      pen.LineCap = Cap;
      // The join is always round; it is not part of the description and is not stored.
      pen.LineJoin = PenLineJoin.Round;

      pen.DashStyle = Dash ?? DashStyles.Solid;
    }

    public EdgeDescription Interpolate(EdgeDescription other, float factor)
    {
      // These shortcuts hand back an existing instance, so factor 0 or 1 creates no new object.
      if (ReferenceEquals(this, other)) return this;
      if (factor.Equals(0.0f)) return this;
      if (factor.Equals(1.0f)) return other;

      var width = (1 - factor) * Width + factor * other.Width;
      // A cap cannot be blended, so it switches from this cap to the other at the halfway point.
      var cap = (factor < 0.5) ? Cap : other.Cap;

      if (IsSolid && other.IsSolid)
        return new EdgeDescription(width, cap);

      var dash = Interpolate(Dash, other.Dash, factor);
      return new EdgeDescription(width, cap, dash.Dashes, dash.Offset);
    }

    public static EdgeDescription Interpolate(EdgeDescription a, EdgeDescription b, float factor)
    {
      // Two nulls stay null. One null side is replaced by a width-0 round solid edge, which the
      // constructor widens to 0.1, so a stroke grows from a hairline.
      if (a is null && b is null) return null;
      if (a is null) a = new EdgeDescription(0f, PenLineCap.Round);
      else if (b is null) b = new EdgeDescription(0f, PenLineCap.Round);

      return a.Interpolate(b, factor);
    }

    private static DashStyle Interpolate(DashStyle a, DashStyle b, float factor)
    {
      if (factor.Equals(0.0f)) return a;
      if (factor.Equals(1.0f)) return b;

      if (a is null && b is null) return null;

      var fb = 1.0f - factor;

      var ao = a?.Offset ?? 0.0f;
      var bo = b?.Offset ?? 0.0f;
      var offset = fb * ao + factor * bo;

      // A missing dash style stands in as a dash of 1 with a gap of 0, an unbroken line, so a
      // solid edge can still be blended entry by entry with a dashed one.
      var ap = a?.Dashes ?? new float[] { 1.0f, 0.0f };
      var bp = b?.Dashes ?? new float[] { 1.0f, 0.0f };
      var ao2 = ap; var bo2 = bp;

      // Each pattern is repeated whole until both have the same length, so entries line up. For
      // example, lengths 4 and 6 go to 8 and 6, then 8 and 12, then 12 and 12.
      while (true)
      {
        int na = ao2.Length; int nb = bo2.Length;
        if (na < nb) { ao2 = ao2.Insert(na, ap); continue; }
        if (nb < na) { bo2 = bo2.Insert(nb, bp); continue; }
        break;
      }

      var pattern = new float[ao2.Length];
      for (int i = 0; i < pattern.Length; i++)
        pattern[i] = fb * ao2[i] + factor * bo2[i];

      return new DashStyle(offset, pattern);
    }

    void IStorable.Store(IWriter writer)
    {
      writer.Number32(IoWidthKey, Width);
      writer.Integer32(IoCapKey, (int)Cap);

      // Offset and pattern are written only for dashed edges. The reader uses the presence of the
      // offset key to decide whether to rebuild a dash style.
      if (Dash != null)
      {
        writer.Number32(IoOffsetKey, Dash.Offset);
        writer.Number32Array(IoPatternKey, Dash.Dashes);
      }
    }

    /// <summary>
    /// Stored values are assigned directly here rather than passed through the public constructor.
    /// </summary>
    private EdgeDescription(IReader reader)
    {
      Width = reader.Number32(IoWidthKey);
      Cap = (PenLineCap)reader.Integer32(IoCapKey);

      if (reader.HasItem(IoOffsetKey))
      {
        var offset = (float)reader.Number32(IoOffsetKey);
        var pattern = reader.Number32Array(IoPatternKey);
        Dash = new DashStyle(offset, pattern);
      }
    }
  }
}
