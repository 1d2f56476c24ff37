/*
 * Builds the colours used to paint figurine and vehicle assets and maps encoded colours onto them.
 * A seed picks the skin by modulo. A seeded Xoshiro256 stream then draws every other figurine
 * colour and both body colours from fixed tables, while Pane, Trim, Tyre, Rims, Gilt and the two
 * lamps get constants. An optional gradient replaces all of these with one sampled colour.
 * Palettes are immutable: the Modify methods copy every field into a new instance through the full
 * constructor. Resolve decodes a colour into a slot and a tweak and returns the matching field,
 * lightened or darkened.
 */
using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Random;

namespace Grasshopper.Types.Shapes;

public struct AssetPalette
{
    /// <summary>
    /// Indexed by Seed modulo its 24 entries rather than by the random stream, and the index also
    /// chooses the hair table: below 10 uses _hairE, the rest use _hairA. Reordering entries
    /// therefore changes both skin and hair for existing seeds.
    /// </summary>
    private static readonly Color[] _skin =
    [
        StandardColours.HydrangeaPink,
        StandardColours.FluorapatitePink,
        StandardColours.FleshPink,
        StandardColours.MoukaitePink,
        StandardColours.TilleulBuff,
        StandardColours.SeashellPink,

        StandardColours.RidgwayChamois,
        StandardColours.Buff,
        StandardColours.Apricot,
        StandardColours.Testaceous,
        StandardColours.BuffPink,

        StandardColours.TuscanTan,
        StandardColours.VinaceousCinnamon,
        StandardColours.OliveBuff,

        StandardColours.Almond,
        StandardColours.MagnesitePink,
        StandardColours.Hazel,

        StandardColours.AmberBrown,
        StandardColours.ClaretBrown,
        StandardColours.SootBrown,

        StandardColours.HaysBrown,
        StandardColours.RawUmber,
        StandardColours.Kobicha,
        StandardColours.ArgusBrown
    ];

    /// <summary>
    /// Hair table used when the skin index is below 10.
    /// </summary>
    private static readonly Color[] _hairE =
    [
        StandardColours.Lion,
        StandardColours.SnuffBrown,
        StandardColours.Chamoisee,
        StandardColours.Hazel,
        StandardColours.Chocolate,
        StandardColours.SayalBrown,
        StandardColours.Chestnut,
        StandardColours.Liquorice,
        StandardColours.DarkSienna,
        StandardColours.ItalianBurntSienna,
        StandardColours.RaisinBlack,
        StandardColours.CopperRose,
        StandardColours.ClaretBrown,
        StandardColours.Bistre,
        StandardColours.ApricotYellow,
        StandardColours.Caramel,
        StandardColours.HansaYellow
    ];

    /// <summary>
    /// Hair table used when the skin index is 10 or above.
    /// </summary>
    private static readonly Color[] _hairA =
    [
        StandardColours.Bistre,
        StandardColours.Cordovan,
        StandardColours.Black,
        StandardColours.BlackBean,
        StandardColours.BlackCoffee
    ];

    private static readonly Color[] _suit =
    [
        OpenColor.Gray8,
        OpenColor.Gray6,
        OpenColor.Gray4,
        OpenColor.Blue9,
        OpenColor.Blue6,
        OpenColor.Blue4,
        StandardColours.AlizarineBlue,
        StandardColours.AmparoBlue,
        StandardColours.PeacockBlue,
        StandardColours.CloveBrown,
        StandardColours.RawUmber
    ];

    private static readonly Color[] _shoe =
    [
        OpenColor.Gray9,
        OpenColor.Gray7,
        OpenColor.Gray5,
        StandardColours.RaisinBlack,
        StandardColours.CloveBrown
    ];

    private static readonly Color[] _garb =
    [
        StandardColours.Slate,
        StandardColours.SilverChalice,
        StandardColours.Mahogany,
        StandardColours.Thistle,
        StandardColours.Glaucous,
        StandardColours.QueenBlue,
        StandardColours.CendreBlue,
        StandardColours.Mantis,
        StandardColours.CosseGreen,
        StandardColours.SelectiveYellow,
        StandardColours.SudanBrown
    ];

    private static readonly Color[] _gamp =
    [
        OpenColor.Gray7,
        OpenColor.Gray8,
        OpenColor.Gray9,
        OpenColor.Blue9,
        StandardColours.BloodRed,
        StandardColours.WalnutBrown
    ];

    private static readonly Color[] _gear =
    [
        OpenColor.Gray2,
        OpenColor.Gray6,
        OpenColor.Gray9
    ];

    private static readonly Color[] _pant =
    [
        OpenColor.Gray7,
        OpenColor.Gray9,
        StandardColours.Aero,
        StandardColours.AirSuperiorityBlue,
        StandardColours.AmparoBlue,
        StandardColours.Aquamarine,
        StandardColours.BeauBlue,
        StandardColours.DutchBlue,
        StandardColours.Denim,
        StandardColours.Fallow,
        StandardColours.Chamoisee,
        StandardColours.TuscanBrown,
        StandardColours.ZinnwalditeGreen
    ];

