/*
 * Converts between Rhino quaternions and transforms for Grasshopper parameters. Cast first unwraps
 * pears, then produces a Quaternion through TryUnwrap for incoming data or a Transform through
 * TryWrap for outgoing data. Either path returns false when no quaternion can be obtained from the
 * value.
 */
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Conversion;
using Rhino.Geometry;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using System;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Converters
{
  public sealed class QuaternionConverter : ParamConverter<Quaternion>
  {
    public QuaternionConverter(string category, Guid id) : base(new ParamConverterIdentity(id, "Quaternion", "teltera.gh2.rhino"))
    {
      Category = category;
    }

    public override bool Cast(ConvertDirection direction, object data, out object target)
    {
      target = null;
      // Null is accepted unchanged only in the outgoing direction.
      if (data is null && ConvertDirection.Outgoing == direction)
      {
        target = data;
        return true;
      }

      //Check if data is pear and extract item
      if (data is IPear pear)
        data = pear.Item;

      // Any direction other than Outgoing is treated as incoming.
      if (ConvertDirection.Outgoing != direction)
      {
        return TryUnwrap(data, out target);
      }
      return TryWrap(data, out target);
    }

    private static bool TryUnwrap(object data, out object target)
    {
      target = null;
      if (data is Quaternion q)
      {
        target = q;
        return true;
      }
      Transform xform;
      if (data is Transform t)
        xform = t;
      else if (!ConversionServer.Convert<Transform>(data, out xform))
        return false;
      // If the transform is not directly a quaternion, GetQuaternion tries to extract one; when
      // both fail, the result is false.
      if (xform.IsQuaternion())
      {
        target = xform.ToQuaternion();
        return true;
      }
      else if (xform.GetQuaternion(out Quaternion quat))
      {
        target = quat;
        return true;
      }

      return false;
    }

    private static bool TryWrap(object data, out object target)
    {
      target = null;
      if (data is Quaternion q)
      {
        target = q.ToTransform();
        return true;
      }
      else if (data is Transform tr)
      {
        // A transform that already qualifies is returned as is; otherwise it is rebuilt from its
        // extracted quaternion.
        if (tr.IsQuaternion())
        {
          target = tr;
          return true;
        }
        else if (tr.GetQuaternion(out Quaternion quat))
        {
          target = quat.ToTransform();
          return true;
        }
      }
      // Any other type, or a transform with no extractable quaternion, fails; unlike the incoming
      // path, no conversion server fallback is tried.
      return false;
    }
  }
}
