/*
 * Splits a rigid transform into a translation and a rotation via RhinoCommon's DecomposeRigid,
 * with a tolerance of 0.0001. Only a result classed exactly as Rigid is output. Anything else,
 * including orientation-reversing motions that RhinoCommon classes separately, yields an error and
 * leaves both outputs unset.
 */
namespace TransformComponents.Analysis
{
    using Grasshopper2;
    using Grasshopper2.Components;
    using Grasshopper2.UI;
    using GrasshopperIO;
    using Grasshopper2.Parameters;
    using Rhino.Geometry;

    /// <summary>
    /// Decompose Rigid component.
    /// </summary>
    [IoId("00000000-db1a-49bd-8991-d74a7f162339")]
    [Author("SamT")]
    public sealed class DecomposeRigid : Component
    {
        public DecomposeRigid()
          : base(new Nomen(
              "Decompose Rigid",
              "Decompose a rigid transformation into a translational and a rotational aspect.",
              Group.Transform,
              SubGroup.Analysis,
              10,
              Rank.Hidden))
        { }

        public DecomposeRigid(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs) =>
            inputs.AddTransform("Rigid", "Rd", "Rigid transformation to decompose.");

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTransform("Translation", "Tr", "Translational aspect of the given transformation.");
            outputs.AddTransform("Rotation", "Rt", "Rotational aspect of the given transformation.");
        }

        protected override void Process(IDataAccess access)
        {
            // Input.
            _ = access.GetTransform(0, out var rd);

            // Calculation.
            if (rd.DecomposeRigid(out var translation, out var rotation, 0.0001) == TransformRigidType.Rigid)
            {
                // Output.
                access.SetItem(0, Transform.Translation(translation));
                // The translation vector is wrapped with Transform.Translation so it matches the
                // rotation output's type. For example, a 90 degree counterclockwise turn about a
                // vertical axis through (5,0,0) splits into a 90 degree turn about the world Z
                // axis and a move by (5,0,0) minus its rotated image (0,5,0), that is (5,-5,0).
                access.SetItem(1, rotation);
            }
            else
                access.AddError(
                    "Non-rigid input.",
                    $"The '{access.NameIn(0)}' input was not a rigid transformation.");
        }
    }
}
