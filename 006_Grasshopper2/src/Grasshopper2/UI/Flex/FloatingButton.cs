using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Diagnostics;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Rhino.UI.Controls;
using Grasshopper2.UI.Animation;
using System.Collections.Generic;
using Grasshopper2.UI.Icon;
using Eto.Drawing;
using Grasshopper2.UI.Canvas;

namespace Grasshopper2.UI.Flex
{
  /// <summary>
  /// Counts which callers trigger redraws while Enabled is set. Keys look like "kind:
  /// Namespace.Type.Method".
  /// </summary>
  internal static class FlexRedrawDiagnostics
  {
    public static volatile bool Enabled;
    private static readonly object _lock = new object();
    private static readonly Dictionary<string, int> _drivers = new Dictionary<string, int>();
    private static int _sampleCounter;
    private static long _timerRedraws;

    public static long TimerRedraws => Interlocked.Read(ref _timerRedraws);

    /// <summary>
    /// Returns at most count entries, busiest first. The copy is taken under the lock, so sorting
    /// happens outside it.
    /// </summary>
    public static (string call, int count)[] Top(int count)
    {
      var list = new List<(string, int)>();
      lock (_lock)
        { foreach (var kv in _drivers) list.Add((kv.Key, kv.Value)); }
      // Sorts descending by count; entries with equal counts keep no particular order.
      list.Sort((a, b) => b.Item2.CompareTo(a.Item2));
      if (list.Count > count) list.RemoveRange(count, list.Count - count);
      return list.ToArray();
    }

    public static void Reset()
    {
      lock (_lock) _drivers.Clear();
      Interlocked.Exchange(ref _timerRedraws, 0);
    }

    internal static void CountTimerRedraw()
    {
      // Does nothing while sampling is off, so the counter only covers time when diagnostics were
      // enabled.
      if (Enabled) Interlocked.Increment(ref _timerRedraws);
    }

    internal static void Record(string kind)
    {
      if (!Enabled) return;
      // Only one call in eight is sampled, so each sampled hit is credited with 8 below to keep
      // the totals roughly equal to the real call count.
      if ((Interlocked.Increment(ref _sampleCounter) & 7) != 0) return;
      try
      {
        // Skipping one frame drops Record itself; file and line info is not requested, which keeps
        // the capture cheaper.
        var st = new StackTrace(1, false);
        for (int i = 0; i < st.FrameCount; i++)
        {
          var m = st.GetFrame(i)?.GetMethod();
          var t = m?.DeclaringType;
          if (t is null) continue;
          // Frames inside the redraw plumbing are skipped so that the first frame counted is the
          // code that asked for the redraw.
          if (t.Namespace == "Grasshopper2.UI.Flex" &&
              (m.Name == "Animate" || m.Name == "ScheduleRedraw" || m.Name == "Record" || m.Name == "Invalidate"))
            continue;
          // Compiler-generated types for lambdas and iterators have names starting with '<';
          // walking up to the declaring type groups them under the method's real class.
          while (t.Name.StartsWith("<", StringComparison.Ordinal) && t.DeclaringType is object)
            t = t.DeclaringType;
          string key = kind + ": " + t.FullName + "." + m.Name;
          lock (_lock)
          { _drivers.TryGetValue(key, out var c); _drivers[key] = c + 8; }
          // Only the first frame that qualifies is recorded per sample.
          return;
        }
      }
      catch { }
    }
  }
  /// <summary>
  /// Represents a button forming part of a <see cref="FloatingButtonCollection"/> as
  /// seen in title bars or canvas lower bottom corners.
  /// </summary>
  public sealed class FloatingButton
  {
    private string _valueKey;
    private FloatingState _state = FloatingState.Hidden;

    /// <summary>
    /// Every animator starts finished at its resting value: size 0 (not yet visible), occlusion 1
    /// (fully shown), growth 0, plus the current colour and anchor.
    /// </summary>
    internal FloatingButton(IFlexControl control, string name, string info, IIcon icon, Color colour, FloatingPosition position, PointF anchor)
    {
      if (control is null) throw new ArgumentNullException(nameof(control));

      Enabled = true;

      Control = control;
      Name = name;
      Info = info;
      Icon = icon;
      Colour = colour;
      Anchor = anchor;
      Position = position;

      SizeUx = Animators.Finished(0f,        Duration.Fast,   Motion.EaseInOut);
      OcclusionUx = Animators.Finished(1f,   Duration.Normal, Motion.EaseInOut);
      GrowUx = Animators.Finished(0f,        Duration.Fast,   Motion.EaseInOut);
      ColourUx = Animators.Finished(Colour,  Duration.Normal, Motion.Linear);
      AnchorUx = Animators.Finished(Anchor, Duration.Normal, Motion.EaseInOut);
    }

