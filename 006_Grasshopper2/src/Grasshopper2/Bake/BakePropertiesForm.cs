/*
 * Shows a dialog that edits the property overrides and meta-data usage flags for one bake key, and
 * closes with a BakeContext on OK or with null on Cancel. The constructor builds one control per
 * override from the incoming UserPattern and stacks them with icons and dividers. Each optional
 * override sits in an EnabledControl whose inner control starts enabled only when the pattern
 * holds a value for it. The meta-data flags live in _currentMeta and are mirrored onto the
 * tri-state 'Apply meta data' check box: plain clicks set all or none of the flags, and its
 * right-click menu toggles single flags. CurrentUserPattern is rebuilt from the controls on every
 * read, so it reflects whatever the dialog shows at that moment.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Rhino;
using Rhino.DocObjects;

using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.ColourPicker;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Slider;

namespace Grasshopper2.Bake {
  /// <summary>
  /// Represents a dialog to bake objects.
  /// </summary>
  internal sealed class BakePropertiesForm : Dialog<BakeContext> {
    private readonly CheckBox _apply;
    private readonly CheckBox _embed;
    private readonly TextBox _name;
    private readonly DropDown _mode;
    private readonly DropDown _layer;
    private readonly CheckBox _group;
    private readonly EnabledControl<ColourLabel> _objectColour;
    private readonly EnabledControl<SliderControl> _lineWeight;
    private readonly EnabledControl<ColourLabel> _plotColour;
    private readonly EnabledControl<DropDown> _lineType;
    private readonly EnabledControl<DropDown> _sectionHatch;
    private readonly EnabledControl<SliderControl> _sectionAngle;
    private readonly EnabledControl<SliderControl> _sectionScale;
    /// <summary>
    /// Backing store for CurrentMetaPattern. The check and embed handlers write it directly, while
    /// the Toggle methods go through the property setter so the 'Apply meta data' box is refreshed.
    /// </summary>
    private MetaPattern _currentMeta;

    // -------------------------------------------------------------------------------------------

    /// <summary>
    /// Initializes a new instance of the <see cref="BakePropertiesForm"/> class.
    /// </summary>
    public BakePropertiesForm(string key, UserPattern user, MetaPattern meta) {
      // A null key is stored as an empty string, so BakeKey and the BakeContext built on OK never
      // see null.
      BakeKey = key ?? string.Empty;

      Title = "Baking Overrides";
      ShowInTaskbar = false;
      Resizable = true;
      Width = 250;

      _apply = CreateCheck("Apply meta data", "Apply object property overrides specified in meta data. Right click to set specific overrides.", false);
      // Maps the incoming flags onto the three check states: all set gives checked, some set gives
      // the indeterminate null state, and none set gives unchecked. This is the same rule the
      // CurrentMetaPattern setter applies.
      if (meta.SomeSet && !meta.AllSet) { _apply.Checked = null; } else { _apply.Checked = meta.AllSet; }
      // MouseDown is hooked so a right click can open the per-flag menu instead of toggling the
      // box.
      _apply.MouseDown += AppendMetaMouseDownHandler;
      _apply.CheckedChanged += AppendMetaCheckedHandler;
      _embed = CreateCheck("Embed meta data", "Embed Grasshopper meta data as Rhino user data.", meta.Embed);
      _embed.CheckedChanged += EmbedMetaCheckedHandler;
      _name = CreateName(user.Name);
      _mode = CreateMode(user.Mode);
      _layer = CreateLayer(user.Layer);
      _group = CreateCheck("Group shapes", "Group all baked objects.", user.Group);
      _objectColour = CreateObjectColour(user.Colour);
      _lineType = CreateLineType(user.LineType);
      _lineWeight = CreateLineWeight(user.PlotWeight);
      _plotColour = CreatePlotColour(user.PlotColour);
      _sectionHatch = CreateSectionHatch(user.SectionHatch);
      _sectionAngle = CreateSectionAngle(user.SectionAngle);
      _sectionScale = CreateSectionScale(user.SectionScale);

      // Single vertical stack holding every row; the Add and Divider local functions below append
      // to it in call order, so the order of the calls is the order on screen.
      var stack = new StackLayout {
        Padding = 5,
        Spacing = 2,
        Orientation = Orientation.Vertical,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        HorizontalContentAlignment = HorizontalAlignment.Stretch
      };
      // Icon names are resolved by the Add helper; a blank name would give a row with no icon.
      Add("BakeApplyMetaData", _apply); Add("BakeEmbedMetaData", _embed); Divider();
      Add("BakeObjectName", _name); Add("BakeObjectMode", _mode); Add("BakeObjectLayer", _layer); Add("BakeObjectGroup", _group); Divider();
      Add("BakeObjectColour", _objectColour); Divider();
      Add("BakeLineType", _lineType); Add("BakePlotColour", _plotColour); Add("BakeLineWeight", _lineWeight); Divider();
      Add("BakeSectionHatch", _sectionHatch); Add("BakeSectionAngle", _sectionAngle); Add("BakeSectionScale", _sectionScale);

      // Associate the slider bundles
      _lineWeight.HostedControl.Slider.Bundle.Associate(_sectionAngle.HostedControl.Slider);
      _lineWeight.HostedControl.Slider.Bundle.Associate(_sectionScale.HostedControl.Slider);

      var cancel = new Button { Text = "Cancel" };
      var ok = new Button { Text = "OK" };
      var commands = new StackLayout {
        Padding = 0,
        Spacing = 5,
        Orientation = Orientation.Horizontal,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        HorizontalContentAlignment = HorizontalAlignment.Right
      };
      commands.Items.Add(new StackLayoutItem(cancel, false));
      commands.Items.Add(new StackLayoutItem(ok, false));
      // The button row is appended after all property rows, so it always sits at the bottom of the
      // stack.
      stack.Items.Add(new StackLayoutItem(commands, false));
      ok.Click += AcceptHandler;
      // Closing with null gives callers a null result on Cancel, which is distinct from the
      // BakeContext produced by OK.
      cancel.Click += (_, _) => Close(null);
      Content = stack;

      OriginalUserPattern = user;
      OriginalMetaPattern = meta;
      // Assigned through the setter rather than the field, so _apply is set again from the same
      // all/some/none rule.
      CurrentMetaPattern = meta;

      void Add(string? icon, Control control) {
        IIcon? i = null;
        // A null or whitespace name leaves the icon null rather than looking it up.
        if (!string.IsNullOrWhiteSpace(icon)) { i = AbstractIcon.FromName(icon); }
        stack.Items.Add(new StackLayoutItem(new ControlWithIcon(i, control, true), false));
      }

      void Divider() {
        // A one-pixel-high label with a grey background acts as a horizontal separator line.
        var line = new Label { Height = 1, BackgroundColor = OpenColor.Gray6 };
        stack.Items.Add(new StackLayoutItem(line, false));
      }
    }

    // -------------------------------------------------------------------------------------------
    // CHECKED
    // -------------------------------------------------------------------------------------------

    private void AppendMetaCheckedHandler(object? sender, EventArgs e) {
      // The indeterminate state (Checked is null) is ignored, so the current mix of flags is kept
      // until the box becomes plainly checked or unchecked.
      if (_apply.Checked is bool apply) {
        if (apply) {
          // Checking replaces the pattern with one that has every flag on, keeping the embed
          // choice from _embed; nothing changes if all flags are already set. The field is written
          // rather than the property, so _apply is not set again from inside its own
          // CheckedChanged handler.
          if (!CurrentMetaPattern.AllSet) { _currentMeta = new MetaPattern(true, _embed.Checked ?? false); }
        } else {
          // Unchecking clears every flag in the same way, but only when at least one flag is set.
          if (CurrentMetaPattern.SomeSet) { _currentMeta = new MetaPattern(false, _embed.Checked ?? false); }
        }
      }
    }

    private void AppendMetaMouseDownHandler(object? sender, MouseEventArgs e) {
      // Only the alternate (right) button opens the menu. Marking the event handled stops that
      // click from toggling the box, while other buttons are left unhandled and toggle it as
      // usual.
      if (e.Buttons != MouseButtons.Alternate) { e.Handled = false; return; } else { e.Handled = true; }

      var menu = new ContextMenu();
      // Each item shows the current value of its flag and, when picked, calls a Toggle method that
      // flips that flag and reassigns CurrentMetaPattern, which updates the tri-state box.
      menu.AddItem(Cmd.CreateCheck("Apply Object Name", "Assign the object name from the 'Rhino.Name' meta datum.", CurrentMetaPattern.UseName,
        (_, _) => ToggleName()));
      menu.AddItem(Cmd.CreateCheck("Process Name", "Post process the object name by inserting meta data values at {key} placeholders.", CurrentMetaPattern.ProcessName,
        (_, _) => ToggleProcess()));
      menu.AddSeparator();
      menu.AddItem(Cmd.CreateCheck("Apply Layer", "Assign the object layer from the 'Rhino.Layer' meta datum.", CurrentMetaPattern.UseLayer,
        (_, _) => ToggleLayer()));
      menu.AddItem(Cmd.CreateCheck("Apply Mode", "Assign the object mode from the 'Rhino.Locked' or 'Rhino.Hidden' meta data.", CurrentMetaPattern.UseMode,
        (_, _) => ToggleMode()));
      menu.AddSeparator();
      menu.AddItem(Cmd.CreateCheck("Apply Display Colour", "Assign the object colour from the 'Rhino.Colour' meta datum.", CurrentMetaPattern.UseColour,
        (_, _) => ToggleObjectColour()));
      menu.AddItem(Cmd.CreateCheck("Apply Display Density", "Assign the object wireframe density from the 'Rhino.Density' meta datum.", CurrentMetaPattern.UseWireDensity,
        (_, _) => ToggleWireDensity()));
      menu.AddSeparator();
      menu.AddItem(Cmd.CreateCheck("Apply Line Type", "Assign the object line type from the 'Rhino.LineType' meta datum.", CurrentMetaPattern.UseLineType,
        (_, _) => ToggleLineType()));
      menu.AddItem(Cmd.CreateCheck("Apply Plot Colour", "Assign the object plotting colour from the 'Rhino.Plot____' meta data.", CurrentMetaPattern.UsePlotColour,
        (_, _) => TogglePlotColour()));
      menu.AddItem(Cmd.CreateCheck("Apply Section Hatch", "Assign the object section hatch properties from the 'Rhino.Section____' meta data.", CurrentMetaPattern.UseSectionHatch,
        (_, _) => ToggleSectionHatch()));
      menu.Show(_apply);
    }

    private void EmbedMetaCheckedHandler(object? sender, EventArgs e) {
      // An indeterminate embed state leaves the stored Embed value unchanged.
      if (_embed.Checked is bool embed) { _currentMeta.Embed = embed; }
    }

    private void AcceptHandler(object? sender, EventArgs e) {
      // CurrentUserPattern and CurrentMetaPattern are read at the moment OK is clicked, so the
      // result captures the final state of every control.
      var context = new BakeContext(BakeKey, Guid.Empty, RhinoDoc.ActiveDoc,
        null, CurrentUserPattern, CurrentMetaPattern);
      Close(context);
    }

    // -------------------------------------------------------------------------------------------
    // STATIC CREATE
    // -------------------------------------------------------------------------------------------

    private static TextBox CreateName(string? name) {
      var text = new TextBox() {
        Text = name ?? string.Empty,
        TextAlignment = TextAlignment.Center,
        PlaceholderText = "Object Name",
        ToolTip = "Name of baked objects. Use {key} notation to insert meta data values into the name."
      };
      return text;
    }
    private static DropDown CreateMode(ObjectMode? mode) {
      // The option order must match Rhino's ObjectMode values Normal, Hidden and Locked (0, 1, 2),
      // because the mode is cast straight to SelectedIndex here and cast back in
      // CurrentUserPattern.
      string[] options = ["Normal", "Hidden", "Locked"];
      var drop = new DropDown() {
        DataStore = options, ToolTip = "Mode of baked objects.",
        SelectedIndex = (int)(mode ?? ObjectMode.Normal)
      };
      return drop;
    }

    private static DropDown CreateLayer(string? layerName) {
      // Index 0 means 'use the active layer' and index 1 is a visual divider, so real layers start
      // at index 2. CurrentUserPattern maps index 0 back to a null layer.
      var options = new List<string>(){ "Active Layer", "————————————" };
      var index = 0; // Default to active layer
      var document = RhinoDoc.ActiveDoc;
      if (document is not null) {
        foreach (var layer in document.Layers) {
          options.Add(layer.FullPath);
          // The match is an exact string comparison on the full path. A null or unknown name
          // leaves index 0, and if several layers match, the last one wins.
          if (layer.FullPath.Equals(layerName)) { index = options.Count - 1; }
        }
      }
      return new DropDown() { DataStore = options, SelectedIndex = index, ToolTip = "Layer of baked objects." };
    }

    private static EnabledControl<ColourLabel> CreateObjectColour(System.Drawing.Color? colour) {
      // Pink is only a placeholder shown while the label is disabled; the getter ignores the
      // colour unless the control is enabled.
      var c = OpenColor.Pink8;
      if (colour.HasValue) { c = colour.Value.ToEto(); }

      var label = new ColourLabel(c) {
        Enabled = colour.HasValue,
        ToolTip = "Display colour of baked objects. If not set, the layer controls the object colour."
      };
      return new EnabledControl<ColourLabel>(label, true, "Assign a custom colour to objects to override the layer colour.");
    }

    private static EnabledControl<ColourLabel> CreatePlotColour(System.Drawing.Color? colour) {
      var c = Colors.Black;
      if (colour.HasValue) { c = colour.Value.ToEto(); }

      var label = new ColourLabel(c) {
        Enabled = colour.HasValue,
        ToolTip = "Plot colour of baked objects. If not set, the layer controls the plot colour."
      };
      return new EnabledControl<ColourLabel>(label, true, "Assign a custom plotting colour to objects to override the layer plotting colour.");
    }

    private static EnabledControl<DropDown> CreateLineType(int? lineTypeIndex) {
      // An unknown or null line type code leaves index 0, which shows 'Inherit From Layer'.
      var index = 0;
      var options = new List<string>() {
        "Inherit From Layer",
        "————————————",
        "Solid",
        "Hidden",
        "Border",
        "Center",
        "Dash Dot",
        "Dash",
        "Dot",
      };

      if (lineTypeIndex is not null) {
        // Maps stored line type codes to list positions, skipping the divider at index 1. The
        // switch in CurrentUserPattern is the inverse table, so both must be edited together: a
        // stored -8 selects index 4, and the getter maps index 4 back to -8. A stored -2 selects
        // index 0, which the getter turns into null.
        switch (lineTypeIndex) {
          case -2: index = 0; break;
          case -1: index = 2; break;
          case -4: index = 3; break;
          case -8: index = 4; break;
          case -7: index = 5; break;
          case -6: index = 6; break;
          case -5: index = 7; break;
          case -9: index = 8; break;
        }
      }
      var drop = new DropDown() {
        Enabled = lineTypeIndex is not null,
        DataStore = options, SelectedIndex = index,
        ToolTip = "Line type of baked objects."
      };
      return new EnabledControl<DropDown>(drop, true, "Assign a custom line type to objects to override the layer line type.");
    }

    private static EnabledControl<SliderControl> CreateLineWeight(double? weight) {
      var lowerLimit = decimal.Zero;
      var cachedLimit = decimal.Zero;
      var upperLimit = new decimal(2);
      var precision = 2;
      // The range 0..2 is widened to include a stored weight rather than clamping it. For example,
      // a weight of 3.5 raises the upper limit to 3.5, and -1 lowers the lower limit to -1. The
      // precision DecimalPrecision reports is clipped into 2..4.
      if (weight is not null) {
        cachedLimit = (decimal)weight;
        lowerLimit = Math.Min(lowerLimit, cachedLimit);
        upperLimit = Math.Max(upperLimit, cachedLimit);
        precision = cachedLimit.DecimalPrecision().Clip(2, 4);
      }
      var slider = new SliderControl() {
        Enabled = weight is not null,
        Slider = { GripColour = OpenColor.Gray2, GripDisplay = GripShape.Bar }
      };
      slider.Slider.SetLimits(new(precision, cachedLimit, lowerLimit, upperLimit));
      // Zero gets a named preset so the hairline weight can be picked directly.
      slider.Slider.AddPreset(decimal.Zero, name: "Hairline");

      return new EnabledControl<SliderControl>(slider, true, "Assign a custom plotting weight to objects to override the layer plot weight.");
    }

    private static EnabledControl<DropDown> CreateSectionHatch(int? sectionHatch) {
      var index = 0;
      var options = new List<string>() {
        "Inherit From Layer",
        "Inherit From Plane",
        "————————————",
        "Solid",
        "Single",
        "Double",
        "Triple",
        "Dashed",
        "Rectangular",
        "Triangular",
        "Crosses",
        "Squares",
      };

      if (sectionHatch is not null) {
        // Same kind of table as the line type: int.MinValue and the value one above it select the
        // two 'Inherit' entries, -1..-9 select indices 3..11, and index 2 is the divider. The
        // getter at the end of the file holds the inverse mapping.
        switch (sectionHatch) {
          case int.MinValue: index = 0; break;
          case -2147483647: index = 1; break;
          case -1: index = 3; break;
          case -2: index = 4; break;
          case -3: index = 5; break;
          case -4: index = 6; break;
          case -5: index = 7; break;
          case -6: index = 8; break;
          case -7: index = 9; break;
          case -8: index = 10; break;
          case -9: index = 11; break;
        }
      }
      var drop = new DropDown() {
        Enabled = sectionHatch is not null,
        DataStore = options, SelectedIndex = index,
        ToolTip = "Section hatch pattern of baked objects."
      };
      return new EnabledControl<DropDown>(drop, true, "Assign a custom section hatch fill to override the default hatch.");
    }

    private static EnabledControl<SliderControl> CreateSectionAngle(Angle? angle) {
      var lowerLimit = decimal.Zero;
      var cachedLimit = decimal.Zero;
      var upperLimit = new decimal(360);
      var precision = 0;
      if (angle is not null) {
        // Unlike the line weight, a stored angle is clamped into 0..360 instead of widening the
        // range, so 400° would show as 360°. Precision is clipped into 0..2 digits.
        cachedLimit = (decimal)angle.Value.Degrees;
        cachedLimit = cachedLimit.Clip(lowerLimit, upperLimit);
        precision = cachedLimit.DecimalPrecision().Clip(0, 2);
      }
      var slider = new SliderControl() {
        Enabled = angle is not null,
        Slider = { Format = "{0}°", GripColour = OpenColor.Yellow7, GripDisplay = GripShape.Bar }
      };
      slider.Slider.SetLimits(new(precision, cachedLimit, lowerLimit, upperLimit));
      slider.Slider.AddPreset(decimal.Zero, name: "None");
      slider.Slider.AddPreset(new decimal(360), name: "Full");
      slider.Slider.AddPreset(new decimal(180), name: "Half");

      return new EnabledControl<SliderControl>(slider, true, "Assign a custom section hatch angle in degrees. This is only relevant if the 'Section Hatch' is a per-object value.");
    }

    private static EnabledControl<SliderControl> CreateSectionScale(double? scale) {
      // The lower limit is 1 × 10^-3, that is 0.001, so the scale can never reach zero. The
      // default shown is 1.
      var lowerLimit = new decimal(1, 0, 0, false, 3);
      var cachedLimit = decimal.One;
      var upperLimit = new decimal(10);
      var precision = 2;
      if (scale is not null) {
        cachedLimit = (decimal)scale;
        // The stored scale is clamped into 0.001..10 while the precision stays at 2, so a value
        // like 25 would show as 10.
        cachedLimit = cachedLimit.Clip(lowerLimit, upperLimit);
      }
      var slider = new SliderControl() {
        Enabled = scale is not null,
        Slider = { Format = "×{0}", GripColour = OpenColor.Orange5, GripDisplay = GripShape.Label }
      };
      slider.Slider.SetLimits(new(precision, cachedLimit, lowerLimit, upperLimit));


      return new EnabledControl<SliderControl>(slider, true, "Assign a custom section hatch scale. This is only relevant if the 'Section Hatch' is a per-object value.");
    }

    private static CheckBox CreateCheck(string text, string tooltip, bool @checked) {
      var check = new CheckBox {
        Text = text,
        ToolTip = tooltip,
        Checked = @checked
      };
      return check;
    }

    // -------------------------------------------------------------------------------------------
    // PROPERTIES
    // -------------------------------------------------------------------------------------------

    /// <summary>
    /// Gets the bake key to customize.
    /// </summary>
    public string BakeKey { get; }

    /// <summary>
    /// Gets the UserPattern supplied at form construction.
    /// </summary>
    public UserPattern OriginalUserPattern { get; }

    /// <summary>
    /// Gets the MetaPattern supplied at form construction.
    /// </summary>
    public MetaPattern OriginalMetaPattern { get; }

    /// <summary>
    /// Gets the current stateful UserPattern as describes by this form.
    /// </summary>
    public UserPattern CurrentUserPattern {
      get {
        var pattern = new UserPattern();

        // A blank or whitespace name leaves Name unset instead of storing an empty string.
        if (!string.IsNullOrWhiteSpace(_name.Text)) { pattern.Name = _name.Text; }
        pattern.Mode = (ObjectMode)_mode.SelectedIndex;
        pattern.Group = _group.Checked ?? false;
        // Index 0 is 'Active Layer' and becomes null; any other selection stores the selected
        // entry's text as the layer path.
        if (_layer.SelectedIndex == 0) { pattern.Layer = null; } else { pattern.Layer = (string)_layer.SelectedValue; }


        // Disabled overrides are simply not written, so the new pattern keeps its defaults for
        // them. The colour is the average of the label's values, converted back to a
        // System.Drawing colour.
        if (_objectColour.IsEnabled) { pattern.Colour = _objectColour.HostedControl.Values.Average.ToGdi(); }
        if (_plotColour.IsEnabled) { pattern.PlotColour = _plotColour.HostedControl.Values.Average.ToGdi(); }
        // The inverse of the table in CreateLineType. 'Inherit From Layer' (0), the divider (1)
        // and any other index give null.
        if (_lineType.IsEnabled) { pattern.LineType = _lineType.HostedControl.SelectedIndex switch { 2 => -1, 3 => -4, 4 => -8, 5 => -7, 6 => -6, 7 => -5, 8 => -9, _ => null }; }
        if (_lineWeight.IsEnabled) { pattern.PlotWeight = (double)_lineWeight.HostedControl.Values.Average; }
        // The inverse of the table in CreateSectionHatch. The divider at index 2 falls through to
        // null.
        if (_sectionHatch.IsEnabled) { pattern.SectionHatch = _sectionHatch.HostedControl.SelectedIndex switch { 0 => int.MinValue, 1 => -2147483647, 3 => -1, 4 => -2, 5 => -3, 6 => -4, 7 => -5, 8 => -6, 9 => -7, 10 => -8, 11 => -9, _ => null }; }
        // A scale of exactly 1 is treated as no override even when the control is enabled. For
        // example, enabling the slider but leaving it at ×1 leaves SectionScale unset.
        if (_sectionScale.IsEnabled && _sectionScale.HostedControl.Values.Average != decimal.One) { pattern.SectionScale = (double)_sectionScale.HostedControl.Values.Average; }
        // Likewise, an angle of exactly 0° is never written, even when enabled.
        if (_sectionAngle.IsEnabled && _sectionAngle.HostedControl.Values.Average != decimal.Zero) { pattern.SectionAngle = Angle.FromDegrees((double)_sectionAngle.HostedControl.Values.Average); }

        return pattern;
      }
    }

    /// <summary>
    /// Gets the current MetaPattern describing how to use meta data.
    /// </summary>
    public MetaPattern CurrentMetaPattern {
      get { return _currentMeta; }
      // Writing through this setter also re-syncs the 'Apply meta data' box: all flags set gives
      // checked, some gives indeterminate (null), and none gives unchecked.
      private set {
        _currentMeta = value;
        if (_currentMeta.AllSet) { _apply.Checked = true; return; }
        if (_currentMeta.SomeSet) { _apply.Checked = null; return; }
        _apply.Checked = false;
      }
    }

    /// <summary>
    /// Each Toggle method reads the pattern, flips one flag and assigns it back through the setter.
    /// The assignment is what refreshes the check box, so writing the flag without it would leave
    /// the box out of step.
    /// </summary>
    private void ToggleName() {
      var pattern = CurrentMetaPattern;
      pattern.UseName = !pattern.UseName;
      CurrentMetaPattern = pattern;
    }

    private void ToggleProcess() {
      var pattern = CurrentMetaPattern;
      pattern.ProcessName = !pattern.ProcessName;
      CurrentMetaPattern = pattern;
    }

    private void ToggleMode() {
      var pattern = CurrentMetaPattern;
      pattern.UseMode = !pattern.UseMode;
      CurrentMetaPattern = pattern;
    }

    private void ToggleLayer() {
      var pattern = CurrentMetaPattern;
      pattern.UseLayer = !pattern.UseLayer;
      CurrentMetaPattern = pattern;
    }

    private void ToggleObjectColour() {
      var pattern = CurrentMetaPattern;
      pattern.UseColour = !pattern.UseColour;
      CurrentMetaPattern = pattern;
    }

    private void ToggleWireDensity() {
      var pattern = CurrentMetaPattern;
      pattern.UseWireDensity = !pattern.UseWireDensity;
      CurrentMetaPattern = pattern;
    }

    private void ToggleLineType() {
      var pattern = CurrentMetaPattern;
      pattern.UseLineType = !pattern.UseLineType;
      CurrentMetaPattern = pattern;
    }

    private void TogglePlotColour() {
      var pattern = CurrentMetaPattern;
      pattern.UsePlotColour = !pattern.UsePlotColour;
      CurrentMetaPattern = pattern;
    }

    private void ToggleSectionHatch() {
      var pattern = CurrentMetaPattern;
      pattern.UseSectionHatch = !pattern.UseSectionHatch;
      CurrentMetaPattern = pattern;
    }
  }
}
