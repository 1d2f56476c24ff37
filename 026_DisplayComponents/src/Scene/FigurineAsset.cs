/*
 * Builds figurine assets from preset figures or from binary files, and keeps the preset results in
 * static caches. For a preset, the public Create first checks the asset cache. On a miss it
 * dispatches to one builder per figure, which puts together an Asset from parts. Each part loads
 * its mesh through the shared mesh cache under the name "<figure> <part>", and carries a season
 * mask and a colour, a single colour or a set of colours. A built preset is stored under its key
 * so later requests can be served from the cache. The file overload uses neither cache and reads a
 * new Asset on each call.
 */
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Shapes;
using System;
using System.IO;

namespace DisplayComponents.Scene
{
  /// <summary>
  /// Has no instance state; everything it keeps lives in the two static caches below, which are
  /// shared by every caller in the process.
  /// </summary>
  public static class FigurineAsset
  {
    /// <summary>
    /// Keyed by preset value and holds finished Assets, so a builder runs only when its preset is
    /// not yet cached; only non-null results are put here.
    /// </summary>
    private static readonly AssetCache<FigurinePerson> _assetCache = new AssetCache<FigurinePerson>();
    /// <summary>
    /// Built with this class's assembly, and every part factory below loads its mesh through this
    /// one instance by the combined figure and part name.
    /// </summary>
    private static readonly AssetMeshCache _meshCache = new AssetMeshCache(typeof(FigurineAsset).Assembly);

    // PERSON ASSETS
    public static Asset Create(FigurinePerson figurine)
    {
      // The returned flag is not used; the null check below decides whether the cache supplied an
      // asset.
      _assetCache.TryGet(figurine, out var asset);
      // On a hit, none of the builders or mesh loads below run.
      if (asset is not null) return asset;



      // Each named preset goes to its own builder; the result is stored under the requested key
      // after the switch.
      switch(figurine)
      {
        case FigurinePerson.Dame: asset = CreateDame(); break;
        case FigurinePerson.Pupil: asset = CreatePupil(); break;

        case FigurinePerson.Walker: asset = CreateWalker(); break;
        case FigurinePerson.Talker: asset = CreateTalker(); break;
        case FigurinePerson.Father: asset = CreateFather(); break;
        case FigurinePerson.Mother: asset = CreateMother(); break;
        case FigurinePerson.Worker: asset = CreateWorker(); break;
        case FigurinePerson.Lovers: asset = CreateLovers(); break;
        case FigurinePerson.Stander: asset = CreateStander(); break;
        case FigurinePerson.Watcher: asset = CreateWatcher(); break;
        case FigurinePerson.Tourist: asset = CreateTourist(); break;
        case FigurinePerson.Joggers: asset = CreateJoggers(); break;

        case FigurinePerson.Friends: asset = CreateFriends(); break;
        case FigurinePerson.Shopper: asset = CreateShopper(); break;
        case FigurinePerson.Stroller: asset = CreateStroller(); break;
        case FigurinePerson.Granddad: asset = CreateGranddad(); break;
        case FigurinePerson.Grandmom: asset = CreateGrandmom(); break;
        case FigurinePerson.Traveller: asset = CreateTraveller(); break;
        case FigurinePerson.Backpacker: asset = CreateBackpacker(); break;
        case FigurinePerson.Wheelchair: asset = CreateWheelchair(); break;

        // Any other value, including one outside the listed members, gets the stander figure, and
        // that result is cached under the requested key, so later calls for that value also get
        // the stander.
        default: asset = CreateStander(); break;
      }

      // Only a non-null asset is stored, so a null result is not cached and the next call for that
      // preset would run the builder again.
      if (asset is not null)
        _assetCache.TrySet(figurine, asset);

      return asset;
    }

    /// <summary>
    /// Reads one asset from a binary file at the given path. Any exception, whether from opening
    /// the file or from the Asset reader constructor, is logged and turned into a null return. The
    /// result is not cached, so each call reads the file again.
    /// </summary>
    public static Asset Create(string file)
    {
      try
      {
        // Both using blocks dispose the reader and the stream before the catch runs, so the file
        // is closed whether the read succeeds or throws.
        using (var stream = File.OpenRead(file))
        using (var reader = new BinaryReader(stream))
        {
          return new Asset(reader);
        }
      }
      catch (Exception e)
      {
        // The context string names this overload so the log entry can be told apart from other
        // Create failures.
        Logger.Add(e, "FigurineAsset.Create(string file)");
        return null;
      }
    }

