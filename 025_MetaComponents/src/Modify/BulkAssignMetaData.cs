/*
 * Builds one meta data set from up to twenty optional inputs and attaches it to an optional value.
 * AddInputs puts the value at input index 0 and the meta inputs after it. Each meta input comes
 * from its own factory method, whose Nomen name is one of the shared string constants. Process
 * walks the meta inputs and switches on that same name to choose the standard meta data key. It
 * then merges the result into the value's existing meta data on output 0 and writes the bare meta
 * data to output 1.
 */
using System;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

namespace MetaComponents.Modify;

/// <summary>
/// Bulk Assign component.
/// </summary>
[Author("JordanK"), IoId("00000000-abe6-42a1-b9f7-20d0fd10dc06")]
public sealed class BulkAssignMetaData : ModularComponent
{
  #region (private) fields
  /// <summary>
  /// Each constant does two jobs. It is the Nomen name given to an input by its factory method, and
  /// it is the case label Process matches to pick a meta data key. Renaming one changes both ends,
  /// but editing a literal in only one place would leave that input unmatched and silently ignored.
  /// </summary>
  private const string DisplayColour = "Display Colour";
  private const string DisplaySymbol = "Display Symbol";
  private const string DisplaySize = "Display Size";
  private const string DisplayAngle = "Display Angle";
  private const string DisplayWidth = "Display Width";
  private const string DisplayDashes = "Display Dashes";
  private const string Diffuse = "Display Diffuse";
  private const string Glow = "Display Glow";
  private const string Style = "Display Style";
  private const string ObjectName = "Object Name";
  private const string ObjectColour = "Object Colour";
  private const string ObjectLayer = "Object Layer";
  private const string ObjectState = "Object State";
  private const string PlotColour = "Plot Colour";
  private const string PlotWeight = "Plot Weight";
  private const string PlotDashes = "Plot Dashes";
  private const string PlotScale = "Plot Scale";
  private const string SectionHatch = "Section Hatch";
  private const string SectionAngle = "Section Angle";
  private const string SectionScale = "Section Scale";
  #endregion

  /// <summary>
  /// Initializes a new instance.
  /// </summary>
  public BulkAssignMetaData() : base(new Nomen("Bulk Assign", "Assign a collection of meta data values all at once. Note that each input is optional and can be hidden.", "Data", "Meta", 120, Rank.Normal))
  {
  }

  #region reader/writer
  /// <summary>
  /// Reader constructor.
  /// </summary>
  public BulkAssignMetaData(GrasshopperIO.IReader reader) : base(reader)
  {
  }
  #endregion

  /// <summary>
  /// The Value input must be added first, because Process reads it by index 0 and starts its meta
  /// loop at index 1. The meta inputs after it may appear in any order, since Process matches them
  /// by name rather than by position.
  /// </summary>
  protected override void AddInputs(ModularInputAdder inputs)
  {
    var adder = inputs.RegularAdder;

    // Marked as possibly missing so the component still runs with no value connected, in which
    // case only the Meta Data output gets a value.
    adder.AddGeneric(name: "Value", code: "Vl", info: "Optional value to assign meta data to.", access: Access.Item, requirement: Requirement.MayBeMissing);
    inputs.Add(DisplayColourParameter(), category: DisplayColour, colour: OpenColor.Yellow5);
    inputs.Add(DisplaySymbolParameter(), category: "Point Display", colour: OpenColor.Pink4);
    inputs.Add(DisplaySizeParameter(), category: "Point Display", colour: OpenColor.Pink3);
    inputs.Add(DisplayAngleParameter(), category: "Point Display", colour: OpenColor.Pink2);
    inputs.Add(DisplayWidthParameter(), category: "Curve Display", colour: OpenColor.Grape3);
    inputs.Add(DisplayDashesParameter(), category: "Curve Display", colour: OpenColor.Grape2);
    inputs.Add(DisplayDiffuseParameter(), category: "Surface Display", colour: OpenColor.Violet4);
    inputs.Add(DisplayGlowParameter(), category: "Surface Display", colour: OpenColor.Violet3);
    inputs.Add(DisplayStyleParameter(), category: "Surface Display", colour: OpenColor.Violet2);
    inputs.Add(ObjectNameParameter(), category: "Object Baking", colour: OpenColor.Blue5);
    inputs.Add(ObjectColourParameter(), category: "Object Baking", colour: OpenColor.Blue4);
    inputs.Add(ObjectLayerParameter(), category: "Object Baking", colour: OpenColor.Blue3);
    inputs.Add(ObjectStateParameter(), category: "Object Baking", colour: OpenColor.Blue2);
    inputs.Add(PlotColourParameter(), category: "Object Plotting", colour: OpenColor.Teal5);
    inputs.Add(PlotWeightParameter(), category: "Object Plotting", colour: OpenColor.Teal4);
    inputs.Add(PlotDashesParameter(), category: "Object Plotting", colour: OpenColor.Teal3);
    inputs.Add(PlotScaleParameter(), category: "Object Plotting", colour: OpenColor.Teal2);
    inputs.Add(SectionHatchParameter(), category: "Object Hatching", colour: OpenColor.Lime4);
    inputs.Add(SectionAngleParameter(), category: "Object Hatching", colour: OpenColor.Lime3);
    inputs.Add(SectionScaleParameter(), category: "Object Hatching", colour: OpenColor.Lime2);
  }

