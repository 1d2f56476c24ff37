/*
 * Reads and writes the Constraints options through native calls, where each setting is addressed
 * by an enum member cast to int and sent to a typed get or set function. The static properties act
 * on the handle IntPtr.Zero. CreateState instead allocates a native settings object, copies every
 * value into a plain ConstraintsSettingsState and deletes the object again. UpdateFromState pushes
 * a snapshot back through the static setters; the options page uses it to cancel, and
 * RestoreDefaults uses it to apply the default snapshot.
 */
using System;
using System.Drawing;
using ConstraintsUI.ConstraintsSDK;

namespace ConstraintsUI
{
    /// <summary>
    /// Plain snapshot with no tie to the native side, so changing it affects nothing until it is
    /// passed to UpdateFromState. The angle tolerance is kept only in radians.
    /// </summary>
    public class ConstraintsSettingsState
    {
        public bool ShowViewportIcons { get; set; }
        public double ViewportIconSize { get; set; }
        public bool ShowHaloOnConstrainedCurves { get; set; }
        public Color ConstraintsColor { get; set; }
        public Color ConstraintsFailureColor { get; set; }

        public bool ShowViewportIconsHorizontalToView { get; set; }
        public bool AutomaticallyCreateCoincidentConstraints { get; set; }
        public bool AutomaticallyCreateVerticalHorizontalConstraints { get; set; }
        public double AutomaticVerticalHorizontalAngleToleranceRadians { get; set; }
    }
    /// <summary>
    /// ConstraintsSettings acts as a programmable interface to the Constraints options.
    /// </summary>
    public static class ConstraintsSettings
    {
        /// <summary>
        /// The int value of each member is the index sent to the native side, so adding, removing
        /// or reordering members changes which setting is read. For example, ShowViewportIcons is 0
        /// and AutomaticVerticalHorizontalConstraints is 4.
        /// </summary>
        private enum BoolValue : int
        {
            ShowViewportIcons, ShowHaloOnConstrainedCurves, ShowViewportIconsHorizontalToView,
            AutomaticCoincidentConstraints, AutomaticVerticalHorizontalConstraints
        }
        private enum ColorValue : int { ConstraintsColor, ConstraintsFailureColor }
        /// <summary>
        /// The tolerance has separate radian and degree indices; snapshots read only the radian
        /// one, and the options page binds to the degree one.
        /// </summary>
        private enum DoubleValue : int
        {
            ViewportIconSize, AutomaticVerticalHorizontalConstraintsAngleToleranceRadians,
            AutomaticVerticalHorizontalConstraintsAngleToleranceDegrees
        }

        #region states
        /// <summary>
        /// The flag goes to the native constructor: GetCurrentState passes true and GetDefaultState
        /// passes false. The pointer is deleted only after all nine values have been copied out,
        /// and it never escapes this method.
        /// </summary>
        private static ConstraintsSettingsState CreateState(bool current)
        {
            var ptr = UnsafeNativeMethods.CRhinoAppConstraintsSettings_New(current);
            var state = new ConstraintsSettingsState();
            state.ShowViewportIcons = GetBool(ptr, BoolValue.ShowViewportIcons);
            state.ViewportIconSize = GetDouble(ptr, DoubleValue.ViewportIconSize);
            state.ShowHaloOnConstrainedCurves = GetBool(ptr, BoolValue.ShowHaloOnConstrainedCurves);
            state.ConstraintsColor = GetColor(ptr, ColorValue.ConstraintsColor);
            state.ConstraintsFailureColor = GetColor(ptr, ColorValue.ConstraintsFailureColor);
            state.ShowViewportIconsHorizontalToView = GetBool(ptr, BoolValue.ShowViewportIconsHorizontalToView);
            state.AutomaticallyCreateCoincidentConstraints = GetBool(ptr, BoolValue.AutomaticCoincidentConstraints);
            state.AutomaticallyCreateVerticalHorizontalConstraints = GetBool(ptr, BoolValue.AutomaticVerticalHorizontalConstraints);
            state.AutomaticVerticalHorizontalAngleToleranceRadians = GetDouble(ptr, DoubleValue.AutomaticVerticalHorizontalConstraintsAngleToleranceRadians);
            UnsafeNativeMethods.CRhinoAppConstraintsSettings_Delete(ptr);
            return state;
        }
        public static ConstraintsSettingsState GetDefaultState()
        {
            return CreateState(false);
        }
        public static ConstraintsSettingsState GetCurrentState()
        {
            return CreateState(true);
        }

        /// <summary>
        /// Takes a default snapshot and writes it through the live setters, so the defaults take
        /// effect field by field.
        /// </summary>
        public static void RestoreDefaults()
        {
            var state = GetDefaultState();
            UpdateFromState(state);
        }

