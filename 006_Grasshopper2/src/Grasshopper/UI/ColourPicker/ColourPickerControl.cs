/*
 * Hosts a ColourPicker inside a FlexControl sized to the picker's computed bounds plus a one-pixel
 * border on each side, with zoom pinned at 1. The picker's implied-colour and space events are
 * re-raised as ColourChanged and ModelChanged with this control as the owner, and the picker's
 * DisplayExpired event invalidates the control so it redraws. Hovering shows a tooltip for
 * whichever picker region is under the mouse. The static helpers open the control in a topmost
 * TransientForm. One helper is non-modal and takes a change callback. The other is modal: it pumps
 * the application loop until the form closes and then returns the accepted colour.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Icon.Vector;
using Grasshopper.UI.Tooltip;
using System;

namespace Grasshopper.UI.ColourPicker
{
    public sealed class ColourPickerControl : FlexControl
    {
        public ColourPickerControl(Color colour) : this(colour, PickerLayout.Default)
        {
        }
        /// <summary>
        /// Converts the Eto colour and takes space, palette and discrete mode from ColourPicker's
        /// MostRecent values.
        /// </summary>
        public ColourPickerControl(Color colour, PickerLayout layout) : this(Grasshopper.Types.Colour.Colour.FromEto(colour), layout, ColourPicker.MostRecentSpace, ColourPicker.MostRecentPalette, ColourPicker.MostRecentDiscrete)
        {
        }

        public ColourPickerControl(Colour colour, PickerLayout layout, Space space, string palette, bool discrete)
        {
            // Compute unpadded content bounds.
            Size bounds = ColourPicker.ComputeBounds(layout);

            // Add padding for FlexControl border.
            Width = bounds.Width + 2;
            Height = bounds.Height + 2;

            // Setup source and initial draw points.
            ContentBounds = new RectangleF(new PointF(), bounds);

            // Setup picker control.
            Picker = new ColourPicker(layout, colour, space, palette, discrete);
            Picker.PerformLayout(new PointF()); // We always draw at 0,0 offset because we fix positions.
            Picker.ImpliedColourChanged += ImpliedColourChangedHandler;
            Picker.SpaceChanged += SpaceChangedHandler;
            Picker.DisplayExpired += (a, b) => Invalidate();

            // Setup zoom.
            MinimumZoom = 1.0f; // Do not allow shrinking below read size.
            MaximumZoom = 1.0f; // Do not allow blowing up above read size.

            // Add picker as child for layout updates.
            RegisterIResponsive(Picker, CoordinateSystem.Content);

            // Add control event handlers.
            Draw += DrawHandler;
            MouseHover += MouseHoverHandler;
        }

        /// <summary>
        /// Uses the picker's current size rather than the bounds computed at construction, adding
        /// the same 2-pixel border.
        /// </summary>
        public Size IdealSize => new Size(Picker.Width + 2, Picker.Height + 2);
        public ColourPicker Picker { get; }

        public Color Colour => Picker.ImpliedColour;

        public event EventHandler<BeforeAfterEventArgs<ColourPickerControl, Color>> ColourChanged;
        public event EventHandler<BeforeAfterEventArgs<ColourPickerControl, Space>> ModelChanged;

        /// <summary>
        /// Re-raises the picker's change with this control as owner, keeping the old and new
        /// colours.
        /// </summary>
        private void ImpliedColourChangedHandler(object sender, BeforeAfterEventArgs<ColourPicker, Color> e)
        {
            var args = new BeforeAfterEventArgs<ColourPickerControl, Color>(this, e.Old, e.New);
            ColourChanged?.Invoke(this, args);
        }
        private void SpaceChangedHandler(object sender, BeforeAfterEventArgs<ColourPicker, Space> e)
        {
            var args = new BeforeAfterEventArgs<ColourPickerControl, Space>(this, e.Old, e.New);
            ModelChanged?.Invoke(this, args);
        }

        private void DrawHandler(object sender, ControlDrawEventArgs e)
        {
            // Integer division centres the picker; a 202-wide control with a 200-wide picker gives
            // left = 1, and an odd difference rounds down.
            int left = (Width - Picker.Width) / 2;
            int top = (Height - Picker.Height) / 2;

            Picker.Draw(e.Graphics.ContentContext, new PointF(left, top));
        }
        private void MouseHoverHandler(object sender, MouseHoverEventArgs e)
        {
            // Regions are tested in this order and only the first hit shows a tooltip; a point
            // outside all three shows nothing.
            if (Picker.ColourInfo.Contains(e.ContentPoint, 0f)) ShowColourInfoTooltip();
            else if (Picker.SamplerButton.Contains(e.ContentPoint, 0f)) ShowColourSamplerTooltip();
            else if (Picker.ModelToolbar.Contains(e.ContentPoint, 0f)) ShowColourSpaceTooltip(e);
        }
        private void ShowColourInfoTooltip()
        {
            // Gather colour info from active palette and display.
            var special = Colour.TryParseSpecialColour();
            // Special colours get their own name, description and swatch colour and skip the
            // palette lookup.
            if (special != SpecialColour.None)
            {
                var name = special.UiName();
                var info = special.UiInfo();
                var colour = special.UiColour();

                Frame.Show(StandardIcons.ColourSwatch(colour), name, info, false, false);
                return;
            }

            // We have an actual colour...
            var palette = Picker.Palette ?? NamedPalette.StandardCorePalette;
            var match = palette.Find(Colour);

            var tipName = palette.Describe(Colour);
            var tipInfo = match.Footnote;
            // The swatch uses the colour of the entry that Find returned rather than Colour
            // itself, while the title comes from Describe.
            var tipColour = match.Colour;
            Frame.Show(StandardIcons.ColourSwatch(tipColour), tipName, tipInfo, false, false);
        }
        private void ShowColourSamplerTooltip()
        {
            var name = "Screen Sampler";
            var info = "Click and drag from here to pick a colour off the screen.";
            var icon = StandardIcons.ColourPipette((Kel)SpecialColour.Foreground);

            Frame.Show(icon, name, info, false, false);
        }
        private void ShowColourSpaceTooltip(MouseHoverEventArgs e)
        {
            // Work out which model the mouse is hovering over.
            foreach (var model in Picker.AvailableSpaces)
            {
                // The first available space whose toolbar button contains the point supplies the
                // tooltip; if no button does, nothing is shown.
                var button = Picker.ModelButton(model);
                if (!button.Contains(e.ContentPoint, 0f))
                    continue;

                // We have the model, grab it's menu text and display as tooltip.
                var instance = Picker.SpaceInstance(model);
                Frame.Show(instance.Icon, instance.Nomen.Name, instance.Nomen.Info, false, false);
                return;
            }
        }

        #region Statics

        public static void Show(Color colour, PickerLayout layout, Action<Color> changed = null)
        {
            var space = ColourPicker.MostRecentSpace;
            // The Icon space is only kept when the layout includes ContextualModel; otherwise the
            // picker opens in RGB.
            if (space == Space.Icon && !layout.HasFlag(PickerLayout.ContextualModel))
                space = Space.Rgb;

            // Passing null palette and discrete makes the other overload use the most recent
            // values; the callback receives the picker's implied colour.
            Show(Grasshopper.Types.Colour.Colour.FromEto(colour).WithSpace(space), layout, null, null, p => changed?.Invoke(p.ImpliedColour));
        }
        public static void Show(Colour colour, PickerLayout layout, string palette = null, bool? discrete = null, Action<ColourPicker> changed = null)
        {
            var space = colour.Space;
            var source = palette ?? ColourPicker.MostRecentPalette;
            var paldis = discrete.GetValueOrDefault(ColourPicker.MostRecentDiscrete);

            var control = new ColourPickerControl(colour, layout, space, source, paldis);
            var form = new TransientForm(control, "Colour Picker") { Topmost = true };

            // The callback fires on both spatial and implied colour changes and receives the
            // picker itself; accepting a colour closes the form.
            control.Picker.SpatialColourChanged += (_, e) => changed?.Invoke(e.Owner);
            control.Picker.ImpliedColourChanged += (_, e) => changed?.Invoke(e.Owner);
            control.Picker.ColourAccepted += (sender, args) => form.Close();

            form.Show();
        }
        /// <summary>
        /// Blocks until the form closes. It returns the picker's CurrentColour captured at
        /// acceptance, or null if the form closed without ColourAccepted firing.
        /// </summary>
        public static Colour ShowModal(Colour colour, PickerLayout layout, string palette = null, bool? discrete = null)
        {
            var space = colour.Space;
            var source = palette ?? ColourPicker.MostRecentPalette;
            var paldis = discrete.GetValueOrDefault(ColourPicker.MostRecentDiscrete);

            var picker = new ColourPickerControl(colour, layout, space, source, paldis);
            var form = new TransientForm(picker, "Colour Picker") { Topmost = true };

            Colour picked = null;
            picker.Picker.ColourAccepted += (sender, args) => { picked = picker.Picker.CurrentColour; form.Close(); };

            var closed = false;
            form.Closed += (_, __) => { closed = true; };

            form.Show();
            // The Closed handler sets the flag that ends this loop, and each iteration processes
            // pending UI events so the form stays responsive.
            while (!closed)
            {
                Application.Instance.RunIteration(); // Must run as iteration since the window is modal.
            }

            return picked;
        }

        #endregion
    }
}
