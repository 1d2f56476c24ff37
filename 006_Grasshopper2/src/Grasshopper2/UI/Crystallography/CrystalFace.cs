/*
 * Holds a polygon with a centre and a unit normal, classed as Front, Back or Silhouette from the
 * normal's Z. Transform returns a new face built from moved points. Both Render overloads fill the
 * projected polygon with one flat colour. ComputeAngles compares the normal with a fixed light
 * direction to get that colour. One overload darkens the material's diffuse colour and blends in
 * its specular colour; the other samples a gradient and blends in white.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Display;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.UI.Crystallography
{
  public class CrystalFace : IStorable
  {
    #region Fields
    /// <summary>
    /// The constructor keeps the caller's array itself, so later changes to that array also change
    /// this face.
    /// </summary>
    readonly Locus[] _points;
    #endregion

    public CrystalFace(Locus centre, Locus normal, Locus[] points)
    {
      _points = points;
      Centre = centre;
      Normal = normal;

      // A small band of ±1e-6 around zero is treated as edge-on; a normal Z of 5e-7 gives
      // Silhouette.
      if (Normal.Z > +1e-6)
        Visibility = CrystalVisibility.Front;
      else if (Normal.Z < -1e-6)
        Visibility = CrystalVisibility.Back;
      else
        Visibility = CrystalVisibility.Silhouette;
    }

    public double Elevation => Centre.Z;

    public Locus Normal { get; }

    public Locus Centre { get; }

    public CrystalVisibility Visibility { get; }

    public IEnumerable<Locus> Points
    {
      get
      {
        for (int i = 0; i < _points.Length; i++)
          yield return _points[i];
      }
    }

    public CrystalFace Transform(Transform transform)
    {
      var c = (Point3d)Centre;
      c.Transform(transform);

      var n = (Vector3d)Normal;
      // The normal is transformed relative to the untransformed centre.
      n = n.TransformDirection(transform, Centre);
      n.Unitize();

      var p = new Point3d[_points.Length];
      for (int i = 0; i < _points.Length; i++)
        p[i] = _points[i];
      p = transform.TransformList(p);
      var q = new Locus[p.Length];
      for (int i = 0; i < p.Length; i++)
        q[i] = p[i];

      return new CrystalFace(c, n, q);
    }

    /// <summary>
    /// Light comes from (0.5, 0.5, -1), normalised. diffuseFactor is 0.85 minus the fraction of π
    /// between the normal and that light, clipped to 0..1: a normal equal to the light direction
    /// gives 0.85, and one at π/2 gives 0.35. For the shine, the light is rotated half a turn about
    /// the normal, and its angle to -Z is turned into a factor: π/4 gives 0.5, and π/2 or more
    /// gives 0.
    /// </summary>
    void ComputeAngles(out double diffuseAngle, out double diffuseFactor, out double shineAngle, out double shineFactor)
    {
      var source = new Vector3d(0.5, 0.5, -1.0);
      source.Unitize();
      diffuseAngle = Vector3d.VectorAngle(Normal, source);
      diffuseFactor = 0.85 - diffuseAngle / Math.PI;
      diffuseFactor = diffuseFactor.Clip(0, 1);

      var invert = source;
      invert.Rotate(Math.PI, Normal);
      shineAngle = Vector3d.VectorAngle(invert, -Vector3d.ZAxis);
      // A shine angle of exactly zero takes the else branch and gives no shine.
      if (shineAngle > 0)
      {
        shineFactor = 1.0 - shineAngle / (Math.PI / 2);
        shineFactor = shineFactor.Clip(0, 1);
      }
      else
        shineFactor = 0;
    }

    public void Render(Graphics graphics, DisplayMaterial material)
    {
      var points = new PointF[_points.Length];
      for (int i = 0; i < _points.Length; i++)
        points[i] = _points[i].ToPointF();

      // Compute the colours.
      var colour = material.Diffuse.ToEto();
      ComputeAngles(out var _, out var diffuseFactor, out var shineAngle, out var shineFactor);

      // A higher diffuse factor darkens the colour more, up to a limit of 0.7; a factor of 0.85
      // darkens it by only 0.7.
      colour = colour.Darken((float)diffuseFactor.Clip(0, 0.7));

      if (shineAngle > 0)
      {
        var blend = material.Specular.ToEto();
        // The specular colour is blended on with shineFactor as its opacity.
        var blendColour = new global::Eto.Drawing.Color(blend, (float)shineFactor);
        colour = colour.Composite(blendColour);
      }

      using var brush = new SolidBrush(colour);
      graphics.FillPolygon(brush, points);
    }

    public void Render(Graphics graphics, Types.Colour.Gradient gradient)
    {
      var points = new PointF[_points.Length];
      for (int i = 0; i < _points.Length; i++)
        points[i] = _points[i].ToPointF();

      // Compute the colours.
      ComputeAngles(out var diffuseAngle, out _, out var shineAngle, out var shineFactor);
      // The gradient is sampled at 1 when the normal matches the light direction, at 0.5 at π/2,
      // and at 0 when it points the opposite way.
      double t = 1 - diffuseAngle / Math.PI;
      var colour = gradient.ColourAt(t);

      if (shineAngle > 0)
      {
        var blendColour = new global::Eto.Drawing.Color(global::Eto.Drawing.Colors.White, (float)shineFactor);
        colour = colour.Composite(blendColour);
      }

      graphics.FillPolygon(colour, points);
    }

    public void Store(IWriter writer)
    {
      writer.SpatialVectorArray("Points", _points);
      writer.SpatialVector("Centre", Centre);
      writer.SpatialVector("Normal", Normal);
    }

    /// <summary>
    /// Visibility is not stored; the main constructor works it out again from the read normal.
    /// </summary>
    public CrystalFace(IReader reader)
      : this(reader.SpatialVector("Centre"), reader.SpatialVector("Normal"), reader.SpatialVectorArray("Points"))
    { }
  }
}
