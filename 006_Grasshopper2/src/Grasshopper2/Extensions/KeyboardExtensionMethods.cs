/*
 * Maps the modifier keys held right now to a selection mode, and tests key sets against the
 * platform's command key. Every SelectionMode overload ignores its argument and calls
 * ImpliedSelectionMode, which reads the global Eto keyboard state. So the result reflects the keys
 * held when the call runs, not the keys recorded in the event.
 */
using Rhino.Runtime;

namespace Grasshopper2.Extensions
{
  public static class KeyboardExtensionMethods
  {
    /// <summary>
    /// Retrieve the selection mode based on the implied modifiers.
    /// </summary>
    public static SelectionMode SelectionMode(this global::Eto.Forms.Control control)
    {
      return ImpliedSelectionMode();
    }
    public static SelectionMode SelectionMode(this global::Eto.Forms.MouseEventArgs mouseEventArgs)
    {
      return ImpliedSelectionMode();
    }
    public static SelectionMode SelectionMode(this UI.Flex.ResponseMouseArgs args)
    {
      return ImpliedSelectionMode();
    }
    public static SelectionMode SelectionMode(this UI.Flex.WindowSelectionEventArgs windowSelectionEventArgs)
    {
      return ImpliedSelectionMode();
    }

    public static bool HasShift(this global::Eto.Forms.Keys keys)
    {
      return keys.HasFlag(global::Eto.Forms.Keys.Shift);
    }
    public static bool HasCommand(this global::Eto.Forms.Keys keys)
    {
      // The command key is Application on macOS and Control elsewhere. HasFlag still succeeds when
      // other modifiers are also held, unlike IsControl, which needs an exact match.
      return keys.HasFlag(HostUtils.RunningOnOSX ? global::Eto.Forms.Keys.Application : global::Eto.Forms.Keys.Control);
    }
    public static bool HasOption(this global::Eto.Forms.Keys keys)
    {
      return keys.HasFlag(global::Eto.Forms.Keys.Alt);
    }
    public static bool IsShift(this global::Eto.Forms.Keys modifiers)
    {
      return modifiers == global::Eto.Forms.Keys.Shift;
    }
    public static bool IsControl(this global::Eto.Forms.Keys modifiers)
    {
      return modifiers == (HostUtils.RunningOnOSX ? global::Eto.Forms.Keys.Application : global::Eto.Forms.Keys.Control);
    }

    /// <summary>
    /// Alt plays no part here. Shift with command gives Inverse, shift alone Include, command alone
    /// Exclude, and no modifier Promote. The combined case must be tested first, or shift plus
    /// command would fall into Include.
    /// </summary>
    public static SelectionMode ImpliedSelectionMode()
    {
      var modifiers = global::Eto.Forms.Keyboard.Modifiers;
      var shift = modifiers.HasShift();
      var command = modifiers.HasCommand();
      if (shift && command)
        return Extensions.SelectionMode.Inverse;
      if (shift)
        return Extensions.SelectionMode.Include;
      if (command)
        return Extensions.SelectionMode.Exclude;
      return Extensions.SelectionMode.Promote;
    }

  }
}
