using System;
using System.Linq;
using System.Threading;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.UI.Flex;
using Rhino;
namespace Grasshopper.Extensions
{ 
  /// <summary>
  /// Extension helpers for context menus, fonts, mouse mapping, delayed UI work, form placement and
  /// grid cell colours.
  /// </summary>
  public static class EtoFormsMenuExtensionMethods
  {
    /// <summary>
    /// Adds a <see cref="SeparatorMenuItem"/> to the menu
    /// </summary>
    /// <param name="menu">The menu to add the <seealso cref="SeparatorMenuItem"/> to</param>
    public static void AddSeparator(this ContextMenu menu)
    {
      // An empty menu never gets a separator, so a menu can't open with one.
      if (menu.Items.Count == 0)
        return; // nothing in the menu yet
      // Repeated calls add at most one trailing separator, so callers can add one before each
      // group without checking.
      if (menu.Items.Last() is SeparatorMenuItem)
        return; // already have a separator menu item at the end
      menu.Items.Add(new SeparatorMenuItem { Order = 0 });
    }

    /// <summary>
    /// Adds a menu item in the menu for the command
    /// </summary>
    public static MenuItem AddItem(this ContextMenu menu, Command command)
    {
      return menu.AddItem(command.MenuText, command.ToolTip, command);
    }

    /// <summary>
    /// Adds a menu item in the menu for the command, but with a different label
    /// </summary>
    public static MenuItem AddItem(this ContextMenu menu, string text, Command command)
    {
      return menu.AddItem(text, command.ToolTip, command);
    }

    /// <summary>
    /// Adds a menu item in the menu for the command with a custom label and tooltip
    /// </summary>
    public static MenuItem AddItem(this ContextMenu menu, string text, string description, Command command)
    {
      // A null command becomes an empty Command, so the item still gets added but does nothing
      // when clicked.
      if (command == null)
        command = new Command();

      MenuItem item;
      // A CheckCommand needs a CheckMenuItem so its checked state shows; any other command gets a
      // plain button item.
      if (command is CheckCommand check)
        item = new CheckMenuItem(check) { Text = text, Order = 0 };
      else
        item = new ButtonMenuItem(command) { Text = text, Order = 0 };

      // Blank or whitespace descriptions leave the tooltip unset rather than showing an empty tip.
      if (!string.IsNullOrWhiteSpace(description))
        item.ToolTip = description;
      menu.Items.Add(item);
      return item;
    }

    /// <summary>
    /// Adds a label to the context menu that is disabled but appears as a button
    /// </summary>
    public static MenuItem AddLabel(this ContextMenu menu, string text, string description = null)
    {
      return menu.Items.AddLabel(text, description);
    }

    /// <summary>
    /// Adds a label to the context menu that is disabled but appears as a button
    /// </summary>
    public static MenuItem AddLabel(this MenuItemCollection menu, string text, string description = null)
    {
      // Disabled so it can't be clicked, but still drawn as an ordinary button item.
      var item = new ButtonMenuItem { Text = text, Enabled = false, Order = 0 };
      if (!string.IsNullOrWhiteSpace(description))
        item.ToolTip = description;
      menu.Add(item);
      return item;
    }

    /// <summary>
    /// Creates a new font based upon the existing one and a new font size
    /// </summary>
    /// <param name="newSize">New size to apply</param>
    /// <returns>New font or existing font of the right size already exists</returns>
    public static Font Resize(this Font font, float newSize)
    {
      if (font == null)
        throw new ArgumentNullException(nameof(font));
      if (newSize <= 0)
        throw new ArgumentException("New size must be a positive value.");
      // Sizes within 0.001 count as equal, so 12.0004 against 12 returns the same font instead of
      // allocating a new one.
      if (Math.Abs(font.Size - newSize) < 0.001)
        return font;
      // Typeface and decoration carry over, so weight and style stay as they were.
      return new Font(font.Typeface, newSize, font.FontDecoration);
    }

    /// <summary>
    /// Makes a font italics.
    /// </summary>
    /// <param name="font">The font to modify.</param>
    /// <returns>The existing font if the font is already italics or a new instance of <see cref="Font"/> 
    /// with the <see cref="Font.FontStyle"/> as <see cref="FontStyle.Italic"/>.</returns>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="font"/> is <see langword="null" />.</exception>
    public static Font Italicize(this Font font)
    {
      if (font == null)
        throw new ArgumentNullException(nameof(font));
      var style = font.FontStyle;
      // An already italic font is returned as is, so the result may be the caller's own instance.
      if (style.HasFlag(FontStyle.Italic))
        return font;

      style |= FontStyle.Italic;
      return new Font(font.Family, font.Size, style, font.FontDecoration);
    }

