/*
 * Provides the season pin and its type assistant for AssetSeason values. SeasonPin carries one
 * season that scene components read by its Id, defaulting to Spring. SeasonAssistant supplies
 * hashing, equality, ordering by underlying integer, display text and descriptions, and parses
 * free text into a season from season names, month names and a few weather words.
 */
using System;
using System.Reflection;

using GrasshopperIO;

using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parsing;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using static Grasshopper2.Prose;
using Grasshopper2.UI.Icon;

using Rhino.UI;

namespace DisplayComponents.Scene
{
   [IoId("00000000-bbb8-4aff-8cf3-a9e374b9cca6")]
   [Author("MorganT")]
   public sealed class SeasonPin : Pin<AssetSeason>
   {
      /// <summary>
      /// Taken from the type's IoId attribute; components such as Plant request this pin through
      /// this Id, which PinTypeId also returns.
      /// </summary>
      public static readonly Guid Id = IO.GetIoId(typeof(SeasonPin));
      public SeasonPin() : base(new Nomen(
         "Scene Season", "A seasonal cue for scenic model objects.",
         "Display", "Scene", 100, Rank.Normal))
      {
         UserName = "season";
         Set(AssetSeason.Spring);
      }

      public SeasonPin(IReader reader) : base(reader)
      {
      }

      public override Guid PinTypeId => Id;
   }

   public sealed class SeasonAssistant : TypeAssistant<AssetSeason>
   {
      public SeasonAssistant() : base("Season")
      { }
      public override IIcon Icon => AbstractIcon.FromResource("SeasonPin", typeof(SeasonAssistant).Assembly);
      /// <summary>
      /// Hash, equality and Copy work on the enum value itself, so copying just returns the same
      /// value.
      /// </summary>
      public override int Hash(AssetSeason instance)
      {
         return instance.GetHashCode();
      }
      public override bool Same(AssetSeason a, AssetSeason b)
      {
         return a == b;
      }
      public override int Sort(AssetSeason a, AssetSeason b)
      {
         return ((int)a).CompareTo((int) b);
      }
      /// <summary>
      /// Every AssetSeason value is accepted as valid.
      /// </summary>
      public override bool Test(AssetSeason instance, out string? invalidReason)
      {
         invalidReason = null;
         return true;
      }
      public override Text Text(AssetSeason instance)
      {
         return Format(instance);
      }
      public override AssetSeason Copy(AssetSeason instance)
      {
         return instance;
      }
      public override string Format(AssetSeason instance)
      {
         return base.Format(instance);
      }
      /// <summary>
      /// Only the text is consulted; the constructor name and existing value do not affect the
      /// result.
      /// </summary>
      public override Result<AssetSeason> Parse(string constructor, string? text, Pear<AssetSeason>? existing)
      {
         if (FromString(text, out var month))
            return Result<AssetSeason>.Succeed(month, text);
         return Result<AssetSeason>.Fail("Unrecognised season name. Valid named are: spring, summer, autumn, and winter.", text);
      }
      /// <summary>
      /// Input is trimmed and lowercased invariantly before matching, e.g. "  Fall " becomes "fall"
      /// and maps to Autumn. Unrecognised words return false with Spring as a placeholder value.
      /// </summary>
      static bool FromString(string? text, out AssetSeason season)
      {
         switch (text!.Trim().ToLowerInvariant())
         {
            case "march":
            case "april":
            case "may":
            case "spring":
               season = AssetSeason.Spring;
               return true;
            case "june":
            case "july":
            case "august":
            case "summer":
            case "warm":
            case "hot":
            case "sun":
               season = AssetSeason.Summer;
               return true;
            case "september":
            case "october":
            case "november":
            case "autumn":
            case "fall":
            case "rain":
            case "wet":
               season = AssetSeason.Autumn;
               return true;
            case "december":
            case "january":
            case "february":
            case "winter":
            case "cold":
            case "snow":
               season = AssetSeason.Winter;
               return true;
            default:
               season = AssetSeason.Spring;
               return false;
         }
      }
      public override string DescribePrimary(Pear<AssetSeason> pear)
      {
         return pear.Item.ToString();
      }
      /// <summary>
      /// Only the four single seasons have a line; any other value, such as combined flags, returns
      /// null.
      /// </summary>
      public override string DescribeSecondary(Pear<AssetSeason> pear)
      {
         switch(pear.Item)
         {
            case AssetSeason.Spring:
               return "Jumpy as a puppet on a string.";
            case AssetSeason.Summer:
               return "When the weather's fine.";
            case AssetSeason.Autumn:
               return "Why does it seem so inviting?";
            case AssetSeason.Winter:
               return "While we stroll along.";
         }
         return null;
      }
   }
}
