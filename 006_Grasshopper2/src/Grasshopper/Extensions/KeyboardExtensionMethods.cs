using Eto.Forms;
using Grasshopper.UI.Flex;

namespace Grasshopper.Extensions
{
    /// <summary>
    /// Defines extension methods that have to do with keyboard modifier keys and selection behaviour.
    /// </summary>
    public static class KeyboardExtensionMethods
    {
        /// <summary>
        /// Returns the current keyboard selection mode based on the state of the Control and Shift keys.
        /// </summary>
        /// <param name="control">This control is not actually used.</param>
        /// <returns>Current keyboard selection mode.</returns>
        public static SelectionMode SelectionMode(this Control control)
        {
            return ImpliedSelectionMode();
        }
        /// <summary>
        /// The mouse event is not read; the mode comes from the keyboard state at the time of the
        /// call.
        /// </summary>
        public static SelectionMode SelectionMode(this MouseEventArgs mouseEventArgs)
        {
            return ImpliedSelectionMode();
        }
        /// <summary>
        /// The window selection arguments are not read; the mode comes from the keyboard state at
        /// the time of the call.
        /// </summary>
        public static SelectionMode SelectionMode(this WindowSelectionEventArgs windowSelectionEventArgs)
        {
            return ImpliedSelectionMode();
        }

        /// <summary>
        /// Determines whether the Keys flag includes the Shift key.
        /// </summary>
        /// <param name="keys">Keys flag to test.</param>
        /// <returns>True if the Shift key is pressed.</returns>
        public static bool HasShift(this Keys keys)
        {
            return keys.HasFlag(Keys.Shift);
        }
        /// <summary>
        /// Determines whether the Keys flag includes the Control (or Command on OSX) key.
        /// </summary>
        /// <param name="keys">Keys flag to test.</param>
        /// <returns>True if the Control or Command key is pressed.</returns>
        public static bool HasControl(this Keys keys)
        {
            return keys.HasFlag(Rhino.Runtime.HostUtils.RunningOnOSX ? Keys.Application : Keys.Control);
        }

        /// <summary>
        /// Unlike HasShift, this is true only when Shift is the sole modifier held, so Shift+Alt
        /// gives false.
        /// </summary>
        public static bool IsShift(this Keys modifiers)
        {
            return (int)modifiers == (int)Keys.Shift;
        }
        /// <summary>
        /// True only when the platform's command modifier is held alone: Application on OSX,
        /// Control elsewhere.
        /// </summary>
        public static bool IsControl(this Keys modifiers)
        {
            return (int)modifiers == (Rhino.Runtime.HostUtils.RunningOnOSX ? (int)Keys.Application : (int)Keys.Control);
        }
        /// <summary>
        /// Returns the predominant selection mode, based on currently active modifier keyboard keys.
        /// </summary>
        /// <returns>The active selection mode.</returns>
        public static SelectionMode ImpliedSelectionMode()
        {
            // Shift plus Control is tested first, because either single-key branch below would
            // otherwise claim it.
            var modifiers = Keyboard.Modifiers;
            var shift = modifiers.HasShift();
            var control = modifiers.HasControl();
            if (shift && control)
                return Grasshopper.Extensions.SelectionMode.Inverse;
            if (shift)
                return Grasshopper.Extensions.SelectionMode.Include;
            if (control)
                return Grasshopper.Extensions.SelectionMode.Exclude;

            // With neither key held, or with only other modifiers such as Alt, the mode falls back
            // to Promote.
            return Grasshopper.Extensions.SelectionMode.Promote;
        }
    }
}