    private static readonly Color[] _pack =
    [
        OpenColor.Gray9,
        StandardColours.RussianGreen,
        StandardColours.OperaMauve,
        StandardColours.OntarioViolet,
        StandardColours.HortenseBlue,
        StandardColours.Keppel,
        StandardColours.StildeGrainYellow,
        StandardColours.BittersweetOrange
    ];

    private static readonly Color[] _body =
    [
        StandardColours.Gainsboro,
        StandardColours.TaupeGrey,
        StandardColours.RaisinBlack,
        OpenColor.Gray1,
        OpenColor.Gray4,
        OpenColor.Gray6,
        OpenColor.Gray8,
        StandardColours.Bone,
        StandardColours.Beige,
        StandardColours.Madder,
        StandardColours.Bordeaux,
        StandardColours.CochinealCarmine,
        StandardColours.BrownOchre,
        StandardColours.IndianRed,
        StandardColours.ChinaBlue,
        StandardColours.SailorBlue,
        StandardColours.AcetinBlue,
        StandardColours.AntwerpBlue,
        StandardColours.HelvetiaBlue,
        StandardColours.CallaGreen,
        StandardColours.CressGreen,
        StandardColours.RifleGreen,
        StandardColours.RidgwayMyrtleGreen
    ];

    private static readonly Color[] _bodyAlt =
    [
        StandardColours.MikadoYellow,
        StandardColours.Lust,
        StandardColours.BerylGreen,
        StandardColours.Keppel,
        StandardColours.MotmotBlue,
        StandardColours.PigmentGreen,
        StandardColours.Coquelicot,
        StandardColours.OSHAOrange,
        StandardColours.Zomp
    ];

    /// <summary>
    /// Non-negative when built from a seed, but the full constructor stores whatever it is given;
    /// Resolve(Color[], int) adds it to a per-call seed.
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

    /// <summary>
    /// These seven are never drawn from tables; only a gradient or ModifyVehicleColours makes them
    /// differ from the constants set below.
    /// </summary>
    public readonly Color Pane;
    public readonly Color Trim;
    public readonly Color Tyre;
    public readonly Color Rims;
    public readonly Color Gilt;
    public readonly Color LampFore;
    public readonly Color LampRear;

    /// <summary>
    /// Skin comes from the seed by modulo. Each later pick then takes the next draw from the
    /// stream, so adding, removing or reordering a draw shifts every pick after it for all existing
    /// seeds.
    /// </summary>
    public AssetPalette(int seed)
    {
        // Negative seeds fold onto their positive twins, so -7 and 7 give the same palette;
        // Math.Abs throws OverflowException for int.MinValue.
        Seed = Math.Abs(seed);
        var rnd = new RandomEngine(Maths.Engine.Xoshiro256, Seed).CreateInstance();

        // Example: seed 35 gives 35 % 24 = 11, skin TuscanTan, and because 11 is not below 10 the
        // hair comes from _hairA; seed 7 gives index 7, Buff, with hair from _hairE.
        var index = Seed % _skin.Length;

        Skin = _skin[index];
        // Either branch makes exactly one Next call, so the suit pick is always the second call on
        // the stream.
        Hair = index < 10
            ? _hairE[rnd.Next(_hairE.Length)]
            : _hairA[rnd.Next(_hairA.Length)];
        Suit = _suit[rnd.Next(_suit.Length)];
        Shoe = _shoe[rnd.Next(_shoe.Length)];
        Garb = _garb[rnd.Next(_garb.Length)];
        Gamp = _gamp[rnd.Next(_gamp.Length)];
        Gear = _gear[rnd.Next(_gear.Length)];
        Pack = _pack[rnd.Next(_pack.Length)];
        Pant = _pant[rnd.Next(_pant.Length)];
        Body = _body[rnd.Next(_body.Length)];
        BodyAlt = _bodyAlt[rnd.Next(_bodyAlt.Length)];
        Pane = Color.FromArgb(91, 102, 131, 255);
        Trim = OpenColor.Gray9;
        Tyre = OpenColor.Gray9;
        Rims = OpenColor.Gray6;
        Gilt = OpenColor.Gray3;
        LampFore = OpenColor.Yellow5;
        LampRear = OpenColor.Orange7;
    }

