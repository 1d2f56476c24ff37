/*
 * Holds one fixed set of colours for figurine and vehicle parts, and maps encoded placeholder
 * colours onto it. A palette is built in one of three ways: picked from the static tables by a
 * seed, set to a single colour sampled from a gradient, or given slot by slot. The seeded
 * constructor needs no other input, so equal seeds always give equal palettes. The Modify methods
 * copy the palette with some slots replaced. Resolve decodes a placeholder into a slot and a shade
 * step, then returns that slot's colour lightened or darkened by the step.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Random;

namespace Grasshopper2.Types.Shapes
{
  /// <summary>
  /// Provides a palette of colours appropriate for resolving the colours of <see cref="Asset"/> instances.
  /// </summary>
  public struct AssetPalette
  {
    /// <summary>
    /// Math.Abs keeps the seed non-negative so the modulo index below stays in range; an
    /// int.MinValue seed makes Math.Abs throw an OverflowException.
    /// </summary>
    public AssetPalette(int seed)
    {
      Seed = Math.Abs(seed);
      var rng = new RandomEngine(Maths.Engine.Xoshiro256, Seed).CreateInstance();
      // Skin comes from the seed itself rather than the generator, cycling through the 24 skin
      // entries; for example, seed 30 gives index 30 % 24 = 6.
      var ix = Seed % _skin.Length;
      Skin = _skin[ix];
      // Skin indices 0 to 9 take hair from _hairE and the others from _hairA. Either branch draws
      // exactly one value, so later slots see the same generator state.
      Hair = ix < 10 ? _hairE[rng.Next(_hairE.Length)] : _hairA[rng.Next(_hairA.Length)];
      // Each Next call advances the shared generator, so the order of these lines decides which
      // draw each slot gets. Reordering them, or resizing any table, changes the palette for every
      // existing seed.
      Suit = _suit[rng.Next(_suit.Length)];
      Shoe = _shoe[rng.Next(_shoe.Length)];
      Garb = _garb[rng.Next(_garb.Length)];
      Gamp = _gamp[rng.Next(_gamp.Length)];
      Gear = _gear[rng.Next(_gear.Length)];
      Pack = _pack[rng.Next(_pack.Length)];
      Pant = _pant[rng.Next(_pant.Length)];
      Body = _body[rng.Next(_body.Length)];
      BodyAlt = _bodyAlt[rng.Next(_bodyAlt.Length)];
      // These vehicle slots are fixed and do not depend on the seed.
      Pane = Color.FromArgb(91, 102, 131, 255);
      Trim = Eto.Drawing.OpenColor.Gray9;
      Tyre = Eto.Drawing.OpenColor.Gray9;
      Rims = Eto.Drawing.OpenColor.Gray6;
      Gilt = Eto.Drawing.OpenColor.Gray3;
      LampFore = Eto.Drawing.OpenColor.Yellow5;
      LampRear = Eto.Drawing.OpenColor.Orange7;
    }
    /// <summary>
    /// Runs the seeded constructor first, so a null gradient leaves the seeded palette in place;
    /// otherwise every slot is overwritten with one colour.
    /// </summary>
    public AssetPalette(int seed, Gradient gradient) : this(seed)
    {
      if (gradient == null) return;
      // A fresh generator with the already non-negative Seed makes the sampled gradient position
      // repeatable for that seed.
      var rng = new RandomEngine(Maths.Engine.Xoshiro256, Seed).CreateInstance();
      // Draws a parameter between the two ends of the gradient's apparent domain and takes the
      // colour there.
      var clr = gradient.ColourAt(rng.NextDouble(gradient.ApparentDomain.Item1, gradient.ApparentDomain.Item2));
      Skin = clr;
      Hair = clr;
      Suit = clr;
      Shoe = clr;
      Garb = clr;
      Gamp = clr;
      Gear = clr;
      Pack = clr;
      Pant = clr;
      Body = clr;
      BodyAlt = clr;
      Pane = clr;
      Trim = clr;
      Tyre = clr;
      Rims = clr;
      Gilt = clr;
      LampFore = clr;
      LampRear = clr;
    }
    /// <summary>
    /// Stores every value as given. The seed is kept exactly and is not made absolute, unlike in
    /// the seeded constructor; the Modify methods rely on this to carry Seed over unchanged.
    /// </summary>
    public AssetPalette(int seed, Color skin, Color hair, Color suit, Color shoe, Color garb, Color gear,
      Color gamp, Color pack, Color pant, Color body, Color bodyAlt, Color pane, Color trim, Color tyre, Color rims, Color gilt,
      Color lampFore, Color lampRear)
    {
      Seed = seed;
      Skin = skin;
      Hair = hair;
      Suit = suit;
      Shoe = shoe;
      Garb = garb;
      Gear = gear;
      Gamp = gamp;
      Pack = pack;
      Pant = pant;
      Body = body;
      BodyAlt = bodyAlt;
      Pane = pane;
      Trim = trim;
      Tyre = tyre;
      Rims = rims;
      Gilt = gilt;
      LampFore = lampFore;
      LampRear = lampRear;
    }

    /// <summary>
    /// Besides seeding the tables, Seed is added to the caller's seed in Resolve(Color[], int), so
    /// different palettes choose differently among the same alternatives.
    /// </summary>
    public readonly int Seed;
    public readonly Color Skin;
    public readonly Color Hair;
    public readonly Color Suit;
    public readonly Color Shoe;
    public readonly Color Garb;
    public readonly Color Gear;
    public readonly Color Gamp;
    public readonly Color Pack;
    public readonly Color Pant;
    public readonly Color Body;
    public readonly Color BodyAlt;
    public readonly Color Pane;
    public readonly Color Trim;
    public readonly Color Tyre;
    public readonly Color Rims;
    public readonly Color Gilt;
    public readonly Color LampFore;
    public readonly Color LampRear;

    /// <summary>
    /// A null argument keeps the current slot; the vehicle slots and Seed are copied unchanged into
    /// the new palette.
    /// </summary>
    public AssetPalette ModifyFigurineColours(Color? skin = null, Color? hair = null, Color? suit = null, Color? shoe = null, Color? garb = null, Color? gear = null, Color? gamp = null, Color? pack = null, Color? pant = null)
      => new AssetPalette(Seed, skin ?? Skin, hair ?? Hair, suit ?? Suit, shoe ?? Shoe, garb ?? Garb, gear ?? Gear, gamp ?? Gamp, pack ?? Pack, pant ?? Pant,
          Body, BodyAlt, Pane, Trim, Tyre, Rims, Gilt, LampFore, LampRear);
    /// <summary>
    /// Works like ModifyFigurineColours with the roles swapped: only vehicle slots can change and
    /// the figurine slots are copied over.
    /// </summary>
    public AssetPalette ModifyVehicleColours(Color? body = null, Color? bodyAlt = null, Color? pane = null, Color? trim = null, Color? tyre = null, Color? rims = null, Color? gilt = null, Color? lampFore = null, Color? lampRear = null)
      => new AssetPalette(Seed, Skin, Hair, Suit, Shoe, Garb, Gear, Gamp, Pack, Pant, body ?? Body, bodyAlt ?? BodyAlt, pane ?? Pane, trim ?? Trim, tyre ?? Tyre, rims ?? Rims, gilt ?? Gilt, lampFore ?? LampFore, lampRear ?? LampRear);

    /// <summary>
    /// Decode splits the colour into a slot (Item1) and a shade step (Item2). The step is scaled by
    /// 0.1 and passed to Darken when negative or to Lighten when positive; for example, a step of 3
    /// gives Lighten(0.3f), and a step of 0 returns the slot colour untouched.
    /// </summary>
    public Color Resolve(Color colour)
    {
      var hint = colour.Decode();
      Color adjust(Color c)
      {
        if (hint.Item2 < 0) return c.Darken(0.1f * hint.Item2);
        if (hint.Item2 > 0) return c.Lighten(0.1f * hint.Item2);
        return c;
      };
      switch (hint.Item1)
      {
        // A None slot returns the input colour itself, with no palette lookup and no shading.
        case AssetColour.None: return colour;
        case AssetColour.Skin: return adjust(Skin);
        case AssetColour.Hair: return adjust(Hair);
        case AssetColour.Shoe: return adjust(Shoe);
        case AssetColour.Suit: return adjust(Suit);
        case AssetColour.Garb: return adjust(Garb);
        case AssetColour.Gear: return adjust(Gear);
        case AssetColour.Gamp: return adjust(Gamp);
        case AssetColour.Pack: return adjust(Pack);
        case AssetColour.Pant: return adjust(Pant);
        case AssetColour.Body: return adjust(Body);
        // The BodyLoud slot is served by the BodyAlt field.
        case AssetColour.BodyLoud: return adjust(BodyAlt);
        case AssetColour.Gilt: return adjust(Gilt);
        case AssetColour.Tyre: return adjust(Tyre);
        case AssetColour.Rims: return adjust(Rims);
        case AssetColour.Pane: return adjust(Pane);
        case AssetColour.Trim: return adjust(Trim);
        case AssetColour.LampFore: return adjust(LampFore);
        case AssetColour.LampRear: return adjust(LampRear);
        // Any slot value without a case falls back to Pink8.
        default:
          return Eto.Drawing.OpenColor.Pink8;
      }
    }
    /// <summary>
    /// Picks one placeholder from several and resolves it. A single-element array skips the
    /// generator entirely. For longer arrays the choice depends only on Seed and seed, so repeated
    /// calls agree. A null array throws, and an empty one fails when indexing colours[0].
    /// </summary>
    public Color Resolve(Color[] colours, int seed)
    {
      if (colours.Length == 1) return Resolve(colours[0]);
      // An int's hash code is the int itself, so this is just the sum; for example, Seed 5 and
      // seed 7 give System.Random(12).
      seed = (Seed + seed).GetHashCode();
      var rng = new System.Random(seed);
      return Resolve(colours[rng.Next(colours.Length)]);
    }

    /// <summary>
    /// Order matters: the first ten entries select _hairE for hair and the rest select _hairA, and
    /// the seed picks an index here directly.
    /// </summary>
    private static readonly Color[] _skin =
    {
      Eto.Drawing.StandardColours.HydrangeaPink,
      Eto.Drawing.StandardColours.FluorapatitePink,
      Eto.Drawing.StandardColours.FleshPink,
      Eto.Drawing.StandardColours.MoukaitePink,
      Eto.Drawing.StandardColours.TilleulBuff,
      Eto.Drawing.StandardColours.SeashellPink,
      Eto.Drawing.StandardColours.RidgwayChamois,
      Eto.Drawing.StandardColours.Buff,
      Eto.Drawing.StandardColours.Apricot,
      Eto.Drawing.StandardColours.Testaceous,
      Eto.Drawing.StandardColours.BuffPink,
      Eto.Drawing.StandardColours.TuscanTan,
      Eto.Drawing.StandardColours.VinaceousCinnamon,
      Eto.Drawing.StandardColours.OliveBuff,
      Eto.Drawing.StandardColours.Almond,
      Eto.Drawing.StandardColours.MagnesitePink,
      Eto.Drawing.StandardColours.Hazel,
      Eto.Drawing.StandardColours.AmberBrown,
      Eto.Drawing.StandardColours.ClaretBrown,
      Eto.Drawing.StandardColours.SootBrown,
      Eto.Drawing.StandardColours.HaysBrown,
      Eto.Drawing.StandardColours.RawUmber,
      Eto.Drawing.StandardColours.Kobicha,
      Eto.Drawing.StandardColours.ArgusBrown,
    };
    /// <summary>
    /// Hair choices used when the skin index is below 10.
    /// </summary>
    private static readonly Color[] _hairE =
    {
      Eto.Drawing.StandardColours.Lion,
      Eto.Drawing.StandardColours.SnuffBrown,
      Eto.Drawing.StandardColours.Chamoisee,
      Eto.Drawing.StandardColours.Hazel,
      Eto.Drawing.StandardColours.Chocolate,
      Eto.Drawing.StandardColours.SayalBrown,
      Eto.Drawing.StandardColours.Chestnut,
      Eto.Drawing.StandardColours.Liquorice,
      Eto.Drawing.StandardColours.DarkSienna,
      Eto.Drawing.StandardColours.ItalianBurntSienna,
      Eto.Drawing.StandardColours.RaisinBlack,
      Eto.Drawing.StandardColours.CopperRose,
      Eto.Drawing.StandardColours.ClaretBrown,
      Eto.Drawing.StandardColours.Bistre,
      Eto.Drawing.StandardColours.ApricotYellow,
      Eto.Drawing.StandardColours.Caramel,
      Eto.Drawing.StandardColours.HansaYellow,
    };
    /// <summary>
    /// Hair choices used for skin indices 10 and above.
    /// </summary>
    private static readonly Color[] _hairA =
    {
      Eto.Drawing.StandardColours.Bistre,
      Eto.Drawing.StandardColours.Cordovan,
      Eto.Drawing.StandardColours.Black,
      Eto.Drawing.StandardColours.BlackBean,
      Eto.Drawing.StandardColours.BlackCoffee,
    };
    private static readonly Color[] _suit =
    {
      Eto.Drawing.OpenColor.Gray8, Eto.Drawing.OpenColor.Gray6, Eto.Drawing.OpenColor.Gray4,
      Eto.Drawing.OpenColor.Blue9, Eto.Drawing.OpenColor.Blue6, Eto.Drawing.OpenColor.Blue4,
      Eto.Drawing.StandardColours.AlizarineBlue,
      Eto.Drawing.StandardColours.AmparoBlue,
      Eto.Drawing.StandardColours.PeacockBlue,
      Eto.Drawing.StandardColours.CloveBrown,
      Eto.Drawing.StandardColours.RawUmber,
    };
    private static readonly Color[] _shoe =
    {
      Eto.Drawing.OpenColor.Gray9, Eto.Drawing.OpenColor.Gray7, Eto.Drawing.OpenColor.Gray5,
      Eto.Drawing.StandardColours.RaisinBlack,
      Eto.Drawing.StandardColours.CloveBrown,
    };
    private static readonly Color[] _garb =
    {
      Eto.Drawing.StandardColours.Slate,
      Eto.Drawing.StandardColours.SilverChalice,
      Eto.Drawing.StandardColours.Mahogany,
      Eto.Drawing.StandardColours.Thistle,
      Eto.Drawing.StandardColours.Glaucous,
      Eto.Drawing.StandardColours.QueenBlue,
      Eto.Drawing.StandardColours.CendreBlue,
      Eto.Drawing.StandardColours.Mantis,
      Eto.Drawing.StandardColours.CosseGreen,
      Eto.Drawing.StandardColours.SelectiveYellow,
      Eto.Drawing.StandardColours.SudanBrown,
    };
    private static readonly Color[] _gamp =
    {
      Eto.Drawing.OpenColor.Gray7, Eto.Drawing.OpenColor.Gray8, Eto.Drawing.OpenColor.Gray9,
      Eto.Drawing.OpenColor.Blue9,
      Eto.Drawing.StandardColours.BloodRed,
      Eto.Drawing.StandardColours.WalnutBrown,
    };
    private static readonly Color[] _gear =
    {
      Eto.Drawing.OpenColor.Gray2, Eto.Drawing.OpenColor.Gray6, Eto.Drawing.OpenColor.Gray9,
    };
    private static readonly Color[] _pant =
    {
      Eto.Drawing.OpenColor.Gray7, Eto.Drawing.OpenColor.Gray9,
      Eto.Drawing.StandardColours.Aero,
      Eto.Drawing.StandardColours.AirSuperiorityBlue,
      Eto.Drawing.StandardColours.AmparoBlue,
      Eto.Drawing.StandardColours.Aquamarine,
      Eto.Drawing.StandardColours.BeauBlue,
      Eto.Drawing.StandardColours.DutchBlue,
      Eto.Drawing.StandardColours.Denim,
      Eto.Drawing.StandardColours.Fallow,
      Eto.Drawing.StandardColours.Chamoisee,
      Eto.Drawing.StandardColours.TuscanBrown,
      Eto.Drawing.StandardColours.ZinnwalditeGreen,
    };
    private static readonly Color[] _pack =
    {
      Eto.Drawing.OpenColor.Gray9,
      Eto.Drawing.StandardColours.RussianGreen,
      Eto.Drawing.StandardColours.OperaMauve,
      Eto.Drawing.StandardColours.OntarioViolet,
      Eto.Drawing.StandardColours.HortenseBlue,
      Eto.Drawing.StandardColours.Keppel,
      Eto.Drawing.StandardColours.StildeGrainYellow,
      Eto.Drawing.StandardColours.BittersweetOrange,
    };
    /// <summary>
    /// Main vehicle body colours, one of which is drawn per seed.
    /// </summary>
    private static readonly Color[] _body =
    {
      Eto.Drawing.StandardColours.Gainsboro, Eto.Drawing.StandardColours.TaupeGrey, Eto.Drawing.StandardColours.RaisinBlack,
      Eto.Drawing.OpenColor.Gray1, Eto.Drawing.OpenColor.Gray4, Eto.Drawing.OpenColor.Gray6, Eto.Drawing.OpenColor.Gray8,
      Eto.Drawing.StandardColours.Bone,  Eto.Drawing.StandardColours.Beige,
      Eto.Drawing.StandardColours.Madder, Eto.Drawing.StandardColours.Bordeaux, Eto.Drawing.StandardColours.CochinealCarmine,
      Eto.Drawing.StandardColours.BrownOchre, Eto.Drawing.StandardColours.IndianRed,
      Eto.Drawing.StandardColours.ChinaBlue, Eto.Drawing.StandardColours.SailorBlue, Eto.Drawing.StandardColours.AcetinBlue,
      Eto.Drawing.StandardColours.AntwerpBlue, Eto.Drawing.StandardColours.HelvetiaBlue,
      Eto.Drawing.StandardColours.CallaGreen, Eto.Drawing.StandardColours.CressGreen,
      Eto.Drawing.StandardColours.RifleGreen, Eto.Drawing.StandardColours.RidgwayMyrtleGreen,
    };
    /// <summary>
    /// Choices for the BodyAlt slot, which placeholders reach through AssetColour.BodyLoud.
    /// </summary>
    private static readonly Color[] _bodyAlt =
    {
      Eto.Drawing.StandardColours.MikadoYellow, Eto.Drawing.StandardColours.Lust,
      Eto.Drawing.StandardColours.BerylGreen, Eto.Drawing.StandardColours.Keppel,
      Eto.Drawing.StandardColours.MotmotBlue, Eto.Drawing.StandardColours.PigmentGreen,
      Eto.Drawing.StandardColours.Coquelicot, Eto.Drawing.StandardColours.OSHAOrange,
      Eto.Drawing.StandardColours.Zomp,
    };
  }
}
