/*
 * Supplies the tree grid's custom cell. ConstraintsDimensionCell creates a DimensionCell and
 * passes it the row item whenever the cell is configured. For dimension rows the cell shows a
 * numeric editor bound two-way to DimensionValue, with suffix and range taken from the item. For
 * object rows it shows a lock/unlock toggle, and other rows get empty content. On Windows the
 * editor's text colour follows Rhino's appearance settings, and the cell listens for changes only
 * while it is loaded.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.Display;
using Rhino.UI;
using Rhino.UI.Controls;
using System;
using System.Runtime.CompilerServices;
using ConstraintsUI.ConstraintsSDK;

namespace ConstraintsUI.ConstraintsManager
{
    class ConstraintsDimensionCell : CustomCell
    {
        protected override Control OnCreateCell(CellEventArgs args) => new DimensionCell();

        protected override void OnConfigureCell(CellEventArgs args, Control control)
        {
            // The item is passed on only when both the control and the row item have the expected
            // types.
            if (control is DimensionCell dimensionCell)
            {
                if (args.Item is ConstraintsManagerItemBase item)
                {
                    dimensionCell.SetItem(item);
                }
            }

            base.OnConfigureCell(args, control);
        }
    }

    class DimensionCell : Panel
    {
        NumericUpDownWithUnitParsing upDown;
        ImageButton lockedUnlockButton;

        public DimensionCell()
        {
            // Typed text is parsed with document units, and the value is pushed on focus loss with
            // three decimal places shown.
            upDown = new NumericUpDownWithUnitParsing(autoUpdateRhinoDocUnits: true)
            {
                ShowStepper = false,
                ShowBorder = false,
                TextAlignment = TextAlignment.Right,
                ValueUpdateMode = NumericUpDownWithUnitParsingUpdateMode.LostFocus,
                DecimalPlaces = 3
            };

            lockedUnlockButton = new ImageButton();
            lockedUnlockButton.Click += LockedUnlockButton_Click;

            // Let text color of numeric up-down be driven by the user's appearance settings on Windows (because text black, background black, bad time otherwise).
            if (Rhino.Runtime.HostUtils.RunningOnWindows)
            {
                // Sets the initial colour; later changes arrive through OnAppSettingsChanged.
                upDown.TextColor = Rhino.ApplicationSettings.AppearanceSettings.GetPaintColor(Rhino.ApplicationSettings.PaintColor.TextEnabled).ToEto();
            }
        }

        private void LockedUnlockButton_Click(object sender, EventArgs e)
        {
            // DataContext is set only for object rows in SetItem, so on other rows the click does
            // nothing.
            if (lockedUnlockButton.DataContext is ConstraintsManagerObjectItem item)
            {
                // Toggles through the item's Locked setter, which records an undo step, and then
                // reads Locked again so the icon shows the resulting state.
                item.Locked = !item.Locked;
                SetLockedButtonState(item.Locked);
            }
        }
        // Let text color of numeric up-down be driven by the user's appearance settings on Windows (because text black, background black, bad time otherwise).
        protected override void OnLoadComplete(EventArgs e)
        {
            base.OnLoadComplete(e);
            if (Rhino.Runtime.HostUtils.RunningOnWindows)
            {
                // Subscribes on load and unsubscribes on unload, so the static application event
                // does not keep handling for unloaded cells.
                RhinoApp.AppSettingsChanged += OnAppSettingsChanged;
            }
        }

        protected override void OnUnLoad(EventArgs e)
        {
            base.OnUnLoad(e);
            if (Rhino.Runtime.HostUtils.RunningOnWindows)
            {
                RhinoApp.AppSettingsChanged -= OnAppSettingsChanged;
            }
        }

        void OnAppSettingsChanged(object sender, EventArgs e)
        {
            var paintColor = Rhino.ApplicationSettings.AppearanceSettings.GetPaintColor(Rhino.ApplicationSettings.PaintColor.TextEnabled).ToEto();
            // The colour is assigned only when it actually differs.
            if (upDown.TextColor != paintColor)
                upDown.TextColor = paintColor;
        }

        void SetLockedButtonState(bool locked)
        {
            lockedUnlockButton.Image = locked ? Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_ObjectManagerLayerLockedSvg, 16) : Utils.SvgImageFromResource(Rhino.Resources.ResourceIds.Svg_ObjectManagerLayerUnlockedSvg, 16);
            lockedUnlockButton.ToolTip = locked ? "Unlock object" : "Lock object";
        }

        internal void SetItem(ConstraintsManagerItemBase item)
        {
            // The previous binding, button context and content are cleared first, so a control
            // configured again for another row keeps nothing from the earlier one.
            upDown.ValueBinding.Unbind();
            lockedUnlockButton.DataContext = null;
            Content = null;

            if (item.IsDimension)
            {
                // A two-way binding shows the value and writes edits back. The new value is sent on focus loss
                // through the control's update mode, and each edit re-solves and adds an undo
                // step.
                upDown.ValueBinding.BindDataContext((ConstraintsManagerItemBase x) => x.DimensionValue, DualBindingMode.TwoWay);
                upDown.DataContext = item;
                // Suffix and limits are read once here and are not bound, so they update only when
                // SetItem runs again.
                upDown.Suffix = item.DimensionSuffix;
                upDown.MinValue = item.DimensionMinimum;
                upDown.MaxValue = item.DimensionMaximum;
                Content = upDown;
            }
            else if (item is ConstraintsManagerObjectItem objectItem)
            {
                // The icon is set from the current lock state before the button is shown.
                SetLockedButtonState(objectItem.Locked);
                lockedUnlockButton.DataContext = objectItem;
                Content = lockedUnlockButton;
            }
        }
    }
}
