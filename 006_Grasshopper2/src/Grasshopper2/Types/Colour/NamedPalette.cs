using Eto.Drawing;
using Grasshopper2.Diagnostics;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using Eto.Forms;
using Rhino;
using EtoColor = Eto.Drawing.Color;

namespace Grasshopper2.Types.Colour
{
  public sealed class NamedPalette : IStorable
  {
    /// <summary>
    /// Sadly, there is no really good way to express colour names without appealing to existing linguistic frameworks.
    /// As such, these are the names HTML uses as a 'websafe' palette of maximum compatibility.
    /// </summary>
    public const string X11PaletteName = "X11/Html";
    private static NamedPalette? _x11;

    /// <summary>
    /// The open colour standard, found here: https://yeun.github.io/open-color/
    /// </summary>
    public const string OpenColorPaletteName = "OpenColor";
    private static NamedPalette? _opencolor;

    /// <summary>
    /// A combination of 'common' x11, rgb, and html.
    /// </summary>
    public const string StandardCorePaletteName = "Standard Core";
    private static NamedPalette? _standardʹ;

    /// <summary>
    /// A combination of 'common' and 'uncommon' x11, rgb, and html.
    /// </summary>
    public const string StandardFullPaletteName = "Standard Full";
    private static NamedPalette? _standard;

    public delegate NamedColour MergeDelegate(NamedColourCollision collision);

    #region construction

    public NamedPalette() : this(CreateEmptyDictionary())
    {
    }

    private static ImmutableDictionary<string, NamedColour> CreateEmptyDictionary()
    {
      // Every dictionary in this class must use NameComparer so lookups, Add and Remove all treat
      // names case-insensitively; a default comparer would let "Red" and "red" coexist.
      return ImmutableDictionary.Create<string, NamedColour>(new NameComparer());
    }

    /// <summary>
    /// Construct a new palette from a colour collection.
    /// If you provide a collection that has more than one colour with the same name,
    /// the first colour with that name will be used.
    /// </summary>
    public NamedPalette(IEnumerable<NamedColour> colours) : this(CollectionToDictionary(colours))
    {
    }

    private NamedPalette(ImmutableDictionary<string, NamedColour> colours)
    {
      _colours = colours;
    }

    /// <summary>
    /// Duplicate names keep the first occurrence and only log the rest, so a palette built from a
    /// collection never throws on repeated names. A null collection yields an empty palette.
    /// </summary>
    private static ImmutableDictionary<string, NamedColour> CollectionToDictionary(IEnumerable<NamedColour>? colours)
    {
      ImmutableDictionary<string, NamedColour> dictionary = CreateEmptyDictionary();
      if (colours == null) { return dictionary; }
      foreach (NamedColour colour in colours)
      {
        // ContainsKey goes through NameComparer, so "Red" after "RED" counts as a duplicate and is
        // skipped.
        if (!dictionary.ContainsKey(colour.Name))
          dictionary = dictionary.Add(colour.Name, colour);
        else
          RhinoApp.WriteLine("The colour \"{0}\" is defined more than once in this colour palette.", colour.Name);
      }
      return dictionary;
    }

    #region string names for builtin and local palettes

    /// <summary>
    /// Enumerate over all string names for named colour palettes that are available on this machine
    /// either by being compiled in or by being placed in the resource/colour folder.
    /// </summary>
    public static IEnumerable<(string Name, string Description)> KnownPaletteNames
    {
      get
      {
        yield return (StandardCorePaletteName, "Only the principal colours in the standard Grasshopper colour palette.");
        yield return (StandardFullPaletteName, "All colours in the standard Grasshopper colour palette.");
        yield return (OpenColorPaletteName, "All colours in the OpenColor UI standard.");
        yield return (X11PaletteName, "All colours in the X11/Html standard, also known as the 'websafe' colours.");
        // File names are gathered into a list before any of them is yielded, so the try/catch only
        // wraps the directory scan and not the caller's enumeration. A C# iterator cannot yield
        // inside a try that has a catch.
        List<string> resourcePalettes = [];
        // Additionally, any .ghdic file in the colour resource folder is listed.
        try { foreach (string file in Directory.GetFiles(Folders.ResourceFolder(ResourceFolder.Colours), "*.ghdic", SearchOption.TopDirectoryOnly)) { string name = Path.GetFileNameWithoutExtension(file); resourcePalettes.Add(name); } }
        catch (Exception ex) { Logger.Add(ex, $"{nameof(NamedPalette)}.{nameof(KnownPaletteNames)}"); }
        foreach (string palette in resourcePalettes)
          yield return (palette, "A user specified palette.");
      }
    }