    /// <summary>
    /// Season masks combine AssetSeason values with bitwise OR so one part can be tagged for
    /// several seasons. AllYear holds all four; NoAutumn and NoWinter each leave one out. Builders
    /// pair a NoAutumn part with an Autumn-only variant, so each season gets exactly one of the
    /// two.
    /// </summary>
    private const AssetSeason AllYear = AssetSeason.Winter | AssetSeason.Summer | AssetSeason.Spring | AssetSeason.Autumn;
    private const AssetSeason NoAutumn = AssetSeason.Winter | AssetSeason.Summer | AssetSeason.Spring;
    private const AssetSeason NoWinter = AssetSeason.Summer | AssetSeason.Spring | AssetSeason.Autumn;

    #region Assetparts rewrite

    /// <summary>
    /// Mesh name is the first and last name joined by one space, e.g. ("stander", "skin autumn")
    /// loads "stander skin autumn". Only the last name becomes the part's name, so different
    /// figures can each have a part called "skin" while loading different meshes. This overload
    /// takes an AssetColour value.
    /// </summary>
    private static AssetPart Create(string firstName, string lastName, AssetColour colour, AssetSeason season)
    {
      return new AssetPart(_meshCache.Load($"{firstName} {lastName}"), lastName, season, colour);
    }
    /// <summary>
    /// Same naming as above, but with one fixed Eto colour.
    /// </summary>
    private static AssetPart Create(string firstName, string lastName, Eto.Drawing.Color colour, AssetSeason season)
    {
      return new AssetPart(_meshCache.Load($"{firstName} {lastName}"), lastName, season, colour);
    }
    /// <summary>
    /// Same naming as above, but with an array of colours; the dame builder passes its palettes
    /// through this overload.
    /// </summary>
    private static AssetPart Create(string firstName, string lastName, Eto.Drawing.Color[] colours, AssetSeason season)
    {
      return new AssetPart(_meshCache.Load($"{firstName} {lastName}"), lastName, season, colours);
    }

    /// <summary>
    /// Also the fallback for unlisted presets. It passes the figure name as a literal rather than
    /// through a prefix variable. Skin, trousers, shirt and jacket each have an "autumn" mesh
    /// tagged Autumn alone. The plain skin, trousers and shirt are tagged NoAutumn, so each of them
    /// resolves to one mesh per season. The plain jacket covers only Spring and Winter, so in
    /// Summer no jacket part is tagged. The umbrella appears only in autumn.
    /// </summary>
    private static Asset CreateStander()
    {
      return new Asset
      (
        Create("stander","skin", AssetColour.Skin, NoAutumn),
        Create("stander","skin autumn", AssetColour.Skin, AssetSeason.Autumn),
        Create("stander","trousers", AssetColour.Pant, NoAutumn),
        Create("stander","trousers autumn", AssetColour.Pant, AssetSeason.Autumn),
        Create("stander","jacket", AssetColour.Pant, AssetSeason.Spring | AssetSeason.Winter),
        Create("stander","jacket autumn", AssetColour.Pant, AssetSeason.Autumn),
        Create("stander","shirt", OpenColor.Gray1, NoAutumn),
        Create("stander","shirt autumn", OpenColor.Gray1, AssetSeason.Autumn),
        Create("stander","tie", OpenColor.Red8, AllYear),
        Create("stander","shoes", AssetColour.Shoe, AllYear),
        Create("stander","phone", OpenColor.Gray7, AllYear),
        Create("stander","umbrella", OpenColor.Gray8, AssetSeason.Autumn)
      );
    }

