/*
 * Turns a shear given as a base plane, a grip point and the grip's target into one vector. Both
 * points are taken relative to the plane origin. The plane's Z axis is rotated by the rotation
 * that carries the grip direction onto the target direction, made unit length, then scaled by the
 * ratio of target distance to grip distance.
 */
using Grasshopper2.Components;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Parameters;
using GrasshopperIO;
using Rhino.Geometry;
using Vector = Rhino.Geometry.Vector3d;

namespace TransformComponents.Deformations
{
    /// <summary>
    /// Turns a Grasshopper 1 shear grip and target into the vector the base plane normal shears onto.
    /// </summary>
    [IoId("00000000-850b-4083-af43-95dc04a0c7fc")]
    [Author("ObleDor")]
    public sealed class ShearVectorMigration : MigrationAideComponent
    {
        public ShearVectorMigration() : base(
          "Shear Vector",
          "Compute the vector the base plane normal shears onto, from a grip point and where it should end up.",
          "Transform",
          "Deform")
        { }

        public ShearVectorMigration(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane(
              "Plane",
              "Pl",
              "Shearing base plane.",
              Access.Item).Set(Plane.WorldXY);

            inputs.AddPoint(
              "Grip",
              "Gp",
              "Reference point to move.",
              Access.Item).Set(new Point3d(0, 0, 1));

            inputs.AddPoint(
              "Target",
              "Tg",
              "Where the grip point ends up.",
              Access.Item).Set(new Point3d(1, 0, 1));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddVector("Vector", "Vc", "Vector the plane normal shears onto.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane plane);
            access.GetItem(1, out Point3d grip);
            access.GetItem(2, out Point3d target);

            Vector from = grip - plane.Origin;
            Vector to = target - plane.Origin;

            // A grip on the origin gives no direction to rotate from and a zero length to divide
            // by, so the error ends the call with no output set.
            if (from.IsZero)
            {
                access.AddError("Invalid Grip", "The grip point coincides with the plane origin.");
                return;
            }

            // The normal turns by the rotation that takes the grip direction onto the target direction.
            Vector normal = plane.ZAxis;
            // With the defaults, from is (0,0,1) and to is (1,0,1). Z turns 45 degrees about Y to
            // about (0.707, 0, 0.707), and the ratio of √2 to 1 scales it to (1, 0, 1).
            normal.Transform(Transform.Rotation(from, to, plane.Origin));
            normal.Unitize();

            // Scaled by the ratio of the target and grip distances.
            access.SetItem(0, normal * (to.Length / from.Length));
        }
    }
}
