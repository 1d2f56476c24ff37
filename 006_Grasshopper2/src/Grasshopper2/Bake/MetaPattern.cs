/*
 * Decides which kinds of metadata are applied when objects are baked, and turns a MetaData bag
 * into Rhino object attributes. Ten boolean switches are filled by the constructors. Store writes
 * a switch only when it is true, and the reader constructor reads any absent key as false, so a
 * stored pattern round-trips. ModifyAttributes copies the baseline attributes, then for each
 * enabled switch calls a private resolver that reads a standard metadata key and, on success,
 * writes the matching attribute. The two overloads differ only in resolving layers, linetypes and
 * hatch patterns against a live RhinoDoc or a File3dm. Name templating runs last, so it also sees
 * a name set from metadata.
 */
using System.Linq;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Numeric;
using Rhino.DocObjects;
using Rhino;
using GrasshopperIO;
using Rhino.FileIO;

namespace Grasshopper2.Bake
{
  /// <summary>
  /// The IoId ties the stored form to this type; Store and the IReader constructor must keep using
  /// the same key names for old data to load.
  /// </summary>
  [IoId("00000000-0db5-4967-afa5-bd4f527d0da0")]
  public struct MetaPattern : IStorable
  {
    #region Constructors


    /// <summary>
    /// enableAll sets all nine attribute switches, while Embed takes its own argument, so (false,
    /// true) gives a pattern that only embeds metadata.
    /// </summary>
    public MetaPattern(bool enableAll, bool embed)
    {
      Embed = embed;
      UseMode = enableAll;
      UseName = enableAll;
      ProcessName = enableAll;
      UseLayer = enableAll;
      UseColour = enableAll;
      UseWireDensity = enableAll;
      UseLineType = enableAll;
      UsePlotColour = enableAll;
      UseSectionHatch = enableAll;
    }

    /// <summary>
    /// Each key is optional and a missing one reads as false, matching Store, which omits false
    /// flags. A pattern stored with only UseName true comes back with the other nine false.
    /// </summary>
    public MetaPattern(IReader reader)
    {
      Embed = reader.HasItem("Embed") ? reader.Boolean("Embed") : false;
      UseMode = reader.HasItem("UseMode") ? reader.Boolean("UseMode") : false;
      UseName = reader.HasItem("UseName") ? reader.Boolean("UseName") : false;
      ProcessName = reader.HasItem("ProcessName") ? reader.Boolean("ProcessName") : false;
      UseLayer = reader.HasItem("UseLayer") ? reader.Boolean("UseLayer") : false;
      UseColour = reader.HasItem("UseColour") ? reader.Boolean("UseColour") : false;
      UseWireDensity = reader.HasItem("UseWireDensity") ? reader.Boolean("UseWireDensity") : false;
      UseLineType = reader.HasItem("UseLineType") ? reader.Boolean("UseLineType") : false;
      UsePlotColour = reader.HasItem("UsePlotColour") ? reader.Boolean("UsePlotColour") : false;
      UseSectionHatch = reader.HasItem("UseSectionHatch") ? reader.Boolean("UseSectionHatch") : false;
    }

    /// <summary>
    /// An all-false pattern stores no items at all. Adding a new flag needs a matching key here and
    /// in the reader constructor.
    /// </summary>
    public void Store(IWriter writer)
    {
      if (Embed) writer.Boolean("Embed", Embed);
      if (UseMode) writer.Boolean("UseMode", UseMode);
      if (UseName) writer.Boolean("UseName", UseName);
      if (ProcessName) writer.Boolean("ProcessName", ProcessName);
      if (UseLayer) writer.Boolean("UseLayer", UseLayer);
      if (UseColour) writer.Boolean("UseColour", UseColour);
      if (UseWireDensity) writer.Boolean("UseWireDensity", UseWireDensity);
      if (UseLineType) writer.Boolean("UseLineType", UseLineType);
      if (UsePlotColour) writer.Boolean("UsePlotColour", UsePlotColour);
      if (UseSectionHatch) writer.Boolean("UseSectionHatch", UseSectionHatch);
    }

