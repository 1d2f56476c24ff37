/*
 * A toolbar row that edits how one kind of face is drawn, as selected or unselected, through three
 * groups: diffuse colour, glow and hatching style. Each group has an override toggle and value
 * widgets. The last chosen or loaded values are cached in three fields, and user edits update that
 * cache and raise SemblanceChanged unless IgnoreEvents is set. LoadNew pushes outside state in
 * with notifications suppressed. The InheritSettings methods fill only the display of widgets
 * whose override is off, taking values from fallback point or face rows and leaving the cache
 * alone.
 */
using System;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.ColourPicker;
using Grasshopper.UI.Slider;
using Grasshopper.UI.Toolbar;

namespace Grasshopper.Preview.UI
{
  /// <summary>
  /// A sheet row for drawing per-face colour styles.
  /// </summary>
  internal sealed class FaceSemblanceControl : BarControl
  {
    /// <summary>
    /// Shows the diffuse colour; its Enabled flag is what InternalSemblance and ImpliedSemblance
    /// report as the diffuse override state.
    /// </summary>
    private PushButton _diffuse;
    /// <summary>
    /// Shows the glow as a number label; its Enabled flag is reported as the glow override state.
    /// </summary>
    private PushButton _glow;
    /// <summary>
    /// The five style options share one Enabled value, and only this option's flag is read back as
    /// the style override state.
    /// </summary>
    private PushOption _styleDefault;
    private PushOption _styleNarrowWeak;
    private PushOption _styleNarrowBold;
    private PushOption _styleWideWeak;
    private PushOption _styleWideBold;

    /// <summary>
    /// Cached values from the constructor, LoadNew or user edits; the Reinstate methods hand them
    /// back to the widgets when an override is switched on again.
    /// </summary>
    private Color _internalDiffuse;
    private float _internalEmission;
    private FaceHatching _internalStyle;

    public FaceSemblanceControl(FaceSemblance semblance, FaceKind kind,
      bool selected) : base(new Bar() { ElementHeight = 24 })
    {
      this.Kind = kind;
      this.Selected = selected;

      #region Loading defaults
      // A missing semblance becomes a default with every override off and no hatching; selected
      // rows start from the selected face colour.
      if (semblance is null)
      {
        if (selected)
        {
          semblance = new FaceSemblance(
            Defaults.FaceColourSelected, false, Defaults.Glow, false,
            FaceHatching.None, false);
        }
        else
        {
          semblance = new FaceSemblance(
            Defaults.FaceColour, false, Defaults.Glow, false,
            FaceHatching.None, false);
        }
      }

      this._internalDiffuse = semblance.Diffuse;
      this._internalEmission = semblance.Glow;
      this._internalStyle = semblance.Style;
      #endregion

      // Groups are added left to right, with a spacer between each pair.
      this.AddDiffuseElements(semblance);
      this.Bar.AddSpacer();
      this.AddEmissionElements(semblance);
      this.Bar.AddSpacer();
      this.AddStyleElements(semblance);
    }

    #region Initialisation functions
    private void AddDiffuseElements(FaceSemblance semblance)
    {
      var nomen = new Nomen(
        "Override Diffuse Colour", this.OverrideDiffuseTooltip,
        "Colour", "Colour");
      var colourOverride = this.Bar.AddToggle(nomen, semblance.UseDiffuse);
      // For a standard event, handlers run in subscription order, so the reinstate step runs
      // before the change notification.
      colourOverride.StateChanged += (_, state) => this.ReinstateDiffuse(state);
      colourOverride.StateChanged += (_, __) => this.OnSemblanceChanged();
      nomen = new Nomen(
        "Diffuse Colour", this.AssignDiffuseTooltip,
        "Colour", "Colour");
      // Opens the colour picker seeded with the colour now shown; the callback updates both the
      // cache and the button, then notifies.
      this._diffuse = this.Bar.AddPushButton(null, nomen, () =>
      {
        ColourPickerControl.Show(Defaults.GetColour(this._diffuse), PickerLayout.Maximum, (colour) =>
        {
          this._internalDiffuse = colour;
          this._diffuse.Colour = colour;
          this.OnSemblanceChanged();
        });
      });
      this._diffuse.Colour = semblance.Diffuse;
      this._diffuse.Enabled = semblance.UseDiffuse;
    }

