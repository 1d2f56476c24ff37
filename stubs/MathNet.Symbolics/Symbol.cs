// Stand-in for MathNet.Symbolics: the name of a variable in an expression.
namespace MathNet.Symbolics
{
  public sealed class Symbol
  {
    public Symbol(string item)
    {
      Item = item;
    }

    public string Item { get; }
  }
}
