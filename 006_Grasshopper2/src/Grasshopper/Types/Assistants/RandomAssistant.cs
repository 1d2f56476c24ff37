/*
 * Supplies the type services for RandomEngine values, with formatting, parsing, equality and
 * ordering all passed to RandomEngine itself. Copy hands back the same instance instead of a
 * duplicate.
 */
using System;
using Grasshopper.Data;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Random;
using GrasshopperIO;
using Prose;

namespace Grasshopper.Types.Assistants
{
  public sealed class RandomAssistant : TypeAssistant<RandomEngine>
  {
    public RandomAssistant() : base("Random") { }

    public override string DescribePrimary(Pear<RandomEngine> pear)
    {
      return pear.Item.ToString();
    }

    public override string Format(RandomEngine instance)
    {
      return instance.ToString();
    }

    public override bool Parse(string text, out RandomEngine instance, out ParseFailure failure)
    {
      return RandomEngine.TryParse(text, out instance, out failure);
    }

    public override RandomEngine Copy(RandomEngine instance)
    {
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
      // The algorithm is shown by its numeric enum value, followed by the seed.
      return Prose.Text.Create("random:", (int) instance.Algorithm, ",", instance.Seed);
    }
  }
}
