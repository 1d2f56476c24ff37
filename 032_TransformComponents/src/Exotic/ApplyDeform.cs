/*
 * Applies a deformation object to a single shape and outputs a deformed copy made by the shape's
 * type assistant. When the shape input is itself a deformation, the two deformations are combined
 * into one and nothing is deformed. The morph built from a deformation is kept in a one-entry
 * cache on the component. Later solutions reuse it while the same deformation instance, preserve
 * flag and tolerance keep arriving, and any change rebuilds it.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using static Grasshopper2.Prose;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Exotic
{
    [IoId("00000000-d313-482c-a0a1-9953c9d0171b")]
    [Author("ObleDor")]
    public sealed class ApplyDeform : Component, IPinCushion
    {
        #region Constructors

        public ApplyDeform()
          : base(new Nomen("Apply Deform", "Apply a non-linear spatial deformation to a shape.",
              "Transform", "Exotic", 9, Rank.Obscure))
        {
        }

        public ApplyDeform(IReader reader)
          : base(reader)
        {
        }

        #endregion

        #region Component

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Shape", "Sh", "Shape to deform.", Access.Item);
            inputs.AddDeform("Deformation", "Df", "Deformation to apply.", Access.Item);
            // Defaults to false, the "Adapt" state, so unless it is set the shape's control-point
            // structure may change. The value is copied onto the morph as PreserveStructure and is
            // part of the cache match.
            inputs.AddBoolean("Preserve", "Pr", "If true, the underlying control-point structure is preserved during deformation.",
              ("Preserve", "Preserve the shape structure during deforming."),
              ("Adapt", "Adapt the shape structure during deforming."),
              Access.Item).Set(false);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Deformed Shape", "Sh", "Shape with applied deformation.", Access.Item);
        }

        #endregion

        #region Cache

        /// <summary>
        /// Holds the last morph built and survives between Process calls, so consecutive solutions
        /// with the same deformation skip CreateMorph.
        /// </summary>
        private CachedDeform _cache;

        /// <summary>
        /// Pairs a morph with the deformation it was created from, so a cached morph can be matched
        /// back to its source by reference.
        /// </summary>
        private sealed class CachedDeform
        {
            public readonly Deform _deform;
            public readonly SpaceMorph _morph;

            public CachedDeform(Deform deform, SpaceMorph morph)
            {
                _deform = deform;
                _morph = morph;
            }
        }

        #endregion

        #region IPinCushion

        /// <summary>
        /// Advertises a single pin, absolute tolerance; Process reads a tolerance and stores it on
        /// the morph.
        /// </summary>
        IEnumerable<Guid> IPinCushion.SupportedPins
        {
            get
            {
                yield return AbsoluteTolerancePin.Id;
            }
        }

        #endregion

        protected override void Process(IDataAccess access)
        {
            // Access inputs.
            access.GetItem(0, out object shape);
            access.GetItem(1, out Deform deform);
            access.GetItem(2, out bool preserveStructure);

            // Grab other inputs.
            access.GetTolerance(out double tolerance);

            // Verify combined deformations.
            if (shape is Deform combinedDeform)
            {
                // A deformation in the shape slot is merged with the deformation input instead of
                // being treated as geometry, so no assistant lookup or morph is involved.
                access.SetItem(0, new CombinedDeform(combinedDeform, deform));
                return;
            }
            access.VerifyAssistant(shape, out ITypeAssistant assistant);

            // Verified deformable shape.
            if (!assistant.ZupportsDeform)
            {
                // Types whose assistant reports no deform support are rejected with an error that
                // names the type, and no output is set.
                var n = Naming.Format(shape.GetType());
                access.AddError("Rigid Input", $"The input value of type '{n}' cannot be deformed.");
                return;
            }

            // Fetch from cache.
            var cache = _cache;
            // The field is read once into a local, so the checks below and the morph used later
            // come from the same entry.
            if (cache != null)
            {
                // Reuse needs the identical Deform instance, not just an equal one, plus exact
                // matches on both settings. For example, a tolerance change from 0.01 to 0.001
                // forces a new morph.
                if (!ReferenceEquals(cache._deform, deform) ||
                    cache._morph.PreserveStructure != preserveStructure ||
                    cache._morph.Tolerance != tolerance)
                {
                    // Cached morph does not match the current deformation and parameters.
                    cache = null;
                }
            }

            // Create new morph object if needed.
            if (cache == null)
            {
                var morph = deform.CreateMorph();
                morph.PreserveStructure = preserveStructure;
                morph.Tolerance = tolerance;

                // The new entry replaces the previous one, so at most one morph is held at a time.
                _cache = cache = new CachedDeform(deform, morph);
            }

            // Apply deformation.
            var clone = assistant.Deform(shape, cache._morph);
            // A null result from the assistant counts as a failed deformation and is reported as
            // an error with no output.
            if (clone == null)
            {
                access.AddError("Deformation Failure", "The input shape could not be deformed correctly.");
                return;
            }

            // Set output.
            access.SetItem(0, clone);
        }
    }
}
