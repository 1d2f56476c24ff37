/*
 * Builds the Constraints page of the options dialog and previews edits live. Controls push their
 * values one way into a view model, whose setters mostly write straight to the global
 * ConstraintsSettings and redraw every open document. Each activation snapshots the current
 * settings into a new view model, loads the controls from that snapshot, and only then attaches
 * the view model as data context. Cancel writes the snapshot back, Apply commits the one value the
 * view model holds locally, and Defaults reloads the controls so the bindings carry the default
 * values through.
 */
using System.Drawing;
using Eto.Drawing;
using Eto.Forms;
using Rhino;
using Rhino.UI;
using Rhino.PlugIns;

namespace ConstraintsUI
{
    class ConstraintsOptionsDialogPage : OptionsDialogPage
    {
        /// <summary>
        /// Created once in the constructor and reused across activations; only its DataContext is
        /// replaced each time the page is activated.
        /// </summary>
        private ConstraintsOptionsPageControl pageControl;

        public ConstraintsOptionsDialogPage() : base("Constraints")
        {
            pageControl = new ConstraintsOptionsPageControl();
        }

        public override object PageControl
        {
            get { return pageControl; }
        }

        public override System.Drawing.Image PageImage
        {
            get
            {
                // Requests the icon at 32 by 32 pixels and converts it to a bitmap, since this
                // property returns a System.Drawing image rather than an icon.
                var icon = ConstraintsUIPlugIn.GetConstraintsIcon(32, 32);
                return Utils.ConvertIcon(icon).ToBitmap();
            }
        }

        /// <summary>
        /// Only ShowViewportIcons is written here, because every other view model property already
        /// reached ConstraintsSettings when its control changed. If no view model is attached yet,
        /// nothing is written, and the page reports success either way.
        /// </summary>
        public override bool OnApply()
        {
            if (pageControl.DataContext is ConstraintsOptionsViewModel vm)
            {
                ConstraintsSettings.ShowViewportIcons = vm.ShowViewportIcons;
                vm.RefreshViews();
            }
            return true;
        }

        public override bool ShowDefaultsButton
        {
            get { return true; }
        }

        /// <summary>
        /// Sets the controls, not the settings: each bound control then pushes its new value
        /// through its OneWayToSource binding into the view model, and most of those values go
        /// straight on to ConstraintsSettings. The show-icons value stops in the view model's field
        /// until Apply. The slider has no binding, so its value is handled only by
        /// SizeSlider_PropertyChanged.
        /// </summary>
        public override void OnDefaults()
        {
            var state = ConstraintsSettings.GetDefaultState();
            pageControl.ConstraintsColorPicker.Value = state.ConstraintsColor.ToEto();
            pageControl.ConstraintsFailureColorPicker.Value = state.ConstraintsFailureColor.ToEto();
            pageControl.ShowHaloCheck.Checked = state.ShowHaloOnConstrainedCurves;
            pageControl.ShowViewportIconsCheck.Checked = state.ShowViewportIcons;
            pageControl.ShowViewportIconsHorizontalToViewCheck.Checked = state.ShowViewportIconsHorizontalToView;
            pageControl.IconSizeSlider.Value1 = state.ViewportIconSize;
            pageControl.AutoCoincident.Checked = state.AutomaticallyCreateCoincidentConstraints;
            pageControl.AutoVerticalHorizontal.Checked = state.AutomaticallyCreateVerticalHorizontalConstraints;
            // The state keeps the tolerance in radians while the control shows degrees, so a
            // default of pi/90 radians appears as 2.0 degrees.
            pageControl.AutoVerticalHorizontalTolerance.Value = RhinoMath.ToDegrees(state.AutomaticVerticalHorizontalAngleToleranceRadians);
        }

        /// <summary>
        /// Every activation, including returning to this page, takes a fresh snapshot, so Cancel
        /// reverts to the settings as they were at the latest activation.
        /// </summary>
        public override bool OnActivate(bool active)
        {
            if (active)
                SetState(ConstraintsSettings.GetCurrentState());
            return true;
        }
        /// <summary>
        /// Restores the snapshot taken at activation, undoing the live edits that the bound setters
        /// already wrote, then redraws so views drop the preview. If no view model was ever
        /// attached, nothing is restored.
        /// </summary>
        public override void OnCancel()
        {
            if (pageControl.DataContext is ConstraintsOptionsViewModel vm)
            {
                vm.Cancel();
                vm.RefreshViews();
            }
        }

