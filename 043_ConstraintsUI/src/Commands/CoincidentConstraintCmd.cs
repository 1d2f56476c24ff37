/*
 * Makes a coincident constraint between two particle points on picked curves. Each pick yields a
 * curve id and a particle index, and the two pairs become the constraint's identifiers.
 */
using ConstraintsUI.ConstraintsSDK;

using Rhino;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Commands;
using Rhino.Collections;

using System;

namespace ConstraintsUI.Commands
{
  public class CoincidentConstraintCmd : ConstraintsCreationCmd
  {
    public CoincidentConstraintCmd()
    {
      Instance = this;
    }

    public static CoincidentConstraintCmd Instance {get; private set;}

    public override string EnglishName {get{return "CoincidentConstraint";}}

    protected override Rhino.Commands.Result Run(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      if(!GetCurveParticlePoint("Select curve", out Point3d testPoint1, out Guid guid1, out int particleIndex1, out Point3d[] plPoints)) return Rhino.Commands.Result.Cancel;

      // Clears the selection left by the first pick, so the second prompt starts with nothing
      // selected.
      doc.Objects.UnselectAll();

      if(!GetCurveParticlePoint("Select curve", out Point3d testPoint2, out Guid guid2, out int particleIndex2, out plPoints)) return Rhino.Commands.Result.Cancel;

      CoincidentConstraint constraint = new CoincidentConstraint();

      // The particle index is stored as a mesh-vertex component index under the curve's id.
      var index1 = new ComponentIndex(ComponentIndexType.MeshVertex, particleIndex1);
      constraint.IdentifierOne = new ConstraintObjectIdentifier(guid1, index1);

      var index2 = new ComponentIndex(ComponentIndexType.MeshVertex, particleIndex2);
      constraint.IdentifierTwo = new ConstraintObjectIdentifier(guid2, index2);

      // No set is passed here, unlike the length commands, which look one up before adding.
      AddConstraint(constraint, null);

      return Rhino.Commands.Result.Success;
    }
  }
}
