/*
 * Sums the area or volume of an isovist from its ray vectors. Each ray's dimension is chosen by
 * its 2D or 3D angle metadata, and its length is passed through the selected falloff weight. When
 * normalised, each ray contributes its fraction times its weighted value divided by the value at
 * the horizon, so a fully open isovist scores 1; otherwise the weighted value is scaled by the
 * ray's sector angle or cone solid angle. The horizon radius is recovered from the factor
 * metadata, and inputs that mix 2D and 3D rays are rejected.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace IntersectComponents.Physical
{
    /// <summary>
    /// Compute the area (2D) or volume (3D) of an isovist, optionally with a distance falloff.
    /// </summary>
    [Author("ObleDor")]
    [IoId("00000000-e472-4d91-a058-2c6b8f7e93d5")]
    public sealed class IsovistExtent : Component
    {
        /// <summary>
        /// Create a new instance of this component.
        /// </summary>
        public IsovistExtent()
          : base(new Nomen("Isovist Extent",
              "Compute the area (2D) or volume (3D) of an isovist, optionally with a distance falloff.",
              "Intersect", "Relation", 4))
        { }

        /// <summary>
        /// Constructor used while reading the component from IO.
        /// </summary>
        /// <param name="reader">Reader that was used to construct the component.</param>
        public IsovistExtent(IReader reader) : base(reader) { }

        /// <summary>
        /// Register all input parameters.
        /// </summary>
        /// <param name="inputs">Input parameter container to use.</param>
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddVector("Rays", "Ry",
              "Isovist rays. Use the Rays output of an Isovist 2D or Isovist 3D component.", Access.Twig);
            inputs.AddEnum<IsovistExtentWeight>("Weight", "Wt",
              "Distance falloff applied to each ray's contribution.", IsovistExtentWeight.Block);
            // The default is a single value of 0.
            inputs.AddNumber("Transition", "Tr",
              "Transition distance where the falloff begins to take effect. Ignored for Block.", Access.Item)
              .Set(new double[1]);
            inputs.AddBoolean("Normalise", "Nm",
              "If true, divide by the maximum possible extent at the sample horizon so the result is a unitless score. If false, report the absolute area or volume metrics.", Access.Item)
              .Set(new[] { true });
        }

        /// <summary>
        /// Register all output parameters.
        /// </summary>
        /// <param name="outputs">Output parameter container to use.</param>
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumber("Extent", "Et",
              "Isovist area (2D) or volume (3D). With Normalise on, a unitless openness score in $[0,1]$; otherwise an absolute measure.", Access.Item);
        }

        /// <summary>
        /// This is where all the fun happens.
        /// </summary>
        /// <param name="access">Access object that can be used to retrieve data from input parameters and
        /// to store data in output parameters.</param>
        protected override void Process(IDataAccess access)
        {
            access.GetTwig(0, out Twig<Vector3d> rays);
            access.VerifyTwigItemCount(rays, 1, int.MaxValue, "rays");

            access.GetItem<IsovistExtentWeight>(1, out var weight);
            access.GetItem(2, out double transition);
            access.GetItem(3, out bool normalise);

            // Only Block weighting without normalising works from ray lengths alone; every other
            // combination needs the horizon radius.
            bool needsHorizon = weight != IsovistExtentWeight.Block || normalise;
            double radius = needsHorizon ? InferHorizon(rays) : 0;

            // InferHorizon returns 0 when no ray carries a usable factor, which ends up here.
            if (needsHorizon && radius <= 0)
            {
                access.AddError("Missing Metadata", "Could not infer the sample horizon from the input rays. Connect the Rays output of an Isovist 2D or Isovist 3D component.");
                return;
            }

            // For non-Block weights the transition must lie in [0, radius), otherwise processing
            // stops.
            if (weight != IsovistExtentWeight.Block)
            {
                if (transition < 0)
                {
                    access.AddError("Invalid Transition", "Transition must be non-negative.");
                    return;
                }
                if (transition >= radius)
                {
                    access.AddError("Invalid Transition",
                      $"Transition ({transition}) must be smaller than the rays' sample horizon ({radius}).");
                    return;
                }
            }

            // Each normaliser is the weighted value at the full radius, so a ray that reaches the
            // horizon contributes exactly its fraction.
            double normaliser2D = normalise ? Isovist.Radial2D(radius, weight, transition, radius) : 1.0;
            double normaliser3D = normalise ? Isovist.Radial3D(radius, weight, transition, radius) : 1.0;

            double extent = 0.0;
            bool any = false;
            bool any2D = false;
            bool any3D = false;

            // Null leaves are skipped, and a ray is used only if it has 2D or 3D angle metadata;
            // the 2D key is checked first.
            for (int i = 0; i < rays.LeafCount; i++)
            {
                if (rays.NullAt(i))
                    continue;

                var ray = rays.ItemAt(i);
                var meta = rays.MetaAt(i);

                double dist = ray.Length;
                double term;
                double phi = 0.0;
                double delta = 0.0;
                double fraction = 0.0;

                if (meta.TryGet(Isovist.MetaAngle2D, out phi))
                {
                    any2D = true;
                    double radial = Isovist.Radial2D(dist, weight, transition, radius);
                    if (normalise)
                    {
                        // In normalise mode, a ray without a fraction is skipped silently and does
                        // not set any.
                        if (!meta.TryGet(Isovist.MetaFraction, out fraction))
                            continue;
                        term = fraction * radial / normaliser2D;
                    }
                    else
                    {
                        // Without normalising, the ray's sector spans 2 times phi, and that width
                        // scales its weighted value.
                        term = 2.0 * phi * radial;
                    }
                }
                else if (meta.TryGet(Isovist.MetaAngle3D, out delta))
                {
                    any3D = true;
                    double radial = Isovist.Radial3D(dist, weight, transition, radius);
                    if (normalise)
                    {
                        if (!meta.TryGet(Isovist.MetaFraction, out fraction))
                            continue;
                        term = fraction * radial / normaliser3D;
                    }
                    else
                    {
                        // 2pi(1 - cos delta) is the solid angle of the ray's cone, matching
                        // ConeAngle in Isovist3D. For 200 hemisphere rays this is 2pi times 0.005,
                        // about 0.0314 sr each, and together they cover 2pi.
                        term = 2.0 * Math.PI * (1.0 - Math.Cos(delta)) * radial;
                    }
                }
                else continue;

                any = true;
                extent += term;
            }

            // When no ray had angle metadata, the sum is discarded and an error is reported
            // instead.
            if (!any)
            {
                access.AddError("Missing Metadata", "Input vectors carry no isovist metadata. Connect the Rays output of an Isovist 2D or Isovist 3D component.");
                return;
            }

            // The mixed check runs only after the loop, so a mixed input is summed but its result
            // is never output.
            if (any2D && any3D)
            {
                access.AddError("Mixed Dimensions", "Input contains both 2D and 3D isovist rays. Provide rays from a single source.");
                return;
            }

            access.SetItem(0, extent);
        }

        /// <summary>
        /// The horizon is taken from the first non-null ray with a positive factor and a length of
        /// at least 1e-4, as length divided by factor: length 40 with factor 0.4 gives 100. If no
        /// ray qualifies, it returns 0.
        /// </summary>
        private static double InferHorizon(Twig<Vector3d> rays)
        {
            double factor = 0.0;
            for (int i = 0; i < rays.LeafCount; i++)
            {
                if (rays.NullAt(i))
                    continue;

                var meta = rays.MetaAt(i);
                if (!meta.TryGet(Isovist.MetaFactor, out factor) || factor <= 0)
                    continue;

                var ray = rays.ItemAt(i);
                if (ray.Length < 1e-4)
                    continue;

                return ray.Length / factor;
            }

            return 0;
        }
    }
}