        private void SetState(ConstraintsSettingsState state)
        {
            // The view model keeps this state as its Cancel snapshot and copies only
            // ShowViewportIcons from it into a local field.
            var vm = new ConstraintsOptionsViewModel(state);
            // The bound controls are loaded from the state first, so the values pushed below match it.
            pageControl.ConstraintsColorPicker.Value = state.ConstraintsColor.ToEto();
            pageControl.ConstraintsFailureColorPicker.Value = state.ConstraintsFailureColor.ToEto();
            pageControl.ShowHaloCheck.Checked = state.ShowHaloOnConstrainedCurves;
            pageControl.ShowViewportIconsCheck.Checked = state.ShowViewportIcons;
            pageControl.ShowViewportIconsHorizontalToViewCheck.Checked = state.ShowViewportIconsHorizontalToView;
            pageControl.AutoCoincident.Checked = state.AutomaticallyCreateCoincidentConstraints;
            pageControl.AutoVerticalHorizontal.Checked = state.AutomaticallyCreateVerticalHorizontalConstraints;
            pageControl.AutoVerticalHorizontalTolerance.Value = RhinoMath.ToDegrees(state.AutomaticVerticalHorizontalAngleToleranceRadians);
            // Attaching the view model last means the values the bindings push into it, and
            // through its setters into ConstraintsSettings, are the snapshot's own values rather
            // than whatever the controls still held from the previous activation.
            pageControl.DataContext = vm;
            // The slider is loaded after the view model is attached, because it reads
            // vm.ViewportIconSize, which comes from the live setting rather than from the
            // snapshot.
            pageControl.UpdateUnboundControls();
            pageControl.Invalidate();
        }
    }

    /// <summary>
    /// Has two kinds of property. ShowViewportIcons is buffered in a field until OnApply, while the
    /// rest read and write ConstraintsSettings directly, so their changes are live at once and only
    /// originalState can undo them.
    /// </summary>
    class ConstraintsOptionsViewModel
    {
        private ConstraintsSettingsState originalState;
        /// <summary>
        /// The initial true is replaced in the constructor by the snapshot's value before any
        /// binding can read or write it.
        /// </summary>
        private bool showViewportIcons = true;

        public ConstraintsOptionsViewModel(ConstraintsSettingsState state)
        {
            originalState = state;
            showViewportIcons = originalState.ShowViewportIcons;
        }
        public void Cancel()
        {
            // Writes every field of the activation snapshot back through the static setters,
            // including ShowViewportIcons, which discards an unapplied checkbox change.
            ConstraintsSettings.UpdateFromState(originalState);
        }
        public bool ShowViewportIcons { get => showViewportIcons; set => showViewportIcons = value; }
        /// <summary>
        /// Writes through and redraws every open document, so the viewport preview follows the
        /// checkbox immediately.
        /// </summary>
        public bool ShowViewportIconsHorizontalToView
        {
            get => ConstraintsSettings.ShowViewportIconsHorizontalToView;
            set
            {
                ConstraintsSettings.ShowViewportIconsHorizontalToView = value;
                RefreshViews();
            }
        }
        public bool ShowHaloOnConstrainedCurves
        {
            get => ConstraintsSettings.ShowHaloOnConstrainedCurves;
            set
            {
                ConstraintsSettings.ShowHaloOnConstrainedCurves = value;
                RefreshViews();
            }
        }
        public double ViewportIconSize
        {
            get => ConstraintsSettings.ViewportIconSize;
            set
            {
                ConstraintsSettings.ViewportIconSize = value;
                RefreshViews();
            }
        }
        /// <summary>
        /// Converts on every get and set, because the settings hold System.Drawing colours while
        /// the picker works with Eto colours.
        /// </summary>
        public Eto.Drawing.Color ConstraintsColor
        {
            get => ConstraintsSettings.ConstraintsColor.ToEto();
            set
            {
                ConstraintsSettings.ConstraintsColor = value.ToSystemDrawing();
                RefreshViews();
            }
        }

        public Eto.Drawing.Color ConstraintsFailureColor
        {
            get => ConstraintsSettings.ConstraintsFailureColor.ToEto();
            set
            {
                ConstraintsSettings.ConstraintsFailureColor = value.ToSystemDrawing();
                RefreshViews();
            }
        }

        /// <summary>
        /// Unlike the display properties above, the three sketch properties below write through
        /// without calling RefreshViews.
        /// </summary>
        public bool AutoCoincident
        {
            get => ConstraintsSettings.AutomaticallyCreateCoincidentConstraints;
            set => ConstraintsSettings.AutomaticallyCreateCoincidentConstraints = value;
        }
        public bool AutoVerticalHorizontal
        {
            get => ConstraintsSettings.AutomaticallyCreateVerticalHorizontalConstraints;
            set => ConstraintsSettings.AutomaticallyCreateVerticalHorizontalConstraints = value;
        }