    /// <summary>
    /// The base clothing is tagged AllYear. The jacket adds Spring, Autumn and Winter, and the coat
    /// is Winter only, so in winter both jacket and coat are tagged. Vest and coat take the trouser
    /// colour darkened by 2 and 4, and the suitcase takes the shoe colour lightened by 3.
    /// </summary>
    private static Asset CreateWalker()
    {
      var prefix = "walker";
      return new Asset
      (
        Create(prefix,"skin",AssetColour.Skin, AllYear),
        Create(prefix,"hair", AssetColour.Hair, AllYear),
        Create(prefix,"shirt",OpenColor.Gray1, AllYear),
        Create(prefix,"trousers",AssetColour.Pant, AllYear),
        Create(prefix,"vest",AssetColour.Pant.Darken(2), AllYear),
        Create(prefix,"jacket",AssetColour.Pant, AssetSeason.Spring | AssetSeason.Autumn | AssetSeason.Winter),
        Create(prefix,"coat",AssetColour.Pant.Darken(4), AssetSeason.Winter),
        Create(prefix,"tie", OpenColor.Red8 , AllYear),
        Create(prefix,"shoes", AssetColour.Shoe, AllYear),
        Create(prefix,"suitcase", AssetColour.Shoe.Lighten(3), AllYear)
      );
    }

    /// <summary>
    /// Skin has three meshes: spring, summer, and one shared by winter and autumn, so each season
    /// matches exactly one. Shorts (Summer) and trousers (the other three) split on summer, and
    /// shirt (NoWinter) and sweater (Winter) split on winter. Hair, shoes and cap are worn all
    /// year.
    /// </summary>
    private static Asset CreateStroller()
    {
      var prefix = "stroller";
      return new Asset
      (
        Create(prefix,"skin spring", AssetColour.Skin, AssetSeason.Spring),
        Create(prefix, "skin summer", AssetColour.Skin, AssetSeason.Summer),
        Create(prefix, "skin winter", AssetColour.Skin, AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"hair", AssetColour.Hair, AllYear),
        Create(prefix,"shoes", OpenColor.Gray5,AllYear),
        Create(prefix,"cap", OpenColor.Teal7, AllYear),
        Create(prefix, "shorts", OpenColor.Gray8, AssetSeason.Summer),
        Create(prefix, "trousers", OpenColor.Gray8, AssetSeason.Spring | AssetSeason.Autumn | AssetSeason.Winter),
        Create(prefix, "shirt", OpenColor.Gray5, NoWinter),
        Create(prefix, "sweater", OpenColor.Gray5, AssetSeason.Winter)
        );

    }

    /// <summary>
    /// Skin, shirt and jacket use the NoAutumn/Autumn pairing. In winter a coat in the trouser
    /// colour darkened by 4 is added over the jacket. The umbrella is autumn only, and the shoes
    /// take the trouser colour darkened by 6.
    /// </summary>
    private static Asset CreateTalker()
    {
      var prefix = "talker";
      return new Asset
      (
        Create(prefix, "skin", AssetColour.Skin, NoAutumn),
        Create(prefix, "skin autumn", AssetColour.Skin, AssetSeason.Autumn),
        Create(prefix, "hair", AssetColour.Hair, AllYear),
        Create(prefix, "shirt", OpenColor.Gray1, NoAutumn),
        Create(prefix, "shirt autumn", OpenColor.Gray1, AssetSeason.Autumn),
        Create(prefix, "jacket",AssetColour.Pant, NoAutumn),
        Create(prefix, "jacket autumn", AssetColour.Pant, AssetSeason.Autumn),
        Create(prefix, "coat", AssetColour.Pant.Darken(4) , AssetSeason.Winter),
        Create(prefix, "skirt", AssetColour.Pant, AllYear),
        Create(prefix, "umbrella", AssetColour.Pant.Lighten(3), AssetSeason.Autumn),
        Create(prefix, "phone", OpenColor.Gray9, AllYear),
        Create(prefix, "shoes", AssetColour.Pant.Darken(6), AllYear));
    }

