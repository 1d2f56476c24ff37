/*
 * Builds a toolbar of controls for editing how points are previewed: colour, size and symbol, each
 * with its own override toggle. Each group has a toggle, and its value button(s) start enabled
 * only when the matching flag of the given semblance is set. The remembered colour, radius and
 * symbol are kept in private fields that only the constructor, LoadNew and the user's edits
 * change. The Inherit/EnsureMinimum methods only change what the buttons show. SemblanceChanged
 * reports those fields through InternalSemblance, and IgnoreEvents silences it while the code
 * itself changes button states.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Slider;
using Grasshopper.UI.Toolbar;
using System;

using UiNumber = Grasshopper.UI.UiNumber;

namespace Grasshopper.Preview.UI
{
  /// <summary>
  /// Toolbar editor for a point semblance, built for either the selected or the regular state of
  /// points.
  /// </summary>
  sealed class PointSemblanceControl : BarControl
  {
    internal PushButton  _colour;
    internal PushButton  _radius;
    internal PushOption  _symbolCircle;
    internal PushOption  _symbolSquare;
    internal PushOption  _symbolDiamond;
    internal PushOption  _symbolPlus;
    internal PushOption  _symbolCross;

    /// <summary>
    /// Last colour, radius and symbol the user chose or that was loaded; these feed
    /// InternalSemblance, while ImpliedSemblance reads what the buttons currently show.
    /// </summary>
    Color   _internalColour;
    float   _internalRadius;
    Symbol  _internalSymbol;

    /// <summary>
    /// With no semblance, defaults are picked by the selected flag and every override flag is
    /// false, so all three groups start disabled but still hold sensible values to show.
    /// </summary>
    public PointSemblanceControl(PointSemblance semblance, bool selected) : base(new Bar { ElementHeight = 24 })
    {
      Selected = selected;
      // This semblance is used only to provide defaults.
      if (semblance is null)
        if (selected)
          semblance = new PointSemblance(Defaults.WireColourSelected, false, Defaults.PointRadiusSelected, false, Defaults.PointSymbol, false);
        else
          semblance = new PointSemblance(Defaults.WireColour,         false, Defaults.PointRadius,           false, Defaults.PointSymbol, false);

      _internalColour = semblance.Colour;
      _internalRadius = semblance.Radius;
      _internalSymbol = semblance.Symbol;

      // The Add methods read the same semblance, so the fields must be copied first; button fields
      // they assign are captured lazily by the lambdas, so later reads see the created buttons.
      AddColourElements(semblance);
      Bar.AddSpacer();
      AddRadiusElements(semblance);
      Bar.AddSpacer();
      AddSymbolElements(semblance);
    }

    void AddColourElements(PointSemblance semblance)
    {
      var overr = Bar.AddToggle(new Nomen("Override Colour", OverrideColourTooltip, "Colour", "Colour"), semblance.UseColour);
      // Handlers run in subscription order, so the remembered colour is put back on the button
      // before the change is reported by the next handler.
      overr.StateChanged += (_, state) =>
      {
        if (state)
          Defaults.Reinstate(_colour, _internalColour);
      };
      overr.StateChanged += (_, __) => OnSemblanceChanged();

      _colour            = Bar.AddPushButton(null, new Nomen("Colour", AssignColourTooltip, "Colour", "Colour"), () =>
      {
        // The picker opens on the colour currently shown; its callback updates both the remembered
        // value and the button, then raises the change.
        Grasshopper.UI.ColourPicker.ColourPickerControl.Show(Defaults.GetColour(_colour), Grasshopper.UI.ColourPicker.PickerLayout.Default, session =>
        {
          _internalColour   = session;
          _colour.Colour    = session;
          OnSemblanceChanged();
        });
      });
      _colour.Colour    = semblance.Colour;
      _colour.Enabled   = semblance.UseColour;
    }

    void AddRadiusElements(PointSemblance semblance)
    {
      var overr = Bar.AddToggle(new Nomen("Override Size", OverrideSizeTooltip, "Size", "Size"), semblance.UseRadius);
      overr.StateChanged += (_, state) =>
      {
        if (state)
          Defaults.Reinstate(_radius, _internalRadius);
      };
      overr.StateChanged += (_, __) => OnSemblanceChanged();

      _radius = Bar.AddPushButton(Defaults.NumberIcon(semblance.Radius), new Nomen("Display Size", AssignSizeTooltip, "Size", "Size"), () =>
      {
        // A button showing no number yields NaN, so the slider starts from the default point
        // radius instead.
        float value = Defaults.GetNumber(_radius);
        if (float.IsNaN(value)) value = Defaults.PointRadius;

        // The slider model is built from the current size, with 0m and 50m passed as its other
        // arguments; the "{0}px" format labels the value in pixels.
        var model   = new UiNumber(0, (decimal) value, 0m, 50m);
        // The button's bounds are converted to screen coordinates so the slider form can be placed
        // relative to it.
        var limit   = base.RectangleToScreen(_radius.Bounds);
        SliderControl.ShowForm("Symbol Size", model, GripShape.Label, OpenColor.Yellow7,
                               "{0}px", null, limit, st =>
        {
          _internalRadius = (float) st;
          Defaults.SetNumber(_radius, (float) st);
          Invalidate();
          OnSemblanceChanged();
        });
      });
      _radius.Enabled   = semblance.UseRadius;
    }

    void AddSymbolElements(PointSemblance semblance)
    {
      var overr = Bar.AddToggle(new Nomen("Override Symbol", OverrideSymbolTooltip, "Symbol", "SymbolToggle"), semblance.UseSymbol, "Symbol");
      overr.StateChanged += (_, state) =>
      {
        // Restores the highlighted symbol on re-enable, but a remembered None would clear every
        // option, so it is skipped.
        if (state)
          if (_internalSymbol != Symbol.None)
            UpdateSymbolStates(_internalSymbol);
      };
      overr.StateChanged += (_, __) => OnSemblanceChanged();

      // At most one of these flags is true, so at most one symbol option starts pressed.
      bool symbolCross  = semblance.Symbol == Symbol.Cross;
      bool symbolCircle = semblance.Symbol == Symbol.Circle;
      bool symbolSquare = semblance.Symbol == Symbol.Square;
      bool symbolDiamond= semblance.Symbol == Symbol.Diamond;
      bool symbolPlus   = semblance.Symbol == Symbol.Plus;

      var iconCross     = AbstractIcon.FromName("PointSymbolCross");
      var iconCircle    = AbstractIcon.FromName("PointSymbolRound");
      var iconSquare    = AbstractIcon.FromName("PointSymbolSquare");
      var iconDiamond   = AbstractIcon.FromName("PointSymbolDiamond");
      var iconPlus      = AbstractIcon.FromName("PointSymbolPlus");

      _symbolCross      = Bar.AddPushOption(iconCross,   new Nomen("Cross",   AssignSymbolTooltip + "cross symbols." , "Symbol", "Symbol"), symbolCross,   (s) => Target_SymbolChanged(s, Symbol.Cross));
      _symbolCircle     = Bar.AddPushOption(iconCircle,  new Nomen("Circle",  AssignSymbolTooltip + "solid round discs.",  "Symbol", "Symbol"), symbolCircle,  (s) => Target_SymbolChanged(s, Symbol.Circle));
      _symbolSquare     = Bar.AddPushOption(iconSquare,  new Nomen("Square",  AssignSymbolTooltip + "solid squares.",  "Symbol", "Symbol"), symbolSquare,  (s) => Target_SymbolChanged(s, Symbol.Square));
      _symbolDiamond    = Bar.AddPushOption(iconDiamond, new Nomen("Diamond", AssignSymbolTooltip + "tilted squares.",  "Symbol", "Symbol"), symbolDiamond, (s) => Target_SymbolChanged(s, Symbol.Diamond));
      _symbolPlus       = Bar.AddPushOption(iconPlus,    new Nomen("Plus",    AssignSymbolTooltip + "plus symbols.",  "Symbol", "Symbol"), symbolPlus,    (s) => Target_SymbolChanged(s, Symbol.Plus));
      _symbolCross     .SetSizeLimits(26, 26);
      _symbolCircle    .SetSizeLimits(26, 26);
      _symbolSquare    .SetSizeLimits(26, 26);
      _symbolDiamond   .SetSizeLimits(26, 26);
      _symbolPlus      .SetSizeLimits(26, 26);
      // All five options always share one enabled state, so other members read only
      // _symbolCross.Enabled to tell whether the symbol override is on.
      _symbolCross  .Enabled = semblance.UseSymbol;
      _symbolCircle .Enabled = semblance.UseSymbol;
      _symbolSquare .Enabled = semblance.UseSymbol;
      _symbolDiamond.Enabled = semblance.UseSymbol;
      _symbolPlus   .Enabled = semblance.UseSymbol;
    }

    /// <summary>
    /// Replaces the shown state with another semblance without raising SemblanceChanged, since
    /// toggles are switched under IgnoreEvents.
    /// </summary>
    public void LoadNew(PointSemblance semblance)
    {
      // Null clears the remembered values and turns every override off, but leaves the buttons
      // showing whatever they had.
      if (semblance is null)
      {
        _internalColour = Defaults.UnsetColour;
        _internalRadius = Defaults.UnsetNumber;
        _internalSymbol = Symbol.None;

        IgnoreEvents = true;
        // Toggles are found by the first name given in their Nomen when created.
        Bar.Find<PushOption>("Override Colour")?.SetState(false);
        Bar.Find<PushOption>("Override Size")?.SetState(false);
        Bar.Find<PushOption>("Override Symbol")?.SetState(false);
        IgnoreEvents = false;
        return;
      }

      _internalColour = semblance.Colour;
      _internalRadius = semblance.Radius;
      _internalSymbol = semblance.Symbol;
      Defaults.SetColour(_colour, _internalColour);
      Defaults.SetNumber(_radius, _internalRadius);
      // UpdateSymbolStates silences events itself, so this call needs no outer IgnoreEvents.
      UpdateSymbolStates(_internalSymbol);

      IgnoreEvents = true;
      Bar.Find<PushOption>("Override Colour")?.SetState(semblance.UseColour);
      Bar.Find<PushOption>("Override Size")?.SetState(semblance.UseRadius);
      Bar.Find<PushOption>("Override Symbol")?.SetState(semblance.UseSymbol);
      IgnoreEvents = false;
    }

    /// <summary>
    /// Set once in the constructor; it picks the defaults and the wording of every tooltip below.
    /// </summary>
    bool    Selected    { get; }

    string OverrideColourTooltip
    {
      get
      {
        if (Selected)
          return "Enable the colour override for selected points.";
        else
          return "Enable the colour override for regular points.";
      }
    }
    string AssignColourTooltip
    {
      get
      {
        if (Selected)
          return "Set the display colour for selected points.";
        else
          return "Set the display colour for regular points.";
      }
    }
    string OverrideSizeTooltip
    {
      get
      {
        if (Selected)
          return "Enable the size override for selected points.";
        else
          return "Enable the size override for regular points.";
      }
    }
    string AssignSizeTooltip
    {
      get
      {
        if (Selected)
          return "Set the display size (in pixels) for selected points.";
        else
          return "Set the display size (in pixels) for regular points.";
      }
    }
    string OverrideSymbolTooltip
    {
      get
      {
        if (Selected)
          return "Enable the symbol override for selected points.";
        else
          return "Enable the symbol override for regular points.";
      }
    }
    /// <summary>
    /// Incomplete sentence; each symbol option appends its own ending, e.g. "Draw selected points
    /// as " + "solid squares.".
    /// </summary>
    string AssignSymbolTooltip
    {
      get
      {
        if (Selected)
          return "Draw selected points as ";
        else
          return "Draw regular points as ";
      }
    }

    /// <summary>
    /// Fills each disabled group with the fallback's values so it still shows something; the
    /// remembered fields are untouched, so InternalSemblance does not change.
    /// </summary>
    public void EnsureMinimum(PointSemblance fallback)
    {
      if (!_colour      .Enabled) _colour       .Colour = fallback.Colour;
      if (!_radius      .Enabled) Defaults.SetNumber(_radius, fallback.Radius);
      if (!_symbolCross .Enabled) UpdateSymbolStates(fallback.Symbol);

      Invalidate();
    }

    /// <summary>
    /// Copies display values from another control for every disabled group, whether or not that
    /// control's own overrides are on.
    /// </summary>
    public void InheritSettingsSoft(PointSemblanceControl fallback)
    {
      if (!_colour        .Enabled) _colour       .Colour = fallback._colour.OffColour;
      if (!_radius        .Enabled) Defaults.SetNumber(_radius, Defaults.GetNumber(fallback._radius));
      if (!_symbolCross   .Enabled) UpdateSymbolStates(fallback.ImpliedSemblance.Symbol);

      Invalidate();
    }

    /// <summary>
    /// For each disabled group, takes the value from the first fallback, in argument order, whose
    /// matching group is enabled; with no such fallback, or an empty array, the group keeps its
    /// value.
    /// </summary>
    public void InheritSettingsHard(params PointSemblanceControl[] fallbacks)
    {
      if (!_colour .Enabled) foreach (var fallback in fallbacks) if (fallback._colour.Enabled)        { _colour.Colour = fallback._colour.OffColour;            break; }
      if (!_radius .Enabled) foreach (var fallback in fallbacks) if (fallback._radius.Enabled)        { Defaults.SetNumber(_radius, Defaults.GetNumber(fallback._radius)); break; }
      if (!_symbolCross.Enabled) foreach (var fallback in fallbacks) if (fallback._symbolCross.Enabled) { UpdateSymbolStates(fallback.ImpliedSemblance.Symbol); break; }


      Invalidate();
    }

    /// <summary>
    /// Marks only the matching option pressed, or none for Symbol.None. The previous IgnoreEvents
    /// value is saved and restored, so a caller that already set it stays silenced.
    /// </summary>
    void UpdateSymbolStates(Symbol symbol)
    {
      var ignore = IgnoreEvents;
      IgnoreEvents = true;
      _symbolCross  .SetState(symbol == Symbol.Cross);
      _symbolCircle .SetState(symbol == Symbol.Circle);
      _symbolSquare .SetState(symbol == Symbol.Square);
      _symbolDiamond.SetState(symbol == Symbol.Diamond);
      _symbolPlus   .SetState(symbol == Symbol.Plus);
      IgnoreEvents = ignore;
    }

    void Target_SymbolChanged(bool state, Symbol value)
    {
      if (IgnoreEvents)
        return;
      // Only a press is handled: when another option is chosen, the one being released reports
      // false and is ignored, so one click raises one change.
      if (state)
      {
        _internalSymbol = value;
        OnSemblanceChanged();
      }
    }

    public bool IgnoreEvents { get; set; }

    void OnSemblanceChanged()
    {
      if (IgnoreEvents)
        return;
      // Listeners get a fresh semblance built from the remembered values each time.
      SemblanceChanged?.Invoke(this, InternalSemblance);
    }

    public event EventHandler<PointSemblance> SemblanceChanged;

    public PointSemblance InternalSemblance
    {
      // Pairs the remembered values with each group's enabled state; a disabled group still
      // carries its last value with its use flag false.
      get
      {
        return new PointSemblance(colour: _internalColour,    useColour:   _colour.Enabled,
                                  radius: _internalRadius,    useRadius:   _radius.Enabled,
                                  symbol: _internalSymbol,    useSymbol:   _symbolCross.Enabled);
      }
    }

    public PointSemblance ImpliedSemblance
    {
      get
      {
        // Reads the pressed option in fixed order Cross, Circle, Square, Diamond, Plus; with none
        // pressed the symbol is None.
        var symbol          = Symbol.None;
        if      (_symbolCross .State) symbol = Symbol.Cross ;
        else if (_symbolCircle.State) symbol = Symbol.Circle;
        else if (_symbolSquare.State) symbol = Symbol.Square;
        else if (_symbolDiamond.State) symbol = Symbol.Diamond;
        else if (_symbolPlus.State) symbol = Symbol.Plus;

        // Built from what the buttons display, so it reflects values put there by EnsureMinimum or
        // the Inherit methods.
        return new PointSemblance(colour: Defaults.GetColour(_colour),    useColour:   _colour.Enabled,
                                  radius: Defaults.GetNumber(_radius),    useRadius:   _radius.Enabled,
                                  symbol: symbol,                         useSymbol:   _symbolCross.Enabled);
      }
    }
  }
}