    private void AddEmissionElements(FaceSemblance semblance)
    {
      var nomen = new Nomen(
        "Override Glow", this.OverrideEmissionTooltip,
        "Glow", "Glow");
      var emissionOverride = this.Bar.AddToggle(nomen, semblance.UseGlow);
      emissionOverride.StateChanged += (_, state) => this.ReinstateEmission(state);
      emissionOverride.StateChanged += (_, __) => this.OnSemblanceChanged();
      nomen = new Nomen(
        "Glow", this.AssignEmissionTooltip, "Glow", "Glow");
      // The label shows the glow rounded to a whole number with a percent sign, so 37.6 displays
      // as "38%".
      this._glow = this.Bar.AddPushButton(
        Defaults.NumberIcon(semblance.Glow, "{0:0}%"),
        nomen, () =>
      {
        var number = Defaults.GetNumber(this._glow);
        // When the button holds no readable number, the slider starts from Defaults.Glow.
        if (float.IsNaN(number)) { number = Defaults.Glow; }
        var uiNumber = new UiNumber(0, (decimal)number, 0, 100);
        // The slider form is placed at the glow button's screen rectangle.
        RectangleF sender = this.RectangleToScreen(this._glow.Bounds);
        SliderControl.ShowForm(
          "Glow", uiNumber, GripShape.Label, OpenColor.Yellow7, "{1}", null,
          sender, (picked) =>
          {
            // The picked value is stored in the cache and on the button label; Invalidate redraws
            // the row.
            this._internalEmission = (float)picked;
            Defaults.SetNumber(this._glow, (float)picked);
            this.Invalidate();
            this.OnSemblanceChanged();
          });
      });
      this._glow.Enabled = semblance.UseGlow;
    }

    private void AddStyleElements(FaceSemblance semblance)
    {
      var nomen = new Nomen(
        "Override Styling", this.OverrideStyleTooltip,
        "Styling", "StyleToggle");
      var styleOverride = this.Bar.AddToggle(nomen, semblance.UseStyle,
        "Styling");
      styleOverride.StateChanged += (_, state) => this.ReinstateStyle(state);
      styleOverride.StateChanged += (_, __) => this.OnSemblanceChanged();

      // At most one of these flags is true; with FaceHatching.None, no option starts pushed.
      bool ds = semblance.Style == FaceHatching.Flat;
      bool nws = semblance.Style == FaceHatching.ThinWeak;
      bool nbs = semblance.Style == FaceHatching.ThinBold;
      bool wws = semblance.Style == FaceHatching.WideWeak;
      bool wbs = semblance.Style == FaceHatching.WideBold;
      IIcon d = AbstractIcon.FromName("ShadeDefault");
      IIcon nw = AbstractIcon.FromName("ShadeNarrowWeak");
      IIcon nb = AbstractIcon.FromName("ShadeNarrowBold");
      IIcon ww = AbstractIcon.FromName("ShadeWideWeak");
      IIcon wb = AbstractIcon.FromName("ShadeWideBold");
      // Each tooltip completes AssignStyleTooltip, so a selected planar untrimmed row reads "Draw
      // selected flat, untrimmed faces using default shading.".
      this._styleDefault = this.Bar.AddPushOption(d, new Nomen("Default",
        this.AssignStyleTooltip + "default shading.", "Styling",
        "Styling"), ds, (s) => this.SelectStyle(s, FaceHatching.Flat));
      this._styleNarrowWeak = this.Bar.AddPushOption(nw, new Nomen("Narrow Weak",
        this.AssignStyleTooltip + "narrow faint hatching.", "Styling",
        "Styling"), nws, (s) => this.SelectStyle(s, FaceHatching.ThinWeak));
      this._styleNarrowBold = this.Bar.AddPushOption(nb, new Nomen("Narrow Bold",
        this.AssignStyleTooltip + "narrow strong hatching.", "Styling",
        "Styling"), nbs, (s) => this.SelectStyle(s, FaceHatching.ThinBold));
      this._styleWideWeak = this.Bar.AddPushOption(ww, new Nomen("Wide Weak",
        this.AssignStyleTooltip + "wide faint hatching.", "Styling",
        "Styling"), wws, (s) => this.SelectStyle(s, FaceHatching.WideWeak));
      this._styleWideBold = this.Bar.AddPushOption(wb, new Nomen("Wide Bold",
        this.AssignStyleTooltip + "wide strong hatching.", "Styling",
        "Styling"), wbs, (s) => this.SelectStyle(s, FaceHatching.WideBold));
      // All five style options get the same fixed 26 by 26 size.
      this._styleDefault.SetSizeLimits(26, 26);
      this._styleNarrowWeak.SetSizeLimits(26, 26);
      this._styleNarrowBold.SetSizeLimits(26, 26);
      this._styleWideWeak.SetSizeLimits(26, 26);
      this._styleWideBold.SetSizeLimits(26, 26);
      // The style override state is applied to all five options together.
      this._styleDefault.Enabled = semblance.UseStyle;
      this._styleNarrowWeak.Enabled = semblance.UseStyle;
      this._styleNarrowBold.Enabled = semblance.UseStyle;
      this._styleWideWeak.Enabled = semblance.UseStyle;
      this._styleWideBold.Enabled = semblance.UseStyle;
    }
    #endregion