    internal event EventHandler<FloatingButtonEventArgs<PointF>>       AnchorChanged;
    internal event EventHandler<FloatingButtonEventArgs<Color>>        ColourChanged;
    internal event EventHandler<FloatingButtonEventArgs<FloatingState>> StateChanged;
    public   event EventHandler<FloatingButtonEventArgs<UiNumber>>     ValueChanged;

    /// <summary>
    /// When true, this button currently has focus
    /// </summary>
    public bool HasFocus { get; set; }

    /// <summary>
    /// Gets the parent control handling this button. Usually a <see cref="Canvas.CanvasControl"/>
    /// or a <see cref="PreviewControl"/> instance.
    /// </summary>
    public IFlexControl Control { get; }

    /// <summary>
    /// Gets or sets whether this button should allow interaction.
    /// </summary>
    public bool Enabled { get; set; }

    public Color Colour { get; private set; }

    /// <summary>
    /// Gets or sets the button's Icon.
    /// </summary>
    public IIcon Icon { get; set; }

    /// <summary>
    /// Gets the button's Name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets or sets the button's Info.
    /// </summary>
    public string Info { get; set; }

    /// <summary>
    /// Gets the button's content anchor point.
    /// </summary>
    public PointF Anchor { get; private set; }

    /// <summary>
    /// Gets the button's position indicator.
    /// </summary>
    public FloatingPosition Position { get; }

    /// <summary>
    /// Gets the button's current state.
    /// </summary>
    public FloatingState State
    {
      get => _state;
      // A button moves one way into Closing and then Closed. Both throws enforce this, and Closed
      // is terminal.
      internal set
      {
        // Setting the same state again raises no event.
        if (value == _state)
          return;

        if (_state == FloatingState.Closed)
          throw new InvalidOperationException("Once in a closed state, floating buttons may never unclose again.");

        if (_state == FloatingState.Closing && value != FloatingState.Closed)
          throw new InvalidOperationException("Once in a closing state, floating buttons may only be fully closed.");

        // The event args are built before the field changes, so they carry the old and the new
        // state.
        var args = new FloatingButtonEventArgs<FloatingState>(this, _state, value);
        _state = value;
        StateChanged?.Invoke(this, args);
      }
    }

    /// <summary>
    /// Gets the button's current numeric value, or null.
    /// </summary>
    public UiNumber NumericValue { get; private set; }

    /// <summary>
    /// Make this button numeric, so that it tracks a value key.
    /// </summary>
    /// <param name="number">The numeric value defined by this button.</param>
    /// <param name="valueKey">The name of the value being tracked, so that it can be kept in sync with other buttons on the floating bar.</param>
    public void MakeNumeric(UiNumber number, string valueKey)
    {
      if (number is null) throw new ArgumentNullException(nameof(number));

      var oldNumber = NumericValue;
      NumericValue = number;
      _valueKey = valueKey;

      UpdateIcon();
      // ValueChanged fires only when the new number differs in full from the previous one, which
      // may be null.
      if (!number.EqualsFull(oldNumber))
        ValueChanged?.Invoke(this, new FloatingButtonEventArgs<UiNumber>(this, oldNumber, number));
    }

    private void UpdateIcon()
    {
      // The icon moves to the value only when there is an icon, a number and a non-blank key;
      // otherwise nothing happens.
      if (Icon is not IIcon icon
        || NumericValue is not UiNumber number
        || _valueKey is not string key || string.IsNullOrWhiteSpace(key))
      {
        return;
      }

      icon.MoveState((double)number.Value, key, Duration.Abrupt);
    }

