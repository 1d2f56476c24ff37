/*
 * Holds one piece of notation as a name, a symbol and a value, each keeping its own whitespace, so
 * ToString rebuilds the original text exactly.
 */
namespace Grasshopper2.Types;

public sealed class NotationFragment
{
    public NotationFragment(NotationString name, NotationString symbol, NotationString value)
    {
        this.Name = name;
        this.Symbol = symbol;
        this.Value = value;
    }

    public NotationString Name { get; }
    public NotationString Symbol { get; }
    public NotationString Value { get; }

    public override string ToString() => Name.ToString() + Symbol.ToString() + Value.ToString();
}