    /// <summary>
    /// Starts from the seeded palette, then a non-null gradient overwrites all eighteen colours
    /// with one colour; a null gradient leaves the seeded palette as it is.
    /// </summary>
    public AssetPalette(int seed, Gradient? gradient)
        : this(seed)
    {
        if (gradient is not null)
        {
            // A fresh stream seeded the same way, so the gradient parameter is its first double,
            // repeats for a given seed and lies between the Domain bounds.
            var rnd = new RandomEngine(Maths.Engine.Xoshiro256, Seed).CreateInstance();
            var clr = gradient.ColourAt(rnd.NextDouble(gradient!.Domain.Item1, gradient!.Domain.Item2));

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
    }

    /// <summary>
    /// Stores every value unchanged, a negative seed included, with no checks; both Modify methods
    /// copy palettes through it.
    /// </summary>
    public AssetPalette(
        int seed,
        Color skin,
        Color hair,
        Color suit,
        Color shoe,
        Color garb,
        Color gear,
        Color gamp,
        Color pack,
        Color pant,
        Color body,
        Color bodyAlt,
        Color pane,
        Color trim,
        Color tyre,
        Color rims,
        Color gilt,
        Color lampFore,
        Color lampRear)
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
    /// Non-null arguments replace their figurine colour while Seed and all vehicle colours carry
    /// over; for example, ModifyFigurineColours(hair: c) changes only Hair.
    /// </summary>
    public AssetPalette ModifyFigurineColours(Color? skin = null, Color? hair = null, Color? suit = null, Color? shoe = null, Color? garb = null, Color? gear = null, Color? gamp = null, Color? pack = null, Color? pant = null)
    {
        return new AssetPalette(
            Seed,
            skin ?? Skin,
            hair ?? Hair,
            suit ?? Suit,
            shoe ?? Shoe,
            garb ?? Garb,
            gear ?? Gear,
            gamp ?? Gamp,
            pack ?? Pack,
            pant ?? Pant,
            Body,
            BodyAlt,
            Pane,
            Trim,
            Tyre,
            Rims,
            Gilt,
            LampFore,
            LampRear
        );
    }

    /// <summary>
    /// Non-null arguments replace Body through LampRear, while Seed and the nine figurine colours
    /// carry over.
    /// </summary>
    public AssetPalette ModifyVehicleColours(Color? body = null, Color? bodyAlt = null, Color? pane = null, Color? trim = null, Color? tyre = null, Color? rims = null, Color? gilt = null, Color? lampFore = null, Color? lampRear = null)
    {
        return new AssetPalette(
            Seed,
            Skin,
            Hair,
            Suit,
            Shoe,
            Garb,
            Gear,
            Gamp,
            Pack,
            Pant,
            body ?? Body,
            bodyAlt ?? BodyAlt,
            pane ?? Pane,
            trim ?? Trim,
            tyre ?? Tyre,
            rims ?? Rims,
            gilt ?? Gilt,
            lampFore ?? LampFore,
            lampRear ?? LampRear
        );
    }

    /// <summary>
    /// Decode yields the slot kind and a tweak; the kind picks the field and the tweak shifts its
    /// brightness in steps of 0.1.
    /// </summary>
    public Color Resolve(Color colour)
    {
        var (kind, tweak) = colour.Decode();

        Color Adjust(Color c)
        {
            // Example: tweak -2 calls Darken(-0.2f), tweak 3 calls Lighten(0.3f), and tweak 0
            // returns the field unchanged.
            if (tweak < 0)
                return c.Darken(0.1f * tweak);
            if (tweak > 0)
                return c.Lighten(0.1f * tweak);
            return c;
        }

        switch (kind)
        {
            // The input colour passes through untouched and its tweak is ignored.
            case AssetColour.None:
                return colour;
            case AssetColour.Skin:
                return Adjust(Skin);
            case AssetColour.Hair:
                return Adjust(Hair);
            case AssetColour.Shoe:
                return Adjust(Shoe);
            case AssetColour.Suit:
                return Adjust(Suit);
            case AssetColour.Garb:
                return Adjust(Garb);
            case AssetColour.Gear:
                return Adjust(Gear);
            case AssetColour.Gamp:
                return Adjust(Gamp);
            case AssetColour.Pack:
                return Adjust(Pack);
            case AssetColour.Pant:
                return Adjust(Pant);
            case AssetColour.Body:
                return Adjust(Body);
            case AssetColour.BodyLoud:
                return Adjust(BodyAlt);
            case AssetColour.Gilt:
                return Adjust(Gilt);
            case AssetColour.Tyre:
                return Adjust(Tyre);
            case AssetColour.Rims:
                return Adjust(Rims);
            case AssetColour.Pane:
                return Adjust(Pane);
            case AssetColour.Trim:
                return Adjust(Trim);
            case AssetColour.LampFore:
                return Adjust(LampFore);
            case AssetColour.LampRear:
                return Adjust(LampRear);
        }

        // Any kind without a case above ends up here.
        return OpenColor.Pink8;
    }

    /// <summary>
    /// The choice depends only on Seed plus the caller's seed, so the same pair picks the same
    /// entry each time.
    /// </summary>
    public Color Resolve(Color[] colours, int seed)
    {
        // A single candidate skips the random choice; an empty array reaches rnd.Next(0), which
        // returns 0, so colours[0] throws IndexOutOfRangeException.
        if (colours.Length == 1)
            return Resolve(colours[0]);

        // Int32.GetHashCode returns the value itself, so this is the plain sum, wrapping on
        // overflow when unchecked; for example, Seed 10 and seed 5 seed System.Random with 15.
        seed = (Seed + seed).GetHashCode();
        var rnd = new System.Random(seed);
        return Resolve(colours[rnd.Next(colours.Length)]);
    }
}