    /// <summary>
    /// When immediate is true, the animator is replaced by one already finished at the new anchor,
    /// so the button jumps there. Otherwise it chains and animates toward it.
    /// </summary>
    public void ModifyAnchor(PointF anchor, bool immediate)
    {
      // Setting the same anchor again neither restarts the animation nor raises an event.
      if (Anchor == anchor)
        return;

      if (immediate)
        AnchorUx = Animators.Finished(anchor, Duration.Normal, Motion.EaseInOut);
      else
        AnchorUx = AnchorUx.Chain(anchor);

      var args = new FloatingButtonEventArgs<PointF>(this, Anchor, anchor);
      Anchor = anchor;
      AnchorChanged?.Invoke(this, args);
    }

    public void ModifyColour(Color colour)
    {
      if (Colour == colour)
        return;

      ColourUx = ColourUx.Chain(colour);

      var args = new FloatingButtonEventArgs<Color>(this, Colour, colour);
      Colour = colour;
      ColourChanged?.Invoke(this, args);
    }

    public void Close()
    {
      if (State == FloatingState.Closed || State == FloatingState.Closing)
        return;

      State = FloatingState.Closing;
      // Chains the size animation toward its target, here 0, so the button shrinks. Layout marks
      // it Closed once the animated size reaches exactly 0.
      SizeUx += 0;
    }

    public void Hide()
    {
      // Closing and Closed cannot be undone, so hiding them is ignored.
      if (State == FloatingState.Closing || State == FloatingState.Closed)
        return;

      if (State == FloatingState.Hidden || State == FloatingState.Hiding)
        return;

      State = FloatingState.Hiding;
      SizeUx += 0;
    }

    public void Show()
    {
      if (State == FloatingState.Closing || State == FloatingState.Closed)
        return;

      if (State == FloatingState.Normal || State == FloatingState.Showing)
        return;

      State = FloatingState.Showing;
      // Grows back toward 24, which matches FloatingButtonLayout.ButtonSize.
      SizeUx += 24;
    }

    internal FloatingButtonHandler RespondToMouseClick { get; set; }

    internal FloatingButtonHandler RespondToMouseDown { get; set; }

    internal FloatingButtonHandler RespondToMouseUp { get; set; }

    internal Animated<Color>        ColourUx      { get; set; }
    internal Animated<PointF>       AnchorUx      { get; set; }
    internal Animated<float>        SizeUx        { get; set; }
    internal Animated<float>        OcclusionUx   { get; set; }
    internal Animated<float>        GrowUx        { get; set; }

    internal RectangleF BoundsUx { get; set; }
    internal RectangleF MarginUx { get; set; }

    /// <summary>
    /// These helpers move both BoundsUx and MarginUx by the same offset, so the margin stays
    /// centred on the bounds.
    /// </summary>
    internal void PositionOnTopOf(PointF point)
    {
      float dx = point.X - MarginUx.MiddleX;
      float dy = point.Y - MarginUx.MiddleY;

      PositionRelative(dx, dy);
    }

    internal void PositionToLeftOf(PointF point)
    {
      float dx = point.X - MarginUx.Right;
      float dy = point.Y - MarginUx.MiddleY;

      PositionRelative(dx, dy);
    }

    internal void PositionToRightOf(PointF point)
    {
      float dx = point.X - MarginUx.Left;
      float dy = point.Y - MarginUx.MiddleY;

      PositionRelative(dx, dy);
    }

    internal void PositionRelative(float dx, float dy)
    {
      var bounds = BoundsUx;
      bounds.Offset(dx, dy);
      BoundsUx = bounds;

      var margin = MarginUx;
      margin.Offset(dx, dy);
      MarginUx = margin;
    }
  }

  /// <summary>
  /// Represents a group of floating buttons that can be added to a <see cref="IFlexControl"/>.
  /// </summary>
  public sealed class FloatingButtonCollection
  {
    /// <summary>
    /// Active buttons live in _buttons. Buttons that are closing move to _closing, so they keep
    /// animating out but can no longer be found by name.
    /// </summary>
    private FloatingButton[] _buttons = Array.Empty<FloatingButton>();
    private FloatingButton[] _closing = Array.Empty<FloatingButton>();

    internal FloatingButtonCollection(IFlexControl control)
    {
      Control = control ?? throw new ArgumentNullException(nameof(control));
    }

    public IFlexControl Control { get; }