    /// <summary>
    /// Replaces the row's state from outside without raising SemblanceChanged.
    /// </summary>
    public void LoadNew(FaceSemblance semblance)
    {
      // With null, the cache is reset to unset markers and all three toggles are turned off, but
      // the colour, glow and style widgets keep what they currently show.
      if (semblance is null)
      {
        this._internalDiffuse = Defaults.UnsetColour;
        this._internalEmission = Defaults.UnsetNumber;
        this._internalStyle = FaceHatching.None;

        // OnSemblanceChanged returns early while this flag is true; the Reinstate handlers on the
        // toggles do not check it.
        this.IgnoreEvents = true;
        // Toggles are found by their display name, and a name that is not found is skipped through
        // the null-conditional call.
        this.Bar.Find<PushOption>(
          "Override Diffuse Colour")?.SetState(false);
        this.Bar.Find<PushOption>("Override Glow")?.SetState(false);
        this.Bar.Find<PushOption>("Override Styling")?.SetState(false);
        this.IgnoreEvents = false;
        return;
      }

      this._internalDiffuse = semblance.Diffuse;
      this._internalEmission = semblance.Glow;
      this._internalStyle = semblance.Style;
      // Widgets are updated before the toggles, so any Reinstate triggered by SetState works with
      // the new cached values.
      Defaults.SetColour(this._diffuse, this._internalDiffuse);
      Defaults.SetNumber(this._glow, this._internalEmission);
      // This runs before IgnoreEvents is set to true below. UpdateStyleStates restores
      // IgnoreEvents to its previous value when it finishes.
      this.UpdateStyleStates(this._internalStyle);

      this.IgnoreEvents = true;
      this.Bar.Find<PushOption>("Override Diffuse Colour")
        ?.SetState(semblance.UseDiffuse);
      this.Bar.Find<PushOption>("Override Glow")
        ?.SetState(semblance.UseGlow);
      this.Bar.Find<PushOption>("Override Styling")
        ?.SetState(semblance.UseStyle);
      this.IgnoreEvents = false;
    }

    #region Instance members
    private bool Selected { get; }
    private FaceKind Kind { get; }

    /// <summary>
    /// Describes the face kind in tooltips; an unlisted kind falls back to "faces".
    /// </summary>
    private string KindText
    {
      get
      {
        switch (this.Kind)
        {
          case FaceKind.PlanarNatural:
            return "flat, untrimmed faces";
          case FaceKind.CurvedNatural:
            return "curved, untrimmed faces";
          case FaceKind.PlanarTrimmed:
            return "flat, trimmed faces";
          case FaceKind.CurvedTrimmed:
            return "curved, trimmed faces";
          default:
            return "faces";
        }
      }
    }

    /// <summary>
    /// Tooltips add the word "selected" when the row is for selected faces.
    /// </summary>
    private string OverrideDiffuseTooltip
      => this.Selected ?
      "Enable the diffuse colour override for selected " + this.KindText + "." :
      "Enable the diffuse colour override for " + this.KindText + ".";

    private string AssignDiffuseTooltip
      => this.Selected ?
      "Set the diffuse colour override for selected " + this.KindText + "." :
      "Set the diffuse colour override for " + this.KindText + ".";

