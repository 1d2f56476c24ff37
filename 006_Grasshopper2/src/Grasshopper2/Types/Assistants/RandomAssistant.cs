/*
 * Lets the generic type machinery handle RandomEngine values by passing parsing, formatting,
 * equality and ordering on to RandomEngine itself.
 */
using Grasshopper2.Data;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Random;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Assistants;

public sealed class RandomAssistant : TypeAssistant<RandomEngine>
{
    public RandomAssistant() : base("Random") { }

    public override IIcon Icon { get; } = StandardIcons.Parameters.Random;

    public override string DescribePrimary(Pear<RandomEngine> pear) => pear.Item.ToString();

    public override string Format(RandomEngine instance) => instance.ToString();

    public override bool Parse(string text, Pear<RandomEngine> existing, out RandomEngine instance, out ParseFailure failure)
    {
        // TryParse fills failure whether or not it succeeds, so a failed parse passes its message
        // straight back to the caller.
        if (RandomEngine.TryParse(text, out RandomEngine created, out failure))
        {
            instance = created;
            return true;
        }

        // On failure the instance is left at its default value, so callers must check the return
        // value.
        instance = default;
        return false;
    }
    
    /// <summary>
    /// Copy hands back the same instance rather than building a new one.
    /// </summary>
    public override RandomEngine Copy(RandomEngine instance) => instance;

    public override bool Same(RandomEngine a, RandomEngine b) => a.Equals(b);

    public override int Sort(RandomEngine a, RandomEngine b) => a.CompareTo(b);

    /// <summary>
    /// Writes "random:", then the algorithm as an integer, a comma and the seed.
    /// </summary>
    public override Prose.Text Text(RandomEngine instance) => Prose.Text.Create("random:", (int)instance.Algorithm, ",", instance.Seed);
}