        /// <summary>
        /// Binds to the degrees entry of the settings so the control's degree value needs no
        /// conversion, while the state snapshot keeps radians.
        /// </summary>
        public double AutoVerticalHorizontalAngleToleranceDegrees
        {
            get => ConstraintsSettings.AutomaticVerticalHorizontalAngleToleranceDegrees;
            set => ConstraintsSettings.AutomaticVerticalHorizontalAngleToleranceDegrees = value;
        }

        /// <summary>
        /// Redraws the views of every open document, so a change shows in all of them, not only the
        /// active one.
        /// </summary>
        public void RefreshViews()
        {
            foreach (var doc in RhinoDoc.OpenDocuments())
            {
                doc.Views.Redraw();
            }
        }
    }

    /// <summary>
    /// Exposes its controls as public fields so the dialog page can load them directly. Every
    /// binding is OneWayToSource, so controls only write into the view model and are never
    /// refreshed from it.
    /// </summary>
    class ConstraintsOptionsPageControl : Panel
    {
        public Rhino.UI.Controls.Slider IconSizeSlider;
        public CheckBox ShowViewportIconsCheck;
        public CheckBox ShowViewportIconsHorizontalToViewCheck;
        public CheckBox ShowHaloCheck;
        public ColorPicker ConstraintsColorPicker;
        public ColorPicker ConstraintsFailureColorPicker;
        public CheckBox AutoCoincident;
        public CheckBox AutoVerticalHorizontal;
        public Rhino.UI.Controls.NumericUpDownWithUnitParsing AutoVerticalHorizontalTolerance;