    private string OverrideEmissionTooltip
      => this.Selected ?
      "Enable the emission colour override for selected " + this.KindText + "." :
      "Enable the emission colour override for " + this.KindText + ".";

    private string AssignEmissionTooltip
      => this.Selected ?
      "Set the emission colour override for selected " + this.KindText + "." :
      "Set the emission colour override for " + this.KindText + ".";

    private string OverrideStyleTooltip
      => this.Selected ?
      "Enable the styling override for selected " + this.KindText + "." :
      "Enable the styling override for " + this.KindText + ".";

    /// <summary>
    /// Ends with "using " so each style option can append its own phrase.
    /// </summary>
    private string AssignStyleTooltip => this.Selected ?
      "Draw selected " + this.KindText + " using " :
      "Draw " + this.KindText + " using ";

    /// <summary>
    /// Set unspecified values from another control.
    /// </summary>
    /// <param name="fallback">The other control to get values from.</param>
    public void InheritSettingsSoft(PointSemblanceControl fallback)
    {
      // Soft inheritance from a point row ignores whether that row's override is on; the face
      // colour is derived from the point colour, and a missing point colour clears the display.
      if (!this._diffuse.Enabled)
      {
        if (fallback._colour.OffColour is Color _o)
        {
          this._diffuse.Colour = Defaults.AutoDiffuseColour(_o);
        }
        else
        {
          this._diffuse.Colour = null;
        }
      }
      if (!this._glow.Enabled)
      {
        // Glow and style fall back to fixed defaults here, since a point row supplies no values
        // for them.
        Defaults.SetNumber(this._glow, Defaults.Glow);
      }
      if (!this._styleDefault.Enabled)
      {
        this.UpdateStyleStates(Defaults.StandardFaces.Style);
      }
      this.Invalidate();
    }

    /// <summary>
    /// Set unspecified values from other controls.
    /// </summary>
    /// <param name="fallbacks">The other controls to get values from.</param>
    public void InheritSettingsHard(params PointSemblanceControl[] fallbacks)
    {
      // Only diffuse colour is inherited from point rows. The first fallback whose colour override
      // is on wins; with fallbacks (off, on, on), the second one is used. If none is on, the
      // display is left unchanged.
      if (!this._diffuse.Enabled)
      {
        foreach (var fallback in fallbacks)
        {
          if (fallback._colour.Enabled)
          {
            if (fallback._colour.OffColour is Color _o)
            {
              this._diffuse.Colour = Defaults.AutoDiffuseColour(_o);
            }
            else
            {
              this._diffuse.Colour = null;
            }
            break;
          }
        }
      }

      this.Invalidate();
    }

    /// <summary>
    /// Set unspecified values from another control.
    /// </summary>
    /// <param name="fallback">The other control to get values from.</param>
    public void InheritSettingsSoft(FaceSemblanceControl fallback)
    {
      // Copies whatever the other face row displays, whether or not its overrides are on.
      if (!this._diffuse.Enabled)
      {
        this._diffuse.Colour = fallback._diffuse.OffColour;
      }
      if (!this._glow.Enabled)
      {
        Defaults.SetNumber(this._glow, Defaults.GetNumber(fallback._glow));
      }
      if (!this._styleDefault.Enabled)
      {
        this.UpdateStyleStates(fallback.ImpliedSemblance.Style);
      }
      this.Invalidate();
    }

    /// <summary>
    /// Set unspecified values from other controls.
    /// </summary>
    /// <param name="fallbacks">The other controls to get values from.</param>
    public void InheritSettingsHard(params FaceSemblanceControl[] fallbacks)
    {
      // Each property is searched separately, so diffuse, glow and style may come from different
      // fallbacks; a property is left unchanged when no fallback has that override on.
      if (!this._diffuse.Enabled)
      {
        foreach (var fallback in fallbacks)
        {
          if (fallback._diffuse.Enabled)
          {
            this._diffuse.Colour = fallback._diffuse.OffColour;
            break;
          }
        }
      }
      if (!this._glow.Enabled)
      {
        foreach (var fallback in fallbacks)
        {
          if (fallback._glow.Enabled)
          {
            Defaults.SetNumber(this._glow, Defaults.GetNumber(fallback._glow));
            break;
          }
        }
      }
      if (!this._styleDefault.Enabled)
      {
        foreach (var fallback in fallbacks)
        {
          if (fallback._styleDefault.Enabled)
          {
            this.UpdateStyleStates(fallback.ImpliedSemblance.Style);
            break;
          }
        }
      }

      this.Invalidate();
    }