        /// <summary>
        /// A null state is ignored. Each field goes through its static setter in the order listed,
        /// and the degree tolerance is not written separately.
        /// </summary>
        public static void UpdateFromState(ConstraintsSettingsState state)
        {
            if (state != null)
            {
                ShowViewportIcons = state.ShowViewportIcons;
                ViewportIconSize = state.ViewportIconSize;
                ShowHaloOnConstrainedCurves = state.ShowHaloOnConstrainedCurves;
                ConstraintsColor = state.ConstraintsColor;
                ConstraintsFailureColor = state.ConstraintsFailureColor;
                ShowViewportIconsHorizontalToView = state.ShowViewportIconsHorizontalToView;
                AutomaticallyCreateCoincidentConstraints = state.AutomaticallyCreateCoincidentConstraints;
                AutomaticallyCreateVerticalHorizontalConstraints = state.AutomaticallyCreateVerticalHorizontalConstraints;
                AutomaticVerticalHorizontalAngleToleranceRadians = state.AutomaticVerticalHorizontalAngleToleranceRadians;
            }
        }
        #endregion
        #region helpers
        private static bool GetBool(IntPtr constraintsSettings, BoolValue which)
        {
            return UnsafeNativeMethods.CRhinoAppConstraintsSettings_GetBool(constraintsSettings, (int)which);
        }
        private static void SetBool(IntPtr constraintsSettings, BoolValue which, bool value)
        {
            UnsafeNativeMethods.CRhinoAppConstraintsSettings_SetBool(constraintsSettings, (int)which, value);
        }

        private static double GetDouble(IntPtr constraintsSettings, DoubleValue which)
        {
            return UnsafeNativeMethods.CRhinoAppConstraintsSettings_GetDouble(constraintsSettings, (int)which);
        }

        private static void SetDouble(IntPtr constraintsSettings, DoubleValue which, double value)
        {
            UnsafeNativeMethods.CRhinoAppConstraintsSettings_SetDouble(constraintsSettings, (int)which, value);
        }

        /// <summary>
        /// Colours cross the boundary as one 32-bit ARGB int: opaque red is 0xFFFF0000, which as a
        /// signed int is -65536, and FromArgb unpacks that into all four channels, alpha included.
        /// </summary>
        private static Color GetColor(IntPtr constraintsSettings, ColorValue which)
        {
            int a = UnsafeNativeMethods.CRhinoAppConstraintsSettings_GetColor(constraintsSettings, (int)which);
            return Color.FromArgb(a);
        }

        private static void SetColor(IntPtr constraintsSettings, ColorValue which, Color value)
        {
            // ToArgb packs alpha, red, green and blue into the same layout that GetColor unpacks,
            // so a colour survives a set followed by a get.
            int c = value.ToArgb();
            UnsafeNativeMethods.CRhinoAppConstraintsSettings_SetColor(constraintsSettings, (int)which, c);
        }
        #endregion

        #region static properties
        /// <summary>
        /// These properties pass IntPtr.Zero rather than an allocated object, so they allocate and
        /// free nothing, and every access goes to the native side with no caching here.
        /// </summary>
        public static bool ShowViewportIcons
        {
            get { return GetBool(IntPtr.Zero, BoolValue.ShowViewportIcons); }
            set { SetBool(IntPtr.Zero, BoolValue.ShowViewportIcons, value); }
        }

        public static double ViewportIconSize
        {
            get { return GetDouble(IntPtr.Zero, DoubleValue.ViewportIconSize); }
            set { SetDouble(IntPtr.Zero, DoubleValue.ViewportIconSize, value); }
        }

        public static bool ShowViewportIconsHorizontalToView
        {
            get { return GetBool(IntPtr.Zero, BoolValue.ShowViewportIconsHorizontalToView); }
            set { SetBool(IntPtr.Zero, BoolValue.ShowViewportIconsHorizontalToView, value); }
        }

        public static bool ShowHaloOnConstrainedCurves
        {
            get { return GetBool(IntPtr.Zero, BoolValue.ShowHaloOnConstrainedCurves); }
            set { SetBool(IntPtr.Zero, BoolValue.ShowHaloOnConstrainedCurves, value); }
        }

        public static Color ConstraintsColor
        {
            get { return GetColor(IntPtr.Zero, ColorValue.ConstraintsColor); }
            set { SetColor(IntPtr.Zero, ColorValue.ConstraintsColor, value); }
        }

        public static Color ConstraintsFailureColor
        {
            get { return GetColor(IntPtr.Zero, ColorValue.ConstraintsFailureColor); }
            set { SetColor(IntPtr.Zero, ColorValue.ConstraintsFailureColor, value); }
        }

        public static bool AutomaticallyCreateCoincidentConstraints
        {
            get { return GetBool(IntPtr.Zero, BoolValue.AutomaticCoincidentConstraints); }
            set { SetBool(IntPtr.Zero, BoolValue.AutomaticCoincidentConstraints, value); }
        }

        public static bool AutomaticallyCreateVerticalHorizontalConstraints
        {
            get { return GetBool(IntPtr.Zero, BoolValue.AutomaticVerticalHorizontalConstraints); }
            set { SetBool(IntPtr.Zero, BoolValue.AutomaticVerticalHorizontalConstraints, value); }
        }

        public static double AutomaticVerticalHorizontalAngleToleranceRadians
        {
            get { return GetDouble(IntPtr.Zero, DoubleValue.AutomaticVerticalHorizontalConstraintsAngleToleranceRadians); }
            set { SetDouble(IntPtr.Zero, DoubleValue.AutomaticVerticalHorizontalConstraintsAngleToleranceRadians, value); }
        }

        /// <summary>
        /// Has its own native index, so no conversion happens here; the options page reads and
        /// writes this property, while snapshots use the radian property.
        /// </summary>
        public static double AutomaticVerticalHorizontalAngleToleranceDegrees
        {
            get { return GetDouble(IntPtr.Zero, DoubleValue.AutomaticVerticalHorizontalConstraintsAngleToleranceDegrees); }
            set { SetDouble(IntPtr.Zero, DoubleValue.AutomaticVerticalHorizontalConstraintsAngleToleranceDegrees, value); }
        }

        #endregion
    }
}
