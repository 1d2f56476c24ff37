/*
 * Provides a toolbar row that edits one curve style: an override toggle for each of colour, width
 * and dash pattern, followed by that group's value controls. The last values the user picked are
 * kept in the _internal fields, apart from what the buttons display. That way a group whose
 * override is off can show inherited values through EnsureMinimum and InheritSettings*, and
 * turning the override back on restores the user's own value. The Enabled state of _colour,
 * _stroke and _dashesSolid is read as the override flag of each group. Edits raise
 * SemblanceChanged carrying InternalSemblance, except while IgnoreEvents is set, which LoadNew and
 * UpdateDashStates use during programmatic updates.
 */
#nullable enable

using System;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Slider;
using Grasshopper.UI.Theme;
using Grasshopper.UI.Toolbar;
using Grasshopper.UI.ColourPicker;
using Rhino;

#pragma warning disable CS0657 // Not a valid attribute location for this declaration

namespace Grasshopper.Preview.UI {
    sealed class CurveSemblanceControl : BarControl {
        /// <summary>
        /// A null semblance becomes the default wire style for the selected or unselected case,
        /// with every use flag false. The control therefore starts with all overrides off but with
        /// sensible values to show.
        /// </summary>
        public CurveSemblanceControl(CurveSemblance? semblance, CurveKind kind, bool selected) : base(new Bar { ElementHeight = 24 }) {
            Kind = kind;
            Selected = selected;
            if (semblance == null) semblance = selected ? new CurveSemblance(Defaults.WireColourSelected, false, Defaults.WireStrokeSelected, false, Defaults.WireDashes, false)
                    : new CurveSemblance(Defaults.WireColour, false, Defaults.WireStroke, false, Defaults.WireDashes, false);
            // The stored values are taken even for groups whose override is off, so switching the
            // override on later brings them back.
            _internalColour = semblance.Colour;
            _internalStroke = semblance.Stroke;
            _internalDashes = semblance.Dashes;
            AddColourElements(semblance);
            Bar.AddSpacer();
            AddStrokeElements(semblance);
            Bar.AddSpacer();
            AddDashesElements(semblance);
        }

        #region Initialisation

        void AddColourElements(CurveSemblance semblance) {
            var u = new Nomen("Override Colour", OverrideColourTooltip, "Colour", "Colour");
            var uo = Bar.AddToggle(u, semblance.UseColour);
            // Two handlers are added to the same event and run in subscription order. First the
            // stored colour is reinstated, then the change is reported, so the report already
            // carries the restored state.
            uo.StateChanged += (_, state) => OnColourToggled(state);
            uo.StateChanged += (_, __) => OnSemblanceChanged();
            var ua = new Nomen("Colour", AssignColourTooltip, "Colour", "Colour");
            _colour = Bar.AddPushButton(null, ua, () => {
                // The picker opens on the colour currently displayed. Its callback records the
                // choice both as the stored value and on the button before notifying listeners.
                ColourPickerControl.Show(Defaults.GetColour(_colour), PickerLayout.Default, colour => {
                    _internalColour = colour;
                    _colour.Colour = colour;
                    OnSemblanceChanged();
                });
            });
            _colour.Colour = semblance.Colour;
            _colour.Enabled = semblance.UseColour;
        }

        void AddStrokeElements(CurveSemblance semblance) {
            var o = new Nomen("Override Width", OverrideWidthTooltip, "Width", "Width");
            var oo = Bar.AddToggle(o, semblance.UseStroke);
            oo.StateChanged += (_, state) => OnStrokeToggled(state);
            oo.StateChanged += (_, __) => OnSemblanceChanged();
            var a = new Nomen("Curve Width", AssignWidthTooltip, "Width", "Width");
            _stroke = Bar.AddPushButton(Defaults.NumberIcon(semblance.Stroke), a, () => {
                // An unset width reads as NaN and is replaced by Defaults.WireStroke, so the
                // slider always opens on a real number.
                float value = Defaults.GetNumber(_stroke);
                if (float.IsNaN(value)) value = Defaults.WireStroke;
                var number = new UiNumber(0, (decimal)value, 0, 50);
                // The slider form is placed at the width button's on-screen rectangle.
                var offset = RectangleToScreen(_stroke.Bounds);
                SliderControl.ShowForm("Curve Width", number, GripShape.Label, OpenColor.Yellow7, "{0}px", null, offset, number => {
                    // Invalidate redraws the number icon that SetNumber just changed on the
                    // button.
                    _internalStroke = (float)number;
                    Defaults.SetNumber(_stroke, (float)number);
                    Invalidate();
                    OnSemblanceChanged();
                });
            });
            _stroke.Enabled = semblance.UseStroke;
        }

