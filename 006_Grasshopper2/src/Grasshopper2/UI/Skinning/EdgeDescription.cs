/*
 * Describes an edge as width, line cap and optional dash pattern, which is stored and read back
 * under four keys, copied onto an Eto pen, and blended between two edges. Blending mixes widths
 * linearly, switches the cap halfway, and mixes dash patterns length by length after repeating
 * each until both are equally long.
 */
using System;
using GrasshopperIO;
using Eto.Drawing;
using Grasshopper2.Extensions;


namespace Grasshopper2.UI.Skinning
{
  public sealed class EdgeDescription : IStorable
  {
    public EdgeDescription(float width, PenLineCap cap) : this(width, cap, null, 0)
    {
    }

    public EdgeDescription(float width, PenLineCap cap, float[] dashPattern, float dashOffset)
    {
      // Widths below 0.1, including zero and negatives, are raised to 0.1.
      Width = Math.Max(width, 0.1f);
      Cap = cap;

      if (!dashPattern.IsNullOrEmpty())
      {
        // An odd-length pattern is repeated once so it has an even length, e.g. {3, 1, 2} becomes
        // six lengths.
        if (dashPattern.Length % 2 == 1)
          dashPattern = dashPattern.Insert(0, dashPattern);

        // Without a round cap, a zero-length dash would draw nothing, so each dash (even index) is
        // raised to at least 1. Cloning first keeps the caller's array unchanged.
        if (cap != PenLineCap.Round)
        {
          dashPattern = (float[])dashPattern.Clone();
          for (int i = 0; i < dashPattern.Length; i += 2)
            dashPattern[i] = Math.Max(1, dashPattern[i]);
        }

        Dash = new DashStyle(dashOffset, dashPattern);
      }
    }

    const string IoCapKey = "cap";
    const string IoWidthKey = "width";
    const string IoOffsetKey = "offset";
    const string IoPatternKey = "pattern";

    /// <summary>
    /// Stored values are taken as they are, without the constructor's clamping. A dash is present
    /// only when an offset was written.
    /// </summary>
    private EdgeDescription(IReader reader)
    {
      Width = reader.Number32(IoWidthKey);
      Cap = (PenLineCap)reader.Integer32(IoCapKey);
      if (reader.HasItem(IoOffsetKey))
      {
        float offset = reader.Number32(IoOffsetKey);
        float[] pattern = reader.Number32Array(IoPatternKey);
        Dash = new DashStyle(offset, pattern);
      }
    }

    void IStorable.Store(IWriter writer)
    {
      writer.Number32(IoWidthKey, Width);
      writer.Integer32(IoCapKey, (int)Cap);
      if (Dash is not null)
      {
        writer.Number32(IoOffsetKey, Dash.Offset);
        writer.Number32Array(IoPatternKey, Dash.Dashes);
      }
    }

    public float Width { get; }

    public PenLineCap Cap { get; }

    public DashStyle Dash { get; }

    public bool IsSolid => Dash is null || Dash.IsSolid;

    public void AssignToPen(Pen pen)
    {
      if (pen is null)
        throw new ArgumentNullException(nameof(pen));

      pen.Thickness = Width;
      pen.LineCap = Cap;
      pen.LineJoin = PenLineJoin.Bevel;

      // A solid edge resets the pen to a solid dash style.
      pen.DashStyle = Dash ?? DashStyles.Solid;
    }

    public EdgeDescription Interpolate(EdgeDescription other, float factor)
    {
      // The factor is compared exactly with 0 and 1, so these shortcuts return an existing
      // instance.
      if (ReferenceEquals(this, other))
        return this;
      if (factor.Equals(0f))
        return this;
      if (factor.Equals(1f))
        return other;

      float width = (1 - factor) * Width + factor * other.Width;
      // A cap cannot be blended, so it switches at factor 0.5.
      PenLineCap cap = (factor < 0.5f) ? Cap : other.Cap;

      if (IsSolid && other.IsSolid)
        return new EdgeDescription(width, cap);

      var dash = Interpolate(Dash, other.Dash, factor);
      return new EdgeDescription(width, cap, dash.Dashes, dash.Offset);
    }

    public static EdgeDescription Interpolate(EdgeDescription a, EdgeDescription b, float factor)
    {
      if (a is null && b is null)
        return null;

      // A missing side becomes a square-capped solid edge, which the constructor widens to 0.1.
      if (a is null)
        a = new EdgeDescription(0.0f, PenLineCap.Square);
      else if (b is null)
        b = new EdgeDescription(0.0f, PenLineCap.Square);

      return a.Interpolate(b, factor);
    }

    private static DashStyle Interpolate(DashStyle a, DashStyle b, float factor)
    {
      if (factor.Equals(0f))
        return a;
      if (factor.Equals(1f))
        return b;
      if (a is null && b is null)
        return null;

      float factorInv = 1f - factor;
      float offsetA = (a is null) ? 0f : a.Offset;
      float offsetB = (b is null) ? 0f : b.Offset;
      float offset = factorInv * offsetA + factor * offsetB;
      // A null side counts as {1, 0}, a dash with no gap, which draws solid.
      float[] dashesA = a?.Dashes ?? new float[] { 1, 0 };
      float[] dashesB = b?.Dashes ?? new float[] { 1, 0 };
      float[] copyA = dashesA, copyB = dashesB;
      // Each pattern grows by whole copies of its original until the lengths match. For lengths 4
      // and 6, A goes 4, 8, 12 and B goes 6, 12.
      for (;;)
      {
        int lengthA = copyA.Length, lengthB = copyB.Length;
        // Repeat the shorter pattern until both have the same number of lengths.
        if (lengthA < lengthB)
        {
          copyA = copyA.Insert(lengthA, dashesA);
        }
        else
        {
          if (lengthB >= lengthA)
            break;

          copyB = copyB.Insert(lengthB, dashesB);
        }
      }

      float[] dashes = new float[copyA.Length];

      for (int i = 0; i < dashes.Length; i++)
        dashes[i] = factorInv * copyA[i] + factor * copyB[i];

      return new DashStyle(offset, dashes);
    }
  }
}
