/*
 * Applies Rhino's theme to Eto controls hosted in WPF, through Eto style callbacks, shared WPF
 * resource dictionaries and theme-change subscriptions. For a container, ApplyColorStyles marks it
 * styled once, merges the panel XAML and a themed system-colour dictionary into its native
 * element, and re-triggers Eto styling on load and on every theme change. It also installs a
 * lazily built DefaultStyleProvider that restyles known control types. For any control,
 * TriggerThemeChanged calls Eto's non-public OnThemeChanged while the control is loaded. The style
 * provider, dictionaries and cached brushes are static and shared by every styled control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Eto;
using Eto.Drawing;
using Eto.Wpf;
using Eto.Wpf.Forms;
using Eto.Wpf.Forms.Controls;
using Rhino;
using Rhino.UI;
using Rhino.UI.Controls;
using Rhino.UI.Theme;
using Point = System.Drawing.Point;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Brush = System.Windows.Media.Brush;
using SystemColors = System.Windows.SystemColors;
using SystemFonts = Eto.Drawing.SystemFonts;
using CollapsibleSectionContainer = Rhino.UI.Controls.EtoCollapsibleSectionHolder.SectionContainer;
using Xceed.Wpf.Toolkit.Themes;
using Eto.ExtendedRichTextArea;

namespace RhinoWindows.Runtime
{
    /// <summary>
    /// Service class for applying Rhino UI panel styles to Eto controls.
    /// </summary>
    internal class EtoStylePageService : IEtoStylePageService
    {
        /// <summary>
        /// Marker key in each container's property store, set the first time the container is
        /// styled so that later calls return early.
        /// </summary>
        private static readonly object IsStyled = new object();
        /// <summary>
        /// Looked up by reflection because OnThemeChanged is not public; it is null when no such
        /// instance method exists, and TriggerThemeChanged then does nothing.
        /// </summary>
        private static readonly System.Reflection.MethodInfo _onThemeChangedMethod = typeof(Eto.Forms.Control).GetMethod("OnThemeChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        /// <summary>
        /// Wraps a control's own provider so that Rhino's defaults run first and the control's own
        /// provider runs second, letting its settings overwrite Rhino's.
        /// </summary>
        private class MergedStyleProvider : IStyleProvider
        {
            private readonly IStyleProvider rhinoStyles;
            private readonly IStyleProvider styleProvider;

            public MergedStyleProvider(IStyleProvider rhinoStyles, IStyleProvider styleProvider)
            {
                this.rhinoStyles = rhinoStyles;
                this.styleProvider = styleProvider;
            }

            /// <summary>
            /// Passes through the inner provider's flag; ApplyColorStyles wraps only providers
            /// whose Inherit is not false at that moment.
            /// </summary>
            public bool Inherit => styleProvider.Inherit;

            public void ApplyCascadingStyle(object container, object widget, string style)
            {
                // Rhino styles are skipped whenever the inner provider stops inheriting, so only
                // the control's own provider applies.
                if (styleProvider.Inherit)
                    rhinoStyles.ApplyCascadingStyle(container, widget, style);
                styleProvider.ApplyCascadingStyle(container, widget, style);
            }

            public void ApplyDefault(object widget)
            {
                if (styleProvider.Inherit)
                    rhinoStyles.ApplyDefault(widget);
                styleProvider.ApplyDefault(widget);
            }

            public void ApplyStyle(object widget, string style)
            {
                if (styleProvider.Inherit)
                    rhinoStyles.ApplyStyle(widget, style);
                styleProvider.ApplyStyle(widget, style);
            }
        }

        /// <summary>
        /// Built once by GetRhinoStyles and shared by every styled container.
        /// </summary>
        private static Eto.DefaultStyleProvider _rhinoStyles;
        /// <summary>
        /// One instance is merged into every styled element and refilled on each theme change, so
        /// all of them see the new colours.
        /// </summary>
        private static ResourceDictionary _themedSystemColorDictionary;
        private static ResourceDictionary _panelStylesDictionary;
        /// <summary>
        /// Brush caches used by ToMediaSolidBrush; a new brush replaces the cached one only when
        /// the theme colour changes.
        /// </summary>
        private static SolidColorBrush _entryEnabledHoverBorder;
        private static SolidColorBrush _entryEnabledBorder;

        /// <summary>
        /// A container is also a control, so a container gets both colour styling and the
        /// theme-change hook.
        /// </summary>
        void IEtoStylePageService.ApplyRhinoStyle(object eto_control)
        {
            if (eto_control is Eto.Forms.Container container)
                ApplyColorStyles(container);

            if (eto_control is Eto.Forms.Control control)
                TriggerThemeChanged(control);
        }

        private void TriggerThemeChanged(Eto.Forms.Control control)
        {
            if (_onThemeChangedMethod is null)
                return;

            // Each call closes over its own control, and every delegate built from this local
            // function in one call compares equal, so -= can remove an earlier subscription.
            void UpdateTheme(object sender, EventArgs e) => _onThemeChangedMethod.Invoke(control, new object[] { EventArgs.Empty });

            control.LoadComplete += (sender, e) =>
            {
                // LoadComplete can fire more than once for the same control; removing first keeps
                // at most one subscription for this closure.
                ThemeSettings.ThemeChanged -= UpdateTheme; // Prevent duplicates
                ThemeSettings.ThemeChanged += UpdateTheme;
            };

            control.UnLoad += (sender, e) => { ThemeSettings.ThemeChanged -= UpdateTheme; };
        }

        /// <summary>
        /// Style the given container based on its container type and background.
        /// </summary>
        /// <param name="control">This should be a control that is either newly created or has just been wrapped.</param>
        private static void ApplyColorStyles(Eto.Forms.Container control)
        {
            // Styling stops entirely only when all panel colour styling is disabled; partial flags
            // are checked later, per colour, by ColorsOverridden.
            if (RhinoLayout.TryGetDisablePanelColorStyling(control, out RhinoLayout.DisablePanelColorStylingProperty disableOptions)
                && disableOptions == RhinoLayout.DisablePanelColorStylingProperty.All)
            {
                return;
            }
            else if (control.StyleProvider?.Inherit == false)
            {
                return;
            }

            // TrySet reports false when the flag already holds true, which stops a second call
            // from merging the dictionaries again and adding duplicate event handlers.
            if (!control.Properties.TrySet(IsStyled, true)) 
            {
                return;
            }

            FrameworkElement element = Eto.Forms.WpfHelpers.ToNative(control);

            AddWpfPanelStyle(element);
            // TriggerStyleChanged reruns the registered style callbacks, so theme colours are read
            // again after a theme change.
            void UpdateStyle(object sender, EventArgs e) => control.TriggerStyleChanged();
            // Subscription lasts from Load to UnLoad, so an unloaded container is not restyled.
            control.Load += (sender, e) =>
            {
                control.TriggerStyleChanged();
                ThemeSettings.ThemeChanged += UpdateStyle;
            };
            control.UnLoad += (sender, e) =>
            {
                ThemeSettings.ThemeChanged -= UpdateStyle;
            };

            if (control is Eto.Forms.Window window)
            {
                // The native caption needs a loaded window; if it is not yet loaded, the call
                // waits for the WPF Loaded event.
                if (element.IsLoaded)
                {
                    UnsafeNativeMethods.RHC_RhSetWindowCaptionColor(control.NativeHandle, true);
                }
                else
                {
                    element.Loaded += (sender, e) => UnsafeNativeMethods.RHC_RhSetWindowCaptionColor(control.NativeHandle, true);
                }

                // Caption colour is set with true while the window has focus and false after it
                // loses focus; the IsDisposed check skips disposed windows.
                window.GotFocus += (object sender, EventArgs e) =>
                {
                    if (!control.IsDisposed)
                        UnsafeNativeMethods.RHC_RhSetWindowCaptionColor(control.NativeHandle, true);
                };
                window.LostFocus += (object sender, EventArgs e) =>
                {
                    if (!control.IsDisposed)
                        UnsafeNativeMethods.RHC_RhSetWindowCaptionColor(control.NativeHandle, false);
                };
            }

            // Assigned last, after the native dictionaries and handlers are in place.
            IStyleProvider styleProvider = GetRhinoStyles();
            if(control.StyleProvider != null)
            {
                control.StyleProvider = new MergedStyleProvider(styleProvider, control.StyleProvider);
            }
            else
            {
                control.StyleProvider = styleProvider;
            }
        }

        /// <summary>
        /// Maps theme colours onto WPF SystemColors keys in both brush and colour forms, so stock
        /// WPF templates that look up system colours pick up Rhino's theme. Text colours use the
        /// enabled text colour, gray text uses the disabled one, and window backgrounds use the
        /// entry background.
        /// </summary>
        private static void SetWpfSystemColors(ResourceDictionary resources)
        {
            var highlightBrush = ThemeSettings.Content.Highlight.ToWpfBrush();
            var textBrush = ThemeSettings.Content.Text.Enabled.ToWpfBrush();
            var grayTextBrush = ThemeSettings.Content.Text.Disabled.ToWpfBrush();
            var controlBrush = ThemeSettings.Content.Background.ToWpfBrush();
            var windowBrush = ThemeSettings.Content.Entry.Enabled.Background.ToWpfBrush();

            resources[SystemColors.HighlightBrushKey] = highlightBrush;
            resources[SystemColors.HighlightTextBrushKey] = textBrush;
            resources[SystemColors.InactiveSelectionHighlightBrushKey] = highlightBrush;
            resources[SystemColors.InactiveSelectionHighlightTextBrushKey] = textBrush;
            resources[SystemColors.WindowBrushKey] = windowBrush;
            resources[SystemColors.WindowTextBrushKey] = textBrush;
            resources[SystemColors.ControlBrushKey] = controlBrush;
            resources[SystemColors.ControlTextBrushKey] = textBrush;
            resources[SystemColors.GrayTextBrushKey] = grayTextBrush;

            resources[SystemColors.HighlightColorKey] = ThemeSettings.Content.Highlight.ToWpf();
            resources[SystemColors.HighlightTextColorKey] = ThemeSettings.Content.Text.Enabled.ToWpf();
            resources[SystemColors.WindowColorKey] = ThemeSettings.Content.Entry.Enabled.Background.ToWpf();
            resources[SystemColors.WindowTextColorKey] = ThemeSettings.Content.Text.Enabled.ToWpf();
            resources[SystemColors.ControlColorKey] = ThemeSettings.Content.Background.ToWpf();
            resources[SystemColors.ControlTextColorKey] = ThemeSettings.Content.Text.Enabled.ToWpf();
            resources[SystemColors.GrayTextColorKey] = ThemeSettings.Content.Text.Disabled.ToWpf();

            // The normal border and inactive-border keys share one cached brush, and the hover,
            // selected and active-border keys share another.
            resources[ResourceKeys.ControlNormalBorderKey] = resources[SystemColors.InactiveBorderBrushKey] = ToMediaSolidBrush(ThemeSettings.Content.Entry.Enabled.Border, ref _entryEnabledBorder);
            resources[ResourceKeys.ControlMouseOverBorderKey] = resources[ResourceKeys.ControlSelectedBorderKey] = resources[SystemColors.ActiveBorderBrushKey] = ToMediaSolidBrush(ThemeSettings.Content.Entry.EnabledHover.Border, ref _entryEnabledHoverBorder);

            var textColor = ToMediaColor(ThemeSettings.Content.Text.Enabled);

            // Keys named by string are overwritten with the enabled text colour and the divider
            // colour on every theme refresh.
            resources["TreeToggleButtonStroke"] = textColor;
            resources["TreeToggleButtonFill"] = Colors.Transparent;
            resources["TreeToggleButtonIsMouseOverStroke"] = textColor;
            resources["TreeToggleButtonIsMouseOverFill"] = textColor;
            resources["TreeToggleButtonIsCheckedStroke"] = textColor;
            resources["TreeToggleButtonIsCheckedFill"] = textColor;
            resources["EtoDataGridLineColor"] = ToMediaColor(ThemeSettings.Content.Divider);

            ToMediaSolidBrush(ThemeSettings.Content.Entry.EnabledHover.Border, ref _entryEnabledHoverBorder);
        }

        /// <summary>
        /// Returns without change when the control has no native element.
        /// </summary>
        private static void AddWpfPanelStyle(FrameworkElement native)
        {
            if (native is null)
                return;

            // The panel XAML is loaded from the RhinoWindows assembly once and shared.
            if (_panelStylesDictionary is null)
            {
                _panelStylesDictionary = new ResourceDictionary
                {
                    Source = new Uri("pack://application:,,,/RhinoWindows;component/themes/PanelStyles.xaml", UriKind.RelativeOrAbsolute)
                };
            }

            if (_themedSystemColorDictionary is null)
            {
                _themedSystemColorDictionary = new ResourceDictionary();
                SetWpfSystemColors(_themedSystemColorDictionary);
                // Subscribed once, because this block runs only while the dictionary is still
                // null; the refresh writes into the existing instance instead of replacing it.
                ThemeSettings.ThemeChanged += (object sender, EventArgs e) =>
                {
                    SetWpfSystemColors(_themedSystemColorDictionary);
                };
            }

            // The colour dictionary is added after the panel styles, so for any key defined in
            // both, WPF lookup uses its value.
            native.Resources.MergedDictionaries.Add(_panelStylesDictionary);
            native.Resources.MergedDictionaries.Add(_themedSystemColorDictionary);
        }

        /// <summary>
        /// Each Add registers a callback under the null style name, so it runs as the default style
        /// for that control type and its subclasses whenever the provider applies defaults.
        /// </summary>
        private static IStyleProvider GetRhinoStyles()
        {
            if (_rhinoStyles is object)
                return _rhinoStyles;

            _rhinoStyles = new DefaultStyleProvider();

            _rhinoStyles.Add<Eto.Forms.Label>(null, c =>
            {
                c.VerticalAlignment = Eto.Forms.VerticalAlignment.Top;
            });

            _rhinoStyles.Add<Eto.Forms.CommonControl>(null, c =>
            {
                var etoFont = SystemFonts.Default();
                var controlFont = c.Font;

                // The font is replaced only when it still matches Eto's system default family,
                // size and style, so fonts set explicitly are kept. A null font fails the Equals
                // test first, so Size is never read on null.
                if (etoFont.Family.Name.Equals(controlFont?.Family?.Name) && etoFont.Size==controlFont.Size && etoFont.FontStyle == controlFont.FontStyle)
                {
                    //apply rhino standard settings
                    c.Font = Rhino.Resources.EtoFonts.NormalFont;
                }
            });

            _rhinoStyles.Add<NumericUpDownWithUnitParsing>(null, c =>
            {
                c.BackgroundColor = ThemeSettings.Content.Entry.Enabled.Background;
                // Text colour is chosen from the enabled state at the time of styling; the
                // disabled colour is also stored for the control under a property key.
                c.TextColor = c.Enabled ? ThemeSettings.Content.Entry.Enabled.Text : ThemeSettings.Content.Entry.Disabled.Text;
                c.NumericTextColor = ThemeSettings.Content.Entry.Enabled.Text;
                OverrideDisabledTextColor(c, ThemeSettings.Content.Entry.Disabled.Text);
            });

            _rhinoStyles.Add<Divider>(null, c =>
            {
                // Colour is applied unless the control has the disable property with the
                // Foreground bit set.
                if (!RhinoLayout.TryGetDisablePanelColorStyling(c, out RhinoLayout.DisablePanelColorStylingProperty disableOptions)
                    || (disableOptions & RhinoLayout.DisablePanelColorStylingProperty.Foreground) == 0)
                {
                    c.Color = ThemeSettings.Content.Divider;
                }
            });

            _rhinoStyles.Add<LabelSeparator>(null, c => c.Color = ThemeSettings.Content.Divider);

            _rhinoStyles.Add<CollapsibleSectionContainerHandler>(null, c =>
            {
                c.BackgroundColor = ThemeSettings.Content.Background;

                // Only a Label header is styled; other header types keep their colours.
                if (c.Header is Eto.Forms.Label headerLabel)
                {
                    ApplyStyleToControl(headerLabel);
                }
            });

            _rhinoStyles.Add<EtoCollapsibleSection>(null, c =>
            {
                c.BackgroundColor = ThemeSettings.Content.Background;
            });

            _rhinoStyles.Add<EtoCollapsibleSectionHolder>(null, c =>
            {
                c.BackgroundColor = ThemeSettings.Content.Background;
                if (c is ICollapsibleSectionHolder holder)
                {
                    // Ensure changes reach the child stackpanel
                    holder.BackgroundColor = ThemeSettings.Content.Background.ToSystemDrawing();
                }
            });

            // List controls get the entry background rather than the panel background, together
            // with the themed text colour.
            _rhinoStyles.Add<Eto.Forms.ListControl>(null, c =>
            {
                ApplyStyleToControl(c, ThemeSettings.Content.Entry.Enabled.Background);
            });

            _rhinoStyles.Add<EtoExpanderHandler>(null, c =>
            {
                c.Divider.Color = ThemeSettings.Content.Divider;
            });

            _rhinoStyles.Add<ExpanderHeader>(null, c =>
            {
                c.Divider.Color = ThemeSettings.Content.Divider;
            });

            _rhinoStyles.Add<GroupBoxBorder>(null, c =>
            {
                ApplyStyleToControl(c);
            });

            _rhinoStyles.Add<Eto.Forms.GroupBox>(null, c =>
            {
                ApplyStyleToControl(c);
            });

            _rhinoStyles.Add<HyperLink>(null, c =>
            {
                // Background and link text colours are set independently, each unless its own
                // disable bit is present.
                var overrideColors = ColorsOverridden(c, out bool foreground, out bool background);
                if (!overrideColors || !background)
                    c.BackColor = ThemeSettings.Content.Link.Enabled.Background;

                if (!overrideColors || !foreground)
                {
                    c.TextColor = ThemeSettings.Content.Link.Enabled.Text;
                    c.TextColorDisabled = ThemeSettings.Content.Link.Disabled.Text;
                }
            });

            _rhinoStyles.Add<Eto.Forms.Grid>(null, StyleGrid);

            _rhinoStyles.Add<Eto.Forms.RichTextArea>(null, StyleRichTextArea);
            _rhinoStyles.Add<Eto.ExtendedRichTextArea.ExtendedRichTextArea>(null, StyleEtoRichTextArea);

            return _rhinoStyles;
        }

        /// <summary>
        /// Copies the alpha, red, green and blue channels unchanged into a WPF colour.
        /// </summary>
        private static Color ToMediaColor(System.Drawing.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        private static Color ToMediaColor(Eto.Drawing.Color color)
        {
            return color.ToWpf();
        }

        private static SolidColorBrush ToMediaSolidBrush(Eto.Drawing.Color etoColor, ref SolidColorBrush cachedBrush)
        {
            return ToMediaSolidBrush(etoColor.ToWpf(), ref cachedBrush);
        }

        /// <summary>
        /// The cached brush is kept when its colour already matches. For example, if the cache
        /// holds a red brush, asking for red returns the same instance, while asking for blue
        /// creates a blue brush and stores it back through the ref field.
        /// </summary>
        private static SolidColorBrush ToMediaSolidBrush(Color color, ref SolidColorBrush cachedBrush)
        {
            if (cachedBrush is object && cachedBrush.Color != color)
                cachedBrush = null;
            return cachedBrush ?? (cachedBrush = new SolidColorBrush(color));
        }

        /// <summary>
        /// Applies only when the native control is a WPF DataGrid; other native controls are left
        /// unchanged.
        /// </summary>
        internal static void StyleGrid(Eto.Forms.Grid handler)
        {
            if (handler.ControlObject is DataGrid grid)
            {
                // Text typed while keyboard focus is on a cell and no edit is in progress is
                // marked handled, so WPF does not route that input any further; during editing the
                // input passes through.
                grid.TextInput += (object sender, TextCompositionEventArgs e) =>
                {
                    if (handler.IsEditing)
                        return;
                    var focusedElement = Keyboard.FocusedElement;
                    if (focusedElement is DataGridCell)
                        e.Handled = true;
                };
                handler.Border = Eto.Forms.BorderType.None;
            }
        }

        /// <summary>
        /// Uses the list colours, setting both the area background and the document's default text
        /// brush.
        /// </summary>
        private static void StyleEtoRichTextArea(Eto.ExtendedRichTextArea.ExtendedRichTextArea area)
        {
            area.BackgroundColor = ThemeSettings.Content.List.Enabled.Background;
            area.Document.DefaultAttributes.Foreground = new Eto.Drawing.SolidBrush(ThemeSettings.Content.List.Enabled.Text);
        }

        private static void StyleRichTextArea(Eto.Forms.RichTextArea control)
        {
            // Only the WPF handler exposes the FlowDocument; with another handler nothing changes.
            if (control.Handler is RichTextAreaHandler handler)
            {
                handler.Control.Document.Foreground = ThemeSettings.Content.Entry.Enabled.Text.ToWpfBrush();
            }
        }

        /// <summary>
        /// The return value tells whether the disable property is present at all. Each out flag is
        /// true only if the property exists and has that bit set; for example, a Foreground-only
        /// value gives foreground true and background false, so backgrounds are still themed.
        /// </summary>
        private static bool ColorsOverridden(Eto.Forms.Control control, out bool foreground, out bool background)
        {
            var success = RhinoLayout.TryGetDisablePanelColorStyling(control, out RhinoLayout.DisablePanelColorStylingProperty disableOptions);
            foreground = success && (RhinoLayout.DisablePanelColorStylingProperty.Foreground & disableOptions) != 0;
            background = success && (RhinoLayout.DisablePanelColorStylingProperty.Background & disableOptions) != 0;
            return success;
        }

        /// <summary>
        /// Sets the WPF background and foreground brushes, skipping each colour whose disable bit
        /// is set on the Eto control.
        /// </summary>
        private static void ApplyForegroundAndBackgroundColors(Control control, Eto.Forms.Control etoControl, Brush backgroundBrush, Brush foregroundBrush)
        {
            var overrideColors = ColorsOverridden(etoControl, out bool foreground, out bool background);

            if (!overrideColors || !background)
                control.Background = backgroundBrush;
            if (!overrideColors || !foreground)
                control.Foreground = foregroundBrush;
        }

        /// <summary>
        /// Background is changed only when a colour is passed and background styling is not
        /// disabled.
        /// </summary>
        private static void ApplyStyleToControl(Eto.Forms.Control control, Eto.Drawing.Color? backgroundColor = default)
        {
            var overrideColors = ColorsOverridden(control, out bool foreground, out bool background);
            if (backgroundColor.HasValue)
            {
                if (!overrideColors || !background)
                    control.BackgroundColor = backgroundColor.Value;
            }

            // TextColor is found by reflection because it is declared on several unrelated Eto
            // types; controls without a public setter get no text colour, and a disabled
            // foreground skips the lookup.
            var method = overrideColors && foreground ? null : control.GetType().GetProperty("TextColor")?.GetSetMethod();
            if (method is object)
            {
                // Apply colors now
                method.Invoke(control, new object[] { control.Enabled ? ThemeSettings.Content.Text.Enabled : ThemeSettings.Content.Text.Disabled });

                // Update color when the control enabled changes
                control.EnabledChanged += (object s, EventArgs e) => method.Invoke(control, new object[] { control.Enabled ? ThemeSettings.Content.Text.Enabled : ThemeSettings.Content.Text.Disabled });
            }
        }

        /// <summary>
        /// Stores the colour in the control's property store under a string key; a null control is
        /// ignored.
        /// </summary>
        private static void OverrideDisabledTextColor(Eto.Forms.Control control, Eto.Drawing.Color color)
        {
            control?.Properties.Set("OverrideDisabledTextColor", color);
        }
    }
}
