// Stand-in for the host SDK: Rhino.Geometry.TransformRigidType.
namespace Rhino.Geometry
{
  public enum TransformRigidType
  {
    RigidReversing = -1,
    NotRigid = 0,
    Rigid = 1
  }
}
