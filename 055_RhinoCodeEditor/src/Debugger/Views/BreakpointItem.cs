/*
 * One row of the breakpoints list. Values holds the marker icon in slot 0 and the breakpoint title
 * in slot 1, and UpdateTheme picks that icon from the active theme according to whether the
 * breakpoint is active.
 */
using Eto.Drawing;
using Rhino.Runtime.Code.Execution.Debugging;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Debugger.Views
{
    internal sealed class BreakpointItem : DebuggerViewItem
    {
        public DebugBreakpoint Breakpoint { get; }
        public Icon? ActiveMarker { get; private set; }
        public Icon? DisabledMarker { get; private set; }

        public BreakpointItem(DebugBreakpoint breakpoint)
        {
            Breakpoint = breakpoint;
            // The markers are not loaded yet, so slot 0 starts as null until UpdateTheme, called
            // right after, replaces it.
            Values = new object[]
            {
                Breakpoint.IsActive ? ActiveMarker! : DisabledMarker!,
                Breakpoint.Title,
            };

            UpdateTheme();
        }

        public override void UpdateTheme()
        {
            Theme theme = ThemeRegistry.ActiveTheme;
            // When the theme has no such icon, the previous marker is kept, which is still null on
            // the first call.
            if (theme.TryGetIcon("editor.consoles.breakpoints.activeMarker", out var icon, IconStyle.Default, IconSize.Compact))
            {
                ActiveMarker = icon;
            }

            if (theme.TryGetIcon("editor.consoles.breakpoints.disabledMarker", out icon, IconStyle.Default, IconSize.Compact))
            {
                DisabledMarker = icon;
            }

            Values![0] = Breakpoint.IsActive ? ActiveMarker! : DisabledMarker!;
        }
    }
}
