/*
 * Stores each parameter constraint as a "type" tag string plus a nested "constraint" section.
 * Reading sends the section to the TryReadConstraint of the class that matches the tag. The four
 * tags are integer, number, geometry and param.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

using Rhino.Runtime.Code.Serialization;

using RhinoCodePlatform.GH.Constraints;

namespace RhinoCodePlatform.PriviZa.Languages.GH1.Constraints;

public sealed class ParamConstraintSerializer : DataSerializer<IParamConstraint>
{
  public override bool TryWrite(IWriter writer, IParamConstraint data)
  {
    // Constraint types not listed here write nothing and return false.
    switch (data)
    {
      case GH_IntegerConstraint integer:
        {
          writer.WriteString("type", "integer");
          writer.Write("constraint", integer);
          return true;
        }

      case GH_NumberConstraint number:
        {
          writer.WriteString("type", "number");
          writer.Write("constraint", number);
          return true;
        }

      case GH_GeometricGooConstraint geometric:
        {
          writer.WriteString("type", "geometry");
          writer.Write("constraint", geometric);
          return true;
        }

      case GH_GooConstraint gooConstraint:
        {
          writer.WriteString("type", "param");
          writer.Write("constraint", gooConstraint);
          return true;
        }

      default: return false;
    }
  }

  public override bool TryRead(IReader reader, out IParamConstraint data)
  {
    data = null;

    // If the tag is missing or unknown, the method returns false and data stays null.
    if (reader.TryReadString("type", out string type))
    {
      var constraintReader = reader.GetReader("constraint");

      switch (type)
      {
        case "integer":
          return GH_IntegerConstraint.TryReadConstraint(constraintReader, out data);

        case "number":
          return GH_NumberConstraint.TryReadConstraint(constraintReader, out data);

        case "geometry":
          return GH_GeometricGooConstraint.TryReadConstraint(constraintReader, out data);

        case "param":
          return GH_GooConstraint.TryReadConstraint(constraintReader, out data);
      }
    }

    return false;
  }
}
