/*
 * Shows and edits icon drawing properties for Rhino objects in a docked panel, and renders a live
 * vector and pixel preview of the icon they make up. Rhino selection, add, delete and replace
 * events only kick a delayed call to UpdateSelection, which rebuilds the preview and copies the
 * shared values of the selected relevant objects into the controls. Control change handlers go the
 * other way: they write the new value into every selected relevant object, save it back to the
 * Rhino object, mark the document modified and rebuild the preview. The _handleEvents flag keeps
 * the two directions apart, so filling controls from objects does not write back into those
 * objects.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Diagnostics;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.ColourPicker;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Icon.Vector;
using Grasshopper2.UI.Slider;
using Grasshopper2.UI.Toolbar;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace GrasshopperPlugin.IconTools
{
  /// <summary>
  /// The class GUID identifies this panel type to Rhino's panel system.
  /// </summary>
  [Guid("00000000-975C-413B-922E-CEFF968FA42D")]
  public sealed class ObjectIconPropertiesPanel : Scrollable, IPanel
  {
    #region Constructor

    /// <summary>
    /// Builds all controls, wires their handlers, and only then turns on _handleEvents, so the
    /// default values set while building are never written into document objects.
    /// </summary>
    public ObjectIconPropertiesPanel()
    {
      Logger.Add(Level.Info, "Grasshopper 2 icon properties panel constructed.");

      // Top level UI state
      PanelVisible = false;

      // Top level layout group.
      StackLayout stack = new StackLayout()
      {
        Padding = 5,
        Spacing = 5,
        Orientation = Orientation.Vertical,
        BackgroundColor = OsColours.WindowBackground,
        VerticalContentAlignment = VerticalAlignment.Top,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
      };

      // Add stack to the panel.
      Content = stack;

      // Both buttons are always enabled, and EnableElements never touches them, so setup and
      // symbol insertion work even when the document has no icon data yet.
      _setupButton.Text = "Icon Setup";
      _setupButton.ToolTip = "Run the GH2IconSetup command to define icon dimesions.";
      _symbolButton.Text = "Icon Symbol";
      _symbolButton.ToolTip = "Run the GH2IconSymbol command to insert textdot symbols.";
      _drawEdge.Text = "Draw Edge";
      _drawFill.Text = "Draw Fill";
      _fillFirst.Text = "Edge over Fill";
      _setupButton.Enabled = true;
      _symbolButton.Enabled = true;
      _drawEdge.Checked = true;
      _drawFill.Checked = true;
      _fillFirst.Checked = true;
      // The edge width slider offers presets at 1, 2 and 3 pixels.
      _edgeWidth.Slider.GripDisplay = GripShape.Bar;
      _edgeWidth.Slider.GripColour = Colors.MediumAquamarine;
      _edgeWidth.Slider.AddPreset(1, "1 pix");
      _edgeWidth.Slider.AddPreset(2, "2 pix");
      _edgeWidth.Slider.AddPreset(3, "3 pix");
      // The three cap toggles form one radio group, and each callback receives the new on or off
      // state of its toggle.
      _edgeCaps.Bar.AddRadioToggle
      (
        StandardIcons.PenCapIcon(PenLineCap.Butt),
        new Nomen("Flat Caps", "Flat caps at the end of lines", "Caps", "Caps"),
        false, FlatCapToggled
      );
      _edgeCaps.Bar.AddRadioToggle
      (
        StandardIcons.PenCapIcon(PenLineCap.Round),
        new Nomen("Round Caps", "Round caps at the end of lines", "Caps", "Caps"),
        false, RoundCapToggled
      );
      _edgeCaps.Bar.AddRadioToggle
      (
        StandardIcons.PenCapIcon(PenLineCap.Square),
        new Nomen("Square Caps", "Square caps at the end of lines", "Caps", "Caps"),
        false, SquareCapToggled
      );
      _edgeColour.ShowTransparency = true;
      _fillColour1.ShowTransparency = true;
      _fillColour2.ShowTransparency = true;
      _edgeColour.ShowContextualColours = true;
      _fillColour1.ShowContextualColours = true;
      _fillColour2.ShowContextualColours = true;
      // The Nomen names of these toggles are matched as strings in UpdateFillGradientUi, so
      // renaming one here also means changing the switch there.
      _fillType.Bar.AddRadioToggle
      (
        AbstractIcon.FromResource("FillFlat", typeof(Maths)),
        new Nomen("Flat", "Flat fill without any colour progression.", "Fill", "Type"),
        false, FillFlatToggled
      );
      // The toggle labelled 25% stores fill type 75 and the one labelled 75% stores 25, so the
      // stored number is the share of the secondary colour, not the label's percentage.
      _fillType.Bar.AddRadioToggle
      (
        AbstractIcon.FromResource("Fill75", typeof(Maths)),
        new Nomen("25%", "A mixture of 25% primary and 75% secondary colours.", "Fill", "Type"),
        false, Fill75Toggled
      );
      _fillType.Bar.AddRadioToggle
      (
        AbstractIcon.FromResource("Fill50", typeof(Maths)),
        new Nomen("50%", "A mixture of 50% primary and 50% secondary colours.", "Fill", "Type"),
        false, Fill50Toggled
      );
      _fillType.Bar.AddRadioToggle
      (
        AbstractIcon.FromResource("Fill25", typeof(Maths)),
        new Nomen("75%", "A mixture of 75% primary and 25% secondary colours.", "Fill", "Type"),
        false, Fill25Toggled
      );
      _fillType.Bar.AddSpacer("Fill", "Type");
      _fillType.Bar.AddRadioToggle
      (
        AbstractIcon.FromResource("FillLinear", typeof(Maths)),
        new Nomen("Linear", "Linear gradient along an axial line.", "Fill", "Type"),
        false, FillLinearToggled
      );
      _fillType.Bar.AddRadioToggle
      (
        AbstractIcon.FromResource("FillRadial", typeof(Maths)),
        new Nomen("Radial", "Radial gradient from a centre point.", "Fill", "Type"),
        false, FillRadialToggled
      );
      // A push button rather than a toggle, since setting the gradient axis is a one-off pick and
      // not a fill mode.
      _fillType.Bar.AddPushButton
      (
        StandardIcons.Text("Set", SpecialColour.Foreground, 1f),
        new Nomen("Set Axis", "Set the gradient axis.", "Fill", "Set"),
        SetFillAxisClicked
      );

      Label statesLabel = new Label();
      statesLabel.Text = "Animation state name:";
      statesLabel.TextAlignment = Eto.Forms.TextAlignment.Left;

      _states.TextAlignment = TextAlignment.Center;
      _states.PlaceholderText = "None";
      _states.ToolTip = "Name of state associated with shape animation.";

      // The grip starts at 0.9 grey to match the initial slider value of 90, which
      // BackgroundSliderValueChanged would also give.
      _background.Slider.GripColour = new Color(0.9f, 0.9f, 0.9f);
      _background.Slider.GripDisplay = GripShape.Knob;
      _background.Slider.Format = "Background: {1}";
      _background.Slider.AddPreset(25, "Dark Theme");
      _background.Slider.AddPreset(90, "Light Theme");
      _background.SliderValueChanged += BackgroundSliderValueChanged;

      _preview.Border = new ControlBorder(1, SystemColors.ControlText);
      _preview.BackgroundColor = SystemColors.Control;
      _pixeled.Border = new ControlBorder(1, SystemColors.ControlText);
      _pixeled.BackgroundColor = SystemColors.Control;

      // Edge, fill, preview and raycast controls are grouped in named frames and stacked
      // vertically under the two setup buttons.
      NamedFrame edgeFrame = new NamedFrame
      (
        "Edges",
        _drawEdge, _fillFirst, _edgeWidth, _edgeCaps, _edgeColour
      );
      NamedFrame fillFrame = new NamedFrame
      (
        "Fills",
        _drawFill, _fillColour1, _fillColour2, _fillType
      );
      NamedFrame previewFrame = new NamedFrame
      (
        "Preview",
        _background, _preview
      );
      NamedFrame pixelFrame = new NamedFrame
      (
        "Raycast",
        _pixeled
      );
      StackLayout setupLayout = new StackLayout()
      {
        Padding = 0,
        Spacing = 10,
        Orientation = Orientation.Horizontal,
        VerticalContentAlignment = VerticalAlignment.Stretch,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
      };
      setupLayout.Items.Add(new StackLayoutItem(_setupButton, HorizontalAlignment.Stretch, true));
      setupLayout.Items.Add(new StackLayoutItem(_symbolButton, HorizontalAlignment.Stretch, true));
      stack.Items.Add(new StackLayoutItem(setupLayout, HorizontalAlignment.Stretch, false));
      stack.Items.Add(new StackLayoutItem(edgeFrame, HorizontalAlignment.Stretch, false));
      stack.Items.Add(new StackLayoutItem(fillFrame, HorizontalAlignment.Stretch, false));
      stack.Items.Add(new StackLayoutItem(previewFrame, HorizontalAlignment.Stretch, false));
      stack.Items.Add(new StackLayoutItem(pixelFrame, HorizontalAlignment.Stretch, false));

      // Subscribe to events on the UI elements.
      _setupButton.Click += SetupClickHandler;
      // The background slider is subscribed separately above, and cap and fill type toggles report
      // through the callbacks passed to AddRadioToggle.
      _symbolButton.Click += SymbolClickHandler;
      _drawEdge.CheckedChanged += DrawEdgeChanged;
      _drawFill.CheckedChanged += DrawFillChanged;
      _fillFirst.CheckedChanged += FillFirstChanged;
      _edgeWidth.SliderValueChanged += EdgeWidthChanged;
      _edgeColour.ColourChanged += EdgeColourChanged;
      _fillColour1.ColourChanged += Fill1ColourChanged;
      _fillColour2.ColourChanged += Fill2ColourChanged;
      // Every handler wired here returns at once while _handleEvents is false.
      _states.TextChanged += StatesTextChanged;

      // Events are now fully subscribed.
      _handleEvents = true;

      // Hack so we don't have empty running at start.
      _selection.Add(Guid.NewGuid());

      // Set up a delayer to run once when triggered.
      _method = new DelayedMethod
      (
        () => UpdateSelection(null),
        TimeSpan.FromMilliseconds(100),
        int.MaxValue
      );

      // Keeps UI animations and icon in sync.
      SizeChanged += (_, __) =>
      {
        // Keeps the stack as wide as the scrollable client area, so stretched children follow the
        // panel width.
        stack.Width = ClientSize.Width;
      };
      _preview.SizeChanged += (_,__)=>
      {
        // Keeps the vector preview square by copying its width into its height; widths of 0 or 1
        // are skipped, because they occur before layout has run.
        int width = _preview.Width;
        if (width > 1 && _preview.Height != width) _preview.Height = width;
      };
      _pixeled.SizeChanged += (_, __) =>
      {
        // Same square sizing for the pixel preview.
        int width = _pixeled.Width;
        if (width > 1 && _pixeled.Height != width) _pixeled.Height = width;
      };
    }
    #endregion

    #region Fields

    /// <summary>
    /// False while UpdateSelection pushes object values into controls, so the change handlers those
    /// writes fire do not store them back into the objects.
    /// </summary>
    bool _handleEvents;
    /// <summary>
    /// Built to call UpdateSelection(null) after 100 ms; every document event handler only kicks
    /// it.
    /// </summary>
    readonly DelayedMethod _method;
    readonly Button _setupButton = new Button();
    readonly Button _symbolButton = new Button();
    readonly CheckBox _drawEdge = new CheckBox();
    readonly CheckBox _drawFill = new CheckBox();
    readonly CheckBox _fillFirst = new CheckBox();
    readonly TextBox _states = new TextBox();
    readonly BarControl _edgeCaps = new BarControl(new Bar());
    readonly BarControl _fillType = new BarControl(new Bar());
    /// <summary>
    /// The colour labels can hold several values at once, one per selected object, and the handlers
    /// store their average.
    /// </summary>
    readonly ColourLabel _edgeColour = new ColourLabel(Colors.Black);
    readonly ColourLabel _fillColour1 = new ColourLabel(Colors.DeepPink);
    readonly ColourLabel _fillColour2 = new ColourLabel(Colors.DeepPink);
    readonly SliderControl _edgeWidth = new SliderControl(new UiNumber(1, 1m, 0m, 8m));
    /// <summary>
    /// Enabled and reevaluated when the panel is shown and disabled when it is hidden or closing.
    /// </summary>
    readonly IconPropertiesDisplay _display = new IconPropertiesDisplay();
    readonly SliderControl _background = new SliderControl(new UiNumber(0, 90m, 0m, 100m));
    readonly IconPixelPreviewControl _pixeled = new IconPixelPreviewControl();
    readonly IconVectorPreviewControl _preview = new IconVectorPreviewControl(true);
    /// <summary>
    /// Ids of the selected relevant objects seen at the last update; UpdateSelection compares
    /// against it to skip refreshing the controls when the selection has not changed.
    /// </summary>
    HashSet<Guid> _selection = new HashSet<Guid>();
    #endregion

    #region Events

    /// <summary>
    /// With existing icon data the setup command runs on its own; otherwise the Top view first gets
    /// a fresh icon construction plane before the command is started with Enter appended.
    /// </summary>
    void SetupClickHandler(object sender, EventArgs e)
    {
      if (IconDocument.HasIconData(RhinoDoc.ActiveDoc))
      {
        RhinoApp.RunScript("_GH2IconSetup", true);
        return;
      }
      // Find is given false as its second argument here.
      RhinoView? view = RhinoDoc.ActiveDoc.Views.Find("Top", false);
      if (view is not null)
      {
        view.MainViewport.ConstructionGridVisible = true;
        view.MainViewport.ConstructionAxesVisible = true;
        // Grid and snap spacing of 0.5 over 200 lines, with a thick line every 2 lines, so thick
        // lines fall on whole units.
        ConstructionPlane constructionPlane = new ConstructionPlane()
        {
          Name = "Icon Grid",
          ShowGrid = true,
          SnapSpacing = 0.5,
          GridSpacing = 0.5,
          GridLineCount = 200,
          ThickLineFrequency = 2,
          Plane = new Plane(Point3d.Origin, Vector3d.XAxis, -Vector3d.YAxis),
        };
        view.MainViewport.SetConstructionPlane(constructionPlane);
      }
      RhinoApp.RunScript("_GH2IconSetup _Enter", true);
    }

    void SymbolClickHandler(object sender, EventArgs e)
    {
      RhinoApp.RunScript("_GH2IconSymbol", true);
    }

    /// <summary>
    /// Like every property handler here, it updates only the selected relevant objects whose value
    /// differs, and rebuilds the preview and marks the document modified only when at least one
    /// changed.
    /// </summary>
    void Fill1ColourChanged(object sender, ColourPickerColourChangedEventArgs e)
    {
      if (!_handleEvents) return;
      // The label may hold several colours when the selection was mixed, and their average becomes
      // the single new value for all objects.
      Color colour = e.Label.Values.Average;
      bool check = false;
      foreach (RhinoIconObject obj in RelevantObjects(true))
      {
        if (obj.FillColour1 != colour)
        {
          check = true;
          obj.FillColour1 = colour;
          // HasData must be set, because UpdateIcon only adds objects with HasData to the icon.
          obj.HasData = true;
          // Writes the changed properties back to the Rhino object so they persist in the
          // document.
          obj.SaveToObject();
        }
      }
      if (check) TriggerUpdate();
    }

    void Fill2ColourChanged(object sender, ColourPickerColourChangedEventArgs e)
    {
      if (!_handleEvents) return;
      Color colour = e.Label.Values.Average;
      bool check = false;
      foreach (RhinoIconObject obj in RelevantObjects(true))
      {
        if (obj.FillColour2 != colour)
        {
          check = true;
          obj.FillColour2 = colour;
          obj.HasData = true;
          obj.SaveToObject();
        }
      }
      if (check) TriggerUpdate();
    }

    void EdgeColourChanged(object sender, ColourPickerColourChangedEventArgs e)
    {
      if (!_handleEvents) return;
      Color colour = e.Label.Values.Average;
      bool check = false;
      foreach (RhinoIconObject obj in RelevantObjects(true))
      {
        if (obj.EdgeColour != colour)
        {
          check = true;
          obj.EdgeColour = colour;
          obj.HasData = true;
          obj.SaveToObject();
        }
      }
      if (check) TriggerUpdate();
    }

    void EdgeWidthChanged(object sender, SliderEventArgs e)
    {
      if (!_handleEvents) return;
      // The new width comes from the slider's Limits.Value and is compared with Equals before
      // anything is written.
      decimal limit = e.Slider.Limits.Value;
      bool check = false;
      foreach (RhinoIconObject obj in RelevantObjects(true))
      {
        if (!obj.EdgeWidth.Equals(limit))
        {
          check = true;
          obj.EdgeWidth = limit;
          obj.HasData = true;
          obj.SaveToObject();
        }
      }
      if (check) TriggerUpdate();
    }

    void FillFirstChanged(object? sender, EventArgs e)
    {
      if (!_handleEvents) return;
      // Checked is nullable, and a null or indeterminate state, or a sender that is not a
      // CheckBox, leaves the objects untouched.
      if ((sender as CheckBox)?.Checked is not bool state) return;
      bool check = false;
      foreach (RhinoIconObject obj in RelevantObjects(true))
      {
        if (obj.DrawFillFirst != state)
        {
          check = true;
          obj.DrawFillFirst = state;
          obj.HasData = true;
          obj.SaveToObject();
        }
      }
      if (check) TriggerUpdate();
    }

    void DrawFillChanged(object? sender, EventArgs e)
    {
      if (!_handleEvents) return;
      if ((sender as CheckBox)?.Checked is not bool state) return;
      bool check = false;
      foreach (RhinoIconObject obj in RelevantObjects(true))
      {
        if (obj.DrawFill != state)
        {
          check = true;
          obj.DrawFill = state;
          obj.HasData = true;
          obj.SaveToObject();
        }
      }
      if (check) TriggerUpdate();
    }

    void DrawEdgeChanged(object? sender, EventArgs e)
    {
      if (!_handleEvents) return;
      if ((sender as CheckBox)?.Checked is not bool state) return;
      bool check = false;
      foreach (RhinoIconObject obj in RelevantObjects(true))
      {
        if (obj.DrawEdge != state)
        {
          check = true;
          obj.DrawEdge = state;
          obj.HasData = true;
          obj.SaveToObject();
        }
      }
      if (check) TriggerUpdate();
    }

    /// <summary>
    /// Writes the typed state name into each selected relevant object; clearing the box removes the
    /// state name from all of them.
    /// </summary>
    void StatesTextChanged(object? sender, EventArgs e)
    {
      if (!_handleEvents) return;
      if (sender is not TextBox textBox) return;
      string? text = textBox.Text;
      // Blank or whitespace text becomes null, so clearing the box stores no state name rather
      // than an empty string.
      if (string.IsNullOrWhiteSpace(text)) text = null;
      bool check = false;
      foreach (RhinoIconObject obj in RelevantObjects(true))
      {
        // string.Equals copes with null on either side, so null compared with null counts as
        // unchanged.
        if (!string.Equals(obj.StateName, text))
        {
          check = true;
          obj.StateName = text;
          obj.HasData = true;
          obj.SaveToObject();
        }
      }
      if (check) TriggerUpdate();
    }

    /// <summary>
    /// Not gated by _handleEvents, because it only changes preview colours and never touches
    /// objects.
    /// </summary>
    void BackgroundSliderValueChanged(object? sender, SliderEventArgs e)
    {
      // Turns the 0 to 100 slider value into a grey level; the Dark Theme preset 25 gives 0.25
      // grey and the Light Theme preset 90 gives 0.9.
      float colour = (float)e.Slider.Values.Average / 100f;
      Color source = new Color(colour, colour, colour);
      e.Slider.GripColour = source;
      _preview.BackgroundColor = source;
      _pixeled.BackgroundColor = source;
      _preview.Invalidate();
      _pixeled.Icon = _pixeled.Icon; // This refreshes the control.
    }

    /// <summary>
    /// The radio group also reports the toggle being switched off, so only an on state assigns a
    /// cap and one click gives one write.
    /// </summary>
    void FlatCapToggled(bool on)
    {
      if (!on) return;
      if (!_handleEvents) return;
      AssignCaps(PenLineCap.Butt);
    }

    void RoundCapToggled(bool on)
    {
      if (!on) return;
      if (!_handleEvents) return;
      AssignCaps(PenLineCap.Round);
    }

    void SquareCapToggled(bool on)
    {
      if (!on) return;
      if (!_handleEvents) return;
      AssignCaps(PenLineCap.Square);
    }

    /// <summary>
    /// Shared by the three cap callbacks, so each one only picks the pen cap.
    /// </summary>
    void AssignCaps(PenLineCap cap)
    {
      bool check = false;
      foreach (RhinoIconObject obj in RelevantObjects(true))
      {
        if (obj.EdgeCap != cap)
        {
          check = true;
          obj.EdgeCap = cap;
          obj.HasData = true;
          obj.SaveToObject();
        }
      }
      if (check) TriggerUpdate();
    }

    /// <summary>
    /// 0 is flat fill; 25, 50 and 75 are mixtures; 1 is a linear and 2 a radial gradient, and
    /// UpdateFillGradientUi reads the same numbers back.
    /// </summary>
    void FillFlatToggled(bool on)
    {
      if (!on) return;
      if (!_handleEvents) return;
      AssignFillType(0);
    }

    void Fill75Toggled(bool on)
    {
      if (!on) return;
      if (!_handleEvents) return;
      AssignFillType(75);
    }

    void Fill50Toggled(bool on)
    {
      if (!on) return;
      if (!_handleEvents) return;
      AssignFillType(50);
    }

    void Fill25Toggled(bool on)
    {
      if (!on) return;
      if (!_handleEvents) return;
      AssignFillType(25);
    }

    void FillLinearToggled(bool on)
    {
      if (!on) return;
      if (!_handleEvents) return;
      AssignFillType(1);
    }

    void FillRadialToggled(bool on)
    {
      if (!on) return;
      if (!_handleEvents) return;
      AssignFillType(2);
    }

    /// <summary>
    /// Stores the fill type number into each selected relevant object that differs, saves those
    /// objects and rebuilds the preview only if one changed.
    /// </summary>
    void AssignFillType(int type)
    {
      bool check = false;
      foreach (RhinoIconObject obj in RelevantObjects(true))
      {
        if (obj.FillType != type)
        {
          check = true;
          obj.FillType = type;
          obj.HasData = true;
          obj.SaveToObject();
        }
      }
      if (check) TriggerUpdate();
    }

    /// <summary>
    /// Asks the user for a non-zero-length line and stores its ends as gradient points A and B on
    /// every selected relevant object; cancelling changes nothing.
    /// </summary>
    void SetFillAxisClicked()
    {
      if (!_handleEvents) return;
      GetLine glp = new GetLine();
      glp.AcceptZeroLengthLine = false;
      glp.FirstPointPrompt = "Start of gradient";
      glp.SecondPointPrompt = "End of gradient";
      glp.MidPointPrompt = "Middle of gradient";
      // Focus moves to the main window so the points can be picked in a viewport right after
      // clicking the panel button.
      RhinoApp.SetFocusToMainWindow();
      if (glp.Get(out Line line) == Result.Success)
      {
        // Unlike the other handlers this writes every selected object without comparing, and
        // always triggers an update after a successful pick.
        foreach (RhinoIconObject obj in RelevantObjects(true))
        {
          obj.GradientPointA = line.From;
          obj.GradientPointB = line.To;
          obj.HasData = true;
          obj.SaveToObject();
        }
        TriggerUpdate();
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Marks the document modified and rebuilds the preview from all relevant objects, not just the
    /// selected ones.
    /// </summary>
    void TriggerUpdate()
    {
      RhinoDoc? doc = RhinoDoc.ActiveDoc;
      if (doc is not null) doc.Modified = true;
      UpdateIcon(doc);
    }
    #endregion

    #region IPanel Implementation

    public bool PanelVisible { get; private set; }

    /// <summary>
    /// Document handlers are registered only on a real hidden to shown change with reason Show, so
    /// repeated Show calls do not subscribe them twice.
    /// </summary>
    public void PanelShown(uint documentSerialNumber, ShowPanelReason reason)
    {
      Logger.Add(Level.Info, "Grasshopper 2 icon properties panel shown.");
      _display.Enabled = true;
      _display.Reevaluate();

      // Act only if it is transitioning from hidden to shown.
      if (PanelVisible) return;

      // Ignore visibility changes as a side-effect of closing the document.
      if (reason == ShowPanelReason.Show)
      {
        PanelVisible = true;
        RegisterDocumentHandlers();
      }
    }

    /// <summary>
    /// Mirrors PanelShown: handlers are removed only on a real shown to hidden change with reason
    /// Hide.
    /// </summary>
    public void PanelHidden(uint documentSerialNumber, ShowPanelReason reason)
    {
      Logger.Add(Level.Info, "Grasshopper 2 icon properties panel hidden.");
      _display.Enabled = false;

      // Act only if it is transitioning from shown to hidden.
      if (!PanelVisible) return;

      // Ignore visibility changes as a side-effect of closing the document.
      if (reason == ShowPanelReason.Hide)
      {
        PanelVisible = false;
        UnregisterDocumentHandlers();
      }
    }

    /// <summary>
    /// Unsubscribes without checking PanelVisible; removing a handler that is not subscribed is
    /// harmless in C#.
    /// </summary>
    public void PanelClosing(uint documentSerialNumber, bool onCloseDocument)
    {
      Logger.Add(Level.Info, "Grasshopper 2 icon properties panel closing.");
      _display.Enabled = false;
      UnregisterDocumentHandlers();
    }

    /// <summary>
    /// These subscriptions are static events on RhinoDoc, so they must be removed again or the
    /// panel keeps receiving them.
    /// </summary>
    void RegisterDocumentHandlers()
    {
      RhinoDoc.DeselectAllObjects += UpdateSelection;
      RhinoDoc.DeselectObjects += UpdateSelection;
      RhinoDoc.SelectObjects += UpdateSelection;
      RhinoDoc.AddRhinoObject += AddObject;
      RhinoDoc.DeleteRhinoObject += DeleteObject;
      RhinoDoc.ReplaceRhinoObject += ReplaceObject;
    }

    void UnregisterDocumentHandlers()
    {
      RhinoDoc.DeselectAllObjects -= UpdateSelection;
      RhinoDoc.DeselectObjects -= UpdateSelection;
      RhinoDoc.SelectObjects -= UpdateSelection;
      RhinoDoc.AddRhinoObject -= AddObject;
      RhinoDoc.DeleteRhinoObject -= DeleteObject;
      RhinoDoc.ReplaceRhinoObject -= ReplaceObject;
    }

    /// <summary>
    /// Yields wrappers for the visible objects of the active document that are points, curves, text
    /// annotations or text dots; with icon data, only objects whose bounding box overlaps the icon
    /// area plus a one unit margin are kept.
    /// </summary>
    static IEnumerable<RhinoIconObject> RelevantObjects(bool selectedOnly)
    {
      // Dump out if no active document.
      RhinoDoc? doc = RhinoDoc.ActiveDoc;
      // No active document yields nothing, which callers treat as no objects.
      if (doc is null) yield break;

      // Only query relevant objects
      ObjectEnumeratorSettings ops = new ObjectEnumeratorSettings()
      {
        NormalObjects = true,
        ActiveObjects = true,
        HiddenObjects = false,
        LockedObjects = true,
        DeletedObjects = false,
        IncludeGrips = false,
        SelectedObjectsFilter = selectedOnly,
        ObjectTypeFilter = ObjectType.Point | ObjectType.Curve | ObjectType.Annotation | ObjectType.TextDot,
      };

      // Filter by bounding box if dealing with an actual icon.
      double x0 = double.MinValue, x1 = double.MaxValue;
      // Without icon data the bounds span all doubles, so the box test keeps everything.
      double y0 = double.MinValue, y1 = double.MaxValue;
      // For a 24 by 16 icon the accepted area is X from -1 to 25 and Y from -17 to 1, matching the
      // downward icon plane.
      if (IconDocument.HasIconData(doc))
      {
        int width = IconDocument.IconWidth(doc);
        int height = IconDocument.IconHeight(doc);
        x0 = -1d;
        x1 = width + 1;
        y0 = -height - 1;
        y1 = 1d;
      }

      foreach (RhinoObject obj in doc.Objects.FindByFilter(ops))
      {
        // Filter out ignorable notes.
        if (obj.ObjectType == ObjectType.Annotation)
        {
          // Annotations other than plain text are skipped.
          if ((obj.Geometry as AnnotationBase).AnnotationType != AnnotationType.Text)
            continue;
        }

        // Filter out objects that are outside the icon boundaries.
        BoundingBox box = obj.Geometry.GetBoundingBox(true);
        // This is an overlap test, so an object reaching only partly into the icon area still
        // counts.
        if (box.Max.X < x0 || box.Min.X > x1) continue;
        if (box.Max.Y < y0 || box.Min.Y > y1) continue;

        // Report off relevant objects.
        yield return new RhinoIconObject(obj);
      }
    }

    /// <summary>
    /// Mirrors the ObjectTypeFilter in RelevantObjects, so the selection set and relevant objects
    /// agree on object types.
    /// </summary>
    static bool IsRelevantObject(ObjectType type)
    {
      switch (type)
      {
        case ObjectType.Point:
        case ObjectType.Curve:
        case ObjectType.Annotation:
        case ObjectType.TextDot:
          return true;
      }
      return false;
    }

    /// <summary>
    /// This and the four handlers below all just kick the delayer, so a burst of document events
    /// still goes through the single delayed update path.
    /// </summary>
    void UpdateSelection(object? sender, RhinoDeselectAllObjectsEventArgs e)
    {
      _method.Kick();
    }

    void UpdateSelection(object? sender, RhinoObjectSelectionEventArgs e)
    {
      _method.Kick();
    }

    void AddObject(object? sender, RhinoObjectEventArgs e)
    {
      _method.Kick();
    }

    void DeleteObject(object? sender, RhinoObjectEventArgs e)
    {
      _method.Kick();
    }

    void ReplaceObject(object? sender, RhinoReplaceObjectEventArgs e)
    {
      _method.Kick();
    }

    /// <summary>
    /// Examines the current document's selection set and updates GUI elements
    /// to match property of selected, and relevant, icon objects.
    /// </summary>
    void UpdateSelection(RhinoDoc? doc)
    {
      // The delayer passes null, so the active document is used.
      if (doc is null) doc = RhinoDoc.ActiveDoc;
      if (doc is null) return;

      // Without icon data every editing control is disabled and both previews are cleared.
      if (!IconDocument.HasIconData(doc))
      {
        EnableElements(false);
        BlankPanelUi();
        return;
      }

      // Check for global changes.
      UpdateIcon(doc);

      // Seek out changes to selection set.
      HashSet<Guid> set = GetCurrentSelectionSet(doc);

      // Dump out early if no change in selection set O(n).
      if (set.SetEquals(_selection)) return;
      // The constructor seeds _selection with a random id, so the first run never matches even
      // with an empty selection and always goes on to set the controls.
      _selection = set;

      // Specifically just the relevant selected objects.
      List<RhinoIconObject> objects = new List<RhinoIconObject>(RelevantObjects(true));

      // Update bulk of UI.
      _handleEvents = false;

      // Dump out if no selected icon relevant objects.
      if (objects.Count == 0)
      {
        // With nothing relevant selected, the controls are disabled and emptied.
        EnableElements(false);
        RevertElementsToDefault();
        return;
      }

      // There are some objects to play with.
      EnableElements(true);

      // Update states.
      UpdateStateUi(objects);

      // Assess whether same in drawing or not.
      _drawEdge.Checked = objects.CommonValue(obj => obj.DrawEdge);
      // The common value of each boolean across the selection is assigned to the nullable Checked
      // property.
      _drawFill.Checked = objects.CommonValue(obj => obj.DrawFill);
      _fillFirst.Checked = objects.CommonValue(obj => obj.DrawFillFirst);

      // Update outline width.
      UpdateEdgeWidthUi(objects);

      // Update edge end caps.
      UpdateEdgeCappingUi(objects);

      // Update edge colour.
      UpdateEdgeColourUi(objects);

      // Update fill colours.
      UpdateFillColourUi(objects);

      // Update fill type.
      UpdateFillGradientUi(objects);

      // Back to handling events again.
      _handleEvents = true;
    }

    /// <summary>
    /// Clears both previews, as done when the document has no icon data.
    /// </summary>
    void BlankPanelUi()
    {
      // These checks are here for Linux because it still
      // breaks in spectacular manner.
      if (!(_preview is null))
        _preview.Icon = null;
      if (!(_pixeled is null))
        _pixeled.Icon = null;
    }

    /// <summary>
    /// Collects the ids of selected points, curves, annotations and text dots, checking type only
    /// and not icon bounds or annotation kind.
    /// </summary>
    HashSet<Guid> GetCurrentSelectionSet(RhinoDoc doc)
    {
      HashSet<Guid> set = new HashSet<Guid>();
      foreach (RhinoObject o in doc.Objects.GetSelectedObjects(false, false))
      {
        if (IsRelevantObject(o.ObjectType))
        {
          set.Add(o.Id);
        }
      }
      return set;
    }

    /// <summary>
    /// The setup and symbol buttons and the background slider are left alone and stay usable.
    /// </summary>
    void EnableElements(bool enable)
    {
      _states.Enabled = enable;
      _edgeCaps.Enabled = enable;
      _fillType.Enabled = enable;
      _drawEdge.Enabled = enable;
      _drawFill.Enabled = enable;
      _fillFirst.Enabled = enable;
      _edgeWidth.Enabled = enable;
      _edgeColour.Enabled = enable;
      _fillColour1.Enabled = enable;
      _fillColour2.Enabled = enable;
    }

    /// <summary>
    /// Unchecks boxes, clears the state text and placeholder, switches off every radio toggle and
    /// empties the multi-value controls, so nothing suggests a value for an empty selection.
    /// </summary>
    void RevertElementsToDefault()
    {
      _drawEdge.Checked = false;
      _drawFill.Checked = false;
      _fillFirst.Checked = false;
      _states.Text = string.Empty;
      _states.PlaceholderText = string.Empty;
      foreach (BarItem item in _edgeCaps.Bar.Elements)
      {
        if (item is RadioToggle toggle)
        {
          toggle.SetState(false);
        }
      }
      foreach (BarItem item in _fillType.Bar.Elements)
      {
        if (item is RadioToggle toggle)
        {
          toggle.SetState(false);
        }
      }
      // The bars are invalidated so the changed toggle states get redrawn.
      _edgeCaps.Invalidate();
      _fillType.Invalidate();
      _fillColour1.Values.Clear();
      _fillColour2.Values.Clear();
      _edgeColour.Values.Clear();
      _edgeWidth.Values.Clear();
    }

    /// <summary>
    /// Shows one state name as editable text, or lists several names as placeholder text with the
    /// box left empty.
    /// </summary>
    void UpdateStateUi(IEnumerable<RhinoIconObject> objects)
    {
      int empty = 0;
      HashSet<string> names = new HashSet<string>();
      foreach (RhinoIconObject obj in objects)
      {
        if (string.IsNullOrWhiteSpace(obj.StateName))
        {
          empty++;
        }
        else
        {
          names.Add(obj.StateName);
        }
      }
      // Objects without a name count as "none" only when named ones are also present; for Open,
      // Open and a blank one the placeholder reads "Open, none".
      if (empty > 0 && names.Count > 0) names.Add("none");
      if (names.Count == 0)
      {
        _states.Text = string.Empty;
        _states.PlaceholderText = string.Empty;
        return;
      }
      if (names.Count == 1)
      {
        _states.Text = names.First();
        _states.PlaceholderText = string.Empty;
        return;
      }
      _states.Text = string.Empty;
      _states.PlaceholderText = string.Join(", ", names);
    }

    /// <summary>
    /// Only objects that draw edges add their width, so a fill-only object does not affect the
    /// slider; with none, width 1 is shown.
    /// </summary>
    void UpdateEdgeWidthUi(IEnumerable<RhinoIconObject> objects)
    {
      List<decimal> widths = new List<decimal>();
      foreach (RhinoIconObject obj in objects)
      {
        if (obj.DrawEdge)
        {
          widths.Add(obj.EdgeWidth);
        }
      }
      if (widths.Count == 0)
      {
        widths.Add(1m);
      }
      _edgeWidth.Slider.Values.Assign(widths);
    }

    /// <summary>
    /// Each cap used by an edge-drawing object switches on its toggle, so a mixed selection lights
    /// several toggles; Round is shown when no object draws edges.
    /// </summary>
    void UpdateEdgeCappingUi(IEnumerable<RhinoIconObject> objects)
    {
      HashSet<PenLineCap> caps = new HashSet<PenLineCap>();
      foreach (RhinoIconObject obj in objects)
      {
        if (obj.DrawEdge)
        {
          caps.Add(obj.EdgeCap);
        }
      }
      if (caps.Count == 0)
      {
        caps.Add(PenLineCap.Round);
      }
      foreach (BarItem item in _edgeCaps.Bar.Elements)
      {
        if (item is RadioToggle toggle)
          switch (toggle.Nomen.Name)
          {
            case "Flat Caps": toggle.SetState(caps.Contains(PenLineCap.Butt)); break;
            case "Round Caps": toggle.SetState(caps.Contains(PenLineCap.Round)); break;
            case "Square Caps": toggle.SetState(caps.Contains(PenLineCap.Square)); break;
          }
      }
      _edgeCaps.Invalidate();
    }

    /// <summary>
    /// Edge colours come only from edge-drawing objects, with the foreground special colour used
    /// when there are none.
    /// </summary>
    void UpdateEdgeColourUi(IEnumerable<RhinoIconObject> objects)
    {
      List<Color> colours = new List<Color>();
      foreach (RhinoIconObject obj in objects)
      {
        if (obj.DrawEdge)
        {
          colours.Add(obj.EdgeColour);
        }
      }
      if (colours.Count == 0)
      {
        colours.Add(SpecialColour.Foreground.ToEto());
      }
      _edgeColour.Values.Assign(colours);
    }

    /// <summary>
    /// Both fill lists are filled from the same fill-drawing objects, so they stay paired, and both
    /// fall back to the background special colour.
    /// </summary>
    void UpdateFillColourUi(IEnumerable<RhinoIconObject> objects)
    {
      List<Color> colours1 = new List<Color>();
      List<Color> colours2 = new List<Color>();
      foreach (RhinoIconObject obj in objects)
      {
        if (obj.DrawFill)
        {
          colours1.Add(obj.FillColour1);
          colours2.Add(obj.FillColour2);
        }
      }
      if (colours1.Count == 0)
      {
        colours1.Add(SpecialColour.Background.ToEto());
        colours2.Add(SpecialColour.Background.ToEto());
      }
      _fillColour1.Values.Assign(colours1);
      _fillColour2.Values.Assign(colours2);
    }

    /// <summary>
    /// Unlike caps there is no fallback, so with no fill-drawing objects every fill type toggle is
    /// switched off.
    /// </summary>
    void UpdateFillGradientUi(IEnumerable<RhinoIconObject> objects)
    {
      HashSet<int> types = new HashSet<int>();
      foreach (RhinoIconObject obj in objects)
      {
        if (obj.DrawFill)
        {
          types.Add(obj.FillType);
        }
      }
      foreach (BarItem item in _fillType.Bar.Elements)
      {
        if (item is RadioToggle toggle)
          switch (toggle.Nomen.Name)
          {
            case "Flat": toggle.SetState(types.Contains(0)); break;
            // Matches the inverted numbering from the constructor: the 75% toggle lights for
            // stored type 25 and the 25% toggle for 75.
            case "75%": toggle.SetState(types.Contains(25)); break;
            case "50%": toggle.SetState(types.Contains(50)); break;
            case "25%": toggle.SetState(types.Contains(75)); break;
            case "Linear": toggle.SetState(types.Contains(1)); break;
            case "Radial": toggle.SetState(types.Contains(2)); break;
          }
      }
      _fillType.Invalidate();
    }

    /// <summary>
    /// Rebuilds the vector icon from every relevant object in the document, selected or not, and
    /// hands it to both previews.
    /// </summary>
    void UpdateIcon(RhinoDoc? doc)
    {
      if (doc is null) doc = RhinoDoc.ActiveDoc;
      if (doc is null) return;

      List<RhinoIconObject> objects =
        new List<RhinoIconObject>(RelevantObjects(false));
      // No relevant objects clears both previews instead of building an empty icon.
      if (objects.Count == 0)
      {
        _preview.Icon = null;
        _pixeled.Icon = null;
        return;
      }

      // Seek out draw order.
      objects.Sort(DrawOrderComparison);

      // Assemble a new icon and simply display it.
      int width = IconDocument.IconWidth(doc);
      int height = IconDocument.IconHeight(doc);
      Builder builder = new Builder(width, height);

      // Always have State animations available.
      HashSet<string> states = new HashSet<string>();
      // States are collected into a set and declared on the builder before any shape is added,
      // each name once.
      foreach (RhinoIconObject obj in objects)
      {
        if (!string.IsNullOrWhiteSpace(obj.StateName)) states.Add(obj.StateName);
      }
      foreach (string state in states)
      {
        builder.State(state);
      }
      foreach (RhinoIconObject obj in objects)
      {
        // Objects never edited in this panel have no HasData and are left out of the icon.
        if (obj.HasData)
        {
          obj.AddToIconBuilder(builder);
        }
      }

      VectorIcon icon = new VectorIcon(builder);
      // The vector preview is given the icon size, while the pixel preview gets only the icon.
      _preview.IconSize = icon.Size;
      _preview.Icon = icon;
      _pixeled.Icon = icon;
    }

    /// <summary>
    /// Sorts by DrawDepth first and uses DrawOrder only to break ties; depth 0 with order 5 sorts
    /// before depth 1 with order 0.
    /// </summary>
    static int DrawOrderComparison(RhinoIconObject a, RhinoIconObject b)
    {
      int order = a.DrawDepth.CompareTo(b.DrawDepth);
      if (order != 0) return order;
      return a.DrawOrder.CompareTo(b.DrawOrder);
    }
    #endregion

  }
}
