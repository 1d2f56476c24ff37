/*
 * Adapts RandomEngine values to the type-assistant contract, leaving formatting, parsing, equality
 * and ordering to RandomEngine's own ToString, TryParse, Equals and CompareTo. The constructor and
 * existing arguments to Parse are ignored, so only the text decides the result.
 */
using GrasshopperIO;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.UI;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Random;
using Grasshopper2.UI.Icon;
using static Grasshopper2.Prose;

namespace Grasshopper2.Types.Assistants
{
    public sealed class RandomTypeAssistant : TypeAssistant<RandomEngine>
    {
        public override IIcon Icon { get; } = StandardIcons.Parameters.Random;

        public RandomTypeAssistant() : base("random")
        {
        }

        public override string DescribePrimary(Data.Pear<RandomEngine> pear)
        {
            return pear.Item.ToString();
        }

        public override string Format(RandomEngine instance)
        {
            return instance.ToString();
        }

        public override Result<RandomEngine> Parse(string constructor, string text, Data.Pear<RandomEngine> existing)
        {
            return RandomEngine.TryParse(text);
        }

        public override RandomEngine Copy(RandomEngine instance)
        {
            // The same instance is returned, not a duplicate, so every copy refers to one shared
            // engine object.
            return instance;
        }

        public override bool Same(RandomEngine a, RandomEngine b)
        {
            return a.Equals(b);
        }

        public override int Sort(RandomEngine a, RandomEngine b)
        {
            return a.CompareTo(b);
        }

        public override Text Text(RandomEngine instance)
        {
            // The algorithm is written as its integer value, followed by the seed.
            return Prose.Text.Create("random:", (int) instance.Algorithm, ",", instance.Seed);
        }
    }
}
