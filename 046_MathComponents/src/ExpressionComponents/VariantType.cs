/*
 * Wraps a GH_Variant as Grasshopper goo so that expression values can pass through parameters; a
 * null Value marks it invalid.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Expressions;
using Grasshopper.Kernel.Types;
using System;

namespace MathComponents.ExpressionComponents
{

  public class VariantType : GH_Goo<GH_Variant>
  {

    public VariantType()
    {
    }

    /// <summary>
    /// Stores var.Duplicate() rather than var itself; a null var leaves Value null, which IsValid
    /// reports as invalid.
    /// </summary>
    public VariantType(GH_Variant var)
    {
      if (var == null)
      {
        Value = (GH_Variant)null;
      }
      else
      {
        Value = var.Duplicate();
      }
    }

    public VariantType(VariantType var) :
      this(var.Value) { }


    public override IGH_Goo Duplicate()
    {
      return DuplicateVariant();
    }

    public VariantType DuplicateVariant()
    {
      return new VariantType(this);
    }

    public override bool IsValid
    {
      get
      {
        return !ReferenceEquals(Value, null);
      }
    }

    public override string ToString()
    {
      return ReferenceEquals(Value, null) ? "Null" : string.Format("{0}: {1}", Value.Type, Value.ToString());
    }

    public override string TypeDescription
    {
      get
      {
        return "Variant type used in Grasshopper expressions";
      }
    }

    public override string TypeName
    {
      get
      {
        return "Variant";
      }
    }

    /// <summary>
    /// Converts any source with GH_Convert.ToVariant; if that yields null, the cast fails and Value
    /// is left unchanged.
    /// </summary>
    public override bool CastFrom(object source)
    {
      GH_Variant tmp_val = GH_Convert.ToVariant(source);
      if (ReferenceEquals(tmp_val, null))
      {
        return false;
      }
      Value = tmp_val;
      return true;
    }

    /// <summary>
    /// Succeeds for GH_Variant or any type it can be assigned to, such as object, and hands out the
    /// stored instance itself.
    /// </summary>
    public override bool CastTo<T>(ref T target)
    {
      if (typeof(T).IsAssignableFrom(typeof(GH_Variant)))
      {
        target = (T)(object)Value;
        return true;
      }
      return false;
    }

  }
}
