/*
 * Turns constraints into a tagged pair of entries and back: a "type" string naming the kind, and a
 * nested "constraint" entry with the constraint's own fields. TryWrite picks the tag from the
 * runtime type. TryRead reads the tag and passes the nested reader to the matching type's
 * TryReadConstraint, which logs and returns false if reading fails.
 */
using Rhino.Runtime.Code.Serialization;

namespace RhinoCodePlatform.GH.Constraints
{
    public sealed class ConstraintSerializer : DataSerializer<IConstraint>
    {
        public override bool TryWrite(IWriter writer, IConstraint data)
        {
            // Only these four types match; any other IConstraint, or null, falls through and
            // nothing is written.
            switch (data)
            {
                case ConstraintInteger constraint:
                    writer.WriteString("type", "integer");
                    writer.Write("constraint", constraint);
                    return true;

                case ConstraintNumber constraint:
                    writer.WriteString("type", "number");
                    writer.Write("constraint", constraint);
                    return true;

                case ConstraintGeometry constraint:
                    writer.WriteString("type", "geometry");
                    writer.Write("constraint", constraint);
                    return true;

                case ConstraintParam constraint:
                    writer.WriteString("type", "param");
                    writer.Write("constraint", constraint);
                    return true;
            }
            return false;
        }

        public override bool TryRead(IReader reader, out IConstraint data)
        {
            data = null;
            // With no tag or an unknown tag, data stays null and false is returned.
            if (reader.TryReadString("type", out var type))
            {
                var constraint = reader.GetReader("constraint");
                switch(type)
                {
                    case "integer": return ConstraintInteger.TryReadConstraint(constraint, out data); 
                    case "number":  return ConstraintNumber.TryReadConstraint(constraint, out data);
                    case "geometry": return ConstraintGeometry.TryReadConstraint(constraint, out data);
                    case "param": return ConstraintParam.TryReadConstraint(constraint, out data);

                }
            }
            return false;
        }
    }
}