    #endregion

    #region Properties

    /// <summary>
    /// When true, the whole metadata set is written into the attributes' user dictionary,
    /// independent of the nine attribute switches.
    /// </summary>
    public bool Embed { get; set; }

    public bool UseMode { get; set; }

    public bool UseName { get; set; }

    /// <summary>
    /// Enables {key} placeholder substitution in the final object name, whether that name came from
    /// the baseline or from metadata.
    /// </summary>
    public bool ProcessName { get; set; }

    public bool UseLayer { get; set; }

    public bool UseColour { get; set; }

    public bool UseWireDensity { get; set; }

    public bool UseLineType { get; set; }

    public bool UsePlotColour { get; set; }

    public bool UseSectionHatch { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// True only when all nine attribute switches are on; Embed is not part of the test.
    /// </summary>
    public bool AllSet
    {
      get
      {
        return this.UseMode && this.UseName && this.ProcessName && this.UseLayer && this.UseColour && 
          this.UseWireDensity && this.UseLineType && this.UsePlotColour && this.UseSectionHatch;
      }
    }

    /// <summary>
    /// True when at least one of the nine attribute switches is on; Embed alone does not count.
    /// </summary>
    public bool SomeSet
    {
      get
      {
        return this.UseMode || this.UseName || this.ProcessName || this.UseLayer || this.UseColour ||
          this.UseWireDensity || this.UseLineType || this.UsePlotColour || this.UseSectionHatch;
      }
    }

    /// <summary>
    /// Returns a modified duplicate and leaves baseLine untouched. With null or empty metadata the
    /// duplicate comes back unchanged, even when Embed is set. Each step runs only if its switch is
    /// on and its resolver finds a usable value, so missing or unparseable metadata keeps the
    /// baseline setting.
    /// </summary>
    public ObjectAttributes ModifyAttributes(ObjectAttributes baseLine, RhinoDoc document, MetaData meta)
    {
      var updatedAttributes = baseLine.Duplicate();
      if (meta.IsNullOrEmpty()) return updatedAttributes;

      if (this.Embed)
      {
        meta.Embed(updatedAttributes.UserDictionary);
      }
      // The name is set before templating below, so placeholders inside a metadata name get
      // replaced too.
      if (this.UseName && this.ResolveName(meta, out var name))
      {
        updatedAttributes.Name = name;
      }
      if (this.UseMode && ResolveMode(meta, out var mode))
      {
        updatedAttributes.Mode = mode;
      }
      if (this.UseWireDensity && ResolveWireDensity(meta, out var wireDensity))
      {
        updatedAttributes.WireDensity = wireDensity;
      }
      // Switching ColorSource to the object makes the object's own colour take effect instead of
      // the layer colour.
      if (this.UseColour && ResolveDisplayColour(meta, out var colour))
      {
        updatedAttributes.ColorSource = ObjectColorSource.ColorFromObject;
        updatedAttributes.ObjectColor = colour;
      }
      if (this.UseLayer && ResolveLayerIndex(meta, document, out var index))
      {
        // Assigned only when it differs, so an object already on the resolved layer is not
        // touched.
        if (index != updatedAttributes.LayerIndex)
          updatedAttributes.LayerIndex = index;
      }
      if (this.UseLineType && ResolveLineType(meta, document, out var lineType))
      {
        updatedAttributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
        updatedAttributes.LinetypeIndex = lineType;
        // The linetype scale is applied only when a linetype was resolved; a scale entry on its
        // own is ignored.
        if (ResolveLineTypeScale(meta, out var lineScale))
        {
          updatedAttributes.LinetypePatternScale = lineScale;
        }
      }
      if (this.UsePlotColour && ResolvePlotColour(meta, out var plotColour))
      {
        updatedAttributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
        updatedAttributes.PlotColor = plotColour;
        // The plot weight is applied only alongside a resolved plot colour; a weight entry on its
        // own is ignored.
        if (ResolvePlotWeight(meta, out var plotWeight))
        {
          updatedAttributes.PlotWeight = plotWeight;
        }
      }
      if (this.UseSectionHatch && ResolveSectionHatch(meta, document, out var hatchPattern))
      {
        switch (hatchPattern)
        {
          // int.MinValue and int.MinValue + 1 act as sentinels that select the layer or sectioner
          // as the source. The string aliases in ResolveSectionHatch give -1 to -9, so these
          // values arrive only through an integer entry.
          case int.MinValue:
            updatedAttributes.SectionAttributesSource = ObjectSectionAttributesSource.FromLayer;
            break;
          case int.MinValue + 1:
            updatedAttributes.SectionAttributesSource = ObjectSectionAttributesSource.FromSectioner;
            break;
          // Any other value is used as a hatch index in a custom section style. Angle and scale
          // are optional and are read only on this branch.
          default:
            updatedAttributes.SectionAttributesSource = ObjectSectionAttributesSource.FromObject;
            var section = new SectionStyle() { HatchIndex = hatchPattern };
            if (ResolveSectionHatchAngle(meta, out var angle))
            {
              section.HatchRotationRadians = angle;
            }
            if (ResolveSectionHatchScale(meta, out var scale))
            {
              section.HatchScale = scale;
            }
            updatedAttributes.SetCustomSectionStyle(section);
            break;
        }
      }
      // Skipped for null names. Placeholders are scanned from right to left, so replacing one
      // never shifts the positions of those still to its left, and inserted text is never
      // rescanned.
      if (updatedAttributes.Name is string str && this.ProcessName)
      {
        if (str.Contains("{") && str.Contains("}"))
        {
          int until = str.Length;
          // For "A{x}B{y}" with x=1 and y=3: the search from index 7 finds '{' at 4 and '}' at 6,
          // key y, giving "A{x}B3". The search from 3 then finds '{' at 1, key x, giving "A1B3".
          // The search from 0 finds nothing and the loop ends.
          while (until > 0 && (until = str.LastIndexOf('{', until - 1)) >= 0)
          {
            int until2 = str.IndexOf('}', until + 1);
            // With no '}' after this '{', IndexOf gives -1, so the brace stays as literal text and
            // the scan moves further left.
            if (until2 < until)
              continue;
            // The key is the text between the braces; "{}" yields an empty key.
            var key = str.Substring(until + 1, until2 - until - 1);
            // Unknown keys stay as literal text, and a key whose value is null is written as the
            // word null.
            if (meta.Get<object>(key, out var value))
            {
              var finalValue = value?.ToString() ?? "null";
              str = $"{str.Substring(0, until)}{finalValue}{str.Substring(until2 + 1)}";
            }
          }
        }
        // Ordinal comparison means the name is reassigned only when templating actually changed a
        // character.
        if (!string.Equals(str, updatedAttributes.Name, System.StringComparison.Ordinal))
        {
          updatedAttributes.Name = str;
        }
      }
      return updatedAttributes;
    }

    /// <summary>
    /// Follows the same steps as the RhinoDoc overload, but layers, linetypes and hatch patterns
    /// are resolved against the file's tables. A change to either overload should be made to both.
    /// </summary>
    public ObjectAttributes ModifyAttributes(ObjectAttributes baseLine, File3dm file, MetaData meta)
    {
      var updatedAttributes = baseLine.Duplicate();
      if (meta.IsNullOrEmpty()) return updatedAttributes;

      if (this.Embed)
      {
        meta.Embed(updatedAttributes.UserDictionary);
      }
      if (this.UseName && this.ResolveName(meta, out var name))
      {
        updatedAttributes.Name = name;
      }
      if (this.UseMode && ResolveMode(meta, out var mode))
      {
        updatedAttributes.Mode = mode;
      }
      if (this.UseWireDensity && ResolveWireDensity(meta, out var wireDensity))
      {
        updatedAttributes.WireDensity = wireDensity;
      }
      if (this.UseColour && ResolveDisplayColour(meta, out var colour))
      {
        updatedAttributes.ColorSource = ObjectColorSource.ColorFromObject;
        updatedAttributes.ObjectColor = colour;
      }
      if (this.UseLayer && ResolveLayerIndex(meta, file, out var index))
      {
        if (index != updatedAttributes.LayerIndex)
          updatedAttributes.LayerIndex = index;
      }
      if (this.UseLineType && ResolveLineType(meta, file, out var lineType))
      {
        updatedAttributes.LinetypeSource = ObjectLinetypeSource.LinetypeFromObject;
        updatedAttributes.LinetypeIndex = lineType;
        if (ResolveLineTypeScale(meta, out var lineScale))
        {
          updatedAttributes.LinetypePatternScale = lineScale;
        }
      }
      if (this.UsePlotColour && ResolvePlotColour(meta, out var plotColour))
      {
        updatedAttributes.PlotColorSource = ObjectPlotColorSource.PlotColorFromObject;
        updatedAttributes.PlotColor = plotColour;
        if (ResolvePlotWeight(meta, out var plotWeight))
        {
          updatedAttributes.PlotWeight = plotWeight;
        }
      }
      if (this.UseSectionHatch && ResolveSectionHatch(meta, file, out var hatchPattern))
      {
        switch (hatchPattern)
        {
          case int.MinValue:
            updatedAttributes.SectionAttributesSource = ObjectSectionAttributesSource.FromLayer;
            break;
          case int.MinValue + 1:
            updatedAttributes.SectionAttributesSource = ObjectSectionAttributesSource.FromSectioner;
            break;
          default:
            updatedAttributes.SectionAttributesSource = ObjectSectionAttributesSource.FromObject;
            var section = new SectionStyle() { HatchIndex = hatchPattern };
            if (ResolveSectionHatchAngle(meta, out var angle))
            {
              section.HatchRotationRadians = angle;
            }
            if (ResolveSectionHatchScale(meta, out var scale))
            {
              section.HatchScale = scale;
            }
            updatedAttributes.SetCustomSectionStyle(section);
            break;
        }
      }
      if (updatedAttributes.Name is string str && this.ProcessName)
      {
        if (str.Contains("{") && str.Contains("}"))
        {
          int until = str.Length;
          while (until > 0 && (until = str.LastIndexOf('{', until - 1)) >= 0)
          {
            int until2 = str.IndexOf('}', until + 1);
            if (until2 < until)
              continue;
            var key = str.Substring(until + 1, until2 - until - 1);
            if (meta.Get<object>(key, out var value))
            {
              var finalValue = value?.ToString() ?? "null";
              str = $"{str.Substring(0, until)}{finalValue}{str.Substring(until2 + 1)}";
            }
          }
        }
        if (!string.Equals(str, updatedAttributes.Name, System.StringComparison.Ordinal))
        {
          updatedAttributes.Name = str;
        }
      }
      return updatedAttributes;
    }

    #endregion

    #region Resolvers

    private bool ResolveName(MetaData meta, out string name)
    {
      return meta.Get(StandardNames.Rhino.Name, out name);
    }
    /// <summary>
    /// Matches the State entry case-insensitively against short and long spellings, without
    /// trimming. Any other text, or no string entry, returns false, so the baseline mode is kept.
    /// </summary>
    private bool ResolveMode(MetaData meta, out ObjectMode mode)
    {
      if (meta.Get(StandardNames.Rhino.State, out string rhinoState))
      {
        switch (rhinoState.ToLowerInvariant())
        {
          case "lock":
          case "locked":
          case "l":
            mode = ObjectMode.Locked;
            return true;
          case "hide":
          case "hidden":
          case "h":
            mode = ObjectMode.Hidden;
            return true;
          case "show":
          case "normal":
          case "shown":
          case "n":
          case "s":
            mode = ObjectMode.Normal;
            return true;
        }
      }
      mode = default;
      return false;
    }
    /// <summary>
    /// A missing Layer string returns false with index -1. Otherwise AddFlexible supplies the
    /// index, and a negative result is treated as failure.
    /// </summary>
    private bool ResolveLayerIndex(MetaData meta, RhinoDoc document, out int index)
    {
      index = -1;
      if (!meta.Get<string>(StandardNames.Rhino.Layer, out var layer))
      {
        return false;
      }
      index = document.Layers.AddFlexible(layer);
      return index >= 0;
    }
    /// <summary>
    /// Mirrors the RhinoDoc version, using the file's layer table.
    /// </summary>
    private bool ResolveLayerIndex(MetaData meta, File3dm file, out int index)
    {
      index = -1;
      if (!meta.Get<string>(StandardNames.Rhino.Layer, out var layer))
      {
        return false;
      }
      index = file.AllLayers.AddFlexible(layer);
      return index >= 0;
    }
    /// <summary>
    /// Accepts either the Color or the Colour key. A stored Eto colour is converted straight to
    /// GDI. Otherwise a string is parsed by Interpret.Colour and converted through Eto to GDI, and
    /// text that fails to parse returns false.
    /// </summary>
    private bool ResolveDisplayColour(MetaData meta, out System.Drawing.Color colour)
    {
      if (meta.Get(StandardNames.Rhino.Color, StandardNames.Rhino.Colour, out global::Eto.Drawing.Color color))
      {
        colour = color.ToGdi();
        return true;
      }
      if (meta.Get(StandardNames.Rhino.Color, StandardNames.Rhino.Colour, out string str))
      {
        var result = Interpret.Colour(Fragments.Create(str, Fragmentation.Default), false);
        if (result.Success)
        {
          colour = result.Value.ToEto().ToGdi();
          return true;
        }
      }
      colour = default;
      return false;
    }
    /// <summary>
    /// Clamps to the range -1 to 100, so 250 becomes 100 and -5 becomes -1.
    /// </summary>
    private bool ResolveWireDensity(MetaData meta, out int density)
    {
      if (meta.Get(StandardNames.Rhino.Density, out density))
      {
        density = density.Clip(-1, 100);
        return true;
      }
      return false;
    }
    /// <summary>
    /// Same two-stage lookup as ResolveDisplayColour, using the PlotColor and PlotColour keys.
    /// </summary>
    private bool ResolvePlotColour(MetaData meta, out System.Drawing.Color colour)
    {
      if (meta.Get(StandardNames.Rhino.PlotColor, StandardNames.Rhino.PlotColour, out global::Eto.Drawing.Color color))
      {
        colour = color.ToGdi();
        return true;
      }
      if (meta.Get(StandardNames.Rhino.PlotColor, StandardNames.Rhino.PlotColour, out string str))
      {
        var result = Interpret.Colour(Fragments.Create(str, Fragmentation.Default), false);
        if (result.Success)
        {
          colour = result.Value.ToEto().ToGdi();
          return true;
        }
      }
      colour = default;
      return false;
    }
    /// <summary>
    /// Tries a double, then an integer (5 becomes 5.0), then a string. Trimmed, case-insensitive
    /// hairline spellings give 0.0, and any other text fails.
    /// </summary>
    private bool ResolvePlotWeight(MetaData meta, out double weight)
    {
      if (meta.Get(StandardNames.Rhino.PlotWeight, out weight))
      {
        return true;
      }
      if (meta.Get(StandardNames.Rhino.PlotWeight, out int iweight))
      {
        weight = iweight;
        return true;
      }
      if (meta.Get(StandardNames.Rhino.PlotWeight, out string str))
      {
        switch(str.ToLowerInvariant().Trim())
        {
          case "hair":
          case "hairline":
          case "hair line":
          case "hair-line":
            weight = 0.0;
            return true;
        }
      }
      return false;
    }
    /// <summary>
    /// An integer entry is taken as an index without checks. A string is first looked up by name
    /// among the document's linetypes. Only if that fails is it trimmed, lowercased and matched
    /// against fixed aliases mapped to negative indices, so " Dashed " becomes -5.
    /// </summary>
    private bool ResolveLineType(MetaData meta, RhinoDoc document, out int lineType)
    {
      if (meta.Get(StandardNames.Rhino.LineType, out lineType))
      {
        return true;
      }
      if (meta.Get(StandardNames.Rhino.LineType, out string str))
      {
        var index = document.Linetypes.FindName(str);
        if (index is not null && index.HasIndex)
        {
          lineType = index.Index;
          return true;
        }
        switch (str.ToLowerInvariant().Trim())
        {
          case "solid":
          case "continuous":
            lineType = -1;
            return true;
          case "hidden":
            lineType = -4;
            return true;
          case "border":
            lineType = -8;
            return true;
          case "center":
          case "centre":
            lineType = -7;
            return true;
          case "-.":
          case "dashdot":
          case "dash dot":
          case "dash-dot":
            lineType = -6;
            return true;
          case "dashed":
          case "dashes":
          case "dash":
          case "-":
            lineType = -5;
            return true;
          case "dotted":
          case "dots":
          case "dot":
          case ".":
            lineType = -9;
            return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Mirrors the RhinoDoc version, searching the file's linetype table by name before falling
    /// back to the same aliases.
    /// </summary>
    private bool ResolveLineType(MetaData meta, File3dm file, out int lineType)
    {
      if (meta.Get(StandardNames.Rhino.LineType, out lineType))
      {
        return true;
      }
      if (meta.Get(StandardNames.Rhino.LineType, out string str))
      {
        var index = file.AllLinetypes.FindName(str);
        if (index is not null && index.HasIndex)
        {
          lineType = index.Index;
          return true;
        }
        switch (str.ToLowerInvariant().Trim())
        {
          case "solid":
          case "continuous":
            lineType = -1;
            return true;
          case "hidden":
            lineType = -4;
            return true;
          case "border":
            lineType = -8;
            return true;
          case "center":
          case "centre":
            lineType = -7;
            return true;
          case "-.":
          case "dashdot":
          case "dash dot":
          case "dash-dot":
            lineType = -6;
            return true;
          case "dashed":
          case "dashes":
          case "dash":
          case "-":
            lineType = -5;
            return true;
          case "dotted":
          case "dots":
          case "dot":
          case ".":
            lineType = -9;
            return true;
        }
      }
      return false;
    }
    /// <summary>
    /// A double is clamped to 1e-9 through 1e9, so 0.0 becomes 1e-9. An integer is clamped to 1
    /// through 1000000000 and widened, so 0 becomes 1.0.
    /// </summary>
    private bool ResolveLineTypeScale(MetaData meta, out double scale)
    {
      if (meta.Get(StandardNames.Rhino.LineTypeScale, out scale))
      {
        scale = scale.Clip(1e-9, 1e9);
        return true;
      }
      if (meta.Get(StandardNames.Rhino.LineTypeScale, out int i_scale))
      {
        scale = i_scale.Clip(1, 1000000000);
        return true;
      }
      return false;
    }
    /// <summary>
    /// Same order as ResolveLineType: integer index first, then a name found in the document's
    /// hatch patterns, then trimmed lowercase aliases mapped to -1 through -9. Unrecognised text
    /// fails.
    /// </summary>
    private bool ResolveSectionHatch(MetaData meta, RhinoDoc document, out int hatchPattern)
    {
      if (meta.Get(StandardNames.Rhino.SectionHatch, out hatchPattern))
      {
        return true;
      }
      if (meta.Get(StandardNames.Rhino.SectionHatch, out string str))
      {
        var index = document.HatchPatterns.FindName(str);
        if (index is not null && index.HasIndex)
        {
          hatchPattern = index.Index;
          return true;
        }
        switch (str.ToLowerInvariant().Trim())
        {
          case "solid":
          case "uniform":
            hatchPattern = -1;
            return true;
          case "hatch1":
          case "single":
            hatchPattern = -2;
            return true;
          case "hatch2":
          case "double":
            hatchPattern = -3;
            return true;
          case "hatch3":
          case "triple":
            hatchPattern = -4;
            return true;
          case "dashed":
          case "hatchdash":
            hatchPattern = -5;
            return true;
          case "dash":
          case "rectangular":
          case "-":
            hatchPattern = -6;
            return true;
          case "grid60":
          case "triangular":
            hatchPattern = -7;
            return true;
          case "cross":
          case "plusses":
          case "crosses":
          case "plus":
          case "+":
            hatchPattern = -8;
            return true;
          case "tiles":
          case "squares":
          case "square":
            hatchPattern = -9;
            return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Mirrors the RhinoDoc version, searching the file's hatch pattern table by name before
    /// falling back to the same aliases.
    /// </summary>
    private bool ResolveSectionHatch(MetaData meta, File3dm file, out int hatchPattern)
    {
      if (meta.Get(StandardNames.Rhino.SectionHatch, out hatchPattern))
      {
        return true;
      }
      if (meta.Get(StandardNames.Rhino.SectionHatch, out string str))
      {
        var index = file.AllHatchPatterns.FindName(str);
        if (index is not null && index.HasIndex)
        {
          hatchPattern = index.Index;
          return true;
        }
        switch (str.ToLowerInvariant().Trim())
        {
          case "solid":
          case "uniform":
            hatchPattern = -1;
            return true;
          case "hatch1":
          case "single":
            hatchPattern = -2;
            return true;
          case "hatch2":
          case "double":
            hatchPattern = -3;
            return true;
          case "hatch3":
          case "triple":
            hatchPattern = -4;
            return true;
          case "dashed":
          case "hatchdash":
            hatchPattern = -5;
            return true;
          case "dash":
          case "rectangular":
          case "-":
            hatchPattern = -6;
            return true;
          case "grid60":
          case "triangular":
            hatchPattern = -7;
            return true;
          case "cross":
          case "plusses":
          case "crosses":
          case "plus":
          case "+":
            hatchPattern = -8;
            return true;
          case "tiles":
          case "squares":
          case "square":
            hatchPattern = -9;
            return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Plain numbers are read as degrees and converted, so 90 becomes about 1.5708. An Angle value
    /// already carries its unit, so its Radians are used as they are.
    /// </summary>
    private bool ResolveSectionHatchAngle(MetaData meta, out double angle)
    {
      if (meta.Get(StandardNames.Rhino.SectionAngle, out angle))
      {
        angle = RhinoMath.ToRadians(angle);
        return true;
      }
      if (meta.Get(StandardNames.Rhino.SectionAngle, out int i_angle))
      {
        angle = RhinoMath.ToRadians(i_angle);
        return true;
      }
      if (meta.Get(StandardNames.Rhino.SectionAngle, out Angle ghangle))
      {
        angle = ghangle.Radians;
        return true;
      }
      return false;
    }
    /// <summary>
    /// Uses the same clamping as ResolveLineTypeScale, keeping the hatch scale between 1e-9 and
    /// 1e9; an integer 0 becomes 1.0.
    /// </summary>
    private bool ResolveSectionHatchScale(MetaData meta, out double scale)
    {
      if (meta.Get(StandardNames.Rhino.SectionScale, out scale))
      {
        scale = scale.Clip(1e-9, 1e9);
        return true;
      }
      if (meta.Get(StandardNames.Rhino.SectionScale, out int i_scale))
      {
        scale = i_scale.Clip(1, 1000000000);
        return true;
      }
      return false;
    }

    #endregion
  }
}