  /// <summary>
  /// Every factory method follows this pattern. The Nomen name ties the input to its case in
  /// Process, and UserName is only a display label. Labels repeat across inputs, such as "Colour"
  /// three times and "Scale" twice, so UserName can't be used to tell inputs apart.
  /// </summary>
  private static IParameter DisplayColourParameter()
  {
    var parameter = new ColourParameter(
        new Nomen(
          name: DisplayColour,
          info: "Optional display colour for wire elements.",
          chapter: "Wire Display",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Colour",
      Requirement = Requirement.MayBeMissing
    };
    // Stores a string under the "__icon" key of the parameter's CustomValues. Each factory method
    // stores a different string there.
    parameter.CustomValues.Set("__icon", "AssignDisplayColour");
    return parameter;
  }

  private static IParameter DisplaySymbolParameter()
  {
    // A generic parameter is used because Process accepts either a string or an Int32 for the
    // symbol and rejects any other type.
    var parameter = new GenericParameter(
        new Nomen(
          name: DisplaySymbol,
          info: "Optional display symbol for points.",
          chapter: "Wire Display",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Symbol",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignDisplaySymbol");
    return parameter;
  }

  private static IParameter DisplaySizeParameter()
  {
    // Read in Process as a double and stored unchanged under the display size key.
    var parameter = new NumberParameter(
        new Nomen(
          name: DisplaySize,
          info: "Optional display symbol size for points.",
          chapter: "Wire Display",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Size",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignDisplayRadius");
    return parameter;
  }

  private static IParameter DisplayAngleParameter()
  {
    // Read in Process as an Angle and stored under the symbol angle key.
    var parameter = new AngleParameter(
        new Nomen(
          name: DisplayAngle,
          info: "Optional display symbol angle for points.",
          chapter: "Wire Display",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Angle",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignDisplayAngle");
    return parameter;
  }

  private static IParameter DisplayWidthParameter()
  {
    // Process writes this width under the display stroke key, not under a key named after width.
    var parameter = new NumberParameter(
        new Nomen(
          name: DisplayWidth,
          info: "Optional line width for curves.",
          chapter: "Wire Display",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Width",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignDisplayWidth");
    return parameter;
  }

  private static IParameter DisplayDashesParameter()
  {
    // Generic because Process accepts either a string or a double for the dash pattern.
    var parameter = new GenericParameter(
        new Nomen(
          name: DisplayDashes,
          info: "Optional line pattern for curves.",
          chapter: "Wire Display",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Dashes",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignDisplayDashes");
    return parameter;
  }

  private static IParameter DisplayDiffuseParameter()
  {
    // The Nomen name here comes from the constant Diffuse, whose text is "Display Diffuse", and
    // that text is also the case label in Process.
    var parameter = new ColourParameter(
        new Nomen(
          name: Diffuse,
          info: "Optional diffuse colour for shaded faces.",
          chapter: "Face Display",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Diffuse",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignDisplayDiffuse");
    return parameter;
  }

  private static IParameter DisplayGlowParameter()
  {
    var parameter = new NumberParameter(
        new Nomen(
          name: Glow,
          info: "Optional glow factor for shaded faces.",
          chapter: "Face Display",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Glow",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignDisplayGlow");
    return parameter;
  }

  private static IParameter DisplayStyleParameter()
  {
    // A text parameter, yet Process reads the item as object and accepts either a string or an
    // Int32.
    var parameter = new TextParameter(
        new Nomen(
          name: Style,
          info: "Optional styling for shaded faces.",
          chapter: "Face Display",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Style",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignDisplayStyle");
    return parameter;
  }

  private static IParameter ObjectNameParameter()
  {
    // Process skips null or empty names, so a blank text item adds no name entry.
    var parameter = new TextParameter(
        new Nomen(
          name: ObjectName,
          info: "Optional name for baked objects.",
          chapter: "Baking",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Name",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignBakeName");
    return parameter;
  }

  private static IParameter ObjectColourParameter()
  {
    var parameter = new ColourParameter(
        new Nomen(
          name: ObjectColour,
          info: "Optional colour for baked objects.",
          chapter: "Baking",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Colour",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignBakeColour");
    return parameter;
  }

  private static IParameter ObjectLayerParameter()
  {
    // Unlike the name input, a layer value is stored even when it is an empty string.
    var parameter = new TextParameter(
        new Nomen(
          name: ObjectLayer,
          info: "Optional layer for baked objects.",
          chapter: "Baking",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Layer",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignBakeLayer");
    return parameter;
  }

  private static IParameter ObjectStateParameter()
  {
    var parameter = new TextParameter(
        new Nomen(
          name: ObjectState,
          info: "Optional state for baked objects.",
          chapter: "Baking",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "State",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignBakeState");
    return parameter;
  }

  private static IParameter PlotColourParameter()
  {
    var parameter = new ColourParameter(
        new Nomen(
          name: PlotColour,
          info: "Optional plot colour for baked objects.",
          chapter: "Plotting",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Colour",
      Requirement = Requirement.MayBeMissing
    };
    // This factory alone sets two extra CustomValues entries, "__optional" and "__colour", before
    // the icon entry. The other factory methods set only "__icon".
    parameter.CustomValues.Set("__optional", true);
    parameter.CustomValues.Set("__colour", OpenColor.Pink9);
    parameter.CustomValues.Set("__icon", "AssignPlotColour");
    return parameter;
  }

  private static IParameter PlotWeightParameter()
  {
    var parameter = new NumberParameter(
        new Nomen(
          name: PlotWeight,
          info: "Optional plot weight for baked objects.",
          chapter: "Plotting",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Weight",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignPlotWeight");
    return parameter;
  }

  private static IParameter PlotDashesParameter()
  {
    // Generic because Process accepts a string or a double, the same types as the display dashes
    // input.
    var parameter = new GenericParameter(
        new Nomen(
          name: PlotDashes,
          info: "Optional plot dash style for baked objects.",
          chapter: "Plotting",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Dashes",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignPlotDashes");
    return parameter;
  }

  private static IParameter PlotScaleParameter()
  {
    var parameter = new NumberParameter(
        new Nomen(
          name: PlotScale,
          info: "Optional plot line style scale for baked objects.",
          chapter: "Plotting",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Scale",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignPlotScale");
    return parameter;
  }

  private static IParameter SectionHatchParameter()
  {
    // Although this input is generic, Process reads it as a string rather than testing its type.
    var parameter = new GenericParameter(
        new Nomen(
          name: SectionHatch,
          info: "Optional section hatch for baked objects.",
          chapter: "Sectioning",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Hatch",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignBakeSection");
    return parameter;
  }

  private static IParameter SectionAngleParameter()
  {
    var parameter = new AngleParameter(
        new Nomen(
          name: SectionAngle,
          info: "Optional section hatching angle for baked objects.",
          chapter: "Sectioning",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Angle",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignBakeSectionAngle");
    return parameter;
  }

  private static IParameter SectionScaleParameter()
  {
    var parameter = new NumberParameter(
        new Nomen(
          name: SectionScale,
          info: "Optional section hatching scale for baked objects.",
          chapter: "Sectioning",
          rank: Rank.Normal),
        access: Access.Item)
    {
      UserName = "Scale",
      Requirement = Requirement.MayBeMissing
    };
    parameter.CustomValues.Set("__icon", "AssignBakeSectionScale");
    return parameter;
  }

  /// <summary>
  /// The order here fixes the output indices Process writes to: index 0 is the value with meta data
  /// and index 1 is the meta data alone.
  /// </summary>
  protected override void AddOutputs(ModularOutputAdder outputs)
  {
    var adder = outputs.RegularAdder;
    adder.AddGeneric(name: "Value", code: "Vl", info: "Value with assigned meta data.", access: Access.Item);
    adder.AddMetaData(name: "Meta Data", code: "Md", info: "Meta data instance containing all the specified input values.", access: Access.Item);
  }

  /// <summary>
  /// Starts from an empty meta data set and adds one entry for each meta input that yields an item.
  /// Example: if only Display Size = 3.0 and Object Name = "Wall" have data, output 1 holds two
  /// entries, size 3.0 and name "Wall". If no meta input has data, both outputs still receive the
  /// empty set, output 0 only when a value is connected.
  /// </summary>
  protected override void Process(IDataAccess access)
  {
    var metaData = MetaData.Empty;
    // The loop starts at 1 to skip the Value input at index 0. It runs to CountIn, so every meta
    // input is visited once.
    for (int i = 1; i < access.CountIn; ++i)
    {
      // The switch has no default case, so an input whose name matches none of the constants
      // contributes nothing.
      var parameter = Parameters.Input(i);
      switch (parameter.Nomen.Name)
      {
        case DisplayColour:
          {
            // When GetItem returns false, no entry is added for this key. The colour is converted
            // with ToEto, so the stored value is the Eto colour rather than the input Colour type.
            // The other three colour cases do the same.
            if (access.GetItem(i, out Colour colour))
              metaData += (StandardNames.Display.Colour, colour.ToEto());
            break;
          }
        case DisplaySymbol:
          {
            if (!access.GetItem(i, out object symbol))
              break;

            // Only a string or an Int32 becomes a symbol entry. Any other item, for example a
            // double 2.0, adds an error and no entry. The loop still goes on, so the remaining
            // inputs are assigned as usual.
            if (symbol is string xs)
              metaData += (StandardNames.Display.Symbol, xs);
            else if (symbol is Int32 xi)
              metaData += (StandardNames.Display.Symbol, xi);
            else
              access.AddError("Invalid point symbol value.", $"The '{access.NameIn(i)}' input contains an invalid point display symbol value.");
            break;
          }
        case DisplaySize:
          {
            if (access.GetItem(i, out double size))
              metaData += (StandardNames.Display.Size, size);
            break;
          }
        case DisplayAngle:
          {
            // The angle is stored under the symbol angle key, not a general angle key.
            if (access.GetItem(i, out Angle angle))
              metaData += (StandardNames.Display.SymbolAngle, angle);
            break;
          }
        case DisplayWidth:
          {
            // The value read from the Display Width input is written under the stroke key.
            if (access.GetItem(i, out double width))
              metaData += (StandardNames.Display.Stroke, width);
            break;
          }
        case DisplayDashes:
          {
            if (!access.GetItem(i, out object dashes))
              break;

            // The type test here is double, not Int32. An item that arrives boxed as an Int32
            // therefore falls through to the error branch.
            if (dashes is string xs)
              metaData += (StandardNames.Display.Dashes, xs);
            else if (dashes is double xd)
              metaData += (StandardNames.Display.Dashes, xd);
            else
              access.AddError("Invalid curve dashes value.", $"The '{access.NameIn(i)}' input contains an invalid curve dash pattern value.");
            break;
          }
        case Diffuse:
          {
            // Same conversion as the display colour case, but written under the diffuse key.
            if (access.GetItem(i, out Colour colour))
              metaData += (StandardNames.Display.Diffuse, colour.ToEto());
            break;
          }
        case Glow:
          {
            if (access.GetItem(i, out double glow))
              metaData += (StandardNames.Display.Glow, glow);
            break;
          }
        case Style:
          {
            if (!access.GetItem(i, out object style))
              break;

            // Same string-or-Int32 rule as the symbol case, with its own error message.
            if (style is string xs)
              metaData += (StandardNames.Display.Style, xs);
            else if (style is Int32 xi)
              metaData += (StandardNames.Display.Style, xi);
            else
              access.AddError("Invalid shading style value.", $"The '{access.NameIn(i)}' input contains an invalid shading style value.");

            break;
          }
        case ObjectName:
          {
            // The outer check handles a missing item. The inner IsNullOrEmpty check then drops
            // blank names, so "" adds nothing.
            if (access.GetItem(i, out string name))
            {
              if (!string.IsNullOrEmpty(name))
                metaData += (StandardNames.Rhino.Name, name);
            }

            break;
          }
        case ObjectColour:
          {
            if (access.GetItem(i, out Colour colour))
              metaData += (StandardNames.Rhino.Colour, colour.ToEto());

            break;
          }
        case ObjectLayer:
          {
            // There is no emptiness check here, so an empty string is stored as the layer. The
            // state case behaves the same way.
            if (access.GetItem(i, out string layer))
              metaData += (StandardNames.Rhino.Layer, layer);

            break;
          }
        case ObjectState:
          {
            if (access.GetItem(i, out string state))
              metaData += (StandardNames.Rhino.State, state);

            break;
          }
        case PlotColour:
          {
            // Stored under the plot colour key, which is separate from both the display colour and
            // object colour keys.
            if (access.GetItem(i, out Colour colour))
              metaData += (StandardNames.Rhino.PlotColour, colour.ToEto());

            break;
          }
        case PlotWeight:
          {
            // Plot weight and plot scale are plain doubles stored without any range check.
            if (access.GetItem(i, out double plotWeight))
              metaData += (StandardNames.Rhino.PlotWeight, plotWeight);

            break;
          }
        case PlotDashes:
          {
            if (!access.GetItem(i, out object dashes))
              break;

            // Plot dashes are written under their own plot dashes key, separate from the display
            // dashes key.
            if (dashes is string xs)
              metaData += (StandardNames.Rhino.PlotDashes, xs);
            else if (dashes is double xd)
              metaData += (StandardNames.Rhino.PlotDashes, xd);
            else
              access.AddError("Invalid curve dashes value.", $"The '{access.NameIn(i)}' input contains an invalid curve dash pattern value.");

            break;
          }
        case PlotScale:
          {
            if (access.GetItem(i, out double plotScale))
              metaData += (StandardNames.Rhino.PlotScale, plotScale);

            break;
          }
        case SectionHatch:
          {
            // When GetItem returns false, nothing is added. Unlike the symbol, dashes and style
            // cases, no error is added here.
            if (access.GetItem(i, out string hatch))
              metaData += (StandardNames.Rhino.SectionHatch, hatch);

            break;
          }
        case SectionAngle:
          {
            // The section angle is stored as an Angle, the same way as the display symbol angle.
            if (access.GetItem(i, out Angle angle))
              metaData += (StandardNames.Rhino.SectionAngle, angle);

            break;
          }
        case SectionScale:
          {
            // The double read from the Section Scale input is stored under the section scale key,
            // separate from the plot scale key.
            if (access.GetItem(i, out double sectionScale))
              metaData += (StandardNames.Rhino.SectionScale, sectionScale);

            break;
          }
      }
    }

    // Output 0 is set only when a value is connected and the pear is not null; otherwise it is
    // left unset. The value keeps its own meta data, which is merged with the newly built set
    // using the Overwrite behaviour, with the existing meta passed first.
    if (access.GetIPear(0, out var pear) && pear != null)
      access.SetPear(0, Pear.WithMeta(pear, MetaData.Merge(MergeBehaviour.Overwrite, pear.Meta, metaData)));

    // The Meta Data output is always set, even when it is empty or when errors were added for some
    // inputs.
    access.SetItem(1, metaData);
  }
}