    /// <summary>
    /// Makes an italics font non italics or vice versa.
    /// </summary>
    /// <param name="font">The font to toggle.</param>
    /// <returns>A new instance of <see cref="Font"/> with <see cref="FontStyle.Italic"/> toggled.</returns>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="font"/> is <see langword="null" />.</exception>
    public static Font ToggleItalic(this Font font)
    {
      if (font == null)
        throw new ArgumentNullException(nameof(font));
      var style = font.FontStyle;
      // Only the italic flag flips; bold and any other style flags stay as they were.
      if (style.HasFlag(FontStyle.Italic))
        style &= ~FontStyle.Italic;
      else
        style |= FontStyle.Italic;
      return new Font(font.Family, font.Size, style, font.FontDecoration);
    }

    /// <summary>
    /// Makes a bold font non bold or vice versa.
    /// </summary>
    /// <param name="font">The font to toggle.</param>
    /// <returns>A new instance of <see cref="Font"/> with <see cref="FontStyle.Bold"/> toggled.</returns>
    /// <exception cref="ArgumentNullException">Thrown if <paramref name="font"/> is <see langword="null" />.</exception>
    public static Font ToggleBold(this Font font)
    {
      if (font == null)
        throw new ArgumentNullException(nameof(font));
      var style = font.FontStyle;
      // Only the bold flag flips; italic and any other style flags stay as they were.
      if (style.HasFlag(FontStyle.Bold))
        style &= ~FontStyle.Bold;
      else
        style |= FontStyle.Bold;
      return new Font(font.Family, font.Size, style, font.FontDecoration);
    }

    /// <summary>
    /// Maps a point from the native eto <see cref="Control"/>'s coordinated system into the <see cref="FlexDocument"/> 
    /// coordinate system, using <see cref="CoordinateSystem.Content"/>.
    /// </summary>
    /// <param name="args">Eto <see cref="MouseEventArgs"/></param>
    /// <param name="control">Eto <see cref="Control"/> containing the <paramref name="args"/> coordinates</param>
    /// <returns>The remapped <paramref name="args"/>.</returns>
    public static MouseEventArgs MapToContent(this MouseEventArgs args, IFlexControl control)
    {
      return Map(args, control, CoordinateSystem.Content);
    }

    /// <summary>
    /// Maps a point from the native eto <see cref="Control"/>'s coordinated system into the <see cref="FlexDocument"/> 
    /// coordinate system, using the given <paramref name="system"/>.
    /// </summary>
    /// <param name="args">Eto <see cref="MouseEventArgs"/></param>
    /// <param name="control">Eto <see cref="Control"/> containing the <paramref name="args"/> coordinates</param>
    /// <param name="system">Which coordinates to remap the <paramref name="args"/> point to</param>
    /// <returns>The remapped <paramref name="args"/>.</returns>
    public static MouseEventArgs Map(this MouseEventArgs args, IFlexControl control, CoordinateSystem system)
    {
      // The incoming location is already in control coordinates, so the original args come back
      // untouched.
      if (system == CoordinateSystem.Control)
        return args; // no transform needed
      var loc = args.Location;
      loc = control.Map(loc, CoordinateSystem.Control, system);
      // A new args object is built because only the location changes; buttons, modifiers, delta
      // and pressure are copied across.
      return new MouseEventArgs(args.Buttons, args.Modifiers, loc, args.Delta, args.Pressure);
    }

    /// <summary>
    /// Invokes an action on the UI thread after a default wait time (20ms)
    /// </summary>
    /// <param name="control">The control to invoke the action on</param>
    /// <param name="action">The action to perform on the instance</param>
    public static void DelayedInvoke(this Control control, Action action)
    {
      control.DelayedInvoke(TimeSpan.FromMilliseconds(20), action);
    }

