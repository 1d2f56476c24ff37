/*
 * Edits a PlaneSemblance: two axis colours, one grid-line colour, an axis width and a line width,
 * each behind its own override toggle on a bar. The constructor copies a semblance into private
 * internal fields and builds four groups of toggle and push buttons. Colour-picker and slider
 * callbacks write the chosen value into both the internal field and the button, then raise
 * SemblanceChanged with InternalSemblance unless IgnoreEvents is set. LoadNew replaces the state
 * from outside with events muted. The InheritSettings methods repaint only disabled buttons from
 * other controls and leave the internal fields alone, so InternalSemblance keeps the user's values
 * while ImpliedSemblance reports what the buttons show.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.UI;
using Grasshopper.UI.Slider;
using Grasshopper.UI.Toolbar;
using Grasshopper.UI.ColourPicker;

namespace Grasshopper.Preview.UI
{
    /// <summary>
    /// The bar is built with 24-pixel elements, and every button below is added to it in the order
    /// the constructor calls the Add methods.
    /// </summary>
    internal sealed class PlaneSemblanceControl : BarControl
    {
        /// <summary>
        /// Buttons whose displayed colour or number may be either the user's own value or one
        /// inherited from a fallback control while the button is disabled.
        /// </summary>
        private PushButton _colourX;
        private PushButton _colourY;
        private PushButton _colourL;
        private PushButton _axisStroke;
        private PushButton _lineStroke;
        /// <summary>
        /// User-chosen values, kept apart from the buttons so that inherited values painted onto
        /// disabled buttons never overwrite them and can be reinstated when an override is switched
        /// back on.
        /// </summary>
        private Color _internalColourX;
        private Color _internalColourY;
        private Color _internalColourL;
        private float _internalAxisStroke;
        private float _internalLineStroke;

        public PlaneSemblanceControl(PlaneSemblance? semblance, bool selected)
          : base(new Bar { ElementHeight = 24 })
        {
            Selected = selected;
            semblance ??= selected
                        ? new PlaneSemblance(Defaults.WireColourSelected, Defaults.WireColourSelected, false,
                                             Defaults.WireColourSelected, false,
                                             Defaults.WireStrokeSelected + 1, false,
                                             Defaults.WireStrokeSelected, false)
                        : new PlaneSemblance(Defaults.XColour, Defaults.YColour, false,
                                             Defaults.WireColour, false,
                                             Defaults.WireStroke + 1, false,
                                             Defaults.WireStroke, false);

            // Internal fields are filled before the buttons are built, because the button
            // callbacks and the reinstate handlers read them.
            _internalColourX = semblance.ColourX;
            _internalColourY = semblance.ColourY;
            _internalColourL = semblance.ColourL;
            _internalAxisStroke = semblance.AxisStroke;
            _internalLineStroke = semblance.LineStroke;

            // Call order sets the left-to-right layout: axis colours, "Axes" spacer, axis width,
            // plain spacer, line colour, "Lines" spacer, line width.
            AddAxisColourElements(semblance);
            Bar.AddSpacer("Axes", "Spacer");
            AddAxisWidthElements(semblance);
            Bar.AddSpacer();
            AddLineColourElements(semblance);
            Bar.AddSpacer("Lines", "Spacer");
            AddLineWidthElements(semblance);
        }

        private void AddAxisColourElements(PlaneSemblance semblance)
        {
            Nomen labelColour = new Nomen("Override Axis Colours", OverrideAxisColourTooltip, "Axes", "Colour");
            // The toggle's label string is also the key LoadNew uses with Bar.Find, so renaming it
            // here means renaming it there too.
            var toggleColour = Bar.AddToggle(labelColour, semblance.UseAxisColour);
            // Handlers run in subscription order, so the reinstated colours are on the buttons
            // before SemblanceChanged is raised by the next handler.
            toggleColour.StateChanged += (_, state) => { ReinstateAxisColours(state); };
            toggleColour.StateChanged += (_, _) => OnSemblanceChanged();

            Nomen nomenX = new Nomen("Colour X", AssignXAxisColourTooltip, "Axes", "Colour");
            _colourX = Bar.AddPushButton(null, nomenX, () =>
            {
                // The picker opens at whatever colour the button currently shows, which may be an
                // inherited fallback colour rather than the internal one.
                ColourPickerControl.Show(Defaults.GetColour(_colourX), PickerLayout.Default, colour =>
                {
                    _internalColourX = colour;
                    _colourX.Colour = colour;
                    OnSemblanceChanged();
                });
            });

            Nomen nomenY = new Nomen("Colour Y", AssignYAxisColourTooltip, "Axes", "Colour");
            _colourY = Bar.AddPushButton(null, nomenY, () =>
            {
                ColourPickerControl.Show(Defaults.GetColour(_colourY), PickerLayout.Default, colour =>
                {
                    _internalColourY = colour;
                    _colourY.Colour = colour;
                    OnSemblanceChanged();
                });
            });

            // Buttons start showing the semblance's colours and are enabled only when the
            // axis-colour override is on; one flag governs both X and Y.
            _colourX.Colour = semblance.ColourX;
            _colourY.Colour = semblance.ColourY;
            _colourX.Enabled = semblance.UseAxisColour;
            _colourY.Enabled = semblance.UseAxisColour;
        }

        private void AddAxisWidthElements(PlaneSemblance semblance)
        {
            Nomen labelWidth = new Nomen("Override Axis Width", OverrideAxisWidthTooltip, "Axes", "Width");
            var toggleWidth = Bar.AddToggle(labelWidth, semblance.UseAxisStroke);
            toggleWidth.StateChanged += (_, state) => { ReinstateAxisStroke(state); };
            toggleWidth.StateChanged += (_, _) => OnSemblanceChanged();

            Nomen numberAxisStroke = new Nomen("Axis Width", AssignAxisWidthTooltip, "Axes", "Width");
            // The button's icon is generated from the current width, so it displays the number
            // itself.
            _axisStroke = Bar.AddPushButton(Defaults.NumberIcon(semblance.AxisStroke), numberAxisStroke, () =>
            {
                float value = Defaults.GetNumber(_axisStroke);
                // An unset or unreadable width falls back to one more than the wire stroke before
                // opening the slider.
                if (float.IsNaN(value))
                    value = Defaults.WireStroke + 1;

                // The slider is limited to 0–50 pixels for axes.
                var uiAxisStroke = new UiNumber(0, (decimal)value, decimal.Zero, new decimal(50));
                // The button bounds are converted to screen coordinates so the slider form can be
                // placed at the button that opened it.
                var axisStrokeClick = RectangleToScreen(_axisStroke.Bounds);
                SliderControl.ShowForm("Plane Axis Width", uiAxisStroke, GripShape.Label, OpenColor.Yellow7, "{0}px", null, axisStrokeClick, number =>
                {
                    _internalAxisStroke = (float)number;
                    // SetNumber updates the button's displayed number, and Invalidate redraws the
                    // bar so the new icon appears.
                    Defaults.SetNumber(_axisStroke, (float)number);
                    Invalidate();
                    OnSemblanceChanged();
                });
            });

            _axisStroke.Enabled = semblance.UseAxisStroke;
        }

        private void AddLineColourElements(PlaneSemblance semblance)
        {
            Nomen labelColour = new Nomen("Override Line Colour", OverrideLineColourTooltip, "Lines", "Colour");
            var toggleColour = Bar.AddToggle(labelColour, semblance.UseLineColour);
            toggleColour.StateChanged += (_, state) => { ReinstateLineColour(state); };
            toggleColour.StateChanged += (_, _) => OnSemblanceChanged();

            Nomen nomenL = new Nomen("Colour", AssignLineColourTooltip, "Lines", "Colour");
            _colourL = Bar.AddPushButton(null, nomenL, () =>
            {
                ColourPickerControl.Show(Defaults.GetColour(_colourL), PickerLayout.Default, colour =>
                {
                    _internalColourL = colour;
                    _colourL.Colour = colour;
                    OnSemblanceChanged();
                });
            });

            _colourL.Colour = semblance.ColourL;
            _colourL.Enabled = semblance.UseLineColour;
        }

        private void AddLineWidthElements(PlaneSemblance semblance)
        {
            Nomen labelWidth = new Nomen("Override Line Width", OverrideLineWidthTooltip, "Lines", "Width");
            var toggleWidth = Bar.AddToggle(labelWidth, semblance.UseLineStroke);
            toggleWidth.StateChanged += (_, state) => { ReinstateLineStroke(state); };
            toggleWidth.StateChanged += (_, _) => OnSemblanceChanged();

            Nomen numberLineStroke = new Nomen("Line Width", AssignLineWidthTooltip, "Lines", "Width");
            _lineStroke = Bar.AddPushButton(Defaults.NumberIcon(semblance.LineStroke), numberLineStroke, () =>
            {
                float value = Defaults.GetNumber(_lineStroke);
                // The line-width slider uses the same fallback as the axis width, one more than
                // the wire stroke, when the button holds no number.
                if (float.IsNaN(value))
                    value = Defaults.WireStroke + 1;

                // Grid-line widths may go up to 100 pixels, twice the axis limit.
                var uiLineStroke = new UiNumber(0, (decimal)value, decimal.Zero, new decimal(100));
                var lineStrokeClick = RectangleToScreen(_lineStroke.Bounds);
                SliderControl.ShowForm("Plane Line Width", uiLineStroke, GripShape.Label, OpenColor.Yellow7, "{0}px", null, lineStrokeClick, number =>
                {
                    _internalLineStroke = (float)number;
                    Defaults.SetNumber(_lineStroke, (float)number);
                    Invalidate();
                    OnSemblanceChanged();
                });
            });
            _lineStroke.Enabled = semblance.UseLineStroke;
        }

        /// <summary>
        /// With no semblance, the internal fields become the unset markers and all four toggles are
        /// switched off. The buttons are not repainted here, so they keep showing their previous
        /// values.
        /// </summary>
        public void LoadNew(PlaneSemblance? semblance)
        {
            if (semblance == null)
            {
                _internalColourX = Defaults.UnsetColour;
                _internalColourY = Defaults.UnsetColour;
                _internalColourL = Defaults.UnsetColour;

                _internalAxisStroke = Defaults.UnsetNumber;
                _internalLineStroke = Defaults.UnsetNumber;

                // IgnoreEvents stops OnSemblanceChanged from raising SemblanceChanged while the
                // toggles change. The reinstate handlers do not check the flag.
                IgnoreEvents = true;
                // A null-conditional call skips a toggle whose label is not found, so these
                // strings must match the Nomen names used when the bar was built.
                Bar.Find<PushOption>("Override Axis Colours")?.SetState(false);
                Bar.Find<PushOption>("Override Line Colour")?.SetState(false);
                Bar.Find<PushOption>("Override Axis Width")?.SetState(false);
                Bar.Find<PushOption>("Override Line Width")?.SetState(false);
                IgnoreEvents = false;
                return;
            }

            // Internal fields are updated before the toggles change, so any reinstate handler that
            // runs when a toggle turns on restores the new values rather than the old ones.
            _internalColourX = semblance.ColourX;
            _internalColourY = semblance.ColourY;
            _internalColourL = semblance.ColourL;

            _internalAxisStroke = semblance.AxisStroke;
            _internalLineStroke = semblance.LineStroke;

            Defaults.SetColour(_colourX, _internalColourX);
            Defaults.SetColour(_colourY, _internalColourY);
            Defaults.SetColour(_colourL, _internalColourL);

            Defaults.SetNumber(_axisStroke, _internalAxisStroke);
            Defaults.SetNumber(_lineStroke, _internalLineStroke);

            IgnoreEvents = true;
            Bar.Find<PushOption>("Override Axis Colours")?.SetState(semblance.UseAxisColour);
            Bar.Find<PushOption>("Override Line Colour")?.SetState(semblance.UseLineColour);
            Bar.Find<PushOption>("Override Axis Width")?.SetState(semblance.UseAxisStroke);
            Bar.Find<PushOption>("Override Line Width")?.SetState(semblance.UseLineStroke);
            IgnoreEvents = false;
        }

        /// <summary>
        /// Fixed at construction. It chooses the default semblance and whether tooltips say
        /// "selected" or "regular".
        /// </summary>
        private bool Selected { get; }

        private string OverrideAxisColourTooltip => Selected ? "Enable the colour override for selected plane axes." : "Enable the colour override for regular plane axes.";
        private string AssignXAxisColourTooltip => Selected ? "Set the display colour for selected plane X-axes." : "Set the display colour for regular plane X-axes.";
        private string AssignYAxisColourTooltip => Selected ? "Set the display colour for selected plane Y-axes." : "Set the display colour for regular plane Y-axes.";
        private string OverrideLineColourTooltip => Selected ? "Enable the colour override for selected plane grid lines." : "Enable the colour override for regular plane grid lines.";
        private string AssignLineColourTooltip => Selected ? "Set the display colour for selected plane grid lines." : "Set the display colour for regular plane grid lines.";
        private string OverrideAxisWidthTooltip => Selected ? "Enable the width override for selected plane axes." : "Enable the width override for regular plane axes.";
        private string AssignAxisWidthTooltip => Selected ? "Set the display width (in pixels) for selected plane axes." : "Set the display width (in pixels) for regular plane axes.";
        private string OverrideLineWidthTooltip => Selected ? "Enable the width override for selected plane grid lines." : "Enable the width override for regular plane grid lines.";
        private string AssignLineWidthTooltip => Selected ? "Set the display width (in pixels) for selected plane grid lines." : "Set the display width (in pixels) for regular plane grid lines.";

        /// <summary>
        /// Copies another plane control's displayed off-state values onto each disabled button
        /// only. The X button's enabled state decides for both X and Y. Internal fields are
        /// untouched, so InternalSemblance is unchanged and only ImpliedSemblance reflects the
        /// result.
        /// </summary>
        public void InheritSettingsSoft(PlaneSemblanceControl fallback)
        {
            if (!_colourX.Enabled)
            {
                _colourX.Colour = fallback._colourX.OffColour;
                _colourY.Colour = fallback._colourY.OffColour;
            }

            if (!_colourL.Enabled)
            {
                _colourL.Colour = fallback._colourL.OffColour;
            }

            if (!_axisStroke.Enabled)
            {
                Defaults.SetNumber(_axisStroke, Defaults.GetNumber(fallback._axisStroke));
            }

            if (!_lineStroke.Enabled)
            {
                Defaults.SetNumber(_lineStroke, Defaults.GetNumber(fallback._lineStroke));
            }

            Invalidate();
        }

        public void InheritSettingsSoft(CurveSemblanceControl fallback)
        {
            if (!_colourX.Enabled)
            {
                _colourX.Colour = fallback._colour.OffColour;
                _colourY.Colour = fallback._colour.OffColour;
            }

            if (!_colourL.Enabled)
            {
                _colourL.Colour = fallback._colour.OffColour;
            }

            if (!_axisStroke.Enabled)
            {
                Defaults.SetNumber(_axisStroke, Defaults.GetNumber(fallback._stroke) + 1);
            }

            if (!_lineStroke.Enabled)
            {
                Defaults.SetNumber(_lineStroke, Defaults.GetNumber(fallback._stroke));
            }

            Invalidate();
        }

        /// <summary>
        /// Among the point controls, the first one whose colour button is enabled supplies the
        /// colour; later ones are ignored. If none is enabled, or the array is empty, the colours
        /// stay as they are. Widths are never touched because points carry no stroke used here.
        /// </summary>
        public void InheritSettingsHard(params PointSemblanceControl[] fallbacks)
        {
            if (!_colourX.Enabled)
            {
                foreach (var fallback in fallbacks)
                {
                    if (!fallback._colour.Enabled)
                        continue;

                    _colourX.Colour = fallback._colour.OffColour;
                    _colourY.Colour = fallback._colour.OffColour;

                    break;
                }
            }

            if (!_colourL.Enabled)
            {
                foreach (var fallback in fallbacks)
                {
                    if (!fallback._colour.Enabled)
                        continue;

                    _colourL.Colour = fallback._colour.OffColour;

                    break;
                }
            }

            Invalidate();
        }

        /// <summary>
        /// Each property picks its own source: the first curve control with an enabled colour
        /// supplies colours, and the first with an enabled stroke supplies widths, so these can
        /// come from different controls. Axes again get the stroke plus one.
        /// </summary>
        public void InheritSettingsHard(params CurveSemblanceControl[] fallbacks)
        {
            if (!_colourX.Enabled)
            {
                foreach (var fallback in fallbacks)
                {
                    if (!fallback._colour.Enabled)
                        continue;

                    _colourX.Colour = fallback._colour.OffColour;
                    _colourY.Colour = fallback._colour.OffColour;

                    break;
                }
            }

            if (!_colourL.Enabled)
            {
                foreach (var fallback in fallbacks)
                {
                    if (!fallback._colour.Enabled)
                        continue;

                    _colourL.Colour = fallback._colour.OffColour;

                    break;
                }
            }

            if (!_axisStroke.Enabled)
            {
                foreach (var fallback in fallbacks)
                {
                    if (!fallback._stroke.Enabled)
                        continue;

                    Defaults.SetNumber(_axisStroke, Defaults.GetNumber(fallback._stroke) + 1);

                    break;
                }
            }

            if (!_lineStroke.Enabled)
            {
                foreach (var fallback in fallbacks)
                {
                    if (!fallback._stroke.Enabled)
                        continue;

                    Defaults.SetNumber(_lineStroke, Defaults.GetNumber(fallback._stroke));

                    break;
                }
            }

            Invalidate();
        }

        /// <summary>
        /// Set by LoadNew during programmatic updates, and also settable by callers, to suppress
        /// SemblanceChanged.
        /// </summary>
        public bool IgnoreEvents { get; set; } = false;
        private void OnSemblanceChanged()
        {
            if (IgnoreEvents)
                return;

            // The payload is built fresh on every change from the internal fields and the buttons'
            // current enabled states.
            SemblanceChanged?.Invoke(this, InternalSemblance);
        }
        public event EventHandler<PlaneSemblance>? SemblanceChanged;

        /// <summary>
        /// Reports the user's own values with each button's Enabled state as its override flag,
        /// ignoring anything inherited onto disabled buttons.
        /// </summary>
        public PlaneSemblance? InternalSemblance => new PlaneSemblance(_internalColourX, _internalColourY, _colourX.Enabled, _internalColourL, _colourL.Enabled, _internalAxisStroke, _axisStroke.Enabled, _internalLineStroke, _lineStroke.Enabled);
        /// <summary>
        /// Reports what the buttons currently display, including inherited fallback values on
        /// disabled buttons, with the same override flags.
        /// </summary>
        public PlaneSemblance? ImpliedSemblance => new PlaneSemblance(Defaults.GetColour(_colourX), Defaults.GetColour(_colourY), _colourX.Enabled, Defaults.GetColour(_colourL), _colourL.Enabled, Defaults.GetNumber(_axisStroke), _axisStroke.Enabled, Defaults.GetNumber(_lineStroke), _lineStroke.Enabled);

        /// <summary>
        /// Switching an override off does nothing here, so the button keeps its value until an
        /// InheritSettings call repaints it.
        /// </summary>
        private void ReinstateAxisColours(bool state)
        {
            if (!state)
                return;

            // Reinstate previous colours when toggled on.
            Defaults.Reinstate(_colourX, _internalColourX);
            Defaults.Reinstate(_colourY, _internalColourY);
        }
        private void ReinstateAxisStroke(bool state)
        {
            if (!state)
                return;

            // Reinstate previous values when toggled on.
            Defaults.Reinstate(_axisStroke, _internalAxisStroke);
        }
        private void ReinstateLineColour(bool state)
        {
            if (!state)
                return;

            // Reinstate previous colours when toggled on.
            Defaults.Reinstate(_colourL, _internalColourL);
        }
        private void ReinstateLineStroke(bool state)
        {
            if (!state)
                return;

            // Reinstate previous values when toggled on.
            Defaults.Reinstate(_lineStroke, _internalLineStroke);
        }
    }
}
