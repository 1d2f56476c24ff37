/*
 * Holds one polygon face of a preview as its corner points, a centre and a unit normal, and
 * classes it as front, back or silhouette from the normal's Z. Transform moves the centre and
 * every corner and re-unitizes the normal, then returns a new face so visibility is worked out
 * again. ComputeAngles turns the normal into diffuse and highlight factors against a fixed light
 * direction. Both Render overloads use those factors to pick a fill colour, from a display
 * material or from a gradient, and fill the corners as a 2D polygon. Store and the reader
 * constructor round-trip the points, centre and normal.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Geometry.SpatialTree;
using Grasshopper.Types.Colour;
using GrasshopperIO;

namespace Grasshopper.UI.Preview
{
    public class CrystalFace : IStorable
    {
        #region Factories

        public CrystalFace(Locus centre, Locus normal, Locus[] points)
        {
            _points = points;

            Centre = centre;
            Normal = normal;

            // A tolerance of 1e-6 keeps nearly edge-on faces as Silhouette: a normal Z of
            // 0.0000005 is neither Front nor Back.
            if (Normal.Z > 0.000001)
                Visibility = CrystalVisibility.Front;
            else if (Normal.Z < -0.000001)
                Visibility = CrystalVisibility.Back;
            else
                Visibility = CrystalVisibility.Silhouette;
        }

        #endregion Factories

        #region Properties

        public double Elevation { get { return Centre.Z; } }

        public Locus Normal { get; }
        public Locus Centre { get; }

        public CrystalVisibility Visibility { get; }

        #endregion Properties

        #region Private Fields

        /// <summary>
        /// The constructor stores the caller's array as given, and Transform and both Render
        /// overloads read from it.
        /// </summary>
        private readonly Locus[] _points;

        #endregion Private Fields

        #region Properties

        public IEnumerable<Locus> Points
        {
            // The iterator hands out items one at a time, so callers cannot reach the backing
            // array.
            get
            {
                // ReSharper disable once ForCanBeConvertedToForeach
                for (var i = 0; i < _points.Length; i++)
                    yield return _points[i];
            }
        }

        #endregion Properties

        #region Methods

        public CrystalFace Transform(Transform transform)
        {
            var centre = (Point3d)Centre;
            centre.Transform(transform);

            var normal = (Vector3d)Normal;
            // As in CrystalEdge, the reference position is the centre before it was transformed.
            normal = normal.TransformDirection(transform, Centre);
            normal.Unitize();

            // Locus values become Point3d so that Transform.TransformList can move them all at
            // once; the result is then turned back into Locus values.
            var points = new Point3d[_points.Length];
            // ReSharper disable once ForCanBeConvertedToForeach
            for (var i = 0; i < _points.Length; i++)
                points[i] = _points[i];

            points = transform.TransformList(points);

            var locii = new Locus[points.Length];
            for (var i = 0; i < points.Length; i++)
                locii[i] = points[i];

            return new CrystalFace(centre, normal, locii);
        }

        private void ComputeAngles(
            out double diffuseAngle, out double diffuseFactor,
            out double shineAngle, out double shineFactor)
        {
            // The light is fixed and points down into the scene, tilted toward +X and +Y.
            var lightDirection = new Vector3d(0.5, 0.5, -1.0);
            lightDirection.Unitize();

            diffuseAngle = Vector3d.VectorAngle(Normal, lightDirection);
            // VectorAngle lies between 0 and π, so the factor falls from 0.85 at angle 0 to 0.35
            // at π/2. At π it would be -0.15, which the clip raises to 0.
            diffuseFactor = 0.85 - diffuseAngle / Math.PI;
            diffuseFactor = diffuseFactor.Clip(0.0, 1.0);

            var shineDirection = lightDirection;
            // Rotating the light by π about the normal gives its mirror image through the normal
            // axis, which then acts as the reflected ray.
            shineDirection.Rotate(Math.PI, Normal);
            shineAngle = Vector3d.VectorAngle(shineDirection, -Vector3d.ZAxis);
            // Shine is measured against straight down (-Z). An angle of exactly zero also gives no
            // shine.
            if (shineAngle <= 0.0)
            {
                shineFactor = 0.0;
            }
            else
            {
                // The highlight fades linearly to nothing at a right angle. An angle of π/4 gives
                // 0.5, and anything past π/2 clips to 0.
                shineFactor = 1.0 - (shineAngle / (0.5 * Math.PI));
                shineFactor = shineFactor.Clip(0.0, 1.0);
            }
        }

        public void Render(Graphics graphics, Rhino.Display.DisplayMaterial material)
        {
            var path = new PointF[_points.Length];
            for (var i = 0; i < _points.Length; i++)
                path[i] = _points[i].ToPointF();

            var colour = material.Diffuse.ToEto();
            ComputeAngles(
                out var _,
                out var diffuseFactor,
                out var shineAngle,
                out var shineFactor);

            // The darkening is capped at 0.7, so a face lit straight on (factor 0.85) is darkened
            // by 0.7.
            colour = colour.Darken((float)diffuseFactor.Clip(0.0, 0.7));
            if (shineAngle > 0.0)
            {
                var shine = material.Specular.ToEto();
                // The specular colour is reused with shineFactor as its alpha, so it blends in
                // more strongly as the reflection nears straight down.
                shine = new Color(shine, (float)shineFactor);
                colour = colour.Composite(shine);
            }

            using (var brush = new SolidBrush(colour))
                graphics.FillPolygon(brush, path);
        }

        public void Render(Graphics graphics, Gradient gradient)
        {
            var path = new PointF[_points.Length];
            for (var i = 0; i < _points.Length; i++)
                path[i] = _points[i].ToPointF();

            ComputeAngles(
                out var diffuseAngle,
                out var _,
                out var shineAngle,
                out var shineFactor);

            // The factor runs from 1 for a face pointing straight at the light to 0 for one
            // pointing away. An angle of π/4 samples the gradient at 0.75.
            var gradientFactor = 1.0 - (diffuseAngle / Math.PI);
            var colour = gradient.ColourAt(gradientFactor);

            if (shineAngle > 0.0)
            {
                // With a gradient there is no specular colour, so a white highlight is blended in,
                // with shineFactor as its alpha.
                var shine = new Color(1.0f, 1.0f, 1.0f, (float)shineFactor);
                colour = colour.Composite(shine);
            }

            graphics.FillPolygon(colour, path);
        }

        #endregion Methods

        #region IStorable Members

        public void Store(IWriter writer)
        {
            // Visibility is not written, because the reader constructor rebuilds it from the
            // normal.
            writer.SpatialVectorArray("Points", _points);
            writer.SpatialVector("Centre", Centre);
            writer.SpatialVector("Normal", Normal);
        }

        /// <summary>
        /// Visibility is not stored; the main constructor derives it from the loaded normal.
        /// </summary>
        public CrystalFace(IReader reader)
            : this(reader.SpatialVector("Centre"), reader.SpatialVector("Normal"), reader.SpatialVectorArray("Points"))
        { }

        #endregion IStorable Members
    }
}