    /// <summary>
    /// Builds four five-entry palettes from one base. colours1 is used for the main dress; colours2
    /// for the winter dress; colours3 for shoes, boots and hat; colours4 for both leashes. Each
    /// part receives the whole array rather than one chosen colour.
    /// </summary>
    private static Asset CreateDame()
    {
      var colours1 = new Eto.Drawing.Color[] { OpenColor.Pink0, OpenColor.Pink1, OpenColor.Pink2, OpenColor.Violet2, OpenColor.Red7 };
      // Each derived palette applies one adjustment to every entry of colours1, keeping its five
      // entries in the same order; these adjustments use fractional arguments, unlike the whole
      // numbers used in other builders.
      var colours2 = colours1.Convert(c => c.Lighten(0.2f));
      var colours3 = colours1.Convert(c => c.Darken(0.2f));
      var colours4 = colours1.Convert(c => c.Darken(0.4f));
      var prefix = "dame";
      return new Asset
      (
        Create(prefix,"skin", AssetColour.Skin, AllYear), 
        Create(prefix,"hair", AssetColour.Hair, AllYear),
        Create(prefix, "kerchief", OpenColor.Gray9, NoWinter),
        Create(prefix, "shoes", colours3 , AssetSeason.Spring | AssetSeason.Summer), 
        Create(prefix, "boots", colours3, AssetSeason.Autumn | AssetSeason.Winter),
        Create(prefix, "dress", colours1, NoWinter),
        Create(prefix, "dress winter", colours2, AssetSeason.Winter), 
        Create(prefix, "fur coat", OpenColor.Gray5, AssetSeason.Winter), 
        Create(prefix, "fur collar", OpenColor.Gray2, AssetSeason.Winter), 
        Create(prefix, "fur hat", OpenColor.Gray2, AssetSeason.Winter), 
        Create(prefix, "dress", colours1, NoWinter),
        Create(prefix, "hat", colours3, AssetSeason.Summer | AssetSeason.Autumn),
        Create(prefix, "glasses", OpenColor.Gray9, AssetSeason.Summer),
        Create(prefix, "leash winter", colours4, AssetSeason.Winter), 
        Create(prefix, "leash", colours4, NoWinter),
        Create(prefix, "dog", AssetColour.Hair, AllYear)
      );
    }

    /// <summary>
    /// In winter the "head" mesh replaces "skin", which covers the other three seasons. The lower
    /// body splits three ways: shorts in summer, trousers in winter and spring, and rain trousers
    /// in autumn. The upper body also splits: shirt in summer and spring, parka in autumn, and
    /// jacket with gloves and hat in winter. Pack and straps are NoAutumn, so neither appears in
    /// autumn.
    /// </summary>
    private static Asset CreateBackpacker()
    {
      var prefix = "backpacker";
      return new Asset
      (
        Create(prefix,"skin", AssetColour.Skin, NoWinter),
        Create(prefix,"head", AssetColour.Skin, AssetSeason.Winter),
        Create(prefix,"hair", AssetColour.Hair, AllYear),
        Create(prefix,"soles", OpenColor.Gray8, AllYear),
        Create(prefix,"shoes", OpenColor.Gray6, AllYear),
        Create(prefix,"shorts", AssetColour.Garb , AssetSeason.Summer),
        Create(prefix,"trousers", AssetColour.Garb.Darken(1) , AssetSeason.Winter | AssetSeason.Spring),
        Create(prefix,"rain trousers", AssetColour.Garb.Darken(2) , AssetSeason.Autumn),
        Create(prefix,"parka", OpenColor.Yellow7 , AssetSeason.Autumn),
        Create(prefix,"shirt", AssetColour.Gamp, AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix,"gloves", OpenColor.Gray9, AssetSeason.Winter),
        Create(prefix,"hat", OpenColor.Gray8, AssetSeason.Winter),
        Create(prefix,"jacket", StandardColours.CendreBlue, AssetSeason.Winter),
        Create(prefix,"pack", StandardColours.AntiqueFuchsia, NoAutumn),
        Create(prefix,"straps", OpenColor.Gray3, NoAutumn)
      );
    }

