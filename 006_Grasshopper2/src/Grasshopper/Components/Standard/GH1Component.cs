using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using Eto.Drawing;
using Grasshopper.Components.Special;
using Grasshopper.Data;
using Grasshopper.Diagnostics;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using GrasshopperIO;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Standard;
using Grasshopper.UI;
using Grasshopper.UI.ErrorFeedback;
using Grasshopper.UI.Icon;

namespace Grasshopper.Components.Standard
{
  /// <summary>
  /// A component which wraps Grasshopper 1.0 functionality using interop.
  /// </summary>
  [IoId("00000000-c696-44af-8f1f-44b67ba4e4d0")]
  public sealed class GH1Component : Component
  {
    /// <summary>
    /// <b>This constructor is here for internal Grasshopper purposes only!</b>
    /// </summary>
    public GH1Component() : base(new Nomen("----", "----", "----", "----", 0, Rank.Hidden))
    {
    }

    /// <summary>
    /// <b>This constructor is here for internal Grasshopper purposes only!</b>
    /// </summary>
    public GH1Component(Guid id, object interopComponent, string xml)
      : this()
    {
      this.Grasshopper1Id   = id;
      this.Grasshopper1Xml  = xml;
      this.Grasshopper1Comp = interopComponent;
    }

    /// <inheritdoc />
    public override void Store(IWriter writer)
    {
      writer.Guid128((Location)"Grasshopper1Id", Grasshopper1Id);
      if (!string.IsNullOrWhiteSpace(this.Grasshopper1Name))
        writer.String((Location)"Grasshopper1Name", this.Grasshopper1Name);
      if (!string.IsNullOrWhiteSpace(this.Grasshopper1Xml))
        writer.String((Location)"Grasshopper1Xml", this.Grasshopper1Xml);
      if (this.Grasshopper1Icon != null)
        writer.EtoBitmap((Location)"Grasshopper1Icon", this.Grasshopper1Icon);

      base.Store(writer);
    }

    /// <inheritdoc />
    public GH1Component(IReader reader) : base(reader)
    {
      Grasshopper1Id = reader.Guid128((Location)"Grasshopper1Id");

      if (reader.IsEntry((Location)"Grasshopper1Name"))
        Grasshopper1Name = reader.String((Location)"Grasshopper1Name");
      if (reader.IsEntry((Location)"Grasshopper1Xml"))
        Grasshopper1Xml = reader.String((Location)"Grasshopper1Xml");
      if (reader.IsEntry((Location)"Grasshopper1Icon"))
        Grasshopper1Icon = reader.EtoBitmap((Location)"Grasshopper1Icon");

      try
      {
        // The interop object is resolved through dynamic late binding, so any member missing on
        // the Grasshopper 1.0 side shows up as an exception at run time and lands in the catch
        // below.
        dynamic gh1Interop = Instances.GH1Interop();
        if (gh1Interop == null)
          throw new InvalidProgramException("Grasshopper 1 did not pick up the phone when Grasshopper 2 called.");

        // Stored XML, when present, takes precedence over the bare ID. This presumably carries the
        // instance's state, whereas the ID alone yields a default component.
        if (string.IsNullOrWhiteSpace(Grasshopper1Xml))
          Grasshopper1Comp = gh1Interop.GetComponentInterop(this.Grasshopper1Id);
        else
          Grasshopper1Comp = gh1Interop.GetComponentInterop(this.Grasshopper1Xml);

        if (Grasshopper1Comp == null)
          throw new InvalidProgramException($"Grasshopper claims not to know about a component with ID {Grasshopper1Id}. Maybe it is part of a plug-in which isn't installed?");
      }
      catch (Exception ex)
      {
        var error = new Error("Grasshopper 1.0 Interop Component", ex);
        error.Origin  = "GH1Component.new(IReader)";
        error.ErrorId = new Guid("00000000-9A70-46DA-80CA-211DDE22C16B");
        error.Explanation = "An interop component relies on Grasshopper 1.0 to compute new data. If this bridge cannot be established the component will not run.";
        error.ShowModal();
      }
    }

