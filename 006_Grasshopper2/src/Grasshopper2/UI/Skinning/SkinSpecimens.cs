using System.Collections.Immutable;
using Eto.Drawing;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Primitives;

namespace Grasshopper2.UI.Skinning;

/// <summary>
/// The objects and wires that are drawn in the skin editor.
/// </summary>
sealed class SkinSpecimens
{
  /// <summary>
  /// The width of a default capsule.
  /// </summary>
  public const float CapsuleWidth = 90;

  /// <summary>
  /// The smallest height of a default capsule.
  /// </summary>
  public const float CapsuleHeight = 50;

  /// <summary>
  /// The height of a single row of plugs.
  /// </summary>
  public const float RowHeight = 22;

  SkinSpecimens(Specimen[] specimens, Wire[] wires)
  {
    Specimens = specimens;
    Wires = wires;
  }

  /// <summary>
  /// Gets the objects that are drawn.
  /// </summary>
  public Specimen[] Specimens { get; }

  /// <summary>
  /// Gets the wires that are drawn.
  /// </summary>
  public Wire[] Wires { get; }

  /// <summary>
  /// Finds the unused input of <paramref name="specimen"/> nearest the middle, or failing that the unused output nearest the middle.
  /// </summary>
  /// <param name="specimen">The object to search.</param>
  /// <param name="location">Receives where the plug is.</param>
  /// <param name="isInput">Receives <c>true</c> if the plug is an input.</param>
  /// <returns><c>true</c> if such a plug exists.</returns>
  public bool TryFindFreeGrip(Specimen specimen, out PointF location, out bool isInput)
  {
    int input = FreeGripNearestMiddle(specimen, input: true);
    if (input >= 0)
    {
      location = specimen.InputLocation(input);
      isInput = true;
      return true;
    }

    int output = FreeGripNearestMiddle(specimen, input: false);
    if (output >= 0)
    {
      location = specimen.OutputLocation(output);
      isInput = false;
      return true;
    }

    // With no free plug on either side the location is meaningless and isInput is true only to
    // give the out parameter a value.
    location = default;
    isInput = true;
    return false;
  }

  int FreeGripNearestMiddle(Specimen specimen, bool input)
  {
    int count = input ? specimen.Inputs.Length : specimen.Outputs.Length;
    // The centre index of the plugs; for 3 plugs it is 1, and for 2 plugs 0.5, where both are
    // equally near and the lower index wins because only a strictly nearer one replaces it.
    float middle = 0.5f * (count - 1);
    int result = -1;
    for (int index = 0; index < count; index++)
    {
      if (IsWired(specimen, index, input))
        continue;
      // The strict comparison keeps the first of two equally near plugs.
      if (result < 0 || System.Math.Abs(index - middle) < System.Math.Abs(result - middle))
        result = index;
    }
    return result;
  }