    /// <summary>
    /// Skin has three meshes; the one named "skin autumn" is tagged Spring and Autumn. Hair
    /// (NoWinter) and cap (Winter) swap in winter. Shorts and socks are summer only against
    /// trousers for the rest of the year. Sweater and collar (Winter, Autumn) stand against shirt
    /// (Summer, Spring).
    /// </summary>
    private static Asset CreatePupil()
    {
      var prefix = "pupil";
      return new Asset
      (
        Create(prefix,"skin summer", AssetColour.Skin, AssetSeason.Summer),
        Create(prefix,"skin winter", AssetColour.Skin, AssetSeason.Winter),
        Create(prefix,"skin autumn", AssetColour.Skin, AssetSeason.Spring | AssetSeason.Autumn),
        Create(prefix,"hair", AssetColour.Hair, NoWinter),
        Create(prefix,"cap", OpenColor.Red7, AssetSeason.Winter),
        Create(prefix,"shoes", OpenColor.Gray6, AllYear),
        Create(prefix,"pack", OpenColor.Gray7, AllYear),
        Create(prefix,"shorts", AssetColour.Pant.Darken(3), AssetSeason.Summer),
        Create(prefix,"trousers", AssetColour.Pant.Darken(3), AssetSeason.Spring | AssetSeason.Autumn | AssetSeason.Winter),
        Create(prefix,"sweater", AssetColour.Pant, AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"collar", OpenColor.Gray3 , AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"shirt", OpenColor.Gray1, AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix,"socks", OpenColor.Gray9, AssetSeason.Summer)
      );
    }

    /// <summary>
    /// One asset holds both the adult's and the child's parts. The child's outerwear changes by
    /// season: coat and padding in winter, raincoat in autumn, sweater in summer and spring. The
    /// balloon's mask lists all four seasons one by one, which equals AllYear.
    /// </summary>
    private static Asset CreateFather()
    {
      var prefix = "father";
      return new Asset
        (
        Create(prefix,"skin", AssetColour.Skin, AllYear), 
        Create(prefix,"hair", AssetColour.Hair, AllYear),
        Create(prefix,"trousers", AssetColour.Pant.Darken(2), AllYear),
        Create(prefix,"child trousers", AssetColour.Pant.Lighten(2), AllYear),
        Create(prefix,"raincoat", AssetColour.Garb, AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"shirt", OpenColor.Gray2, AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix,"child coat" , AssetColour.Garb , AssetSeason.Winter),
        Create(prefix,"child padding" , AssetColour.Garb.Darken(4) , AssetSeason.Winter),
        Create(prefix,"child raincoat" , OpenColor.Yellow5 , AssetSeason.Autumn),
        Create(prefix,"child sweater" , AssetColour.Pant, AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix,"shoes", OpenColor.Gray8, AllYear),
        Create(prefix, "balloon", AssetColour.Pack, AssetSeason.Winter | AssetSeason.Summer | AssetSeason.Spring | AssetSeason.Autumn)
      );
    }

    /// <summary>
    /// Dress and belt are worn in summer and spring. The coat and "dress autumn" are worn in winter
    /// and autumn. Pram parts A and B are shown all year, in the gear colour and the gear colour
    /// darkened by 3. Part C, darkened by 5, is added only in winter.
    /// </summary>
    private static Asset CreateMother()
    {
      var prefix = "mother";
      return new Asset
      (
        Create(prefix,"skin", AssetColour.Skin, AllYear),
        Create(prefix,"hair", AssetColour.Hair, AllYear),
        Create(prefix,"dress", AssetColour.Garb.Lighten(5), AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix, "belt", OpenColor.Gray1, AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix,"shoes", OpenColor.Gray7, AllYear),
        Create(prefix, "coat", AssetColour.Garb, AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix, "dress autumn", AssetColour.Garb.Lighten(5), AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"pram frame", OpenColor.Gray9, AllYear),
        Create(prefix,"pram A", AssetColour.Gear, AllYear),
        Create(prefix,"pram B", AssetColour.Gear.Darken(3), AllYear),
        Create(prefix,"pram C", AssetColour.Gear.Darken(5), AssetSeason.Winter)
        );
    }

    /// <summary>
    /// Every part is tagged AllYear, so this figure looks the same in every season.
    /// </summary>
    private static Asset CreateWorker()
    {
      var prefix = "worker";
      return new Asset
      (
        Create(prefix,"skin", AssetColour.Skin, AllYear),
        Create(prefix,"hair", AssetColour.Hair, AllYear),
        Create(prefix,"trousers", AssetColour.Pant, AllYear),
        Create(prefix,"shoes", OpenColor.Gray9, AllYear),
        Create(prefix,"coat", OpenColor.Gray6, AllYear),
        Create(prefix,"hat", OpenColor.Yellow8, AllYear),
        Create(prefix,"vest", OpenColor.Yellow6, AllYear),
        Create(prefix,"strip", OpenColor.Gray1, AllYear),
        Create(prefix,"pen", OpenColor.Gray9, AllYear),
        Create(prefix,"clipboard", OpenColor.Gray3, AllYear)
      );
    }

