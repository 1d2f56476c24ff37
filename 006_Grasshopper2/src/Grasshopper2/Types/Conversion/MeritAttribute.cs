/*
 * Tags a method with a single Merit value; AllowMultiple is false, so a method carries at most
 * one.
 */
namespace Grasshopper2.Types.Conversion {

  [System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false)]
  public sealed class MeritAttribute : System.Attribute {

    public readonly Merit Merit;

    public MeritAttribute(Merit merit) {
      Merit = merit;
    }
  }
}