        public ConstraintsOptionsPageControl()
        {
            ShowViewportIconsCheck = new CheckBox { Text = "Show icons" };
            ShowViewportIconsCheck.CheckedBinding.BindDataContext<ConstraintsOptionsViewModel>(
              x => x.ShowViewportIcons, DualBindingMode.OneWayToSource);

            ShowViewportIconsHorizontalToViewCheck = new CheckBox { Text = "Horizontal to view" };
            ShowViewportIconsHorizontalToViewCheck.CheckedBinding.BindDataContext<ConstraintsOptionsViewModel>(
              x => x.ShowViewportIconsHorizontalToView, DualBindingMode.OneWayToSource);

            var iconSizeLabel = new Label { Text = "Icon size" };
            // The slider ranges from 0 to 20; values may not go below 0 but may go past 20, and
            // only Value1 is used because multiple values are off.
            IconSizeSlider = new Rhino.UI.Controls.Slider(this)
            {
                Width = 250
            };
            IconSizeSlider.SetMinMax(0, 20.0);
            IconSizeSlider.AllowValuesToCrossRange = true;
            IconSizeSlider.AllowValuesToCrossMinRange = false;
            IconSizeSlider.AllowValuesToCrossMaxRange = true;
            IconSizeSlider.MultipleValues = false;
            // The slider is wired by an event rather than a binding, so it needs
            // UpdateUnboundControls to be loaded without writing back.
            IconSizeSlider.PropertyChanged += SizeSlider_PropertyChanged;

            ShowHaloCheck = new CheckBox { Text = "Show halo on constrained curves" };
            ShowHaloCheck.CheckedBinding.BindDataContext<ConstraintsOptionsViewModel>(
              x => x.ShowHaloOnConstrainedCurves, DualBindingMode.OneWayToSource);

            var constraintsColorLabel = new Label { Text = "Constraints color" };
            ConstraintsColorPicker = new ColorPicker();
            ConstraintsColorPicker.AllowAlpha = true;
            ConstraintsColorPicker.ValueBinding.BindDataContext<ConstraintsOptionsViewModel>(x => x.ConstraintsColor, DualBindingMode.OneWayToSource);

            var constraintsFailureColorLabel = new Label { Text = "Constraints failure color" };
            ConstraintsFailureColorPicker = new ColorPicker();
            ConstraintsFailureColorPicker.AllowAlpha = true;
            ConstraintsFailureColorPicker.ValueBinding.BindDataContext<ConstraintsOptionsViewModel>(x => x.ConstraintsFailureColor, DualBindingMode.OneWayToSource);

            AutoCoincident = new CheckBox { Text = "Automatically create coincident constraints" };
            AutoCoincident.CheckedBinding.BindDataContext<ConstraintsOptionsViewModel>(x => x.AutoCoincident, DualBindingMode.OneWayToSource);

            AutoVerticalHorizontal = new CheckBox { Text = "Automatically create vertical and horizontal constraints" };
            AutoVerticalHorizontal.CheckedBinding.BindDataContext<ConstraintsOptionsViewModel>(x => x.AutoVerticalHorizontal, DualBindingMode.OneWayToSource);

            // Limits the tolerance to between 0.1 and 20 degrees, shown with one decimal place and
            // a degree sign as suffix.
            AutoVerticalHorizontalTolerance = new Rhino.UI.Controls.NumericUpDownWithUnitParsing(true);
            AutoVerticalHorizontalTolerance.MinValue = 0.1;
            AutoVerticalHorizontalTolerance.MaxValue = 20.0;
            AutoVerticalHorizontalTolerance.DecimalPlaces = 1;
            AutoVerticalHorizontalTolerance.Suffix = Rhino.Symbols.DegreeSymbol.ToString();
            AutoVerticalHorizontalTolerance.ValueBinding.BindDataContext<ConstraintsOptionsViewModel>(x => x.AutoVerticalHorizontalAngleToleranceDegrees, DualBindingMode.OneWayToSource);

            var appearanceHeader = new Rhino.UI.Controls.LabelSeparator { Text = "Appearance" };
            // In each row a tab label indents, a null cell takes the spare width, and the control
            // sits in the last column against the right edge.
            var appearancePanel = new Panel
            {
                Content = new TableLayout
                {
                    Padding = 2,
                    Spacing = new Eto.Drawing.Size(5, 5),
                    Rows =
            {
              new TableRow(Indent(), constraintsColorLabel, null, ConstraintsColorPicker),
              new TableRow(Indent(), constraintsFailureColorLabel, null, ConstraintsFailureColorPicker),
              new TableRow(Indent(), ShowHaloCheck, null, null),
            }
                }
            };

            var viewIconHeader = new Rhino.UI.Controls.LabelSeparator { Text = "View icons" };
            var viewIconPanel = new Panel
            {
                Content = new TableLayout
                {
                    Padding = 2,
                    Spacing = new Eto.Drawing.Size(5, 5),
                    Rows =
            {
              new TableRow(Indent(), ShowViewportIconsCheck, null, null),
              new TableRow(Indent(), ShowViewportIconsHorizontalToViewCheck, null, null),
              new TableRow(Indent(), iconSizeLabel, null, IconSizeSlider),
            }
                }
            };

            var sketchHeader = new Rhino.UI.Controls.LabelSeparator { Text = "Sketch" };
            var vertHorzTolLabel = new Label { Text = "Automatic vertical and horizontal constraint angle tolerance" };
            var autoVerticalHorizontal = new Panel
            {
                Content = new TableLayout
                {
                    Padding = 2,
                    Spacing = new Eto.Drawing.Size(5, 5),
                    Rows =
            {
              new TableRow(Indent(), AutoCoincident, null, null),
              new TableRow(Indent(), AutoVerticalHorizontal, null, null),
              new TableRow(Indent(), vertHorzTolLabel, null, AutoVerticalHorizontalTolerance),
            }
                }
            };

            // The trailing null row absorbs leftover height so the three sections stay packed at
            // the top of the page.
            var layout = new TableLayout
            {
                Padding = 2,
                Rows =
          {
            new TableRow(appearanceHeader),
            new TableRow(appearancePanel),
            new TableRow(viewIconHeader),
            new TableRow(viewIconPanel),
            new TableRow(sketchHeader),
            new TableRow(autoVerticalHorizontal),
            null
          }
            };
            Content = layout;
        }

        /// <summary>
        /// An empty Value1 falls back to 0. No property name is checked, so any change notification
        /// from the slider writes the size and redraws, but only once a view model is attached.
        /// </summary>
        private void SizeSlider_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (DataContext is ConstraintsOptionsViewModel vm)
            {
                vm.ViewportIconSize = IconSizeSlider.Value1.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Detaches the handler while loading, so setting Value1 does not loop back into the
        /// settings and trigger a redraw.
        /// </summary>
        public void UpdateUnboundControls()
        {
            if (DataContext is ConstraintsOptionsViewModel vm)
            {
                IconSizeSlider.PropertyChanged -= SizeSlider_PropertyChanged;
                IconSizeSlider.Value1 = vm.ViewportIconSize;
                IconSizeSlider.PropertyChanged += SizeSlider_PropertyChanged;
            }
        }

        // For indenting labels.
        private static Label Indent()
        {
            // The single tab is the label's whole text and gives each row the same leading gap.
            return new Label { Text = "\t" };
        }
    }
}