    /// <summary>
    /// Every part is worn all year except the coat, which is added only in winter, in the garment
    /// colour darkened by 3.
    /// </summary>
    private static Asset CreateWatcher()
    {
      var prefix = "watcher";
      return new Asset
      (
        Create(prefix,"skin", AssetColour.Skin, AllYear),
        Create(prefix,"hair", AssetColour.Hair, AllYear),
        Create(prefix,"trousers", AssetColour.Pant, AllYear),
        Create(prefix,"shoes", OpenColor.Gray9, AllYear),
        Create(prefix,"shirt", OpenColor.Gray2, AllYear),
        Create(prefix, "coat", AssetColour.Garb.Darken(3), AssetSeason.Winter)
      );
    }

    /// <summary>
    /// Every part is tagged AllYear. The bags take the gear colour darkened by 2.
    /// </summary>
    private static Asset CreateShopper()
    {
      var prefix = "shopper";
      return new Asset
      (
        Create(prefix,"skin", AssetColour.Skin, AllYear),
        Create(prefix,"hair", AssetColour.Hair, AllYear),
        Create(prefix,"trousers", AssetColour.Pant, AllYear),
        Create(prefix,"shoes", OpenColor.Gray9, AllYear),
        Create(prefix,"shirt", OpenColor.Gray2, AllYear),
        Create(prefix, "coat", AssetColour.Garb, AllYear),
        Create(prefix, "bags", AssetColour.Gear.Darken(2), AllYear)
      );
    }

    /// <summary>
    /// Every part is worn all year except the blanket, which is added in winter and autumn only.
    /// </summary>
    private static Asset CreateWheelchair()
    {
      var prefix = "wheelchair";
      return new Asset
      (
        Create(prefix,"skin", AssetColour.Skin, AllYear),
        Create(prefix,"hair", AssetColour.Hair, AllYear),
        Create(prefix,"trousers", OpenColor.Gray7, AllYear),
        Create(prefix,"shoes", OpenColor.Gray9, AllYear),
        Create(prefix,"shirt", AssetColour.Garb.Lighten(5), AllYear),
        Create(prefix, "coat", AssetColour.Garb, AllYear),
        Create(prefix,"blanket", StandardColours.GrenadineRed, AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"seat", OpenColor.Gray7, AllYear),
        Create(prefix,"frame", OpenColor.Gray9, AllYear)
      );
    }

    /// <summary>
    /// Every part is tagged AllYear. There is no hair part, only a beard. Tie and hat take the
    /// trouser colour darkened by 6 and 4.
    /// </summary>
    private static Asset CreateGranddad()
    {
      var prefix = "granddad";
      return new Asset
      (
        Create(prefix,"skin", AssetColour.Skin, AllYear),
        Create(prefix,"beard", OpenColor.Gray1, AllYear),
        Create(prefix,"suit", AssetColour.Pant, AllYear),
        Create(prefix,"shoes", OpenColor.Gray9, AllYear),
        Create(prefix,"shirt", OpenColor.Gray1, AllYear),
        Create(prefix,"socks", OpenColor.Red7, AllYear),
        Create(prefix,"tie", AssetColour.Pant.Darken(6), AllYear),
        Create(prefix,"hat", AssetColour.Pant.Darken(4),AllYear),
        Create(prefix,"stick", OpenColor.Gray5 , AllYear)
      );
    }

