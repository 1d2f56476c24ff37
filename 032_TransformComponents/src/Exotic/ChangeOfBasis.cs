/*
 * Builds one transform that maps geometry from one oblique coordinate system, given as an origin
 * and three axis vectors, into another. Process reads the eight inputs by index in the order
 * AddInputs registers them. It then composes three steps: a shift of the source origin to the
 * world origin, a change of basis between the two axis sets, and a shift to the target origin.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Exotic
{
    [Author("ObleDor")]
    [IoId("00000000-366c-4c9f-8a79-57c18efa3179")]
    public sealed class ChangeOfBasis : Component
    {
        public ChangeOfBasis()
          : base(new Nomen("Change Of Basis", "Create a transformation from one oblique coordinate system into another.", "Transform", "Affine", 5))
        { }

        public ChangeOfBasis(IReader reader)
          : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
          inputs.AddPoint("Source Origin", "So", "Point of origin of the source coordinate system.").Set(Point3d.Origin);
          inputs.AddVector("Source X", "Sx", "X unit vector of the source coordinate system.").Set(Vector3d.XAxis);
          inputs.AddVector("Source Y", "Sy", "Y unit vector of the source coordinate system.").Set(Vector3d.YAxis);
          inputs.AddVector("Source Z", "Sz", "Z unit vector of the source coordinate system.").Set(Vector3d.ZAxis);

          // The target defaults form a skewed, non-unit frame (X of length 4, Y at 135 degrees to
          // X, Z of length 0.5), so the default output is more than a translation.
          inputs.AddPoint("Target Origin", "To", "Point of origin of the target coordinate system.").Set(new Point3d(5, 5, 0));
          inputs.AddVector("Target X", "Tx", "X unit vector of the target coordinate system.").Set(new Vector3d(4, 0, 0));
          inputs.AddVector("Target Y", "Ty", "Y unit vector of the target coordinate system.").Set(new Vector3d(-2, 2, 0));
          inputs.AddVector("Target Z", "Tz", "Z unit vector of the target coordinate system.").Set(new Vector3d(0, 0, 0.5));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
          outputs.AddTransform("Transformation", "Tr", "Mapping transformation.");
        }

        protected override void Process(IDataAccess access)
        {
          access.GetItem(0, out Point3d so);
          access.GetItem(1, out Vector3d sx);
          access.GetItem(2, out Vector3d sy);
          access.GetItem(3, out Vector3d sz);

          access.GetItem(4, out Point3d to);
          access.GetItem(5, out Vector3d tx);
          access.GetItem(6, out Vector3d ty);
          access.GetItem(7, out Vector3d tz);

          // Negating the source origin moves it onto the world origin, because the basis change
          // that follows is linear and fixes only that point.
          Transform align = Transform.Translation(-so.X, -so.Y, -so.Z);
          // The target vectors come first and the source vectors second, so swapping the two
          // groups changes the mapping.
          Transform change = Transform.ChangeBasis(tx, ty, tz, sx, sy, sz);
          Transform move = Transform.Translation(to.X, to.Y, to.Z);

          // The product applies right to left: align, then change, then move. With the default
          // inputs, the source origin (0,0,0) stays at zero through both linear steps and lands on
          // the target origin (5,5,0).
          Transform all = move * change * align;

          access.SetItem(0, all);
        }
    }
}