    /// <summary>
    /// Total number of buttons in this collection, regardless of their state.
    /// Includes hidden buttons, but excludes those in a closing state.
    /// </summary>
    public int Count => _buttons.Length;

    /// <summary>
    /// Unlike Count, this also looks at buttons in _closing.
    /// </summary>
    public int StateCount(FloatingState state)
    {
      int count = 0;

      foreach (var button in _buttons)
      {
        if (button.State == state)
          count++;
      }

      foreach (var button in _closing)
      {
        if (button.State == state)
          count++;
      }

      return count;
    }

    public IEnumerable<string> Names => _buttons.Convert(b => b.Name);

    /// <summary>
    /// Gets all buttons that are part of this collection, copied to an array.
    /// </summary>
    /// <returns>All buttons in this collection.</returns>
    public IEnumerable<FloatingButton> Buttons => _buttons.Duplicate();

    public bool IsDefined(string name) => FindByName(name) is object;

    /// <summary>
    /// Gets the <see cref="FloatingButton"/> instance for the specified name.
    /// </summary>
    /// <param name="name">Name of the button to get.</param>
    /// <returns>The requested button.</returns>
    /// <exception cref="KeyNotFoundException">Thrown for undefined names.</exception>
    public FloatingButton this[string name] => FindByName(name) ?? throw
      new KeyNotFoundException($"Button name '{name}' is not defined.");

    /// <summary>
    /// Attempts to find a button by a given name.
    /// </summary>
    /// <param name="name">Name of button to find.</param>
    /// <returns>Button if it could be found, or null.</returns>
    public FloatingButton FindByName(string name)
    {
      foreach (var button in _buttons)
      {
        if (string.Equals(name, button.Name, StringComparison.Ordinal))
          return button;
      }

      return null;
    }

    public FloatingButton FindByPoint(PointF point)
    {
      // Hiding and Hidden buttons cannot be hit. Closing buttons in _closing are not searched at
      // all.
      if (Count == 0)
        return null;

      foreach (var button in _buttons)
      {
        switch (button.State)
        {
          case FloatingState.Hiding:
          case FloatingState.Hidden:
            continue;
        }

        if (button.BoundsUx.Contains(point, 0f))
          return button;
      }
      
      return null;
    }

    internal FloatingButton[] ToArray()
    {
      // Active buttons come first, then closing ones. Layout treats index 0 as the top-most
      // button.
      return _buttons.Insert(_buttons.Length, _closing);
    }

    public IEnumerable<FloatingButton> VisibleButtons{ get {

      var all = ToArray();

      if (all == null || all.Length == 0)
        return Array.Empty<FloatingButton>();

      var visible = new FloatingButton[all.Length];
      int count = 0;

      // Filter out hidden or closed buttons
      for (int i = 0; i < all.Length; ++i)
      {
        if (all[i].State != FloatingState.Hidden && all[i].State != FloatingState.Closed)
        {
          visible[count] = all[i];
          ++count;
        }
      }

      Array.Resize<FloatingButton>(ref visible, count);

      return visible;
    }}

    #region [ Events ]

    /// <summary>
    /// Hidden causes no redraw. Closed detaches the button and drops it from both arrays; every
    /// other state schedules a redraw.
    /// </summary>
    private void StateChangedHandler(object sender, FloatingButtonEventArgs<FloatingState> e)
    {
      if (e.NewValue == FloatingState.Hidden)
        return;

      if (e.NewValue == FloatingState.Closed)
      {
        Remove(e.Button);
        return;
      }

      Control.ScheduleRedraw();
    }

    private void ValueChangedHandler(object sender, FloatingButtonEventArgs<UiNumber> e)
    {
      if (e.Button.State == FloatingState.Hidden || e.Button.State == FloatingState.Closed)
        return;

      Control.ScheduleRedraw();
    }

    private void AnchorChangedHandler(object sender, FloatingButtonEventArgs<PointF> e)
    {
      if (e.Button.State == FloatingState.Hidden || e.Button.State == FloatingState.Closed)
        return;

      Control.ScheduleRedraw();
    }

    private void ColourChangedHandler(object sender, FloatingButtonEventArgs<Color> e)
    {
      if (e.Button.State == FloatingState.Hidden || e.Button.State == FloatingState.Closed)
        return;

      Control.ScheduleRedraw();
    }

    #endregion