    /// <summary>
    /// Skin has three meshes: one for summer and spring, one for autumn, one for winter. Most
    /// clothing comes in pairs split between summer and spring on one side and winter and autumn on
    /// the other: sandals and shoes, the two dresses, sweater and coat, the two scarves. Tights are
    /// added for winter and autumn, and stole, muffs and gloves for winter only. Both frame parts
    /// show all year.
    /// </summary>
    private static Asset CreateGrandmom()
    {
      var prefix = "grandmom";
      return new Asset
      (
        Create(prefix,"skin summer", AssetColour.Skin, AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix,"skin autumn", AssetColour.Skin, AssetSeason.Autumn),
        Create(prefix,"skin winter", AssetColour.Skin, AssetSeason.Winter),
        Create(prefix,"sandals", OpenColor.Gray8, AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix,"shoes", OpenColor.Gray8, AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"tights", OpenColor.Gray9 , AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"dress summer", AssetColour.Garb, AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix,"dress autumn", AssetColour.Garb , AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"sweater", AssetColour.Garb.Darken(4), AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix,"coat", AssetColour.Garb.Darken(4), AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"stole", AssetColour.Garb.Darken(2), AssetSeason.Winter),
        Create(prefix,"muffs", OpenColor.Gray6, AssetSeason.Winter),
        Create(prefix,"gloves", OpenColor.Red7, AssetSeason.Winter),
        Create(prefix,"scarf summer", AssetColour.Garb.Lighten(3), AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix,"scarf autumn", AssetColour.Garb.Lighten(3), AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"frame rubber", OpenColor.Gray8, AllYear),
        Create(prefix,"frame metal", AssetColour.Gear, AllYear)
      );
    }

    /// <summary>
    /// Skin and shirt use the NoAutumn/Autumn pairing. The hat (NoAutumn) and the umbrella (Autumn)
    /// likewise mean exactly one of the two is shown in each season.
    /// </summary>
    private static Asset CreateTraveller()
    {
      var prefix = "traveller";
      return new Asset
      (
        Create(prefix,"skin spring", AssetColour.Skin, NoAutumn),
        Create(prefix,"skin autumn", AssetColour.Skin, AssetSeason.Autumn),
        Create(prefix,"hair", AssetColour.Hair, AllYear),
        Create(prefix,"shirt spring", OpenColor.Gray5, NoAutumn),
        Create(prefix,"shirt autumn", OpenColor.Gray5, AssetSeason.Autumn),
        Create(prefix,"trousers", AssetColour.Pant, AllYear),
        Create(prefix,"shoes", AssetColour.Shoe, AllYear),
        Create(prefix,"suitcase edges", OpenColor.Gray9, AllYear),
        Create(prefix,"suitcase shell", AssetColour.Pant, AllYear),
        Create(prefix,"hat", StandardColours.HairBrown, NoAutumn),
        Create(prefix,"umbrella", OpenColor.Gray7, AssetSeason.Autumn)
      );
    }

    /// <summary>
    /// Shorts (Summer, Spring) and trousers (Winter, Autumn) share one darkened garment colour and
    /// split the year between them. The scarf is added only in winter.
    /// </summary>
    private static Asset CreateTourist()
    {
      var prefix = "tourist";
      return new Asset
      (
        Create(prefix,"skin", AssetColour.Skin, AllYear),
        Create(prefix,"hair", AssetColour.Hair, AllYear),
        Create(prefix,"shirt", AssetColour.Garb.Lighten(2), AllYear),
        Create(prefix,"shorts", AssetColour.Garb.Darken(2), AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix,"trousers", AssetColour.Garb.Darken(2), AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"shoes", AssetColour.Shoe, AllYear),
        Create(prefix,"scarf", OpenColor.Gray8, AssetSeason.Winter),
        Create(prefix, "phone", OpenColor.Gray9, AllYear)
      );
    }

    /// <summary>
    /// Holds two figures, a man and a woman, in one asset. Each has skin split between summer and
    /// spring and winter and autumn. Hair is split on winter alone, using NoWinter against Winter.
    /// The woman's skin and hair take the shared colours darkened by 2 and 4 to tell the two apart.
    /// Clothing covers both figures: shirts and winter shirts, shorts and winter trousers, and
    /// woollen caps in winter.
    /// </summary>
    private static Asset CreateJoggers()
    {
      var prefix = "joggers";
      return new Asset
      (
        Create(prefix,"man skin", AssetColour.Skin, AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix,"man winter skin", AssetColour.Skin, AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"man hair", AssetColour.Hair, NoWinter),
        Create(prefix,"man winter hair", AssetColour.Hair, AssetSeason.Winter),
        Create(prefix,"woman skin", AssetColour.Skin.Darken(2), AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix,"woman winter skin", AssetColour.Skin.Darken(2), AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"woman hair", AssetColour.Hair.Darken(4), NoWinter),
        Create(prefix,"woman winter hair", AssetColour.Hair.Darken(4), AssetSeason.Winter),
        Create(prefix,"shoes", StandardColours.Puce, AllYear),
        Create(prefix,"soles", OpenColor.Gray6, AllYear),
        Create(prefix,"shirts", AssetColour.Garb.Darken(5), AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix,"winter shirts", AssetColour.Garb.Darken(5), AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"shorts", AssetColour.Garb.Darken(6), AssetSeason.Summer | AssetSeason.Spring),
        Create(prefix,"winter trousers", AssetColour.Garb.Darken(8), AssetSeason.Winter | AssetSeason.Autumn),
        Create(prefix,"woollen caps", AssetColour.Garb.Darken(8), AssetSeason.Winter)
      );
    }