  bool IsWired(Specimen specimen, int index, bool input)
  {
    foreach (var wire in Wires)
    {
      // Inputs are matched against wire targets and outputs against wire sources, since a wire
      // runs from an output into an input.
      if (input
        ? ReferenceEquals(wire.Target, specimen) && wire.InputIndex == index
        : ReferenceEquals(wire.Source, specimen) && wire.OutputIndex == index)
      {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Finds the object drawn with the state shown by <paramref name="variant"/>.
  /// </summary>
  public Specimen Find(PropertyId variant)
  {
    foreach (var specimen in Specimens)
    {
      if (specimen.Variant == variant)
        return specimen;
    }
    return null;
  }

  /// <summary>
  /// Gets the area that all the specimens occupy, including their capsules.
  /// </summary>
  public RectangleF Bounds
  {
    get
    {
      // Starts from the first specimen, so at least one specimen must exist; the union then takes
      // the larger capsule bounds once Layout has run.
      RectangleF result = Specimens[0].Bounds;
      foreach (var specimen in Specimens)
        result = RectangleF.Union(result, specimen.Capsule?.Bounds ?? specimen.Bounds);
      return result;
    }
  }

  /// <summary>
  /// Creates the set of specimens shown in the editor.
  /// </summary>
  public static SkinSpecimens Create()
  {
    // Each specimen shows one display state, and the plug labels are only placeholders that make
    // each plug distinct.
    var idle = new Specimen(PropertyId.None, ShadeKind.Normal, GripKind.Normal,
      location: new PointF(CapsuleHeight, 60), inputs: new[] { "Aa" }, outputs: new[] { "Bb" });
    var hidden = new Specimen(PropertyId.Hidden, ShadeKind.Hidden, GripKind.Normal,
      location: new PointF(CapsuleWidth * 2 + 70, CapsuleHeight + 30), inputs: new[] { "Cc" }, outputs: new[] { "Dd", "Ee" });
    var disabled = new Specimen(PropertyId.Disabled, ShadeKind.Disabled, GripKind.Disabled,
      location: new PointF(CapsuleWidth * 4 + 90, CapsuleHeight), inputs: new[] { "Ff" }, outputs: new[] { "Gg", "Hh", "Jj" });
    var selected = new Specimen(PropertyId.Selected, ShadeKind.NormalSelected, GripKind.Normal,
      location: new PointF(75, 205), inputs: new[] { "Ll", "Mm" }, outputs: new[] { "Nn" });
    var hiddenSelected = new Specimen(PropertyId.Hidden | PropertyId.Selected, ShadeKind.HiddenSelected, GripKind.Normal,
      location: new PointF(275, 220), inputs: new[] { "Pp", "Qq" }, outputs: new[] { "Rr" });
    var disabledSelected = new Specimen(PropertyId.Disabled | PropertyId.Selected, ShadeKind.DisabledSelected, GripKind.Disabled,
      location: new PointF(600, 225), inputs: new[] { "St", "Uv" }, outputs: new[] { "Xx" });
    var tentative = new Specimen(PropertyId.Tentative, ShadeKind.Tentative, GripKind.Tentative,
      location: new PointF(CapsuleWidth * 4 + 40, CapsuleHeight * 7), inputs: new[] { "Kk" }, outputs: new[] { "Šö" });
    var shape = new Specimen(PropertyId.Shape, ShadeKind.Normal, GripKind.Normal,
      location: new PointF(CapsuleWidth + 10, CapsuleHeight * 7), inputs: new[] { "Yy" }, outputs: new[] { "Zz" });

    idle.IconName = "ValueListObject";
    hidden.IconName = "ProtractorObject";
    disabled.IconName = "NumberSliderObject";
    selected.IconName = "ImageSamplerObject";
    hiddenSelected.IconName = "MaterialEditorObject";
    disabledSelected.IconName = "FunctionEditorObject";
    tentative.IconName = "PresetPickerObject";
    shape.IconName = "QuickGraphObject";

    // Only the shape specimen shows the message bar, and it turns on all three kinds so each
    // colour can be judged.
    shape.HasInfoMessage = true;
    shape.HasWarningMessage = true;
    shape.HasErrorMessage = true;

    // Wire indices must lie within the source outputs and target inputs, or Layout fails when
    // placing plugs; several wires share a target input, so those plugs count as used.
    var wires = new[]
    {
      new Wire(idle, 0, hidden, 0, WireKind.Item),
      new Wire(hidden, 0, disabled, 0, WireKind.Twig),
      new Wire(hidden, 1, disabledSelected, 0, WireKind.Tree),
      new Wire(selected, 0, hiddenSelected, 1, WireKind.Twig),
      new Wire(hiddenSelected, 0, disabledSelected, 1, WireKind.Tree),
      new Wire(disabled, 2, disabledSelected, 0, WireKind.Disabled),
      new Wire(shape, 0, hiddenSelected, 1, WireKind.Null),
      new Wire(tentative, 0, disabledSelected, 1, WireKind.Tentative),
    };

    // The order here is the order specimens are searched and drawn in, not the order they were
    // created.
    return new SkinSpecimens(new[] { idle, hidden, disabled, tentative, selected, hiddenSelected, disabledSelected, shape }, wires);
  }

  /// <summary>
  /// Gives every specimen a capsule to paint, and aims the wires at the plugs.
  /// </summary>
  public void Layout(Shape shape)
  {
    if (shape is null)
      throw new System.ArgumentNullException(nameof(shape));

    foreach (var specimen in Specimens)
    {
      // The capsule is built around the specimen rectangle, so Bounds is the inner area and the
      // capsule may be larger.
      var capsule = Capsule.CreateFromInner(shape, specimen.Bounds);
      for (int index = 0; index < specimen.Inputs.Length; index++)
        capsule.AddInputPlug(specimen.InputLocation(index).Y, specimen.GripKind);
      for (int index = 0; index < specimen.Outputs.Length; index++)
        capsule.AddOutputPlug(specimen.OutputLocation(index).Y, specimen.GripKind);

      capsule.HasInfoMessage = specimen.HasInfoMessage;
      capsule.HasWarningMessage = specimen.HasWarningMessage;
      capsule.HasErrorMessage = specimen.HasErrorMessage;

      specimen.Capsule = capsule;
    }

    foreach (var wire in Wires)
      wire.Shape = WireShape.Create(wire.Source.OutputLocation(wire.OutputIndex), wire.Target.InputLocation(wire.InputIndex));
  }

  public sealed class Specimen
  {
    public Specimen(PropertyId variant, ShadeKind kind, GripKind gripKind, PointF location, string[] inputs, string[] outputs)
    {
      Variant = variant;
      Kind = kind;
      GripKind = gripKind;

      // The height grows with the taller plug column; three outputs give 3 × 22 = 66, above the 50
      // minimum, while one or two rows stay at 50.
      int rows = System.Math.Max(inputs.Length, outputs.Length);
      Bounds = new RectangleF(location, new SizeF(CapsuleWidth, System.Math.Max(CapsuleHeight, rows * RowHeight)));

      Inputs = inputs;
      Outputs = outputs;
    }

    public PropertyId Variant { get; }

    public ShadeKind Kind { get; }

    public GripKind GripKind { get; }

    /// <summary>
    /// Gets the place that the capsule is drawn at, in the coordinates of the drawing area.
    /// </summary>
    public RectangleF Bounds { get; }

    public string[] Inputs { get; }

    public string[] Outputs { get; }

    /// <summary>
    /// Gets a value indicating whether the object is tentative.
    /// </summary>
    public bool IsTentative => Kind == ShadeKind.Tentative;

    /// <summary>
    /// Gets a value indicating whether the object is the one that shows the message bar.
    /// </summary>
    public bool IsShapeSpecimen => Variant == PropertyId.Shape;

    /// <summary>
    /// Gets a value indicating whether the object is drawn selected.
    /// </summary>
    public bool IsSelected => (Variant & PropertyId.Selected) != 0;

    /// <summary>
    /// Gets or sets the name of the icon, if any.
    /// </summary>
    public string IconName { get; set; }

    public bool HasInfoMessage { get; set; }

    public bool HasWarningMessage { get; set; }

    public bool HasErrorMessage { get; set; }

    /// <summary>
    /// Gets the drawn capsule. Only available after the specimens have been laid out.
    /// </summary>
    public Capsule Capsule { get; internal set; }

    /// <summary>
    /// Gets the name of the object.
    /// </summary>
    public string Title => IsShapeSpecimen ? "Shared Capsule" : Kind switch
    {
      ShadeKind.Normal => "Normal Object",
      ShadeKind.Hidden => "Hidden Object",
      ShadeKind.Disabled => "Disabled Object",
      ShadeKind.NormalSelected => "Selected Object",
      ShadeKind.HiddenSelected => "Hidden, Selected Object",
      ShadeKind.DisabledSelected => "Disabled, Selected Object",
      ShadeKind.Tentative => "Tentative Object",
      _ => Kind.ToString(),
    };

    /// <summary>
    /// Gets a short explanation of what the object shows.
    /// </summary>
    public string Description => IsShapeSpecimen
      ? "Capsule shape properties: the corner rounding,\nthe slab thickness, and the message bar with its\ninformation, warning and error colours."
      : Kind switch
    {
      ShadeKind.Normal => "An object in its default state:\nvisible, enabled, but not selected.",
      ShadeKind.Hidden => "An object whose shapes are hidden from the viewports.",
      ShadeKind.Disabled => "A disabled, inert object that has been disabled.\nThe translucent overlay de-emphasises the icon.",
      ShadeKind.NormalSelected => "A visible, enabled object that is currently selected.",
      ShadeKind.HiddenSelected => "A selected object with hidden shapes.",
      ShadeKind.DisabledSelected => "A selected but disabled object.\nThe translucent overlay de-emphasises the icon.",
      ShadeKind.Tentative => "An object which does not exist yet.",
      _ => string.Empty,
    };

    public PointF InputLocation(int index) => PlugAt(Bounds.Left, Inputs.Length, index);

    public PointF OutputLocation(int index) => PlugAt(Bounds.Right, Outputs.Length, index);

    PointF PlugAt(float x, int count, int index)
    {
      // The height is split into equal bands, one per plug, with each plug in the middle of its
      // band; with a height of 66 and three plugs they sit 11, 33 and 55 below the top. A side
      // with no plugs would divide by zero, so every specimen needs at least one input and one
      // output.
      float band = Bounds.Height / count;
      return new PointF(x, Bounds.Top + band * (index + 0.5f));
    }
  }

  /// <summary>
  /// A connection drawn between two specimens.
  /// </summary>
  public sealed class Wire
  {
    public Wire(Specimen source, int outputIndex, Specimen target, int inputIndex, WireKind kind)
    {
      Source = source;
      OutputIndex = outputIndex;
      Target = target;
      InputIndex = inputIndex;
      Kind = kind;
    }

    public Specimen Source { get; }

    public int OutputIndex { get; }

    public Specimen Target { get; }

    public int InputIndex { get; }

    public WireKind Kind { get; }

    /// <summary>
    /// A tentative wire never counts as selected, even when an end is.
    /// </summary>
    public bool SourceSelected => Kind != WireKind.Tentative && Source.IsSelected;

    public bool TargetSelected => Kind != WireKind.Tentative && Target.IsSelected;

    public bool IsFullySelected => SourceSelected && TargetSelected;

    /// <summary>
    /// True when exactly one end is selected.
    /// </summary>
    public bool IsHalfSelected => SourceSelected != TargetSelected;

    /// <summary>
    /// Gets the name of the wire colour.
    /// </summary>
    public string Title => Kind switch
    {
      WireKind.Null => "Empty Wire",
      WireKind.Item => "Item Wire",
      WireKind.Twig => "List Wire",
      WireKind.Tree => "Tree Wire",
      WireKind.Disabled => "Disabled Wire",
      WireKind.Tentative => "Tentative Wire",
      _ => Kind.ToString() + " Wire",
    };

    /// <summary>
    /// Gets a short explanation of what the colour indicates.
    /// </summary>
    public string Description => Kind switch
    {
      WireKind.Null => "A connection that carries no data. It is drawn\ndashed so empty wires are easy to spot.",
      WireKind.Item => "A connection carrying a single item.",
      WireKind.Twig => "A connection carrying a single list of items.",
      WireKind.Tree => "A connection carrying multiple lists of items.",
      WireKind.Disabled => "A connection into a disabled object.\nAny data it carries will be ignored\nuntil the source or target is re-enabled.",
      WireKind.Tentative => "Tentative or non-data carrying wires.",
      _ => string.Empty,
    };

    /// <summary>
    /// Gets a note about which ends are selected, or <c>null</c> if neither is.
    /// </summary>
    public string SelectionNote => IsFullySelected
      ? "Both ends are selected."
      : IsHalfSelected
      ? "One end is selected."
      : null;

    public WireShape Shape { get; internal set; }
  }
}