    private void Add(FloatingButton button)
    {
      if (button is null)
        throw new ArgumentNullException(nameof(button));

      // Names must be unique within a collection, compared ordinally.
      if (IsDefined(button.Name))
        throw new Exception($"The name '{button.Name}' is already part of this collection.");

      button.StateChanged += StateChangedHandler;
      button.ValueChanged += ValueChangedHandler;
      button.AnchorChanged += AnchorChangedHandler;
      button.ColourChanged += ColourChangedHandler;

      // Show is called before the button is stored, which starts its grow animation from size 0.
      // The handlers are already attached, so the state change schedules a redraw.
      button.Show();

      _buttons = _buttons.Insert(_buttons.Length, button);
    }

    /// <summary>
    /// Unsubscribes first so that a removed button no longer schedules redraws on this control.
    /// </summary>
    private void Remove(FloatingButton button)
    {
      button.StateChanged -= StateChangedHandler;
      button.ValueChanged -= ValueChangedHandler;
      button.AnchorChanged -= AnchorChangedHandler;
      button.ColourChanged -= ColourChangedHandler;

      int i = _closing.FirstIndexOf(button);

      if (i >= 0)
        _closing = _closing.RemoveAt(i);

      int j = _buttons.FirstIndexOf(button);

      if (j >= 0)
        _buttons = _buttons.RemoveAt(j);
    }

    /// <summary>
    /// Adds a floating button to this collection.
    /// </summary>
    /// <param name="position">Floating position stack to appear at.</param>
    /// <param name="icon">Button icon to show up front.</param>
    /// <param name="name">Unique button name within this collection. Should be unique and repeatable.</param>
    /// <param name="info">Button info tooltip for end-user purposes.</param>
    /// <param name="colour">Background colour for this button.</param>
    /// <param name="click">Delegate that gets invoked whenever the button is pressed.</param>
    public void Add(
                FloatingPosition position,
                string           name,
                string           info     = null,
                Color?           colour   = null,
                IIcon            icon     = null,
                FloatingButtonHandler click     = null,
                FloatingButtonHandler mouseDown = null,
                FloatingButtonHandler mouseUp   = null)
    {
      // Buttons without a given colour get a mid grey.
      var button = new FloatingButton(Control, name, info, icon, colour ?? new Color(0.4f, 0.4f, 0.4f), position, PointF.Empty)
      {
        RespondToMouseClick = click,
        RespondToMouseDown  = mouseDown,
        RespondToMouseUp    = mouseUp
      };

      Add(button);
    }

    /// <summary>
    /// Adds a floating button to this collection.
    /// </summary>
    /// <param name="anchor">Floating anchor point relative to the control's <see cref="FlexControl.Content"/>.</param>
    /// <param name="icon">Button icon to show up front.</param>
    /// <param name="name">Unique button name within this collection. Should be unique and repeatable.</param>
    /// <param name="info">Button info tooltip for end-user purposes.</param>
    /// <param name="colour">Background colour for this button.</param>
    /// <param name="click">Delegate that gets invoked whenever the button is pressed.</param>
    public void AddAnchored(PointF anchor,
                            string           name,
                            string           info     = null,
                            Color?           colour   = null,
                            IIcon            icon     = null,
                            FloatingButtonHandler click     = null,
                            FloatingButtonHandler mouseDown = null,
                            FloatingButtonHandler mouseUp   = null)
    {
      var button = new FloatingButton(Control, name, info, icon, colour ?? new Color(0.4f, 0.4f, 0.4f), FloatingPosition.Anchored, anchor)
      {
        RespondToMouseClick = click,
        RespondToMouseDown  = mouseDown,
        RespondToMouseUp    = mouseUp
      };

      Add(button);
    }

    public void Hide(params string[] names)
    {
      // The loop runs backwards so that removing entries in Close does not shift the indices still
      // to be visited. Hide and Show use the same pattern.
      for (int i = (_buttons.Length - 1); i >= 0; --i)
      {
        foreach (string name in names)
        {
          if (string.Equals(name, _buttons[i].Name, StringComparison.Ordinal))
          {
            _buttons[i].Hide();
            break; // string names loop
          }
        }
      }
    }