    /// <summary>
    /// The man's skin, coat and shirt use an explicit Summer|Spring|Winter mask, which equals
    /// NoAutumn, paired with an autumn variant. The woman's hair splits on winter instead. The
    /// umbrella is autumn only and the hats winter only. The woman's skin, shirt, shoes, trousers
    /// and coat are tagged AllYear.
    /// </summary>
    private static Asset CreateLovers()
    {
      var prefix = "lovers";
      return new Asset
      (
        Create(prefix,"man skin", AssetColour.Skin.Darken(2), AssetSeason.Summer | AssetSeason.Spring | AssetSeason.Winter),
        Create(prefix,"man skin autumn", AssetColour.Skin.Darken(2), AssetSeason.Autumn),
        Create(prefix,"man hair", AssetColour.Hair.Darken(4), AllYear),
        Create(prefix,"man coat", AssetColour.Pant, AssetSeason.Summer | AssetSeason.Spring | AssetSeason.Winter),
        Create(prefix,"man coat autumn", AssetColour.Pant, AssetSeason.Autumn),
        Create(prefix,"man shirt", OpenColor.Gray1, AssetSeason.Summer | AssetSeason.Spring | AssetSeason.Winter),
        Create(prefix,"man shirt autumn", OpenColor.Gray1, AssetSeason.Autumn),
        Create(prefix,"man trousers", AssetColour.Pant.Lighten(3), AllYear),
        Create(prefix,"man shoes", OpenColor.Gray7, AllYear),
        Create(prefix,"soles", OpenColor.Gray7, AllYear),
        Create(prefix,"umbrella", AssetColour.Gamp, AssetSeason.Autumn),
        Create(prefix, "hats", OpenColor.Gray9, AssetSeason.Winter),
        Create(prefix,"woman skin", AssetColour.Skin, AllYear),
        Create(prefix,"woman hair", AssetColour.Hair, AssetSeason.Summer | AssetSeason.Spring | AssetSeason.Autumn),
        Create(prefix,"woman hair winter", AssetColour.Hair, AssetSeason.Winter),
        Create(prefix,"woman shirt", OpenColor.Gray3, AllYear),
        Create(prefix,"woman shoes", OpenColor.Gray5, AllYear),
        Create(prefix,"woman trousers", AssetColour.Garb.Darken(5), AllYear),
        Create(prefix,"woman coat", AssetColour.Garb, AllYear)
      );
    }

    /// <summary>
    /// Every part is tagged AllYear. A single skin mesh and a single shoes mesh serve both figures.
    /// Hair, tops and trousers are separate meshes for the man and the woman, told apart by
    /// darkened versions of the hair and trouser colours.
    /// </summary>
    private static Asset CreateFriends()
    {
      var prefix = "friends";
      return new Asset
      (
        Create(prefix,"skin", AssetColour.Skin, AllYear),
        Create(prefix,"shoes", OpenColor.Gray7, AllYear),
        Create(prefix,"man hair", AssetColour.Hair.Darken(5), AllYear),
        Create(prefix,"man sweater", AssetColour.Pant, AllYear),
        Create(prefix,"man trousers", AssetColour.Pant.Darken(3), AllYear),
        Create(prefix,"woman hair", AssetColour.Hair, AllYear),
        Create(prefix,"woman shirt", AssetColour.Garb.Darken(5), AllYear),
        Create(prefix,"woman trousers", AssetColour.Pant, AllYear)
      );
    }
    #endregion

  }
}
