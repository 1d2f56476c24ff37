// Stand-in for the older node editor's SDK: one symbol of a parsed expression, in evaluation
// (postfix) order: a constant, a variable, an operator or a function call.
namespace Grasshopper.Kernel.Expressions
{
  public class GH_ParserSymbol
  {
    internal enum SymbolKind { Constant, Variable, Unary, Binary, Function }

    internal GH_ParserSymbol(SymbolKind kind, string text, GH_Variant constant = null, int argumentCount = 0)
    {
      Kind = kind;
      Text = text;
      Constant = constant;
      ArgumentCount = argumentCount;
    }

    internal SymbolKind Kind { get; }
    internal string Text { get; }
    internal GH_Variant Constant { get; }
    internal int ArgumentCount { get; }

    public override string ToString() => Text;
  }
}