    /// <summary>
    /// Given the name of a local colour known linguistic system, return colours.
    /// This will return null if there is no known palette for that name.
    /// Names are more or less case insensitive and non-alphanumeric characters are usually ignored.
    /// </summary>
    public static NamedPalette? ImpliedPalette(string name)
    {
      // No point looking for an empty name.
      if (string.IsNullOrWhiteSpace(name)) { return EmptyPalette; }

      // Preferentially give back builtins.
      if (string.Equals(name, X11PaletteName, StringComparison.OrdinalIgnoreCase)) { return X11Palette; }
      if (string.Equals(name, OpenColorPaletteName, StringComparison.OrdinalIgnoreCase)) { return OpenColorPalette; }
      if (string.Equals(name, StandardCorePaletteName, StringComparison.OrdinalIgnoreCase)) { return StandardCorePalette; }
      if (string.Equals(name, StandardFullPaletteName, StringComparison.OrdinalIgnoreCase)) { return StandardFullPalette; }

      // Builtin names are first tested verbatim so that "X11/Html" still matches despite its
      // slash. After that, spaces are stripped, so "Standard Core" and "standardcore" both reach
      // the switch below.
      name = name.Trim();
      name = name.Replace(" ", string.Empty);
      string nameʹ = name.ToUpperInvariant();
      switch (nameʹ)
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
      }

      // Look for matches in the current resource directory.
      try { foreach (string file in Directory.GetFiles(Folders.ResourceFolder(ResourceFolder.Colours), "*.ghdic", SearchOption.TopDirectoryOnly)) { string filenameʹ = Path.GetFileNameWithoutExtension(file); if (string.Equals(filenameʹ.Replace(" ", string.Empty), name, StringComparison.OrdinalIgnoreCase)) { return ReadFromFile(file); } } }
      catch (Exception ex) { Logger.Add(ex, $"{nameof(NamedPalette)}.{nameof(ImpliedPalette)}(\"{name}\")"); }

      return null;
    }

    #endregion
    #endregion

    #region builtins and file io
    /// <summary>
    /// Returns a new palette with exactly 2 colours: 'Black' and 'White'.
    /// </summary>
    public static NamedPalette EmptyPalette
    {
      get
      {
        // The palette is cached after the first call, so every call returns the same instance.
        // That is safe to share only because NamedPalette is immutable.
        return _empty ??= new NamedPalette(new NamedColour[]
        {
          new NamedColour("Black", Colors.Black, null, null, ColourImportance.Primary, null, null),
          new NamedColour("White", Colors.White, null, null, ColourImportance.Primary, null, null)
        });
      }
    }
    private static NamedPalette? _empty;