        void AddDashesElements(CurveSemblance semblance) {
            var d = new Nomen("Override Dash Pattern", OverrideDashesTooltip, "Dashes", "DashesToggle");
            var dt = Bar.AddToggle(d, semblance.UseDashes, "Dashes");
            dt.StateChanged += (_, state) => OnDashesToggled(state);
            dt.StateChanged += (_, __) => OnSemblanceChanged();
            // At most one of these flags is true. Dashes.None matches none of them, so every
            // option starts unpressed.
            bool solid = semblance.Dashes == Dashes.Solid;
            bool shortd = semblance.Dashes == Dashes.Short;
            bool mediumd = semblance.Dashes == Dashes.Medium;
            bool longd = semblance.Dashes == Dashes.Long;
            bool varyd = semblance.Dashes == Dashes.Varying;
            var ds = AbstractIcon.FromName("DashPatternSolid");
            var di = AbstractIcon.FromName("DashPatternShort");
            var dm = AbstractIcon.FromName("DashPatternMedium");
            var dl = AbstractIcon.FromName("DashPatternLong");
            var dv = AbstractIcon.FromName("DashPatternVarying");
            var dsa = new Nomen("Solid", AssignDashesTooltip + "solid strokes.", "Dashes", "Dashes");
            _dashesSolid = Bar.AddPushOption(ds, dsa, solid, s => OnDashOptionChanged(s, Dashes.Solid));
            var dia = new Nomen("Short", AssignDashesTooltip + "a short dash pattern.", "Dashes", "Dashes");
            _dashesShort = Bar.AddPushOption(di, dia, shortd, s => OnDashOptionChanged(s, Dashes.Short));
            var dma = new Nomen("Medium", AssignDashesTooltip + "a medium dash pattern.", "Dashes", "Dashes");
            _dashesMedium = Bar.AddPushOption(dm, dma, mediumd, s => OnDashOptionChanged(s, Dashes.Medium));
            var dla = new Nomen("Long", AssignDashesTooltip + "a long dash pattern.", "Dashes", "Dashes");
            _dashesLong = Bar.AddPushOption(dl, dla, longd, s => OnDashOptionChanged(s, Dashes.Long));
            var dva = new Nomen("Varying", AssignDashesTooltip + "alternating long and short dashes.", "Dashes", "Dashes");
            _dashesVary = Bar.AddPushOption(dv, dva, varyd, s => OnDashOptionChanged(s, Dashes.Varying));
            _dashesSolid.SetSizeLimits(26, 26);
            _dashesShort.SetSizeLimits(26, 26);
            _dashesMedium.SetSizeLimits(26, 26);
            _dashesLong.SetSizeLimits(26, 26);
            _dashesVary.SetSizeLimits(26, 26);
            // All five options share the dash toggle's state. Only _dashesSolid.Enabled is read
            // later as the flag for the whole group.
            _dashesSolid.Enabled = semblance.UseDashes;
            _dashesShort.Enabled = semblance.UseDashes;
            _dashesMedium.Enabled = semblance.UseDashes;
            _dashesLong.Enabled = semblance.UseDashes;
            _dashesVary.Enabled = semblance.UseDashes;
        }

        /// <summary>
        /// For a null semblance, only the stored values and the three toggles are reset; the values
        /// on the buttons are left as they are.
        /// </summary>
        public void LoadNew(CurveSemblance? semblance) {
            if (semblance == null) {
                _internalColour = Defaults.UnsetColour;
                _internalStroke = Defaults.UnsetNumber;
                _internalDashes = Dashes.None;
                // IgnoreEvents only silences OnSemblanceChanged. The toggled handlers such as
                // OnColourToggled still run on SetState.
                IgnoreEvents = true;
                Bar.Find<PushOption>("Override Colour")?.SetState(false);
                Bar.Find<PushOption>("Override Width")?.SetState(false);
                Bar.Find<PushOption>("Override Dash Pattern")?.SetState(false);
                IgnoreEvents = false;
                return;
            }
            _internalColour = semblance.Colour;
            _internalStroke = semblance.Stroke;
            _internalDashes = semblance.Dashes;
            // The button values are set before the toggles, so any reinstating triggered by a
            // toggle finds the new stored values already in place.
            Defaults.SetColour(_colour, _internalColour);
            Defaults.SetNumber(_stroke, _internalStroke);
            UpdateDashStates(_internalDashes);
            IgnoreEvents = true;
            Bar.Find<PushOption>("Override Colour")?.SetState(semblance.UseColour);
            Bar.Find<PushOption>("Override Width")?.SetState(semblance.UseStroke);
            Bar.Find<PushOption>("Override Dash Pattern")?.SetState(semblance.UseDashes);
            IgnoreEvents = false;
        }

