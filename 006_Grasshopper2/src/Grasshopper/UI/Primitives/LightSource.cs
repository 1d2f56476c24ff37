/*
 * Describes a directional light over a region with a height. The constructor normalizes the
 * bounds, turns the direction into a unit vector and rejects a zero vector, and clamps a negative
 * elevation to zero. Because the constructor is private, only code inside the class can create
 * one.
 */
using System;
using System.Diagnostics.Contracts;
using Eto.Drawing;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Primitives
{
  public sealed class LightSource
  {
    private LightSource(RectangleF bounds, float elevation, SizeF direction)
    {
      bounds.Normalize();
      direction = direction.Unitize();
      if (direction.IsZero)
        throw new ArgumentException("Directional light sources must have non-zero direction vectors.");

      Bounds = bounds;
      Elevation = Math.Max(0f, elevation);
      Direction = direction;
    }

    public float Elevation { get; }

    public RectangleF Bounds { get; }
    public SizeF Direction { get; }

  }
}