    public void Show(params string[] names)
    {
      for (int i = (_buttons.Length - 1); i >= 0; --i)
      {
        foreach (string name in names)
        {
          if (string.Equals(name, _buttons[i].Name, StringComparison.Ordinal))
          {
            _buttons[i].Show();
            break; // string names loop
          }
        }
      }
    }

    public void Close(params string[] names)
    {
      for (int i = (_buttons.Length - 1); i >= 0; --i)
      {
        var btn = _buttons[i];

        foreach (string name in names)
        {
          if (string.Equals(name, _buttons[i].Name, StringComparison.Ordinal))
          {
            // The button moves to _closing before Close is called, so it stays drawable while it
            // shrinks.
            _buttons = _buttons.RemoveAt(i);
            _closing = _closing.Insert(_closing.Length, btn);

            btn.Close();
            break; // string names loop
          }
        }
      }
    }

    public void CloseAll()
    {
      foreach (var button in _buttons)
      {
        button.Close();
      }
      
      // Every active button moves to _closing in one step. Each one is removed when its state
      // reaches Closed.
      _closing = _closing.Insert(_closing.Length, _buttons);
      _buttons = Array.Empty<FloatingButton>();
    }

    public void ModifyInfo(string name, string buttonInfo)
    {
      var button = FindByName(name);

      if (button is object)
        button.Info = buttonInfo;
    }

    public void ModifyIcon(string name, IIcon icon)
    {
      var button = FindByName(name);

      if (button is object)
        button.Icon = icon;
    }

    public void ModifyColour(string name, Color colour)
    {
      var button = FindByName(name);

      if (button is object)
        button.ModifyColour(colour);
    }

    public void ModifyAnchor(string name, PointF anchor, bool immediate)
    {
      var button = FindByName(name);

      if (button is object)
        button.ModifyAnchor(anchor, immediate);
    }

    #region [ Drawing ]

    internal void Draw(ControlGraphics graphics, RectangleF rail)
    {
      // Closed buttons are dropped before layout. The handler for the Closed state normally
      // removes them already.
      _closing = _closing.RemoveAll(btn => btn.State == FloatingState.Closed);

      var visible = ToArray();

      // If there are no buttons at all, we shouldn't perform any layout logic
      if (visible.IsNullOrEmpty())
        return;

      var layout = new FloatingButtonLayout(Control, rail, visible);
      layout.PerformLayout(graphics);

      // Drawing should be reversed so that badges overlap top-most/front-most widgets correctly
      for (int i = (visible.Length - 1); i >= 0; --i)
      {
        var btn = visible[i];

        switch (btn.State)
        {
          case FloatingState.Hidden:
          case FloatingState.Closed:
            continue;
        }

        // Growth enlarges each side of the bounds; occlusion scales them down. A button at 1 pixel
        // wide or less is skipped.
        float growth = Control.Animate(btn.GrowUx);

        if (growth > 1e-12)
          btn.BoundsUx = btn.BoundsUx.AdjustSides(growth);

        float occlusion = Control.Animate(btn.OcclusionUx);

        if (occlusion < 1.00f)
          btn.BoundsUx = btn.BoundsUx.Scale(occlusion);

        if (btn.BoundsUx.Width <= 1f) // buttons that are too small are really not worth it..
          continue;

        var colour = Control.Animate(btn.ColourUx);

        if (!btn.Enabled)
          colour = colour.Desaturate(1f);

        var icon = StandardIcons.Capsule(colour, btn.Icon, FloatingButtonLayout.ButtonSize);

        var context = graphics.ControlContext;
        var iconContext = new IconContext(context, btn.BoundsUx, colour);

        if (!btn.Enabled)
          iconContext = iconContext.WithDisabledFilter();

        icon.Draw(iconContext);

        // Icons that are still animating ask for another frame.
        if (context.RedrawRequired)
          Control.ScheduleRedraw();
      }
    }

    #endregion
  }

  /// <summary>
  /// Publishes floating button event arguments.
  /// </summary>
  public sealed class FloatingButtonEventArgs<T>
  {
    public FloatingButtonEventArgs(FloatingButton button, T oldValue, T newValue)
    {
      Button   = button ?? throw new ArgumentNullException(nameof(button));
      OldValue = oldValue;
      NewValue = newValue;
    }

    public FloatingButton Button { get; }
    public T              OldValue { get; }
    public T              NewValue { get; }
  }
}