        #endregion

        #region Tooltips

        bool Selected { get; }
        CurveKind Kind { get; }

        /// <summary>
        /// Used in every tooltip below. Any kind not listed falls back to the word "curves".
        /// </summary>
        string KindText {
            get {
                switch (Kind) {
                case CurveKind.Curve: return "regular curves";
                case CurveKind.Isocurve: return "surface isocurves";
                case CurveKind.NonManifold: return "non-manifold edges";
                case CurveKind.NakedEdge: return "naked edges";
                case CurveKind.InnerEdge: return "interior edges";
                case CurveKind.NakedTrim: return "naked trims";
                case CurveKind.InnerTrim: return "interior trims";
                default: return "curves";
                }
            }
        }

        string OverrideColourTooltip {
            get {
                if (Selected) return $"Enable the colour override for selected {KindText}.";
                return $"Enable the colour override for {KindText}.";
            }
        }

        string AssignColourTooltip {
            get {
                if (Selected) return $"Set the colour override for selected {KindText}.";
                return $"Set the colour override for {KindText}.";
            }
        }

        string OverrideWidthTooltip {
            get {
                if (Selected) return $"Enable the width override for selected {KindText}.";
                return $"Enable the width override for {KindText}.";
            }
        }

        string AssignWidthTooltip {
            get {
                if (Selected) return $"Set the width (in pixels) for selected {KindText}.";
                return $"Set the width (in pixels) for {KindText}.";
            }
        }

        string OverrideDashesTooltip {
            get {
                if (Selected) return $"Enable the dash pattern override for selected {KindText}.";
                return $"Enable the dash pattern override for {KindText}.";
            }
        }

