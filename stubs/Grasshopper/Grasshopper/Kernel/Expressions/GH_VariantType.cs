// Stand-in for the older node editor's SDK: the kind of value an expression variant holds. None is
// a variant that was never given a value, Null one that holds an explicit null.
namespace Grasshopper.Kernel.Expressions
{
  public enum GH_VariantType
  {
    None,
    Null,
    Boolean,
    Integer,
    Double,
    String,
    Point,
    Vector,
  }
}