    /// <inheritdoc />
    protected override IAttributes CreateAttributes() => new GH1ComponentAttributes(this);
    
    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
    }
    
    /// <summary>
    /// The GUID of the Grasshopper 1.0 component represented by this instance.
    /// </summary>
    public Guid Grasshopper1Id { get; }

    /// <summary>
    /// The XML data of the Grasshopper 1.0 component represented by this instance.
    /// </summary>
    public string Grasshopper1Xml { get; }

    /// <summary>
    /// The name of the Grasshopper 1.0 component represented by this instance.
    /// This value can differ from the GH2 component instance name.
    /// </summary>
    public string Grasshopper1Name { get; private set; }

    /// <summary>
    /// The interop object which bridges to the Grasshopper 1.0 component represented by this instance.
    /// </summary>
    public object Grasshopper1Comp { get; }

    /// <summary>
    /// Icon for the Grasshopper 1.0 component represented by this instance.
    /// </summary>
    public Bitmap Grasshopper1Icon { get; private set; }

    /// <inheritdoc />
    protected override IIcon IconInternal => new InteropIcon(this);

    /// <summary>
    /// Forces the GH1 interop object to retrieve the latest input and output signature
    /// from its counterpart in Grasshopper 1.0.
    /// This should only be called when you know that Grasshopper 1.0 is initialised and players
    /// are at their stations.
    /// </summary>
    /// <returns>True on success, false on error.</returns>
    public bool HarvestComponentLayout()
    {
      try
      {
        if (this.Grasshopper1Comp == null)
          throw new InvalidOperationException("Component interop object is missing.");

        // Strings and icon come before inputs and outputs, so if a parameter step throws, the name
        // and icon are already updated while the parameter layout may be only partly matched.
        this.MatchStrings(this.Grasshopper1Comp);
        this.MatchIcon(this.Grasshopper1Comp);
        this.MatchInputs(this.Grasshopper1Comp);
        this.MatchOutputs(this.Grasshopper1Comp);
        return true;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"{nameof(GH1Component)}.{nameof(GH1Component.HarvestComponentLayout)}(), {Grasshopper1Id}");
        return false;
      }
    }

    private void MatchStrings(dynamic interop)
    {
      UserName           = interop.Nick;
      Grasshopper1Name   = interop.Name;
      // The info text always gets a blank line and an interop notice appended.
      ModifyNameAndInfo(interop.Name, interop.Info + Environment.NewLine + Environment.NewLine + "This is a Grasshopper 1.0 interop component.");
    }

    private void MatchIcon(dynamic interop)
    {
      var image = interop.Icon;
      if (image == null)
      {
        this.Grasshopper1Icon = null;
        return;
      }

      // 4736 is only an initial capacity; the stream grows as needed.
      using (var stream = new MemoryStream(4736))
      {
        image.Save(stream, ImageFormat.Png);
        // The read must start at the beginning of the PNG that was just written, otherwise the
        // Bitmap would see an empty stream.
        stream.Position = 0; // Reset stream pointer.

        this.Grasshopper1Icon = new Bitmap(stream);
      }
    }

    private void MatchInputs(dynamic interop)
    {
      int grasshopper1ParameterCount = interop.InputCount;

      // Surplus inputs are trimmed from the end first, so the remaining parameters keep their
      // indices. New ones are then appended at index InputCount, which is exactly the next
      // Grasshopper 1.0 input to mirror.
      while (this.Parameters.InputCount > grasshopper1ParameterCount)
        this.Parameters.RemoveInput(this.Parameters.InputCount - 1);

      while (this.Parameters.InputCount < grasshopper1ParameterCount)
      {
        var interop_i = interop.Input(this.Parameters.InputCount);
        this.Parameters.AddInput(CreateGH2ParameterFromGH1Type(interop_i, out string _));
      }

      // Names and modifiers are re-applied to every input, not just new ones, so parameters kept
      // from an earlier layout also pick up current Grasshopper 1.0 strings.
      for (int i = 0; i < grasshopper1ParameterCount; ++i)
      {
        var interop_i = interop.Input(i);

        string name1 = interop_i.Nick;
        string name2 = interop_i.Name;
        string help2 = interop_i.Info;

        var param = this.Parameters.Input(i);
        param.UserName = name1;
        param.ModifyNameAndInfo(name2, help2);
        ApplyGH1ParameterModifiers(param, interop_i);
      }
    }

    private void MatchOutputs(dynamic interop)
    {
      // Same trim-then-append scheme as MatchInputs. Output indices must line up one-to-one with
      // Grasshopper 1.0 outputs for Process to write results by index.
      int grasshopper1ParameterCount = interop.OutputCount;

      while (this.Parameters.OutputCount > grasshopper1ParameterCount)
        this.Parameters.RemoveOutput(this.Parameters.OutputCount - 1);

      while (this.Parameters.OutputCount < grasshopper1ParameterCount)
      {
        var interop_i = interop.Output(this.Parameters.OutputCount);
        this.Parameters.AddOutput(CreateGH2ParameterFromGH1Type(interop_i, out string _));
      }

      for (int i = 0; i < grasshopper1ParameterCount; ++i)
      {
        var interop_i = interop.Output(i);

        string name1 = interop_i.Nick;
        string name2 = interop_i.Name;
        string help2 = interop_i.Info;

        var param = this.Parameters.Output(i);
        param.UserName = name1;
        param.ModifyNameAndInfo(name2, help2);
        ApplyGH1ParameterModifiers(param, interop_i);
      }
    }

    internal bool HarvestGH2InputDataFromGH1Interop()
    {
      try
      {
        dynamic interop = this.Grasshopper1Comp;
        if (interop == null)
          throw new InvalidOperationException("Component interop object is missing.");

        int count = interop.InputCount;
        // Data can only be copied across index by index, so a count mismatch aborts the whole
        // harvest rather than copying a partial set.
        if (count != this.Parameters.InputCount)
          throw new InvalidOperationException("The input count of this component and its Grasshopper 1.0 equivalent are mismatched.");

        for (int i = 0; i < count; ++i)
          HarvestGH2DataFromGH1Interop(this.Parameters.Input(i), interop.Input(i));

        return true;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"{nameof(GH1Component)}.{nameof(GH1Component.HarvestGH2InputDataFromGH1Interop)}(), {Grasshopper1Id}");
        return false;
      }
    }
    
    /// <summary>
    /// Assigns volatile data from a Grasshopper 2.0 parameter to its Grasshopper 1.0 counterpart.
    /// </summary>
    /// <param name="parameter">Parameter to harvest data from.</param>
    /// <param name="interopParameter">Parameter to harvest data to.</param>
    /// <returns>True on success, false on error.</returns>
    public static bool HarvestGH2DataFromGH1Interop(IParameter parameter, dynamic interopParameter)
    {
      try
      {
        // The Grasshopper 1.0 data becomes this parameter's persistent data, replacing whatever
        // was stored before.
        parameter.PersistentDataWeak = Garden.GH1DictionaryToTree(interopParameter.Data);
        return true;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, $"{nameof(GH1Component)}.{nameof(HarvestGH2DataFromGH1Interop)}(), {interopParameter.Id}");
        return false;
      }
    }

    /// <summary>
    /// Applies Grasshopper 1.0 parameter modifiers to a Grasshopper 2.0 Parameter.
    /// </summary>
    /// <param name="parameter">Parameter to receive new modifiers.</param>
    /// <param name="interopParameter">Parameter containing modifiers.</param>
    public static void ApplyGH1ParameterModifiers(IParameter parameter, dynamic interopParameter)
    {
      // Modifiers come in as one free-form string and are matched by substring, so every keyword
      // is tested on its own and any combination can apply. The type-specific flags are assigned
      // rather than only set, so an absent keyword clears them.
      string gh1Modifiers = interopParameter.Description;
      if (string.IsNullOrWhiteSpace(gh1Modifiers))
        return;
      
      if (gh1Modifiers.Contains("hidden"))
        parameter.Preview = ObjectPreview.Hidden;
      if (gh1Modifiers.Contains("optional"))
        parameter.Requirement = Requirement.MayBeMissing;

      if (gh1Modifiers.Contains("graft"))
        parameter.Modifiers = parameter.Modifiers.WithGrafting();
      if (gh1Modifiers.Contains("flatten"))
        parameter.Modifiers = parameter.Modifiers.WithFlatten();
      if (gh1Modifiers.Contains("reverse"))
        parameter.Modifiers = parameter.Modifiers.WithReverse();
      if (gh1Modifiers.Contains("simplify"))
        parameter.Modifiers = parameter.Modifiers.WithSimplify();

      // The "unitcurve" and "unitsurface" checks are separate because "unitcurve" does not contain
      // "unitsurface" and vice versa. "invertbool" and "unitvector" only affect the matching
      // parameter types.
      if (parameter is BooleanParameter boolean)
        boolean.NegateValues = gh1Modifiers.Contains("invertbool");
      if (parameter is VectorParameter vector)
        vector.NormaliseValues = gh1Modifiers.Contains("unitvector");
      if (parameter is CurveParameter curve)
        curve.NormaliseDomains = gh1Modifiers.Contains("unitcurve");
      if (parameter is SurfaceParameter surface)
        surface.NormaliseDomains = gh1Modifiers.Contains("unitsurface");
    }

    /// <summary>
    /// Creates a Grasshopper 2.0 Parameter from a Grasshopper 1.0 Parameter type string.
    /// </summary>
    /// <param name="interopParameter">A Grasshopper 1.0 Parameter.</param>
    /// <param name="message">A message string if any messages are produced during conversion, or null.</param>
    /// <returns>A Grasshopper 2.0 Parameter.</returns>
    public static IParameter CreateGH2ParameterFromGH1Type(dynamic interopParameter, out string message)
    {
      string gh1type = interopParameter.Type;
      message = null;

      // Matching is case-insensitive. "subd", "brep" and "surface" all map onto the surface
      // parameter. Any type that has no direct counterpart still yields a usable parameter, and
      // message explains the substitution.
      switch (gh1type.ToLowerInvariant())
      {
        // Primitives
        case "bool":     return new BooleanParameter();
        case "int":      return new IntegerParameter();
        case "double":   return new NumberParameter();
        case "string":   return new TextParameter();
        case "interval": return new IntervalParameter();
        case "datetime": return new DateTimeParameter();
        // Special
        case "colour":   return new ColourParameter();
        case "path":     return new PathParameter();
        case "guid":     return new GuidParameter();
        case "culture":  return new LanguageParameter();
        // Geometry
        case "point3d":    return new Point3Parameter();
        case "vector3d":   return new VectorParameter();
        case "plane":      return new PlaneParameter();
        case "transform":  return new TransformParameter();
        case "line":       return new LineParameter();
        case "circle":     return new CircleParameter();
        case "arc":        return new ArcParameter();
        case "rectangle":  return new RectangleParameter();
        case "curve":      return new CurveParameter();
        case "box":        return new BoxParameter();
        case "subd":
        case "brep":
        case "surface":    return new SurfaceParameter();
        case "mesh":       return new MeshParameter();
        case "meshface":   return new MeshFacetParameter();
        case "generic":    return new GenericParameter();
        // Special cases.
        case "geometry":   
          message = "Geometry parameters no longer exist in Grasshopper 2.0, this functionality is now covered by the generic parameter.";
          return new GenericParameter();
        case "field":      
          message = "Fields in Grasshopper 1.0 and 2.0 are not compatible.";
          return new GenericParameter();
        case "group":
          message = "The Grasshopper 1.0 'group' data type has been succeeded by the 'Tuple' type, which is not strictly speaking compatible.";
          return new TupleParameter();
        case "filepath":
          message = "File paths are presently not supported as separate data types in Grasshopper 2.0.";
          return new GenericParameter();
        case "interval2":
          message = "Grasshopper 2.0 no longer supports two-dimensional intervals.";
          return new GenericParameter();
        case "latlon":
          message = "Grasshopper 2.0 no longer supports the latitude-longitude coordinate data type.";
          return new GenericParameter();
        // Catchall
        default: 
          message = "Unknown parameter type '" + gh1type + "', a Generic parameter will be substituted.";
          return new GenericParameter();
      }
    }

    /// <summary>
    /// Upgrades a native Grasshopper 1.0 parameter to a Grasshopper 2.0 native.
    /// 
    /// These routines could in deed be extension methods, but they have been left
    /// inside a Component class to maintain some semblance of structure.
    /// </summary>
    /// <param name="gh1Parameter">Grasshopper 1.0 parameter instance.</param>
    /// <param name="gh2Parameter">New Grasshopper 2.0 parameter instance.</param>
    /// <returns>True on upgrade success, false on failure.</returns>
    public static bool UpgradeFromGH1Parameter(object gh1Parameter, IParameter gh2Parameter)
    {
      dynamic gh1Interop = Instances.GH1Interop();
      var gh1Parameter1 = gh1Interop.GetParameterInterop(gh1Parameter);
      // This holds the success flag from the data harvest, not a parameter. Modifiers are applied
      // even when the harvest failed.
      var gh2Parameter1 = GH1Component.HarvestGH2DataFromGH1Interop(gh2Parameter, gh1Parameter1);
      GH1Component.ApplyGH1ParameterModifiers(gh2Parameter, gh1Parameter1);
      return gh2Parameter1;
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      dynamic gh1com = this.Grasshopper1Comp;
      if (gh1com == null)
      {
        access.AddError("Missing Interop Object", "The bridge which links this component to its Grasshopper 1.0 counterpart is missing.");
        return;
      }

      // Grasshopper 2.0 trees are slightly different in that they don't enforce tree consistency.
      // We could make sure to pass Grasshopper 1.0 a consistent tree (i.e. one with equal paths at each level), but we won't.
      // If Grasshopper 1.0 complains that a tree is misshapen, we'll return an error instead.
      var trees = new Dictionary<string, object[]>[this.Parameters.InputCount];
      for (int i = 0; i < trees.Length; i++)
      {
        access.GetITree(i, out var tree);
        // A missing input tree is sent as an empty tree, so every input index always gets a
        // dictionary.
        trees[i] = (tree ?? Garden.TreeEmpty()).TreeToGH1Dictionary();
      }

      // Inputs go to Grasshopper 1.0 as one path-to-items dictionary per input, in input order. On
      // success, outputs[i] is written to output i, so this relies on MatchOutputs having made the
      // output count equal the Grasshopper 1.0 output count.
      if (!gh1com.Iterate(trees, out Dictionary<string, object[]>[] outputs))
        access.AddError("Failed Computation", "Something went wrong in this process. Sorry, I don't know more at the moment.");
      else
      {
        for (int i = 0; i < outputs.Length; i++)
        {
          var tree = outputs[i].GH1DictionaryToTree();
          access.SetTree(i, tree);
        }
      }
    }
    
    private sealed class InteropIcon : AbstractIcon
    {
      public InteropIcon(GH1Component component) : base(IconType.Code)
      {
        this.Component = component;
      }

      private GH1Component Component { get; }

      protected override void DrawInternal(IconContext context)
      {
        // When there is no stored icon, a "?" is drawn instead, so components that failed to load
        // stay identifiable.
        var image = this.Component?.Grasshopper1Icon;
        if (image == null)
        {
          context.Context.Graphics.DrawCenteredText(context.Frame.Center,
            StandardFonts.Serif(FontSize.Large), context.Background.Contrast(.8f), "?");
        }
        else
        {
          context.Context.Graphics.DrawImage(image, context.Frame);
        }
      }
    }
  }
}
