/*
 * Builds one surface locus from a UV coordinate, a normalise flag and an optional face index.
 * Process chooses one of four SurfaceLocus factory calls. The flag picks normalised or intrinsic,
 * and whether the face input yielded a value picks the overload with or without a face index.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace SurfaceComponents.Analysis
{
    [IoId("00000000-e62a-49a9-95c3-1482258d8216")]
    [Author("ObleDor")]
    public sealed class LocusFromUv : Component
    {
        #region constructors

        public LocusFromUv() : base(
          new Nomen(
            name: "Locus From UV",
            info: "Create a surface locus out of a UV parameter and an optional face index.",
            chapter: "Surface",
            section: "Analysis",
            slot: 3))
        { }
        public LocusFromUv(IReader reader) : base(reader) { }

        #endregion

        #region component methods

        protected override void AddInputs(InputAdder inputs)
        {
            var x = inputs.AddUvPoint("Point", "Uv", "UV coordinate.");
            x.Set(new Point2d(0, 0));

            var n = inputs.AddBoolean("Normalise", "Nr", "If true, the uv coordinates are normalised. These will automatically scale to fit the uv domains of any surface.");
            n.Set(true);

            // MayBeMissing allows this input to be empty. Process then uses the factory overloads
            // without a face index instead of failing.
            var i = inputs.AddInteger("Face", "Fx", "Optional face index.", Access.Item, Requirement.MayBeMissing);
            i.Set(0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            var x = outputs.AddSurfaceLocus("Locus", "Lc", "Surface locus.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Point2d uv);
            access.GetItem(1, out bool normalise);
            // The return value of GetItem records whether a face index was actually obtained, and
            // that result alone decides which overload is used.
            bool hasFace = access.GetItem(2, out int faceIndex);

            if (normalise)
            {
                access.SetItem(0, hasFace ? SurfaceLocus.FromNormalised(uv, faceIndex) : SurfaceLocus.FromNormalised(uv));
            }
            else
            {
                // With normalise false, the UV values go to FromIntrinsic as given instead of
                // being scaled to a surface's domains.
                access.SetItem(0, hasFace ? SurfaceLocus.FromIntrinsic(uv, faceIndex) : SurfaceLocus.FromIntrinsic(uv));
            }
        }

        #endregion
    }
}
