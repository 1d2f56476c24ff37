/*
 * Lays out, paints and handles the mouse for a loop-settings panel of a Cluster. It shows a
 * central icon, input rows on the left with access and repeat toggles, output rows on the right
 * with accumulation and cycle toggles, and an editable iteration limit. Layout builds every box
 * around the origin, and Draw then calls Centre, which shifts the boxes to the frame's middle, so
 * Layout must run before the first Draw. The mouse handlers hit-test those boxes and store hover
 * flags that Draw reads. Menu handlers record undo, change a setting, repaint Host and, when
 * Cluster.LoopSolution is set, expire parts of the cluster and restart the document solution.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Documentation;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Tooltip;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using MathNet.Numerics;
using MathNet.Numerics.Interpolation;
using Rhino.UI;
using Math = System.Math;
using Point = Eto.Drawing.Point;
using Control = Eto.Forms.Control;

#pragma warning disable SA1629 // Documentation text should end with a period

namespace Grasshopper2.Components.Standard;

internal sealed class LoopUI {
  /// <summary>
  /// Local copy of Cluster.LoopChicken, read once in the constructor and kept in step by the
  /// ChickenInt setter.
  /// </summary>
  private int _chicken;
  /// <summary>
  /// Side length of every square box and the height of one row; the ±14 offsets in the layout code
  /// are half of this.
  /// </summary>
  private const int Unit = 28;
  /// <summary>
  /// Frame centre that the boxes were last moved to by Centre; Layout sets it back to zero because
  /// it rebuilds the boxes around the origin.
  /// </summary>
  private int _dx;
  private int _dy;
  /// <summary>
  /// May be null, in which case the chicken icon is neither hovered nor drawn, and DrawChicken
  /// never sets IntegerBounds.
  /// </summary>
  private readonly IIcon? _chickenIcon = AbstractIcon.FromName("ChickenInt");
  /// <summary>
  /// Screen X of the cursor when an integer drag began; MouseMoveInteger measures drag distance
  /// from it.
  /// </summary>
  private float _draggingMouseDown;
  /// <summary>
  /// Non-null only while the integer is being dragged, so it doubles as the drag flag checked by
  /// MouseMove and cleared by MouseUp.
  /// </summary>
  private IInterpolation? _draggingCurve;
  private bool _chickenHover;

  public LoopUI(Cluster cluster) {
    Cluster = cluster;
    _chicken = cluster.LoopChicken;
    Inputs = new LoopInputParameterUI[cluster.Parameters.InputCount];
    for (int i = 0; i < Inputs.Length; i++) {
      Inputs[i] = new LoopInputParameterUI(cluster, i);
    }
    Outputs = new LoopOutputParameterUI[cluster.Parameters.OutputCount];
    for (int i = 0; i < Outputs.Length; i++) {
      Outputs[i] = new LoopOutputParameterUI(cluster, i);
    }
  }

  public Cluster Cluster { get; }
  public LoopInputParameterUI[] Inputs { get; }
  public LoopOutputParameterUI[] Outputs { get; }

  /// <summary>
  /// The setter does nothing for an unchanged value; otherwise it writes through to the cluster,
  /// expires it and starts a new solution, so each distinct value reached during a drag triggers a
  /// solve.
  /// </summary>
  public int ChickenInt {
    get => _chicken;
    set {
      if (value != _chicken) {
        _chicken = value;
        Cluster.LoopChicken = value;
        Cluster.Expire();
        Cluster.Document?.Solution.Start();
      }
    }
  }

  public Control? Host { get; set; }
  public Rectangle Bounds { get; private set; }
  public Rectangle IconBounds { get; private set; }
  public Rectangle ChickenBounds { get; private set; }
  public Rectangle IntegerBounds { get; private set; }

  /// <summary>
  /// Builds all boxes in coordinates centred on (0,0): the 28×28 icon sits at the origin, inputs
  /// extend left and outputs right, and Bounds is the union of everything, adjusted by 2 on each
  /// side.
  /// </summary>
  public void Layout(Font font) {
    IconBounds = Rectangle.FromCenter(Point.Empty, new Size(Unit, Unit));

    int h = OuterHeight();
    LayoutInputs(font, h);
    LayoutOutputs(font, h);

    Rectangle r = IconBounds;
    foreach (var input in Inputs) {
      r.Union(input.Bounds);
    }
    foreach (var output in Outputs) {
      r.Union(output.Bounds);
    }
    Bounds = r.AdjustSides(2);

    // Boxes are back at the origin now, so the next Centre call must move them by the full frame
    // middle rather than by a difference.
    _dx = 0;
    _dy = 0;
  }

  /// <summary>
  /// Moves boxes only by the change in frame centre, so repeated draws of the same frame add no
  /// drift. Example: a first call with middle (300,200) moves everything by (300,200); a later call
  /// with middle (310,200) moves it only by (10,0).
  /// </summary>
  private void Centre(Rectangle frame) {
    int dx = frame.MiddleX;
    int dy = frame.MiddleY;
    if (_dx != dx || _dy != dy) {
      int offsetX = -_dx + dx;
      int offsetY = -_dy + dy;
      Bounds = Bounds.Move(offsetX, offsetY);
      IconBounds = IconBounds.Move(offsetX, offsetY);
      foreach (var input in Inputs) {
        input.NameBox = input.NameBox.Move(offsetX, offsetY);
        input.RepeatBox = input.RepeatBox.Move(offsetX, offsetY);
        input.AccessBox = input.AccessBox.Move(offsetX, offsetY);
      }
      foreach (var output in Outputs) {
        output.NameBox = output.NameBox.Move(offsetX, offsetY);
        output.AccumulationBox = output.AccumulationBox.Move(offsetX, offsetY);
        output.LoopingBox = output.LoopingBox.Move(offsetX, offsetY);
      }
      _dx = dx;
      _dy = dy;
    }

    // The chicken icon box is recomputed on every call as a 48×48 square 8 px in from the frame's
    // left and bottom edges, independent of the tracked offset.
    Rectangle ic = frame;
    ic.X += 8;
    ic.Y = ic.Bottom - 48 - 8;
    ic.Width = 48;
    ic.Height = 48;
    ChickenBounds = ic;
  }

  /// <summary>
  /// Height is one Unit per row of the longer side, with at least one row so a cluster with no
  /// parameters still gets 28 px.
  /// </summary>
  private int OuterHeight() {
    int h = Maths.Max(Inputs.Length, Outputs.Length, 1);
    return h * Unit;
  }

  /// <summary>
  /// Row centres are spread evenly from yUpper to yLower, which sit half a Unit inside the total
  /// height. Example with three inputs: height 84, yUpper −28, yLower 28, and k = 0, 0.5, 1 gives
  /// rows at −28, 0 and 28.
  /// </summary>
  private void LayoutInputs(Font font, int totalHeight) {
    int yUpper = totalHeight / -2 + 14;
    int yLower = totalHeight / +2 - 14;
    int Y(int index) {
      float k = index / ((float)Inputs.Length - 1);
      return (int)Math.Round((1 - k) * yUpper + k * yLower).Clip(yUpper, yLower);
    }

    int nameWidth = InputLabelWidth(font);

    // Columns run leftwards from −Unit: name box, an 8 px gap, then repeat and access boxes one
    // Unit wide each. Example with nameWidth 40: x0 −28, x1 −76, x2 −104, x3 −132.
    int x0 = -Unit;
    int x1 = x0 - nameWidth - 8;
    int x2 = x1 - Unit;
    int x3 = x2 - Unit;

    for (int i = 0; i < Inputs.Length; i++) {
      int y = Y(i);
      int y0 = y - 14;
      int y1 = y + 14;
      Inputs[i].AccessBox = Rectangle.FromSides(x3, y0, x2, y1);
      Inputs[i].RepeatBox = Rectangle.FromSides(x2, y0, x1, y1);
      Inputs[i].NameBox = Rectangle.FromSides(x1, y0, x0, y1);
    }
  }

  /// <summary>
  /// Mirrors LayoutInputs on the right side: the name box starts at +Unit, followed by the
  /// accumulation box and then the looping box.
  /// </summary>
  private void LayoutOutputs(Font font, int totalHeight) {
    int yUpper = totalHeight / -2 + 14;
    int yLower = totalHeight / +2 - 14;
    int Y(int index) {
      float k = index / ((float)Outputs.Length - 1);
      return (int)Math.Round((1 - k) * yUpper + k * yLower).Clip(yUpper, yLower);
    }

    int nameWidth = OutputLabelWidth(font);

    // Columns run rightwards from +Unit: name box, 8 px gap, accumulation box, looping box.
    int x0 = +Unit;
    int x1 = x0 + nameWidth + 8;
    int x2 = x1 + Unit;
    int x3 = x2 + Unit;

    for (int i = 0; i < Outputs.Length; i++) {
      int y = Y(i);
      int y0 = y - 14;
      int y1 = y + 14;
      Outputs[i].NameBox = Rectangle.FromSides(x0, y0, x1, y1);
      Outputs[i].AccumulationBox = Rectangle.FromSides(x1, y0, x2, y1);
      Outputs[i].LoopingBox = Rectangle.FromSides(x2, y0, x3, y1);
    }
  }

  /// <summary>
  /// Widest display name in the current font, rounded up to whole pixels; 0 when there are no
  /// inputs.
  /// </summary>
  private int InputLabelWidth(Font font) {
    int width = 0;
    for (int i = 0; i < Inputs.Length; i++) {
      var size = font.MeasureString(Inputs[i].Parameter.DisplayName);
      width = Math.Max(width, (int)Math.Ceiling(size.Width));
    }
    return width;
  }

  /// <summary>
  /// Same measure as InputLabelWidth, taken over the output names.
  /// </summary>
  private int OutputLabelWidth(Font font) {
    int width = 0;
    for (int i = 0; i < Outputs.Length; i++) {
      var size = font.MeasureString(Outputs[i].Parameter.DisplayName);
      width = Math.Max(width, (int)Math.Ceiling(size.Width));
    }
    return width;
  }

  /// <summary>
  /// While a button is held during an integer drag, only the value is updated. Otherwise each hover
  /// flag is refreshed, and the host is repainted only if at least one flag changed.
  /// </summary>
  public void MouseMove(MouseButtons buttons, Point point) {
    if (buttons != MouseButtons.None && _draggingCurve != null) {
      MouseMoveInteger();
      return;
    }

    bool updateRequired = false;
    foreach (var input in Inputs) {
      bool hover = input.AccessBox.Contains(point);
      if (hover != input.HoverAccess) {
        updateRequired = true;
      }
      input.HoverAccess = hover;
      hover = input.RepeatBox.Contains(point);
      if (hover != input.HoverRepeat) {
        updateRequired = true;
      }
      input.HoverRepeat = hover;
    }
    foreach (var output in Outputs) {
      bool hover = output.AccumulationBox.Contains(point);
      if (hover != output.HoverAccumulation) {
        updateRequired = true;
      }
      output.HoverAccumulation = hover;
      hover = output.LoopingBox.Contains(point);
      if (hover != output.HoverLooping) {
        updateRequired = true;
      }
      output.HoverLooping = hover;
    }
    if (_chickenIcon != null) {
      bool hover = ChickenBounds.Contains(point);
      if (hover != _chickenHover) {
        updateRequired = true;
      }
      _chickenHover = hover;
    }
    // The cursor is set on every move, whether or not anything else changed, to signal that the
    // integer can be dragged.
    if (Host is not null) {
      Host.Cursor = IntegerBounds.Contains(point)
        ? Cursors.VerticalSplit
        : Cursors.Default;
    }

    if (updateRequired) {
      Host?.Invalidate();
    }
  }

  /// <summary>
  /// Ending a drag clears the curve, which stops MouseMove from routing to MouseMoveInteger, and
  /// repaints.
  /// </summary>
  public void MouseUp(MouseButtons buttons, Point point) {
    if (_draggingCurve != null) {
      _draggingCurve = null;
      Host?.Invalidate();
    }
  }

  /// <summary>
  /// Shows help for the first box under the point and then returns. The central icon defers to the
  /// cluster's own tooltip, and name boxes defer to the parameter's tooltip. The chicken icon and
  /// integer checks at the end are independent ifs rather than early returns.
  /// </summary>
  public void MouseDwell(Point point) {
    if (IconBounds.Contains(point)) {
      if (Cluster.Attributes is ClusterAttributes ca) {
        ca.ShowTooltipAt(ca.CentralBox.Center);
      }
      return;
    }

    foreach (var input in Inputs) {
      if (input.AccessBox.Contains(point)) {
        IIcon icon = StandardIcons.ParameterAccess(input.Access);
        switch (input.Access) {
          case Access.Item:
            Frame.Show(icon, "Item Access", "Values in this input are iterated over individually.");
            break;
          case Access.Twig:
            Frame.Show(icon, "Twig Access", "Each list of values in this input is iterated over once.");
            break;
          case Access.Tree:
            Frame.Show(icon, "Tree Access", "Values in this input are not iterated.");
            break;
        }
        return;
      }
      if (input.RepeatBox.Contains(point)) {
        IIcon icon = StandardIcons.ParameterRepeat(input.Repeat);
        switch (input.Repeat) {
          case Access.Item:
            Frame.Show(icon, "Repeat on Item Count", "The loop will automatically repeat once for every value in this input.");
            break;
          case Access.Twig:
            Frame.Show(icon, "Repeat on List Count", "The loop will automatically repeat once for every list in this input.");
            break;
          case Access.Tree:
            Frame.Show(icon, "Don't Repeat", "Loop repetition does not depend on the number of values or lists in this input.");
            break;
        }
        return;
      }
      if (input.NameBox.Contains(point)) {
        if (input.Parameter.Attributes is InputParameterAttributes attributes) {
          attributes.ShowTooltipAt(attributes.NameBox.Center);
        }
        return;
      }
    }
    foreach (var output in Outputs) {
      if (output.AccumulationBox.Contains(point)) {
        switch (output.Accumulation) {
          case Accumulation.None:
            Frame.Show(StandardIcons.LoopAccumulation(Accumulation.None), "Do not Accumulate", "Values in this output are not collected at all.");
            break;
          case Accumulation.Last:
            Frame.Show(StandardIcons.LoopAccumulation(Accumulation.Last), "Accumulate Final Only", "Only the last computed values are collected.");
            break;
          case Accumulation.List:
            Frame.Show(StandardIcons.LoopAccumulation(Accumulation.List), "Accumulate All Values", "Values are all collected and combined if they share the same looping branch.");
            break;
          case Accumulation.Layered:
            Frame.Show(StandardIcons.LoopAccumulation(Accumulation.Layered), "Accumulate and Segregate All", "All values are collected and segregated based on their iteration indices.");
            break;
        }
        return;
      }
      if (output.LoopingBox.Contains(point)) {
        // A negative LoopingIndex means the output is not fed back; otherwise the index is
        // zero-based and is shown one-based in the text.
        if (output.LoopingIndex < 0) {
          Frame.Show((IIcon?)null, "Regular Output", "Values in this output are not fed back into the loop.");
        } else {
          Frame.Show((IIcon?)null, "Cyclical Output", $"Values in this output are copied to the {(output.LoopingIndex+1).ToEnglishOrdinal() } input during the next iteration.");
        }
        return;
      }
      if (output.NameBox.Contains(point)) {
        if (output.Parameter.Attributes is OutputParameterAttributes attributes) {
          attributes.ShowTooltipAt(attributes.NameBox.Center);
        }
        return;
      }
    }
    if (ChickenBounds.Contains(point)) {
      Frame.Show(_chickenIcon, "Chicken Integer", "Click to set the maximum number of iterations the loop is allowed to run.");
    }
    if (IntegerBounds.Contains(point)) {
      Frame.Show(_chickenIcon, "Chicken Integer", "Drag the integer left or right to adjust it.");
    }
  }

  /// <summary>
  /// Hit-test order is inputs, outputs, chicken icon, then integer, and the first match wins. Name
  /// boxes and the central icon do not respond to clicks.
  /// </summary>
  public void MouseDown(Point point) {
    foreach (var input in Inputs) {
      if (input.AccessBox.Contains(point)) {
        MouseDownAccess(input);
        return;
      }
      if (input.RepeatBox.Contains(point)) {
        MouseDownRepeat(input);
        return;
      }
    }
    foreach (var output in Outputs) {
      if (output.AccumulationBox.Contains(point)) {
        MouseDownAccumulation(output);
        return;
      }
      if (output.LoopingBox.Contains(point)) {
        MouseDownCyclicality(output);
        return;
      }
    }

    if (ChickenBounds.Contains(point)) {
      MouseDownChicken();
      return;
    }
    if (IntegerBounds.Contains(point)) {
      MouseDownInteger();
      return;
    }
  }

  /// <summary>
  /// Opens a check menu with the current access ticked; every item routes through SetAccess.
  /// </summary>
  private void MouseDownAccess(LoopInputParameterUI input) {
    ContextMenu menu = new();
    var noneItem = Cmd.CreateCheck("For Each Item", "Values in this input will be looped over individually.", input.Access == Access.Item, (_, _) => {
      SetAccess(Access.Item);
    });
    var onesItem = Cmd.CreateCheck("For Each List", "Values in this input will be looped over in lists.", input.Access == Access.Twig, (_, _) => {
      SetAccess(Access.Twig);
    });
    var allItem = Cmd.CreateCheck("No Looping", "Values in this input will not be looped.", input.Access == Access.Tree, (_, _) => {
      SetAccess(Access.Tree);
    });
    menu.Items.Add(noneItem);
    menu.Items.Add(onesItem);
    menu.Items.Add(allItem);
    menu.Items.AddSeparator();
    menu.Items.Add(Cmd.Create("Documentation…", "Show the documentation for looping.", (_, _) => Docs.ShowTopicInNewWindow("Looping")));

    menu.Show();

    // Does nothing when the value is unchanged. The undo record is added before the value is
    // written so that it captures the old "Access" value, and the solution is restarted only when
    // the cluster is in loop mode.
    void SetAccess(Access access) {
      if (input.Access != access) {
        Cluster.AddUndoRecord(new VerbNoun("Modify", "Access"), new CustomValueAction(input.Parameter, "Access", Effects.ExpireSolution));
        input.Access = access;
        Host?.Invalidate();
        if (Cluster.LoopSolution) {
          input.Parameter.Expire();
          Cluster.Document?.Solution.Start();
        }
      }
    }
  }

  /// <summary>
  /// The repeat choice is held by the cluster, not by the input, so picking a repeat mode on one
  /// input replaces any repeat source set on another input.
  /// </summary>
  private void MouseDownRepeat(LoopInputParameterUI input) {
    ContextMenu menu = new();
    var noneItem = Cmd.CreateCheck("Do not Repeat", "Loop repetition will not depend on the number of values or lists in this input.", input.Repeat == Access.Tree, (_, _) => {
      SetRepeat(Access.Tree);
    });
    var onesItem = Cmd.CreateCheck("Repeat on Items", "The loop will automatically repeat once for every value in this input.", input.Repeat == Access.Item, (_, _) => {
      SetRepeat(Access.Item);
    });
    var allItem = Cmd.CreateCheck("Repeat on Lists", "The loop will automatically repeat once for every list in this input.", input.Repeat == Access.Twig, (_, _) => {
      SetRepeat(Access.Twig);
    });
    menu.Items.Add(noneItem);
    menu.Items.Add(onesItem);
    menu.Items.Add(allItem);
    menu.Items.AddSeparator();
    menu.Items.Add(Cmd.Create("Documentation…", "Show the documentation for looping.", (_, _) => Docs.ShowTopicInNewWindow("Looping")));

    menu.Show();

    // The undo record uses "*" on the cluster so it captures both repeat keys. "Don't Repeat"
    // (Tree) deletes both keys, while any other choice points them at this input. Every input then
    // re-reads its state so that previously selected inputs drop their marker.
    void SetRepeat(Access repeat) {
      if (input.Repeat != repeat) {
        Cluster.AddUndoRecord(new VerbNoun("Modify", "Repeat"), new CustomValueAction(Cluster, "*", Effects.ExpireSolution));
        if (repeat == Access.Tree) {
          Cluster.CustomValues.Delete("LoopRepeatIndex");
          Cluster.CustomValues.Delete("LoopRepeatMethod");
        } else {
          Cluster.CustomValues.Set("LoopRepeatIndex", input.Index);
          Cluster.CustomValues.Set("LoopRepeatMethod", (int)repeat);
        }
        foreach (var i in Inputs) {
          i.UpdateRepeat();
        }
        Host?.Invalidate();
        if (Cluster.LoopSolution) {
          input.Parameter.Expire();
          Cluster.Document?.Solution.Start();
        }
      }
    }
  }

  /// <summary>
  /// Four-way check menu for how an output collects values across iterations; every item routes
  /// through SetAccumulate.
  /// </summary>
  private void MouseDownAccumulation(LoopOutputParameterUI output) {
    ContextMenu menu = new();
    var noneItem = Cmd.CreateCheck("None", "These values will not be part of the cluster output at all.", output.Accumulation == Accumulation.None, (_, _) => {
      SetAccumulate(Accumulation.None);
    });
    var lastItem = Cmd.CreateCheck("Last", "Only the most recent values per looping branch will be recorded.", output.Accumulation == Accumulation.Last, (_, _) => {
      SetAccumulate(Accumulation.Last);
    });
    var listItem = Cmd.CreateCheck("List", "All values will be recorded and merged whenever they belong to the same looping branch.", output.Accumulation == Accumulation.List, (_, _) => {
      SetAccumulate(Accumulation.List);
    });
    var layeredItem = Cmd.CreateCheck("Iterated", "All values will be recorded and segregated by their iteration depth.", output.Accumulation == Accumulation.Layered, (_, _) => {
      SetAccumulate(Accumulation.Layered);
    });
    menu.Items.Add(noneItem);
    menu.Items.Add(lastItem);
    menu.Items.Add(listItem);
    menu.Items.Add(layeredItem);
    menu.Items.AddSeparator();
    menu.Items.Add(Cmd.Create("Documentation…", "Show the documentation for looping.", (_, _) => Docs.ShowTopicInNewWindow("Looping")));

    menu.Show();

    // Unlike access and repeat changes, this expires the whole cluster rather than one parameter
    // before restarting the solution.
    void SetAccumulate(Accumulation accumulation) {
      if (output.Accumulation != accumulation) {
        Cluster.AddUndoRecord(new VerbNoun("Modify", "Accumulation"), new CustomValueAction(output.Parameter, "*", Effects.ExpireSolution));
        output.Accumulation = accumulation;
        Host?.Invalidate();
        if (Cluster.LoopSolution) {
          Cluster.Expire();
          Cluster.Document?.Solution.Start();
        }
      }
    }
  }

  private void MouseDownCyclicality(LoopOutputParameterUI output) {
    // Returns the input at index, or null for an out-of-range index such as −1, so the Expire
    // calls below can take any LoopingIndex.
    IParameter? p(int index) {
      if (index < 0 || index >= Cluster.Parameters.InputCount) {
        return null;
      }
      return Cluster.Parameters.Input(index);
    }
    // Choosing the input this output already feeds removes the link. Choosing another input
    // records "Add" when the output was unlinked, or "Modify" after expiring the previously fed
    // input when it was linked, then links the new input and expires it.
    void Set(int index) {
      if (output.LoopingIndex == index) {
        Cluster.AddUndoRecord(new VerbNoun("Remove", "Loop Cycle"), new CustomValueAction(output.Parameter, "*", Effects.ExpireSolution));
        output.LoopingIndex = -1;
        Host?.Invalidate();
        if (Cluster.LoopSolution) {
          p(index)?.Expire();
          Cluster.Expire();
          Cluster.Document?.Solution.Start();
        }
      } else {
        if (output.LoopingIndex < 0) {
          Cluster.AddUndoRecord(new VerbNoun("Add", "Loop Cycle"), new CustomValueAction(output.Parameter, "*", Effects.ExpireSolution));
        } else {
          p(output.LoopingIndex)?.Expire();
          Cluster.AddUndoRecord(new VerbNoun("Modify", "Loop Cycle"), new CustomValueAction(output.Parameter, "*", Effects.ExpireSolution));
        }
        output.LoopingIndex = index;
        Host?.Invalidate();
        if (Cluster.LoopSolution) {
          p(index)?.Expire();
          Cluster.Expire();
          Cluster.Document?.Solution.Start();
        }
      }
    }

    ContextMenu menu = new();
    var noneItem = Cmd.CreateCheck("None", "Do not re-insert values from this output back into the loop.", output.LoopingIndex < 0, (_, _) => Set(-1));
    menu.AddItem(noneItem);
    menu.AddSeparator();
    // One item per input. Inputs already fed by a different output are disabled, so each input
    // receives at most one output. The loop variable is copied into index so that each lambda
    // captures its own value.
    for (int i = 0; i < Inputs.Length; i++) {
      int index = i;
      bool currentlyLooped = output.LoopingIndex == index;
      // True when the input is free or is fed by this very output, which is the case where the
      // item may be clicked.
      bool isUnlooped = currentlyLooped || !IsLoopedInput(i);
      var text = string.Format("{0}. {1}", i+1, Inputs[i].Parameter.DisplayName);
      string? description = null;
      if (currentlyLooped) {
        description = $"Disassociate this output from the '{Inputs[i].Parameter.DisplayName}' input.";
      } else if (isUnlooped) {
        description = $"Re-apply values in this output to the '{Inputs[i].Parameter.DisplayName}' input.";
      } else {
        description = $"The '{Inputs[i].Parameter.DisplayName}' input is already associated with another output.";
      }
      var cmd = menu.AddItem(Cmd.CreateCheck(text, description, currentlyLooped, (_, _) => Set(index)));
      cmd.Enabled = isUnlooped;
    }

    menu.Show();
  }

  /// <summary>
  /// Number dialog bounded to 0…1,000,000; on confirm the value is truncated to int and applied
  /// through ChickenInt.
  /// </summary>
  private void MouseDownChicken() {
    double value = ChickenInt;
    if (Dialogs.ShowNumberBox("Chicken Integer", "Set the iteration limit imposed upon this cluster.", ref value, 0, 1000000)) {
      ChickenInt = (int)value;
    }
  }

  /// <summary>
  /// The curve is built from the value at drag start, so every later move is interpreted relative
  /// to that value and that cursor X.
  /// </summary>
  private void MouseDownInteger() {
    _draggingMouseDown = Mouse.Position.X;
    _draggingCurve = CreateDraggingCurve(ChickenInt);
    Host?.Invalidate();
  }

  /// <summary>
  /// Maps horizontal cursor distance through the spline, then rounds and clips to 0…1,000,000.
  /// Example: starting at 50 and moving 50 px right hits the node (50, 70), giving 70.
  /// </summary>
  private void MouseMoveInteger() {
    float offsetX = Mouse.Position.X - _draggingMouseDown;
    double derived = _draggingCurve!.Interpolate(offsetX);
    ChickenInt = (int)Math.Round(derived).Clip(0, 1000000);
    Host?.Invalidate();
  }

  /// <summary>
  /// Spline nodes make small moves fine and large moves coarse: ±10 px changes the value by 2, ±100
  /// px by 100, and ±1600 px by 100,000. Each node is clamped to 0 or 1,000,000, so near a limit
  /// several nodes share the same value. Beyond ±1600 px the spline extrapolates, and
  /// MouseMoveInteger clips the result.
  /// </summary>
  private static IInterpolation CreateDraggingCurve(int currentValue) {
    var data = new (double, double)[] {
      (-1600, Math.Max(0, currentValue - 100000)),
      (-800, Math.Max(0, currentValue - 10000)),
      (-400, Math.Max(0, currentValue - 1000)),
      (-200, Math.Max(0, currentValue - 500)),
      (-100, Math.Max(0, currentValue - 100)),
      (-50, Math.Max(0, currentValue - 20)),
      (-10, Math.Max(0, currentValue - 2)),
      (0, currentValue),
      (10, Math.Min(1000000, currentValue + 2)),
      (50, Math.Min(1000000, currentValue + 20)),
      (100, Math.Min(1000000, currentValue + 100)),
      (200, Math.Min(1000000, currentValue + 500)),
      (400, Math.Min(1000000, currentValue + 1000)),
      (800, Math.Min(1000000, currentValue + 10000)),
      (1600, Math.Min(1000000, currentValue + 100000)),
    };
    var x = data.Convert(g => g.Item1);
    var y = data.Convert(g => g.Item2);
    return Interpolate.CubicSpline(x, y);
  }

  /// <summary>
  /// Centre runs first so every box is in frame coordinates. The chicken and the arrows are drawn
  /// before the outline is filled, so the parts of the arrows inside Bounds are covered by the
  /// body.
  /// </summary>
  public void Draw(Context context, Rectangle frame, Font font) {
    Centre(frame);

    context.Graphics.AddNoise(NoiseFlavour.MonochromeNonLinear, 0.1f, frame);

    DrawChicken(context);
    DrawArrows(context.Graphics);

    Color controlText;
    // The body is filled with the background, given a faint 3 px halo, and then traced with a thin
    // line.
    using (var path = Outline()) {
      context.Graphics.FillPath(context.BackColour, path);
      using (var pen = new Pen(SystemColors.ControlText.WithA(0.05f), 3)) {
        context.Graphics.DrawPath(pen, path);
      }
      context.Graphics.DrawPath(SystemColors.ControlText, path);
    }
    DrawIcon24(context, IconBounds, Cluster.Icon, false);

    controlText = SystemColors.ControlText;
    foreach (var input in Inputs) {
      DrawIcon24(context, input.AccessBox, StandardIcons.ParameterAccess(input.Access), input.HoverAccess);
      DrawIcon24(context, input.RepeatBox, StandardIcons.ParameterRepeat(input.Repeat), input.HoverRepeat);
      context.Graphics.DrawTextInFrame(font, controlText, input.Parameter.DisplayName, input.NameBox.AdjustSides(-2, 0), TextAlignment.Right);
    }
    foreach (var output in Outputs) {
      context.Graphics.DrawTextInFrame(font, controlText, output.Parameter.DisplayName, output.NameBox.AdjustSides(-2, 0), TextAlignment.Left);
      DrawIcon24(context, output.AccumulationBox, StandardIcons.LoopAccumulation(output.Accumulation), output.HoverAccumulation);

      // The looping box is drawn as a grey circle with "X" when unlinked, or a yellow circle
      // holding the one-based number of the fed input.
      Rectangle cp = output.LoopingBox.AdjustSides(-2);
      if (output.LoopingIndex < 0) {
        context.Graphics.FillEllipse(OpenColor.Gray6, cp);
        context.Graphics.DrawCenteredText(cp.Center, font, OpenColor.Gray2, "X");
      } else {
        context.Graphics.FillEllipse(OpenColor.Yellow9, cp);
        context.Graphics.DrawCenteredText(cp.Center, font, OpenColor.Yellow0, (output.LoopingIndex + 1).ToString());
      }
    }
  }

  /// <summary>
  /// IntegerBounds comes from the measured text drawn beside the icon, so integer hover and drag
  /// only work after at least one Draw. The rectangle is then adjusted by (0, 10) to give a larger
  /// hit area.
  /// </summary>
  private void DrawChicken(Context context) {
    if (_chickenIcon == null) {
      return;
    }
    DrawIcon(context, ChickenBounds, _chickenIcon, _chickenHover);
    IntegerBounds = context.Graphics.DrawAnchoredText(
     StandardFonts.Mono(),
     context.BackColour.Contrast(0.8f),
     ChickenInt.ToString(),
     TextAnchor.CentreLeft,
     ChickenBounds.MiddleRight.Move(4, 0)).ToRectangle();
    IntegerBounds = IntegerBounds.AdjustSides(0, 10);
  }

  /// <summary>
  /// True when any output feeds the input at index; this is a linear scan over the outputs.
  /// </summary>
  private bool IsLoopedInput(int index) {
    foreach (var output in Outputs) {
      if (output.LoopingIndex == index) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Traces the body clockwise with rounded corners. Going down the right side it adds a small
  /// outward bump, nd wide and spanning ±od vertically, at each output's mid-height. Going up the
  /// left side it walks the inputs in reverse and bumps outward at each one.
  /// </summary>
  private GraphicsPath Outline() {
    int nd = 4; // narrowing distance
    int od = 8; // outer distance
    Rectangle r = Bounds;
    var path = new GraphicsPath();
    path.AddArcUpperLeft(r, 3, true);
    path.AddArcUpperRight(r, 3, true);
    for (int i = 0; i < Outputs.Length; i++) {
      var connection = Outputs[i].Bounds.MiddleRight;
      connection.X = r.Right;
      path.AddBezier(
      connection.Move(0, -od),
      connection.Move(0, -nd),
      connection.Move(+nd, -nd),
      connection.Move(+nd, 0)
      );
      path.AddBezier(
     connection.Move(+nd, 0),
     connection.Move(+nd, +nd),
     connection.Move(0, +nd),
     connection.Move(0, od)
     );
    }
    path.AddArcLowerRight(r, 3, true);
    path.AddArcLowerLeft(r, 3, true);
    for (int i = Inputs.Length - 1; i >= 0; i--) {
      var connection = Inputs[i].Bounds.MiddleLeft;
      connection.X = r.Left;
      path.AddBezier(
      connection.Move(0, +od),
      connection.Move(0, +nd),
      connection.Move(-nd, +nd),
      connection.Move(-nd, 0)
      );
      path.AddBezier(
     connection.Move(-nd, 0),
     connection.Move(-nd, -nd),
     connection.Move(0, -nd),
     connection.Move(0, -od)
     );
    }
    path.CloseFigure();
    return path;
  }

  /// <summary>
  /// Each path is stroked twice, first with a 5 px background pen as a gap halo and then with a 3
  /// px cyan-to-yellow gradient. Looped outputs draw their target input's arrow as part of their
  /// own path, so the second loop draws arrows only for inputs that no output feeds.
  /// </summary>
  private void DrawArrows(Graphics graphics) {
    using (var brush = new LinearGradientBrush(Bounds, OpenColor.Cyan6, OpenColor.Yellow7, 0f)) {
      using (var pen = new Pen(brush, 3)) {
        using (var penb = new Pen(OsColours.WindowBackground, 5)) {
          pen.LineCap = PenLineCap.Round;
          pen.LineJoin = PenLineJoin.Round;

          const int head = 4;
          int cx0 = -10;
          int cx1 = Bounds.Left - 6;
          int cx2 = Bounds.Right + 4;
          // The output arrow tip sits at least 10 px right of the body, or further right if
          // 2·IconBounds.MiddleX − 2 is larger.
          int cx3 = Math.Max(cx2 + 10, 2 * IconBounds.MiddleX - 2);
          // Starting clearances for cycles routed over the top (ox0) and under the bottom (ox1);
          // CyclePath widens each by 20 per use so that nested cycles do not overlap.
          int ox0 = 20;
          int ox1 = 30;
          for (int i = 0; i < Outputs.Length; i++) {
            using (var path = new GraphicsPath()) {
              LoopOutputParameterUI o = Outputs[i];
              OutArrowPath(path, o, head, cx2, cx3);
              if (o.LoopingIndex >= 0) {
                LoopInputParameterUI q = Inputs[o.LoopingIndex];
                InArrowPath(path, q, head, cx0, cx1);
                CyclePath(path, q, o, cx1, cx2, ref ox0, ref ox1);
              }
              graphics.DrawPath(penb, path);
              graphics.DrawPath(pen, path);
            }
          }
          for (int i = 0; i < Inputs.Length; i++) {
            if (!IsLoopedInput(i)) {
              using (var path = new GraphicsPath()) {
                InArrowPath(path, Inputs[i], head, cx0, cx1);
                graphics.DrawPath(penb, path);
                graphics.DrawPath(pen, path);
              }
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// The shaft and the head are separate figures, so the head's chevron is not joined to the
  /// shaft's start.
  /// </summary>
  private static void InArrowPath(GraphicsPath path, LoopInputParameterUI input, int head, int x0, int x1) {
    path.StartFigure();
    int yq = input.Bounds.MiddleY;
    path.AddLine(x0, yq, x1, yq);
    var pq = new PointF(x1, yq);
    path.StartFigure();
    path.AddLines(
      pq.Move(-head, -head),
      pq,
      pq.Move(-head, +head)
      );
  }

  /// <summary>
  /// Unlike InArrowPath, the head is added in the same figure as the shaft, so the line runs on
  /// into the chevron.
  /// </summary>
  private static void OutArrowPath(GraphicsPath path, LoopOutputParameterUI output, int head, int x2, int x3) {
    path.StartFigure();
    int yo = output.Bounds.MiddleY;
    path.AddLine(x2, yo, x3, yo);
    var po = new PointF(x3, yo);
    path.AddLines(
      po.Move(-head, -head),
      po,
      po.Move(-head, +head)
      );
  }

  /// <summary>
  /// Outputs whose row lies above Bounds.MiddleY + 5 are routed over the top and the rest under the
  /// bottom. The route goes right by the offset, vertically past the body edge by the same offset,
  /// across to the left, to the input's row, and right to the arrow tip at x1. Example: the first
  /// top route with offset 20 turns at x2+20, Bounds.Top−20 and x1−20.
  /// </summary>
  private void CyclePath(GraphicsPath path, LoopInputParameterUI input, LoopOutputParameterUI output,
                         int x1, int x2, ref int offset0, ref int offset1) {
    int yo = output.Bounds.MiddleY;
    int yq = input.Bounds.MiddleY;
    if (yo < Bounds.MiddleY + 5) {
      var a = new PointF(x2, yo);
      var b = new PointF(x2 + offset0, yo);
      var c = new PointF(x2 + offset0, Bounds.Top - offset0);
      var d = new PointF(x1 - offset0, Bounds.Top - offset0);
      var e = new PointF(x1 - offset0, yq);
      var f = new PointF(x1, yq);
      FilletPath(path, 12, a, b, c, d, e, f);
      offset0 += 20;
    } else {
      var a = new PointF(x2, yo);
      var b = new PointF(x2 + offset1, yo);
      var c = new PointF(x2 + offset1, Bounds.Bottom + offset1);
      var d = new PointF(x1 - offset1, Bounds.Bottom + offset1);
      var e = new PointF(x1 - offset1, yq);
      var f = new PointF(x1, yq);
      FilletPath(path, 12, a, b, c, d, e, f);
      offset1 += 20;
    }
  }

  /// <summary>
  /// Only the four corner points 1–4 are added, each as a radius-12 arc, and the path joins
  /// consecutive arcs with straight segments. upFwd is true when the route heads down after its
  /// first corner, as the under-the-body route does, and it selects the arc order.
  /// </summary>
  private static void FilletPath(GraphicsPath path, int radius, params PointF[] points) {
    path.StartFigure();
    bool upFwd = points[2].Y > points[1].Y;
    if (upFwd) {
      path.AddArcLowerLeft(points[1], radius, upFwd);
      path.AddArcUpperLeft(points[2], radius, upFwd);
      path.AddArcUpperRight(points[3], radius, upFwd);
      path.AddArcLowerRight(points[4], radius, upFwd);
    } else {
      path.AddArcUpperLeft(points[1], radius, upFwd);
      path.AddArcLowerLeft(points[2], radius, upFwd);
      path.AddArcLowerRight(points[3], radius, upFwd);
      path.AddArcUpperRight(points[4], radius, upFwd);
    }
  }

  private static void DrawIcon24(Context context, Rectangle box, IIcon? icon, bool hover) {
    // Icons are always drawn 24×24, centred in the given box, whatever the box's size.
    box = Rectangle.FromCenter(box.Center, new Size(24, 24));
    DrawIcon(context, box, icon, hover);
  }
  /// <summary>
  /// When hovered, a blue rounded highlight is drawn and the icon is given that blue as its
  /// background colour instead of the window colour; a null icon still gets the highlight.
  /// </summary>
  private static void DrawIcon(Context context, Rectangle box, IIcon? icon, bool hover) {
    Color backColour = OsColours.WindowBackground;
    if (hover) {
      backColour = OpenColor.Blue2;
      using (var path = box.AdjustSides(2).ToRoundedRectangle(2)) {
        context.Graphics.FillPath(backColour, path);
        context.Graphics.DrawPath(OpenColor.Blue8, path);
      }
    }
    if (icon != null) {
      var ic = new IconContext(context, box, backColour);
      icon.Draw(ic);
    }
  }
}