    /// <summary>
    /// Invokes an action on the UI thread after a specified wait time
    /// </summary>
    /// <param name="control">The control to invoke the action on</param>
    /// <param name="delay">The wait time</param>
    /// <param name="action">The action to perform on the instance</param>
    public static void DelayedInvoke(this Control control, TimeSpan delay, Action action)
    {
      // The variable is declared first so the callback can capture it and dispose of its own
      // timer.
      Timer timer = null;
      // One-shot timer: the infinite period means it fires once after the delay. The callback runs
      // on a thread-pool thread, so the action is marshalled to the UI thread. The control itself
      // is never used.
      timer = new Timer(_ =>
      {
        RhinoApp.InvokeOnUiThread(action);
        // The null check covers the callback firing before the assignment to timer has completed,
        // as with a zero delay. In that case the timer is not disposed.
        timer?.Dispose();
      }, null, delay, Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Invokes an action on the UI thread after a default wait time (20ms)
    /// with a specific value to pass to the action.
    /// </summary>
    /// <param name="control">The control to invoke the action on</param>
    /// <param name="action">The action to perform on the instance</param>
    /// <param name="value">The value to pass to the action</param>
    public static void DelayedInvoke<T>(this Control control, Action<T> action, T value)
    {
      control.DelayedInvoke(TimeSpan.FromMilliseconds(20), action, value);
    }

    /// <summary>
    /// Invokes an action on the UI thread after a specified wait time
    /// with a specific value to pass to the action.
    /// </summary>
    /// <param name="control">The control to invoke the action on</param>
    /// <param name="delay">The wait time</param>
    /// <param name="action">The action to perform on the instance</param>
    /// <param name="value">The value to pass to the action</param>
    public static void DelayedInvoke<T>(this Control control, TimeSpan delay, Action<T> action, T value)
    {
      Timer timer = null;
      // Same one-shot pattern as the non-generic overload. The value is captured when the timer is
      // set up and passed to the action later.
      timer = new Timer(_ =>
      {
        RhinoApp.InvokeOnUiThread(action, value);
        timer?.Dispose();
      }, null, delay, Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Thread safe control invalidation.
    /// </summary>
    /// <param name="control">Control to invalidate.</param>
    public static void InvalidateSafe(this Control control)
    {
      // Invoke runs Invalidate on the UI thread, so this can be called from any thread.
      Application.Instance.Invoke(control.Invalidate);
    }

    /// <summary>
    /// Limits a form to fit within the current screen to which its .Location is contained by
    /// Will only work at form shown time and when the form gets focus
    /// </summary>
    /// <param name="form">The form to have its bounds limited to its current screen</param>
    public static void LimitFormToScreen(this Form form)
    {
      // This handler detaches itself from all three events on its first run, so the form is
      // limited at most once.
      void LimitForm(object sender, EventArgs e)
      {
        if (!(sender is Form limitedForm)) return;
        limitedForm.Shown -= LimitForm;
        limitedForm.GotFocus -= LimitForm;
        limitedForm.SizeChanged -= LimitForm;
        var bounds = limitedForm.Bounds;
        // The screen is chosen from the top-left Location. A form spanning two screens is fitted
        // to the one holding that corner.
        var screenBounds = Screen.FromPoint(limitedForm.Location).Bounds.ToRectangle();
        if (screenBounds.Contains(bounds))
          return; // all good here
        // need to limit its position
        int dx = 0;
        // Left overflow is checked first. A form wider than the screen is aligned to the left
        // edge, and its right side still overflows.
        if (bounds.X < screenBounds.X)
          dx = screenBounds.X - bounds.X;
        else if (bounds.Right > screenBounds.Right)
          dx = screenBounds.Right - bounds.Right;
        int dy = 0;
        // Top overflow wins the same way, so a form taller than the screen keeps its title bar on
        // screen.
        if (bounds.Y < screenBounds.Y)
          dy = screenBounds.Y - bounds.Y;
        else if (bounds.Bottom > screenBounds.Bottom)
          dy = screenBounds.Bottom - bounds.Bottom;
        // Example: screen 0..1920, form X 1800 width 300 gives Right 2100, so dx is -180 and X
        // becomes 1620.
        limitedForm.Location += new Size(dx, dy);
      }

      // A loaded form gets no Shown event, so it is limited right away and no handlers are
      // attached.
      if (form.Loaded)
      {
        LimitForm(form, null);
        return;
      }

      // A disposed form can't be shown, so no handlers are attached.
      if (form.IsDisposed)
        return;
      form.Shown += LimitForm;
      form.GotFocus += LimitForm;
      form.SizeChanged += LimitForm;
    }

    /// <summary>
    /// Gets the default background color for a cell style.
    /// </summary>
    public static Color CellBackColor(this CellPaintEventArgs args, TreeGridView grid)
    {
      // Only a selected cell in a focused grid gets the highlight colour. Unselected cells and
      // selected cells in an unfocused grid use the control colour.
      if (args.CellState != CellStates.Selected)
        return SystemColors.Control;
      else if (grid.HasFocus)
        return SystemColors.Highlight;
      else
        return SystemColors.Control;
    }
  }
}