        /// <summary>
        /// Returns only the start of a sentence. Each dash option appends its own ending, for
        /// example "Draw selected naked edges using solid strokes."
        /// </summary>
        string AssignDashesTooltip {
            get {
                if (Selected) return $"Draw selected {KindText} using ";
                return $"Draw {KindText} using ";
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// For each group whose override is off, the button shows the fallback's value instead.
        /// Stored values are untouched, so InternalSemblance does not change.
        /// </summary>
        public void EnsureMinimum(CurveSemblance fallback) {
            if (!_colour.Enabled) _colour.Colour = fallback.Colour;
            if (!_stroke.Enabled) Defaults.SetNumber(_stroke, fallback.Stroke);
            if (!_dashesSolid.Enabled) UpdateDashStates(fallback.Dashes);
            Invalidate();
        }

        /// <summary>
        /// The fallback's values are copied whether or not its own overrides are on. Colour comes
        /// from its OffColour and dashes from its displayed options.
        /// </summary>
        public void InheritSettingsSoft(CurveSemblanceControl fallback) {
            if (!_colour.Enabled) _colour.Colour = fallback._colour.OffColour;
            if (!_stroke.Enabled) Defaults.SetNumber(_stroke, Defaults.GetNumber(fallback._stroke));
            if (!_dashesSolid.Enabled) UpdateDashStates(fallback.ImpliedSemblance.Dashes);
            Invalidate();
        }

        /// <summary>
        /// Fallbacks are tried in order, and each group takes the first one whose override is on.
        /// For example, with InheritSettingsHard(nakedEdges, curves), if naked edges have width off
        /// and curves have width 3, this control shows 3. If no fallback has the group enabled, the
        /// display stays unchanged.
        /// </summary>
        public void InheritSettingsHard(params CurveSemblanceControl[] fallbacks) {
            if (!_colour.Enabled) foreach (var fallback in fallbacks) if (fallback._colour.Enabled) { _colour.Colour = fallback._colour.OffColour; break; }
            if (!_stroke.Enabled) foreach (var fallback in fallbacks) if (fallback._stroke.Enabled) { Defaults.SetNumber(_stroke, Defaults.GetNumber(fallback._stroke)); break; }
            if (!_dashesSolid.Enabled) foreach (var fallback in fallbacks) if (fallback._dashesSolid.Enabled) { UpdateDashStates(fallback.ImpliedSemblance.Dashes); break; }
            Invalidate();
        }

        /// <summary>
        /// A point control supplies only a colour; width and dashes are left as they are.
        /// </summary>
        public void InheritSettingsSoft(PointSemblanceControl fallback) {
            if (!_colour.Enabled) _colour.Colour = fallback._colour.OffColour;
            Invalidate();
        }

        public void InheritSettingsHard(params PointSemblanceControl[] fallbacks) {
            if (!_colour.Enabled) foreach (var fallback in fallbacks) if (fallback._colour.Enabled) { _colour.Colour = fallback._colour.OffColour; break; }
            Invalidate();
        }

        /// <summary>
        /// Saving and restoring the flag keeps it true when the caller (LoadNew) already set it.
        /// While it is set, OnDashOptionChanged ignores these SetState calls, so showing a fallback
        /// pattern never overwrites _internalDashes.
        /// </summary>
        void UpdateDashStates(Dashes dashes) {
            var ignore = IgnoreEvents;
            IgnoreEvents = true;
            _dashesSolid.SetState(dashes == Dashes.Solid);
            _dashesShort.SetState(dashes == Dashes.Short);
            _dashesMedium.SetState(dashes == Dashes.Medium);
            _dashesLong.SetState(dashes == Dashes.Long);
            _dashesVary.SetState(dashes == Dashes.Varying);
            IgnoreEvents = ignore;
        }

        public bool IgnoreEvents { get; set; }

        #endregion

        #region Events

        void OnSemblanceChanged() {
            if (IgnoreEvents) return;
            SemblanceChanged?.Invoke(this, InternalSemblance);
        }

        public event EventHandler<CurveSemblance>? SemblanceChanged;

        #endregion

        #region Semblance

        /// <summary>
        /// This is the value reported to listeners: the user's stored values paired with each
        /// group's enabled state.
        /// </summary>
        public CurveSemblance InternalSemblance => new CurveSemblance(_internalColour, _colour.Enabled, _internalStroke, _stroke.Enabled, _internalDashes, _dashesSolid.Enabled);

        /// <summary>
        /// This is what the control currently shows, including inherited values. The first pressed
        /// option wins; with none pressed the pattern is Dashes.None.
        /// </summary>
        public CurveSemblance ImpliedSemblance {
            get {
                Dashes dashes = Dashes.None;
                if (_dashesSolid.State) dashes = Dashes.Solid;
                else if (_dashesShort.State) dashes = Dashes.Short;
                else if (_dashesMedium.State) dashes = Dashes.Medium;
                else if (_dashesLong.State) dashes = Dashes.Long;
                else if (_dashesVary.State) dashes = Dashes.Varying;
                return new CurveSemblance(Defaults.GetColour(_colour), _colour.Enabled, Defaults.GetNumber(_stroke), _stroke.Enabled, dashes, _dashesSolid.Enabled);
            }
        }

        #endregion

        #region State Impl

        Color _internalColour;
        float _internalStroke;
        Dashes _internalDashes;

        /// <summary>
        /// Only switching the override on acts, by putting the stored colour back on the button.
        /// Switching it off leaves the inherited display alone.
        /// </summary>
        void OnColourToggled(bool state) {
            if (state) Defaults.Reinstate(_colour, _internalColour);
        }

        void OnStrokeToggled(bool state) {
            if (state) Defaults.Reinstate(_stroke, _internalStroke);
        }

        /// <summary>
        /// A stored Dashes.None, as left by LoadNew(null), leaves whatever pattern is currently
        /// shown.
        /// </summary>
        void OnDashesToggled(bool state) {
            if (state) if (_internalDashes != Dashes.None) UpdateDashStates(_internalDashes);
        }

        /// <summary>
        /// Releasing an option (state false) is ignored. Only the newly pressed option is recorded
        /// and reported.
        /// </summary>
        void OnDashOptionChanged(bool state, Dashes value) {
            if (IgnoreEvents) return;
            if (state) { _internalDashes = value; OnSemblanceChanged(); }
        }

        #endregion

        #region Controls

#pragma warning disable CS8618 // Variables are initialised in the constructor

        internal PushButton _colour;
        internal PushButton _stroke;

        internal PushOption _dashesSolid;
        internal PushOption _dashesShort;
        internal PushOption _dashesMedium;
        internal PushOption _dashesLong;
        internal PushOption _dashesVary;

        #endregion
    }
}