    /// <summary>
    /// Returns a new instance of the X11 named palette (also branded under the name 'websafe' colours)
    /// which it derives from the predefined colour names in System.Drawing.Color.
    /// </summary>
    public static NamedPalette X11Palette
    {
      get
      {
        // The lazy caches here use no lock. Two threads may each build a palette, and the last one
        // assigned is kept, which is harmless because the results are equal.
        if (_x11 != null) { return _x11; }
        Type T = typeof(System.Drawing.Color);
        // DeclaredOnly limits this to the static colour properties declared on
        // System.Drawing.Color itself.
        PropertyInfo[] preWritten = T.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly);
        Dictionary<string, NamedColour> colours = new Dictionary<string, NamedColour>(new NameComparer());
        foreach (PropertyInfo preWrittenColour in preWritten)
        {
          if (preWrittenColour.Name.Equals("Transparent", StringComparison.OrdinalIgnoreCase)) { continue; }  // Skip only because it has alpha==0.
          if (preWrittenColour.GetValue(T, null) is System.Drawing.Color c)
          {
            NamedColour item = new(preWrittenColour.Name, null, c.ToEto(), ColourImportance.Primary, "X11(W3C)", string.Empty);
            colours.Add(item.Name, item);
          }
        }
        // The source dictionary used Add, so a repeated name would throw here rather than be
        // skipped as in CollectionToDictionary.
        return _x11 = new NamedPalette(colours.ToImmutableDictionary(colours.Comparer));
      }
    }

    /// <summary>
    /// Return a palette of known colours from the OpenColor user interface standard.
    /// </summary>
    public static NamedPalette OpenColorPalette
    {
      get
      {
        if (_opencolor != null) { return _opencolor; }
        List<NamedColour> colours = new List<NamedColour>(130);
        PropertyInfo[] properties = typeof(Grasshopper2.Eto.Drawing.OpenColor).GetProperties(
          BindingFlags.Public          // Only public properties
          | BindingFlags.Static        // ...that are static
          );
        foreach (PropertyInfo property in properties)
        {
          // Only properties of type Eto Color are taken; any other static member of OpenColor is
          // ignored.
          if (!property.PropertyType.Equals(typeof(EtoColor)))
            continue;
          string name = property.Name;
          object[] displayAttributes= property.GetCustomAttributes(typeof(UiNameAttribute), false);
          if (!displayAttributes.IsNullOrEmpty()) { name = ((UiNameAttribute)displayAttributes[0]).Name; }
          string info = string.Empty;
          object[] deprecationAttributes = property.GetCustomAttributes(typeof(UiInfoAttribute), false);
          if (!deprecationAttributes.IsNullOrEmpty()) { info = ((UiInfoAttribute)deprecationAttributes[0]).Info; }
          object? entry = property.GetValue(null);
          if (entry is EtoColor colour)
            colours.Add(new NamedColour(name, colour, null, null, ColourImportance.Primary, $"The {OpenColorPaletteName} Standard: https://yeun.github.io/open-color/", info));
        }
        return _opencolor = new NamedPalette(colours);
      }
    }

    /// <summary>
    /// Returns a new palette with only the primary colours of the standard palette.
    /// </summary>
    public static NamedPalette StandardCorePalette
    {
      get
      {
        // Derived from the full palette, so if the full palette fell back to the five-colour set
        // or to X11, the core palette inherits that fallback.
        return _standardʹ ??= StandardFullPalette.FilterImportance(ColourImportance.Primary);
      }
    }

    /// <summary>
    /// Returns a new palette with an extensive list of commonly used colours.
    /// </summary>
    public static NamedPalette StandardFullPalette
    {
      get
      {
        if (_standard != null) { return _standard; }

        try
        {
          // Due to RhinoCommon shenanigans, the input->resource functions may throw.
          string? resource = Folders.TryFindResourceUri(null, "StandardColours.ghdic");
          // With no resource found, a minimal five-colour palette is built in place of an
          // exception, so callers always receive a non-empty palette.
          if (string.IsNullOrWhiteSpace(resource))
          {
            Logger.Add(Level.Error, $"Missing resource: {resource}");
            _standard = new NamedPalette([
              new NamedColour("Black", new EtoColor(0.0f,0.0f,0.0f,1.0f),null, null, ColourImportance.Primary,null,$"Auto-generated colour due to resource exception."),
              new NamedColour("White", new EtoColor(1.0f,1.0f,1.0f,1.0f),null, null, ColourImportance.Primary,null,$"Auto-generated colour due to resource exception."),
              new NamedColour("Red", new EtoColor(1.0f,0.0f,0.0f,1.0f),null, null, ColourImportance.Primary,null,$"Auto-generated colour due to resource exception."),
              new NamedColour("Green", new EtoColor(0.0f,1.0f,0.0f,1.0f),null, null, ColourImportance.Primary,null,$"Auto-generated colour due to resource exception."),
              new NamedColour("Blue", new EtoColor(0.0f,0.0f,1.0f,1.0f),null, null, ColourImportance.Primary,null,$"Auto-generated colour due to resource exception.")
            ]);
          }
          else
          {
            string[] strings = Folders.GetResourceAsString(null, resource).SplitLines();
            _standard = NamedPalette.ReadFromStrings(strings);
          }
        }
        catch (Exception ex)
        {
          Logger.Add(ex, "Standard linguistic palette construction from resources.");
          // On any exception the X11 palette is cached as the standard, so later calls never retry
          // reading the resource.
          _standard = X11Palette;
        }
        return _standard;
      }
    }

    #endregion


    #region merging palettes
    /// <summary>
    /// Channels are averaged arithmetically as floats. For example, red (1,0,0,1) and blue
    /// (0,0,1,1) give (0.5,0,0.5,1). The result is Primary if any input is Primary, and sources and
    /// footnotes are de-duplicated. Returns null only for an empty collision.
    /// </summary>
    private static NamedColour? ResolveAverage(NamedColourCollision collision)
    {
      float sumR = 0.0f;
      float sumG = 0.0f;
      float sumB = 0.0f;
      float sumA = 0.0f;
      HashSet<string> alternates = new HashSet<string>();
      HashSet<string> adjectives = new HashSet<string>();
      HashSet<string> sources = new HashSet<string>();
      HashSet<string> footnotes = new HashSet<string>();
      ColourImportance importance = ColourImportance.Secondary;
      int count = 0;
      foreach (NamedColour colour in collision.Colours)
      {
        if (colour.Importance == ColourImportance.Primary)
          importance = ColourImportance.Primary;
        alternates.UnionWith(colour.Alternates);
        adjectives.UnionWith(colour.Adjectives);
        if (!string.IsNullOrWhiteSpace(colour.Source)) { sources.Add(colour.Source); }
        if (!string.IsNullOrWhiteSpace(colour.Footnote)) { footnotes.Add(colour.Footnote); }
        EtoColor c = colour.Colour;
        sumR += c.R;
        sumG += c.G;
        sumB += c.B;
        sumA += c.A;
        count++;
      }
      if (count == 0)
        return null;
      sumR = (sumR / count).Clip(0.0f, 1.0f);
      sumG = (sumG / count).Clip(0.0f, 1.0f);
      sumB = (sumB / count).Clip(0.0f, 1.0f);
      sumA = (sumA / count).Clip(0.0f, 1.0f);
      // The name comes from the first colour in the collision. All colours in it share that name
      // up to case, so the casing of the first one wins.
      return new NamedColour(
        collision.Colour(0).Name,
        new EtoColor(sumR, sumG, sumB, sumA), alternates, adjectives, importance,
        String.Join("; ", sources), String.Join($"{Environment.NewLine}____________{Environment.NewLine}", footnotes));
    }

    private static NamedColour? ResolvePrompt(NamedColourCollision collision)
    {
      NamedColourCollisionForm form = new NamedColourCollisionForm(collision);
      bool success = form.ShowModal();
      // Cancelling the form throws instead of returning null. Merge catches that and returns null
      // for the whole merge, not just the omitted colour.
      if (success && form.Result)
      {
        return form.SelectedCount switch
        {
          0 => null, // Changed its mind.
          1 => form.SelectedColours.First(), // One colour was selected.
          _ => ResolveAverage(form.SelectedCollision), // Multiple selected, union it all and return the average.
        };
      }
      // Declining the form aborts the merge; the generic exception is caught in Merge.
      throw new Exception("User aborted the merging process.");
    }

    public static NamedPalette? Merge(PaletteMergeBehaviour behaviour, params NamedPalette[] palettes)
    {
      switch (behaviour)
      {
        case PaletteMergeBehaviour.Throw:
          // Throwing from the delegate is caught by Merge, so with this behaviour a collision
          // makes Merge return null rather than propagate the exception.
          return Merge((collision) => throw new Exception($"Two or more colours with the same name: {collision.Colour(0).Name}"), palettes);
        case PaletteMergeBehaviour.OmitCollisions:
          return Merge((_) => null, palettes);   // noop.
        case PaletteMergeBehaviour.UseFirst:
          return Merge((collision) => collision.Colour(0), palettes);
        case PaletteMergeBehaviour.UseLast:
          return Merge((collision) => collision.Colour(collision.Count - 1), palettes);
        case PaletteMergeBehaviour.Average:
          return Merge(ResolveAverage, palettes);
        case PaletteMergeBehaviour.Prompt:
          return Merge(ResolvePrompt, palettes);
      }

      throw new ArgumentOutOfRangeException(nameof(behaviour), behaviour, null);
    }

    public static NamedPalette? Merge(MergeDelegate mergeFunction, params NamedPalette[] palettes)
    {
      if (mergeFunction is null) { throw new ArgumentNullException(nameof(mergeFunction)); }
      if (palettes is null) { throw new ArgumentNullException(nameof(palettes)); }
      // Zero palettes give a new empty palette, and a single palette is returned as the same
      // instance, not a copy.
      if (palettes.Length == 0) { return new NamedPalette(); }
      for (int p = 0; p < palettes.Length; p++)
        if (palettes[p] == null)
          throw new ArgumentException($"Palette collection may not contain null instances.");
      if (palettes.Length == 1)
        return palettes[0];

      // Collect individual colours for resolution.
      Dictionary<string, NamedColourCollision> collisions = new Dictionary<string, NamedColourCollision>(new NameComparer());
      foreach (NamedPalette palette in palettes)
      {
        foreach (NamedColour colour in palette.Colours)
        {
          if (collisions.TryGetValue(colour.Name, out NamedColourCollision? collision))
          {
            collision.AddColour(colour, palette);
          }
          else
          {
            collision = new NamedColourCollision();
            collision.AddColour(colour, palette);
            collisions.Add(colour.Name, collision);
          }
        }
      }

      // Any exception during resolution, whether from the delegate, the prompt or
      // NamedColour.TryMerge, makes the whole merge return null.
      try
      {
        Dictionary<string, NamedColour> assembled = new Dictionary<string, NamedColour>(new NameComparer());
        foreach (KeyValuePair<string, NamedColourCollision> entry in collisions)
        {
          NamedColourCollision collision = entry.Value;
          NamedColour? colour = collision.Colour(0);
          if (collision.Count > 1)
          {
            // Attempt attribute merge
            colour = NamedColour.TryMerge(collision.Colours.ToArray());
            colour ??= mergeFunction(collision);
          }
          if (colour != null)
            assembled.Add(entry.Key, colour);  // Intentionally avoiding collision owing to enumerable input.
        }
        // ToImmutableDictionary() here keeps NameComparer, so keys stay unique by case-insensitive
        // name and later lookups on this palette stay case-insensitive.
        return new NamedPalette(assembled.ToImmutableDictionary(assembled.Comparer));
      }
      catch { return default; }
    }
    #endregion

    #region listing
    private readonly object _lock = new object();
    private readonly ImmutableDictionary<string, NamedColour> _colours;
    private SpatialTree<NamedColour>? _tree;

    /// <summary>
    /// Double-checked lazy build. The tree is created only on the first colour query and, because
    /// _colours never changes, it never needs rebuilding.
    /// </summary>
    private void EnsureSpatialTree()
    {
      if (_tree != null) { return; }
      lock (_lock)
        if (_tree == null)
        {
          var tree = new SpatialTree<NamedColour>(Project);
          tree.AddRange(_colours.Values);
          _tree = tree;
        }
    }

    public void AddToRhinoDocument(RhinoDoc doc)
    {
      foreach (NamedColour colour in Colours)
      {
        // Each dot is placed at the same sinusoidal RGB projection that the spatial tree searches,
        // so the document shows the palette's layout in that space.
        Project(colour, out double x, out double y, out double z);
        ObjectAttributes attributes = doc.CreateDefaultAttributes();
        attributes.ColorSource = ObjectColorSource.ColorFromObject;
        attributes.ObjectColor = colour.Colour.ToGdi();
        attributes.Name = colour.Name;
        doc.Objects.AddTextDot("×", new Point3d(x, y, z), attributes);
      }
    }

    /// <summary>
    /// This projection decides nearest-colour lookups; changing it changes what Find, FindSimilar
    /// and FindIdentical return.
    /// </summary>
    private static void Project(NamedColour colour, out double x, out double y, out double z)
    {
      colour.Colour.Rgb_Sinusoidal(out x, out y, out z);
    }

    #endregion

    #region operations
    /// <summary>
    /// Produce a clone of this palette with a new colour appended.
    /// If a colour with the same name has already been registered an exception will be thrown.
    /// </summary>
    /// <param name="colour">Non-null colour to add.</param>
    /// <returns>A new instance.</returns>
    public NamedPalette Add(NamedColour colour)
    {
      if (colour == null)
        throw new ArgumentNullException(nameof(colour));
      if (ContainsName(colour.Name))
        throw new ArgumentException($"A colour with this name has already been defined.");
      // Every operation returns a new palette and never changes this one; Remove returns this same
      // instance when the name is absent.
      return new NamedPalette(_colours.Add(colour.Name, colour));
    }

    public NamedPalette Remove(string name)
    {
      if (string.IsNullOrWhiteSpace(name))
        throw new ArgumentNullException(nameof(name));
      if (!ContainsName(name))
        return this;
      return new NamedPalette(_colours.Remove(name));
    }

    /// <summary>
    /// If the oldColour does not exist in this palette, the newColour will be added.
    /// If the oldColour exists, it will be removed and the newColour will be added.
    /// If the newColour and oldColour have the same name, this colour will have its
    /// entry replaced.
    /// </summary>
    public NamedPalette Replace(NamedColour oldColour, NamedColour newColour)
    {
      return Replace(oldColour.Name, newColour);
    }

    /// <summary>
    /// If the oldColour does not exist in this palette, the newColour will be added.
    /// If the oldColour exists, it will be removed and the newColour will be added.
    /// If the newColour and oldColour have the same name, this colour will have its
    /// entry replaced.
    /// </summary>
    public NamedPalette Replace(string oldColourName, NamedColour newColour)
    {
      if (string.IsNullOrWhiteSpace(oldColourName))
        throw new ArgumentNullException(nameof(oldColourName));
      if (!ContainsName(oldColourName))
        return Add(newColour);  // Replacing a colour that does not exist is just a new colour.
      ImmutableDictionary<string, NamedColour> dictionary;
      // If they have the same name (at least ignoring cases) then simply replace the key. Do not delete the old one because this is almost certainly not what the user intended.
      if (newColour.Name.Equals(oldColourName, StringComparison.OrdinalIgnoreCase))
        dictionary = _colours.SetItem(oldColourName, newColour);
      else
      {
        // This check comes before the removal so a conflicting rename leaves the palette untouched
        // and throws instead.
        if (_colours.ContainsKey(newColour.Name))
          throw new ArgumentException("New colour name conflicts with existing colour.");
        dictionary = _colours.Remove(oldColourName);
        dictionary = dictionary.Add(newColour.Name, newColour);
      }
      return new NamedPalette(dictionary);
    }

    public bool CanReplace(string oldName, string newName)
    {
      // Always might be a bug.
      if (string.IsNullOrWhiteSpace(oldName)) { return false; }
      // Pretty rare, but you see it from time to time.
      if (string.IsNullOrWhiteSpace(newName)) { return false; }
      // This is aliasing to itself, this is fine. Setting to itself would be silly, but 'trying' to replace with itself is fine.
      if (oldName.Equals(newName, StringComparison.OrdinalIgnoreCase)) { return true; }
      // This is the case where the palette already contains a colour of this name - trying to set the colour to this name would overwrite it.
      if (_colours.ContainsKey(newName)) { return false; }
      // Otherwise we're churning colours but not causing naming conflicts, which is probably fine.
      return true;
    }

    /// <summary>
    /// Exact name matching; case insensitive!
    /// </summary>
    public bool ContainsName(string name)
    {
      return _colours.ContainsKey(name);
    }

    public NamedColour? Find(string name)
    {
      _colours.TryGetValue(name, out NamedColour? value);
      return value;
    }

    /// <summary>
    /// Find the known colour whose name has the lowest Damerau-Levenshtein distance from the provided string.
    /// </summary>
    public NamedColour? FindFuzzy(string text, out int distance)
    {
      distance = int.MaxValue;
      NamedColour? result = null;
      foreach (NamedColour colour in _colours.Values)
      {
        int d = Prose.Distance(text, colour.Name, StringComparison.OrdinalIgnoreCase, Prose.StringMetric.Damerau);
        // Strict less-than keeps the earliest colour on ties, where earliest is dictionary order.
        // For an empty palette the result is null and the distance is int.MaxValue.
        if (d >= distance) { continue; }
        distance = d;
        result = colour;
      }
      return result;
    }

    /// <summary>
    /// Given a colour, attempts to describe that colour with known names.
    /// </summary>
    public NamedColour? Find(EtoColor colour)
    {
      EnsureSpatialTree();
      colour.Rgb_Sinusoidal(out double x, out double y, out double z);
      int index = _tree!.NearestItem(new Locus(x, y, z));
      // Returned only when the tree finds nothing, such as in an empty palette. The result is a
      // synthetic "unnamed" colour carrying the input colour rather than null.
      if (index < 0) { return new NamedColour("unnamed", colour, null, null, ColourImportance.Primary, null, null); }
      return _tree[index];
    }

    /// <summary>
    /// Given a colour, attempts to describe that colour with known names.
    /// Deviation will measure the deviation of the found colour vs the input colour.
    /// </summary>
    public NamedColour? Find(EtoColor colour, out double deviation)
    {
      NamedColour? namedColour = Find(colour);
      // The deviation is CIE ΔE2000, measured separately from the sinusoidal space used for the
      // search, so the nearest match there may not have the smallest ΔE.
      deviation = Maths.Distance(Maths.ColourMetric.CieDeltaE2000, colour, namedColour!.Colour);
      return namedColour;
    }

    public NamedColour[] FindSimilar(EtoColor colour, double maxDeviation, int maxCount)
    {
      EnsureSpatialTree();
      colour.Rgb_Sinusoidal(out double x, out double y, out double z);
      // At most maxCount results within maxDeviation are returned. The distance is measured in the
      // projected space, not in ΔE.
      int[]? indices = _tree!.NearestItems(new Locus(x, y, z), maxCount, 0.001, maxDeviation);
      if (indices == null || indices.Length == 0) { return Array.Empty<NamedColour>(); }
      var result = new NamedColour[indices.Length];
      for (int n = 0; n < indices.Length; n++)
      {
        result[n] = _tree[indices[n]];
      }
      return result;
    }

    public NamedColour[] FindIdentical(EtoColor colour)
    {
      EnsureSpatialTree();
      colour.Rgb_Sinusoidal(out double x, out double y, out double z);
      // "Identical" means within 0.001 in the projected space, with a cap of the whole palette
      // size, so every colour that projects onto the same point is returned.
      int[]? indices = _tree!.NearestItems(new Locus(x, y, z), Count, 0.0, 0.001);
      if (indices == null || indices.Length == 0) { return Array.Empty<NamedColour>(); }
      var result = new NamedColour[indices.Length];
      for (int n = 0; n < indices.Length; n++)
      {
        result[n] = _tree[indices[n]];
      }
      return result;
    }

    public string Describe(EtoColor colour)
    {
      NamedColour? c = Find(colour, out double deviation);
      // A ΔE above 2.0 is marked with "~" to show the name is an approximation. For example, ΔE
      // 3.4 for red gives "~Red".
      if (deviation > 2.0) { return "~" + c!.Name; }
      return c!.Name;
    }

    public string Describe(EtoColor colour, out string deviation)
    {
      SpecialColour special = colour.TryParseSpecialColour();
      // Special colours are named directly and bypass the nearest-colour lookup, with an empty
      // deviation text.
      if (special != SpecialColour.None) 
      { 
        deviation = String.Empty;
        return special.UiName();
      }
      NamedColour? c = Find(colour, out double value);
      deviation = $" ΔE:{value:0.0}";
      return c!.Name;
    }

    public LinguisticResolution Compose(string description, out EtoColor result)
    {
      result = Colors.DeepPink;
      return LinguisticResolution.None;
    }

    public override string ToString() => string.Join(Environment.NewLine, WriteToStrings(this));
    #endregion


    public NamedPalette FilterImportance(ColourImportance importance)
    {
      List<NamedColour> colours = new List<NamedColour>(Count);
      foreach (NamedColour colour in _colours.Values)
        if (colour.Importance == importance)
          colours.Add(colour);
      // When nothing is filtered out, this same instance is returned.
      if (colours.Count == Count)
        return this;
      return new NamedPalette(colours);
    }

    public int Count
    {
      get { return _colours.Count; }
    }

    public IEnumerable<NamedColour> Colours
    {
      get { foreach (NamedColour colour in _colours.Values) { yield return colour; } }
    }

    #region file io
    public static string[] WriteToStrings(NamedPalette palette)
    {
      string[] result = new string[palette.Count + 1];
      // The header line is written with local time and starts with "#" so that ReadFromStrings
      // skips it. Only the colour lines after it are sorted.
      result[0] = $"# Linguistic Colour Palette written on {DateTime.Now.ToLongDateString()} at {DateTime.Now.ToLongTimeString()}";
      int i = 1;
      foreach (NamedColour colour in palette.Colours)
        result[i++] = colour.ToString();
      Array.Sort(result, 1, result.Length - 1);
      return result;
    }

    public static NamedPalette ReadFromStrings(string[] entries)
    {
      List<NamedColour> colours = new List<NamedColour>(entries.Length);
      foreach (string entry in entries)
      {
        if (string.IsNullOrWhiteSpace(entry)) { continue; }
        // Blank lines and lines starting with "#" are skipped. Lines that NamedColour.FromString
        // cannot parse are dropped silently.
        if (entry.StartsWith("#")) { continue; }
        NamedColour? colour = NamedColour.FromString(entry);
        if (colour != null)
          colours.Add(colour);
      }
      return new NamedPalette(colours);
    }

    public static void WriteToFile(string file, NamedPalette palette)
    {
      // In sandbox mode the write is silently skipped.
      if (Settings.SandBox) { return; }
      string[] strings = WriteToStrings(palette);
      System.IO.File.WriteAllLines(file, strings);
    }

    public static NamedPalette? ReadFromFile(string file)
    {
      NamedPalette? palette = ReadFromStrings(System.IO.File.ReadAllLines(file));
      // The source path is recorded so the palette knows where it was loaded from; File is null
      // for palettes that were not read from disk.
      if (palette != null) { palette.File = file; }  // cache the read location.
      return palette;
    }

    internal string? File { get; private set; }
    #endregion

    #region IO
    public void Store(IWriter writer)
    {
      writer.StorableArray("Colours", _colours.Values);
    }

    public NamedPalette(IReader reader)
    {
      NamedColour[] colours = reader.StorableArray<NamedColour>("Colours");
      // Stored colours go through the same duplicate rule as the public constructor: the first one
      // wins and later ones are logged.
      _colours = CollectionToDictionary(colours);
    }
    #endregion

    /// <summary>
    /// A comparer for colour named palettes to ensure that cases don't produce a mismatch.
    /// </summary>
    private sealed class NameComparer : IEqualityComparer<string>
    {
      public bool Equals(string? x, string? y)
      {
        if (ReferenceEquals(x, y)) return true;
        if (x is null || y is null) return false;
        return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
      }

      public int GetHashCode(string obj)
      {
        // The hash must agree with the OrdinalIgnoreCase Equals; upper-casing gives names that
        // differ only in case the same hash.
        return obj.ToUpperInvariant().GetHashCode();
      }
    }
  }
}
