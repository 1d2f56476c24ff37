// Stand-in for MathNet.Symbolics: the named constants of an expression (e and pi).
namespace MathNet.Symbolics
{
  public sealed class Constant
  {
    public static readonly Constant E = new Constant(true);
    public static readonly Constant Pi = new Constant(false);

    private Constant(bool isE)
    {
      IsE = isE;
    }

    public bool IsE { get; }
    public bool IsPi => !IsE;

    internal double Value => IsE ? System.Math.E : System.Math.PI;
  }
}
