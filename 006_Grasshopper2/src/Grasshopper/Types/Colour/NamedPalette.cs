/*
 * Keeps a set of named colours in an immutable, case-insensitive name map and answers lookups by
 * name, by fuzzy name and by nearest colour. The nearest-colour lookups go through a spatial tree
 * over each colour's Rgb_Sinusoidal projection, which is built on first use. Built-in palettes are
 * created on first access and cached in static fields. User palettes come from *.ghdic text files
 * in the colour resource folder. Editing methods return a new palette instead of changing this
 * one. Merge groups same-named colours into collisions and resolves each one through
 * NamedColour.TryMerge or a chosen strategy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using Eto.Drawing;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.Geometry.SpatialTree;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Grasshopper.Types.Colour
{
  /// <summary>
  /// The colour map is fixed at construction; only the cached spatial tree and the File path are
  /// set afterwards.
  /// </summary>
  public sealed class NamedPalette : IStorable
  {
    /// <summary>
    /// Receives two or more same-named colours that TryMerge could not combine and returns the
    /// colour to keep, or null to drop that name; an exception thrown here makes Merge return null.
    /// </summary>
    public delegate NamedColour MergeDelegate(NamedColourCollision collision);

    /// <summary>
    /// Keyed through NameComparer, so "Red" and "RED" are the same entry.
    /// </summary>
    private readonly ImmutableDictionary<string, NamedColour> _colours;

    /// <summary>
    /// Null until EnsureSpatialTree builds it on the first colour-based lookup.
    /// </summary>
    private SpatialTree<NamedColour> _tree;


    /// <summary>
    /// This field and the static fields below each cache one built-in palette; each stays null
    /// until its property is first read.
    /// </summary>
    private static NamedPalette _empty;

    public const string X11PaletteName = "X11/Html";
    private static NamedPalette _x11;

    public const string OpenColorPaletteName = "OpenColor";
    private static NamedPalette _opencolor;

    public const string StandardCorePaletteName = "Standard Core";
    private static NamedPalette _standardʹ;

    public const string StandardFullPaletteName = "Standard Full";
    private static NamedPalette _standard;

    public NamedPalette()
      : this(CreateEmptyDictionary())
    {

    }

    private static ImmutableDictionary<string, NamedColour> CreateEmptyDictionary()
    {
      return ImmutableDictionary.Create<string, NamedColour>(new NameComparer());
    }

    /// <summary>
    /// A null sequence gives an empty palette; duplicate names are handled by
    /// CollectionToDictionary.
    /// </summary>
    public NamedPalette(IEnumerable<NamedColour> colours)
      : this(CollectionToDictionary(colours))
    {

    }

    /// <summary>
    /// Guards only the one-time construction of _tree.
    /// </summary>
    private readonly object _lock = new object();

    /// <summary>
    /// Every caller passes a dictionary built with NameComparer, and ImmutableDictionary keeps that
    /// comparer through Add, Remove and SetItem, so derived palettes stay case-insensitive.
    /// </summary>
    private NamedPalette(ImmutableDictionary<string, NamedColour> colours)
    {
      _colours = colours;
    }

    /// <summary>
    /// The first colour with a given name wins, and later ones are only reported on the Rhino
    /// command line. For example, [Red, red, Blue] keeps Red and Blue and prints one message for
    /// "red".
    /// </summary>
    private static ImmutableDictionary<string, NamedColour> CollectionToDictionary(IEnumerable<NamedColour> colours)
    {
      ImmutableDictionary<string, NamedColour> dict = CreateEmptyDictionary();
      if (colours == null)
        return dict;

      foreach (NamedColour col in colours)
      {
        if (!dict.ContainsKey(col.Name))
          dict = dict.Add(col.Name, col);
        else
          RhinoApp.WriteLine("The colour \"{0}\" is defined more than once in this colour palette.", col.Name);
      }

      return dict;
    }

    /// <summary>
    /// Yields (name, description) pairs: the four built-in palettes first, then one pair for each
    /// *.ghdic file in the colour resource folder. The folder listing is collected into a list
    /// first because C# does not allow yield inside a try block that has a catch. If the listing
    /// fails, the error is logged and only the built-in pairs are produced.
    /// </summary>
    public static IEnumerable<(string, string)> KnownPaletteNames
    {
      get
      {
        yield return (StandardCorePaletteName, "Only the principal colours in the standard Grasshopper colour palette.");
        yield return (StandardFullPaletteName, "All colours in the standard Grasshopper colour palette.");
        yield return (OpenColorPaletteName, "All colours in the OpenColor UI standard.");
        yield return (X11PaletteName, "All colours in the X11/Html standard, also known as the 'websafe' colours.");

        var local = new List<string>();
        try
        {
          string[] files = Directory.GetFiles(Folders.ResourceFolder(ResourceFolder.Colours), "*.ghdic",
            SearchOption.TopDirectoryOnly);
          foreach (string file in files)
          {
            string name = Path.GetFileNameWithoutExtension(file);
            local.Add(name);
          }
        }
        catch (Exception e)
        {
          Logger.Add(e, nameof(NamedPalette) + "." + nameof(KnownPaletteNames));
        }

        foreach (string name in local)
          yield return (name, "A user specified palette.");
      }
    }


    /// <summary>
    /// Resolution order is: an exact built-in name ignoring case, then a normalised alias, then a
    /// user .ghdic file. Null is returned when nothing matches, while null or blank input gives
    /// EmptyPalette. For example, " Standard core " fails the exact checks because of its leading
    /// space, then becomes "STANDARDCORE" and resolves to StandardCorePalette.
    /// </summary>
    public static NamedPalette ImpliedPalette(string name)
    {
      if (string.IsNullOrWhiteSpace(name)) return EmptyPalette;

      // First prioritize the well known names.
      if (string.Equals(name, X11PaletteName, StringComparison.OrdinalIgnoreCase))
        return X11Palette;
      if (string.Equals(name, OpenColorPaletteName, StringComparison.OrdinalIgnoreCase))
        return OpenColorPalette;
      if (string.Equals(name, StandardCorePaletteName, StringComparison.OrdinalIgnoreCase))
        return StandardCorePalette;
      if (string.Equals(name, StandardFullPaletteName, StringComparison.OrdinalIgnoreCase))
        return StandardFullPalette;

      // Convert to a 'neutral' format
      name = name.Trim();
      name = name.Replace(" ", string.Empty);
      string s = name.ToUpperInvariant();

      switch (s)
      {
        case "EMPTY":
        case "NONE":
          return EmptyPalette;

        case "HTML":
        case "X11":
        case "WEBSAFE":
          return X11Palette;

        case "OC":
        case "OPENCOLOUR":
          return OpenColorPalette;

        case "CORE":
        case "STANDARD":
        case "STANDARDCORE":
          return StandardCorePalette;

        case "FULL":
        case "STANDARDFULL":
          return StandardFullPalette;

        // A file name with its spaces removed is compared to the normalised name ignoring case, so
        // "My Colours.ghdic" matches "mycolours". The first match is read from disk on every call
        // and is not cached. Exceptions from the listing or from ReadFromFile are logged and lead
        // to null.
        default:
          try
          {
            string[] files = Directory.GetFiles(Folders.ResourceFolder(ResourceFolder.Colours), "*.ghdic",
              SearchOption.TopDirectoryOnly);
            foreach (string file in files)
            {
              string fname = Path.GetFileNameWithoutExtension(file);

              if (string.Equals(fname.Replace(" ", string.Empty), name, StringComparison.OrdinalIgnoreCase))
                return ReadFromFile(file);
            }
          }
          catch (Exception e)
          {
            Logger.Add(e, nameof(NamedPalette) + "." + nameof(ImpliedPalette) + "(\"" + name + "\")");
          }
          break;
      }



      return null;
    }

    /// <summary>
    /// Holds two primary colours, Black and White, rather than no colours.
    /// </summary>
    public static NamedPalette EmptyPalette
    {
      get
      {
        NamedPalette x11 = _empty;
        if (x11 is null)
        {
          x11 = new NamedPalette(new[]
          {
            new NamedColour("Black", Colors.Black, null, null, ColourImportance.Primary, null, null),
            new NamedColour("White", Colors.White, null, null, ColourImportance.Primary, null, null),
          });
          _empty = x11;
        }

        return x11;
      }
    }

    /// <summary>
    /// Builds one primary colour from each public static property declared on System.Drawing.Color,
    /// named after the property. Transparent and any property whose value is not a Color are
    /// skipped.
    /// </summary>
    public static NamedPalette X11Palette
    {
      get
      {
        NamedPalette x11 = _x11;
        if (x11 is null)
        {
          Type typ = typeof(System.Drawing.Color);

          PropertyInfo[] props = typ.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public);

          var infos = new Dictionary<string, NamedColour>(new NameComparer());
          foreach (PropertyInfo prop in props)
          {
            if (prop.Name.Equals("Transparent", StringComparison.OrdinalIgnoreCase))
              continue;

            object vobj = prop.GetValue(typ, null);

            if (!(vobj is System.Drawing.Color v))
              continue;

            var newColour = new NamedColour(prop.Name, null, v.ToEto(), ColourImportance.Primary, "X11(W3C)", string.Empty);
            infos.Add(newColour.Name, newColour);
          }

          x11 = new NamedPalette(infos.ToImmutableDictionary(infos.Comparer));
          _x11 = x11;
        }

        return x11;
      }
    }

    /// <summary>
    /// Reflects the public static Eto Color properties of OpenColor. A UiNameAttribute replaces the
    /// property name, and a UiInfoAttribute supplies the footnote text. The 130 only sets the
    /// list's starting capacity.
    /// </summary>
    public static NamedPalette OpenColorPalette
    {
      get
      {
        if (!(_opencolor is null))
          return _opencolor;

        var colours = new List<NamedColour>(130);
        foreach (PropertyInfo prop in typeof(OpenColor).GetProperties(BindingFlags.Static | BindingFlags.Public))
        {
          if (!prop.PropertyType.Equals(typeof(Color)))
            continue;

          string name = prop.Name;
          object[] aName = prop.GetCustomAttributes(typeof(UiNameAttribute), false);
          if (!aName.IsNullOrEmpty())
            name = ((UiNameAttribute)aName[0]).Name;

          string info = string.Empty;
          object[] aInfo = prop.GetCustomAttributes(typeof(UiInfoAttribute), false);
          if (!aInfo.IsNullOrEmpty())
            info = ((UiInfoAttribute)aInfo[0]).Info;

          object vobj = prop.GetValue(null);
          if (!(vobj is Color value))
            continue;

          colours.Add(new NamedColour(name, value, null, null, ColourImportance.Primary, "The OpenColor Standard: https://yeun.github.io/open-color/", info));
        }
        _opencolor = new NamedPalette(colours);
        return _opencolor;
      }
    }

    /// <summary>
    /// Contains only the Primary-importance colours of the full palette. If every colour there is
    /// primary, it is the same instance as StandardFullPalette.
    /// </summary>
    public static NamedPalette StandardCorePalette
    {
      get
      {
        if (_standardʹ != null) 
          return _standardʹ;

        _standardʹ = StandardFullPalette.FilterImportance(ColourImportance.Primary);

        return _standardʹ;
      }
    }

    /// <summary>
    /// Parses the StandardColours.ghdic resource. If the resource cannot be located, a five-colour
    /// fallback is used, and if anything throws, the X11 palette is used instead. Whichever result
    /// comes out is cached for the rest of the process.
    /// </summary>
    public static NamedPalette StandardFullPalette
    {
      get
      {
        NamedPalette std = _standard;
        if (std is null)
        {
          try
          {
            string path = Folders.TryFindResourceUri(null, "StandardColours.ghdic");
            if (string.IsNullOrWhiteSpace(path))
            {
              Logger.Add(Level.Error, $"Missing resource: {path}");
              std = new NamedPalette(new[]
              {
                new NamedColour("Black", new Color(0f, 0f, 0f, 1f), null, null, ColourImportance.Primary, null, "Auto-generated colour due to resource exception."),
                new NamedColour("White", new Color(1f, 1f, 1f, 1f), null, null, ColourImportance.Primary, null, "Auto-generated colour due to resource exception."),
                new NamedColour("Red", new Color(1f, 0f, 0f, 1f), null, null, ColourImportance.Primary, null, "Auto-generated colour due to resource exception."),
                new NamedColour("Green", new Color(0f, 1f, 0f, 1f), null, null, ColourImportance.Primary, null, "Auto-generated colour due to resource exception."),
                new NamedColour("Blue", new Color(0f, 0f, 1f, 1f), null, null, ColourImportance.Primary, null, "Auto-generated colour due to resource exception.")
              });
            }
            else
              std = ReadFromStrings(Folders.GetResourceAsString(null, path).SplitLines());
          }
          catch (Exception e)
          {
            Logger.Add(e, "Standard linguistic palette construction from resources.");
            std = X11Palette;
          }

          _standard = std;
        }

        return std;
      }
    }



    public int Count
    {
      get { return _colours.Count; }
    }

    /// <summary>
    /// Set only by ReadFromFile; palettes derived through Add, Remove, Replace or Merge do not
    /// carry it.
    /// </summary>
    internal string File{ get; private set; }

    /// <summary>
    /// Averages each channel plainly and clips the result to 0..1. For example, (1,0,0,1) and
    /// (0.5,0,0,1) give (0.75,0,0,1). The result is Primary if any input is Primary, takes the
    /// union of alternates and adjectives, and joins the distinct non-blank sources and footnotes
    /// in HashSet order. The name comes from the first colour in the collision, and an empty
    /// collision gives null.
    /// </summary>
    private static NamedColour ResolveAverage(NamedColourCollision collision)
    {
      float r = 0f, g = 0f, b = 0f, a = 0f;
      var alternates = new HashSet<string>();
      var adjectives = new HashSet<string>();
      var sources = new HashSet<string>();
      var footnotes = new HashSet<string>();
      var importance = ColourImportance.Secondary;
      int count = 0;
      foreach (NamedColour named in collision.Colours)
      {
        if (named.Importance == ColourImportance.Primary)
          importance = ColourImportance.Primary;
        alternates.UnionWith(named.Alternates);
        adjectives.UnionWith(named.Adjectives);
        if (!string.IsNullOrWhiteSpace(named.Source))
          sources.Add(named.Source);
        if (!string.IsNullOrWhiteSpace(named.Footnote))
          footnotes.Add(named.Footnote);

        Color colour = named.Colour;
        r += colour.R;
        g += colour.G;
        b += colour.B;
        a += colour.A;
        count++;
      }

      if (count == 0) return null;

      r = (r / count).Clip(0f, 1f);
      g = (g / count).Clip(0f, 1f);
      b = (b / count).Clip(0f, 1f);
      a = (a / count).Clip(0f, 1f);

      return new NamedColour(collision.Colour(0).Name, new Color(r, g, b, a), alternates, adjectives,
        importance, string.Join("; ", sources), string.Join(Environment.NewLine + "____________" + Environment.NewLine, footnotes));
    }
    /// <summary>
    /// Shows a modal form. Selecting none drops the name, selecting one keeps it and selecting
    /// several averages them. Cancelling throws, which Merge catches, so the whole merge returns
    /// null.
    /// </summary>
    private static NamedColour ResolvePrompt(NamedColourCollision collision)
    {
      var prompt = new NamedColourCollisionForm(collision);
      if (prompt.ShowModal() && prompt.Result)
      {
        switch (prompt.SelectedCount)
        {
          case 0:
            return null;
          case 1:
            return prompt.SelectedColours.First();
          default:
            return ResolveAverage(prompt.SelectedCollision);
        }
      }

      throw new Exception("User aborted the merging process.");
    }

    /// <summary>
    /// Maps each behaviour to a MergeDelegate. An unknown enum value throws
    /// ArgumentOutOfRangeException, which is raised outside Merge's try block and so reaches the
    /// caller.
    /// </summary>
    public static NamedPalette Merge(PaletteMergeBehaviour behaviour, params NamedPalette[] palettes)
    {
      switch (behaviour)
      {
        case PaletteMergeBehaviour.Throw:
          return Merge(delegate (NamedColourCollision collision)
          {
            throw new Exception("Two or more colours with the same name: " +
                                collision.Colour(0).Name);
          }, palettes);

        case PaletteMergeBehaviour.OmitCollisions:
          return Merge(delegate { return null; }, palettes);

        case PaletteMergeBehaviour.UseFirst:
          return Merge(delegate (NamedColourCollision collision) { return collision.Colour(0); }, palettes);

        case PaletteMergeBehaviour.UseLast:
          return Merge(delegate (NamedColourCollision collision) { return collision.Colour(collision.Count - 1); }, palettes);

        case PaletteMergeBehaviour.Average:
          return Merge(ResolveAverage, palettes);

        case PaletteMergeBehaviour.Prompt:
          return Merge(ResolvePrompt, palettes);
      }

      throw new ArgumentOutOfRangeException("behaviour", behaviour, null);
    }

    /// <summary>
    /// Colours are grouped by name in argument order, so Colour(0) comes from the earliest palette
    /// that has that name, which is what UseFirst and UseLast rely on. An empty array gives a new
    /// empty palette. A single palette is returned as the same instance, not a copy.
    /// </summary>
    public static NamedPalette Merge(MergeDelegate mergeFunction, params NamedPalette[] palettes)
    {
      if (mergeFunction is null)
        throw new ArgumentNullException("mergeFunction");
      if (palettes is null)
        throw new ArgumentNullException("palettes");
      if (palettes.Length == 0)
        return new NamedPalette();

      foreach (var t in palettes)
      {
        if (t is null)
          throw new ArgumentException("Palette collection may not contain null instances.");
      }

      if (palettes.Length == 1)
        return palettes[0];

      // Keys keep the spelling first seen, and that spelling becomes the key in the merged
      // palette.
      var dispute = new Dictionary<string, NamedColourCollision>(new NameComparer());
      foreach (NamedPalette pal in palettes)
      {
        foreach (NamedColour col in pal.Colours)
        {
          if (dispute.TryGetValue(col.Name, out NamedColourCollision oldCol))
          {
            oldCol.AddColour(col, pal);
            continue;
          }

          var collision = new NamedColourCollision();
          collision.AddColour(col, pal);
          dispute.Add(col.Name, collision);
        }
      }

      try
      {
        var cols = new Dictionary<string, NamedColour>(new NameComparer());
        foreach (var pair in dispute)
        {
          NamedColourCollision collision = pair.Value;
          NamedColour colour = collision.Colour(0);
          if (collision.Count > 1)
          {
            // The merge delegate is consulted only when TryMerge returns null; a null from the
            // delegate leaves the name out.
            colour = NamedColour.TryMerge(collision.Colours.ToArray());
            if (colour is null)
              colour = mergeFunction(collision);
          }

          if (colour != null)
            cols.Add(pair.Key, colour);
        }

        return new NamedPalette(cols.ToImmutableDictionary(cols.Comparer));
      }
      catch
      {
        // Exceptions from any delegate end here, including the Throw behaviour's and a cancelled
        // prompt. The caller then gets null instead of the exception.
        return null;
      }
    }


    /// <summary>
    /// Compares names ordinally and ignoring case. The hash uses ToUpperInvariant so that names
    /// equal under that comparison produce the same hash.
    /// </summary>
    private sealed class NameComparer : IEqualityComparer<string>
    {
      public bool Equals(string x, string y)
      {
        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null)
          return false;

        return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
      }

      public int GetHashCode(string obj)
      {
        return obj.ToUpperInvariant().GetHashCode();
      }
    }


    /// <summary>
    /// Double-checked locking: _tree is assigned only after it has been filled, so other threads
    /// never see a half-built tree. Because the colour map never changes, the tree never needs
    /// rebuilding.
    /// </summary>
    private void EnsureSpatialTree()
    {
      if (_tree != null) return;

      lock (_lock)
      {
        if (_tree is null)
        {
          var tree = new SpatialTree<NamedColour>(Project);
          tree.AddRange(_colours.Values);
          _tree = tree;
        }
      }
    }

    /// <summary>
    /// Adds one "×" text dot per colour at its projected position, using the colour as the object
    /// colour and its name as the object name. This shows the palette in the same space the spatial
    /// tree searches.
    /// </summary>
    public void AddToRhinoDocument(RhinoDoc doc)
    {
      foreach (NamedColour colour in Colours)
      {
        Project(colour, out double x, out double y, out double z);

        ObjectAttributes atts = doc.CreateDefaultAttributes();
        atts.ColorSource = ObjectColorSource.ColorFromObject;
        atts.ObjectColor = colour.Colour.ToGdi();
        atts.Name = colour.Name;

        doc.Objects.AddTextDot("×", new Point3d(x, y, z), atts);
      }
    }

    /// <summary>
    /// Used both to build the tree and to place the text dots. The query methods call the same
    /// projection directly, so all distances are measured in one space.
    /// </summary>
    private static void Project(NamedColour colour, out double x, out double y, out double z)
    {
      colour.Colour.Rgb_Sinusoidal(out x, out y, out z);
    }


    /// <summary>
    /// Returns a new palette and leaves this one unchanged. A name already present, ignoring case,
    /// throws.
    /// </summary>
    public NamedPalette Add(NamedColour colour)
    {
      if (colour is null)
        throw new ArgumentNullException("colour");
      if (ContainsName(colour.Name))
        throw new ArgumentException("A colour with this name has already been defined.");

      return new NamedPalette(_colours.Add(colour.Name, colour));
    }
    /// <summary>
    /// A blank name throws. A name that is not present returns this same instance.
    /// </summary>
    public NamedPalette Remove(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
        throw new ArgumentNullException("name");
      if (!ContainsName(name))
        return this;

      return new NamedPalette(_colours.Remove(name));
    }

    public NamedPalette Replace(NamedColour oldColour, NamedColour newColour)
    {
      return Replace(oldColour.Name, newColour);
    }
    /// <summary>
    /// If the old name is absent, this acts as Add and throws when the new name already exists. A
    /// rename to a different name throws if that name is taken by another colour.
    /// </summary>
    public NamedPalette Replace(string oldColourName, NamedColour newColour)
    {
      if (string.IsNullOrWhiteSpace(oldColourName))
        throw new ArgumentNullException("oldColourName");
      if (!ContainsName(oldColourName))
        return Add(newColour);

      ImmutableDictionary<string, NamedColour> dict;
      if (newColour.Name.Equals(oldColourName, StringComparison.OrdinalIgnoreCase))
        dict = _colours.SetItem(oldColourName, newColour);
      else
      {
        if (_colours.ContainsKey(newColour.Name))
          throw new ArgumentException("New colour name conflicts with existing colour.");

        dict = _colours.Remove(oldColourName);
        dict = dict.Add(newColour.Name, newColour);
      }
      return new NamedPalette(dict);
    }

    /// <summary>
    /// Repeats Replace's name checks without building anything. With {Red, Blue}, ("Red","RED") is
    /// true, ("Red","blue") is false, and ("Green","Yellow") is true because Replace would then
    /// add.
    /// </summary>
    public bool CanReplace(string oldName, string newName)
    {
      if (string.IsNullOrWhiteSpace(oldName))
        return false;
      if (string.IsNullOrWhiteSpace(newName))
        return false;
      if (oldName.Equals(newName, StringComparison.OrdinalIgnoreCase))
        return true;
      if (_colours.ContainsKey(newName))
        return false;

      return true;
    }
    public bool ContainsName(string name)
    {
      return _colours.ContainsKey(name);
    }
    /// <summary>
    /// Returns null when no colour has this name, ignoring case.
    /// </summary>
    public NamedColour Find(string name)
    {
      _colours.TryGetValue(name, out NamedColour colour);
      return colour;
    }
    /// <summary>
    /// Scans every colour and uses Damerau distance ignoring case. The strict comparison keeps the
    /// first of any tied colours in the dictionary's enumeration order. An empty palette returns
    /// null with distance int.MaxValue.
    /// </summary>
    public NamedColour FindFuzzy(string text, out int distance)
    {
      distance = int.MaxValue;
      NamedColour best = null;
      foreach (NamedColour colour in _colours.Values)
      {
        int dist = Prose.Distance(text, colour.Name, StringComparison.OrdinalIgnoreCase, Prose.StringMetric.Damerau);
        if (dist < distance)
        {
          distance = dist;
          best = colour;
        }
      }
      return best;
    }

    /// <summary>
    /// Finds the nearest colour in projected space. If the tree reports no item, it returns a new
    /// "unnamed" colour wrapping the query.
    /// </summary>
    public NamedColour Find(Color colour)
    {
      EnsureSpatialTree();

      colour.Rgb_Sinusoidal(out double x, out double y, out double z);
      int index = _tree.NearestItem(new Locus(x, y, z));
      if (index < 0)
        return new NamedColour("unnamed", colour, null, null, ColourImportance.Primary, null, null);

      return _tree[index];
    }
    /// <summary>
    /// The deviation is CIE ΔE2000 between the query and the match, not the projected distance the
    /// tree used to choose the match.
    /// </summary>
    public NamedColour Find(Color colour, out double deviation)
    {
      NamedColour named = Find(colour);
      deviation = Maths.Distance(Maths.ColourMetric.CieDeltaE2000, colour, named.Colour);
      return named;
    }
    /// <summary>
    /// Returns at most maxCount colours. maxDeviation is passed to the tree, which measures in
    /// projected coordinates rather than ΔE. A null or empty result from the tree becomes an empty
    /// array.
    /// </summary>
    public NamedColour[] FindSimilar(Color colour, double maxDeviation, int maxCount)
    {
      EnsureSpatialTree();

      colour.Rgb_Sinusoidal(out double x, out double y, out double z);
      int[] indices = _tree.NearestItems(new Locus(x, y, z), maxCount, 0.001, maxDeviation);
      if (indices is null || indices.Length == 0)
        return new NamedColour[0];

      var items = new NamedColour[indices.Length];
      for (int i = 0; i < indices.Length; i++)
        items[i] = _tree[indices[i]];

      return items;
    }
    /// <summary>
    /// Passing Count as the limit allows every colour to qualify, so all colours within 0.001 of
    /// the query in projected space are returned.
    /// </summary>
    public NamedColour[] FindIdentical(Color colour)
    {
      EnsureSpatialTree();

      colour.Rgb_Sinusoidal(out double x, out double y, out double z);
      int[] indices = _tree.NearestItems(new Locus(x, y, z), Count, 0.0, 0.001);
      if (indices is null || indices.Length == 0)
        return new NamedColour[0];

      var items = new NamedColour[indices.Length];
      for (int i = 0; i < indices.Length; i++)
        items[i] = _tree[indices[i]];

      return items;
    }

    /// <summary>
    /// Adds a "~" prefix when ΔE exceeds 2.0, so a match at ΔE 3.5 to Red reads "~Red".
    /// </summary>
    public string Describe(Color colour)
    {
      NamedColour nearest = Find(colour, out double distance);

      if (distance > 2.0)
        return "~" + nearest.Name;

      return nearest.Name;
    }
    /// <summary>
    /// Special colours short-circuit with an empty deviation. Otherwise the deviation is formatted
    /// with a leading space, such as " ΔE:3.5", and the name never gets a "~" prefix.
    /// </summary>
    public string Describe(Color colour, out string deviation)
    {
      SpecialColour a = colour.TryParseSpecialColour();
      if (a != SpecialColour.None)
      {
        deviation = string.Empty;
        return a.UiName();
      }

      NamedColour nearest = Find(colour, out double distance);
      deviation = $" ΔE:{distance:0.0}";

      return nearest.Name;
    }
    public LinguisticResolution Compose(string description, out Color result)
    {
      result = Colors.DeepPink;
      return LinguisticResolution.None;
    }

    /// <summary>
    /// Produces the same lines that WriteToFile writes.
    /// </summary>
    public override string ToString()
    {
      return string.Join(Environment.NewLine, WriteToStrings(this));
    }

    /// <summary>
    /// Keeps only colours of exactly this importance. If every colour matches, this same instance
    /// is returned.
    /// </summary>
    public NamedPalette FilterImportance(ColourImportance importance)
    {
      List<NamedColour> cols = new List<NamedColour>(Count);
      foreach (NamedColour nc in _colours.Values)
      {
        if (nc.Importance == importance)
          cols.Add(nc);
      }

      if (cols.Count == Count)
        return this;

      return new NamedPalette(cols);
    }

    public IEnumerable<NamedColour> Colours
    {
      get
      {
        foreach (var colour in _colours.Values)
          yield return colour;
      }
    }

    public static string[] WriteToStrings(NamedPalette palette)
    {
      string[] entries = new string[palette.Count + 1];

      entries[0] = string.Format("# Linguistic Colour Palette written on {0} at {1}", DateTime.Now.ToLongDateString(), DateTime.Now.ToLongTimeString());
      int n = 1;
      foreach (NamedColour named in palette.Colours)
        entries[n++] = named.ToString();

      Array.Sort(entries, 1, entries.Length - 1);
      return entries;
    }
    /// <summary>
    /// Blank lines and lines starting with "#" are skipped, so the header written by WriteToStrings
    /// is ignored. Entries that FromString cannot parse are dropped, and duplicate names are
    /// handled by the constructor.
    /// </summary>
    public static NamedPalette ReadFromStrings(string[] entries)
    {
      var colours = new List<NamedColour>(entries.Length);
      foreach (string entry in entries)
      {
        if (string.IsNullOrWhiteSpace(entry) || entry.StartsWith("#"))
          continue;

        NamedColour c = NamedColour.FromString(entry);
        if (c != null)
          colours.Add(c);
      }

      return new NamedPalette(colours);
    }
    /// <summary>
    /// Does nothing when Settings.SandBox is set; otherwise the file is overwritten.
    /// </summary>
    public static void WriteToFile(string file, NamedPalette palette)
    {
      if (Settings.SandBox) return;
      string[] entries = WriteToStrings(palette);
      System.IO.File.WriteAllLines(file, entries);
    }
    /// <summary>
    /// Records the source path in File so the palette knows where it was loaded from.
    /// </summary>
    public static NamedPalette ReadFromFile(string file)
    {
      NamedPalette palette = ReadFromStrings(System.IO.File.ReadAllLines(file));
      if (palette != null)
        palette.File = file;

      return palette;
    }

    /// <summary>
    /// Writes under the same "Colours" key that the IReader constructor reads.
    /// </summary>
    public void Store(IWriter writer)
    {
      writer.StorableArray("Colours", _colours.Values);
    }

    /// <summary>
    /// Rebuilds through CollectionToDictionary, so duplicate names in the stored data are dropped
    /// with a message.
    /// </summary>
    public NamedPalette(IReader reader)
    {
      NamedColour[] colours = reader.StorableArray<NamedColour>("Colours");
      _colours = CollectionToDictionary(colours);
    }
  }

}