    private void UpdateStyleStates(FaceHatching style)
    {
      // Suppresses SelectStyle while options are set programmatically, so _internalStyle is not
      // overwritten and no change is reported. IgnoreEvents is restored to its previous value
      // afterwards.
      var ignore = this.IgnoreEvents;
      this.IgnoreEvents = true;
      // A style of None releases all five options.
      this._styleDefault.SetState(style == FaceHatching.Flat);
      this._styleNarrowWeak.SetState(style == FaceHatching.ThinWeak);
      this._styleNarrowBold.SetState(style == FaceHatching.ThinBold);
      this._styleWideWeak.SetState(style == FaceHatching.WideWeak);
      this._styleWideBold.SetState(style == FaceHatching.WideBold);
      this.IgnoreEvents = ignore;
    }

    /// <summary>
    /// Getter and setter for whether the control calls
    /// <see cref="OnSemblanceChanged"/> when state changes are triggered.
    /// </summary>
    public bool IgnoreEvents { get; set; }

    private void OnSemblanceChanged()
    {
      if (this.IgnoreEvents) { return; }
      // Reports the cached values, not what the widgets display; after inheritance, the two can
      // differ.
      this.SemblanceChanged?.Invoke(this, this.InternalSemblance);
    }

    /// <summary>
    /// Event triggered when any property of the current semblance changes.
    /// </summary>
    public event EventHandler<FaceSemblance> SemblanceChanged;

    /// <summary>
    /// Gets the current data encoded in the sheet control
    /// </summary>
    public FaceSemblance InternalSemblance
      => new FaceSemblance(this._internalDiffuse, this._diffuse.Enabled,
        this._internalEmission, this._glow.Enabled,
        this._internalStyle, this._styleDefault.Enabled);

    /// <summary>
    /// Gets the current data interpreted from the sheet control
    /// </summary>
    public FaceSemblance ImpliedSemblance
    {
      get
      {
        // The first pushed option in this order decides the style; if none is pushed, the result
        // is None.
        FaceHatching style = FaceHatching.None;
        if (this._styleDefault.State) { style = FaceHatching.Flat; }
        else if (this._styleNarrowWeak.State) { style = FaceHatching.ThinWeak; }
        else if (this._styleNarrowBold.State) { style = FaceHatching.ThinBold; }
        else if (this._styleWideWeak.State) { style = FaceHatching.WideWeak; }
        else if (this._styleWideBold.State) { style = FaceHatching.WideBold; }
        // Colour and glow are read from the widgets, so values inherited for display appear here.
        return new FaceSemblance(
          Defaults.GetColour(this._diffuse), this._diffuse.Enabled,
          Defaults.GetNumber(this._glow), this._glow.Enabled,
          style, this._styleDefault.Enabled);
      }
    }
    #endregion

    /// <summary>
    /// Switching the override off does nothing here; switching it on restores the cached colour.
    /// </summary>
    private void ReinstateDiffuse(bool state)
    {
      if (state) { Defaults.Reinstate(this._diffuse, this._internalDiffuse); }
    }

    private void ReinstateEmission(bool state)
    {
      if (state) { Defaults.Reinstate(this._glow, this._internalEmission); }
    }

    private void ReinstateStyle(bool state)
    {
      // When no style is cached, turning the override on keeps whichever options are currently
      // shown.
      if (state && this._internalStyle != FaceHatching.None)
      {
        this.UpdateStyleStates(this._internalStyle);
      }
    }

    /// <summary>
    /// Only a press records a style and notifies; release events leave the cache untouched, and
    /// programmatic changes are ignored entirely.
    /// </summary>
    private void SelectStyle(bool state, FaceHatching value)
    {
      if (this.IgnoreEvents) { return; }
      if (state)
      {
        this._internalStyle = value;
        this.OnSemblanceChanged();
      }
    }
  }
}
