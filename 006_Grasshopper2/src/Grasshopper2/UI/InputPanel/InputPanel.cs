using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Eto.Forms;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Toolbar;
using Rhino;
using static Grasshopper2.Prose;
using Point = Eto.Drawing.Point;

namespace Grasshopper2.UI.InputPanel
{
  /// <summary>
  /// A vertical column of controls, grouped by category. The panel can be
  /// turned into an Eto control or shown as a floating form.
  /// </summary>
  public sealed class InputPanel
  {
    /// <summary>
    /// Counts every added control, whatever its category.
    /// </summary>
    public int Count => _elements.Count;

    public string Category { get; private set; } = null;

    /// <summary>
    /// Disposable: controls added to this panel register under a category
    /// until the returned token is disposed (then the previous category resumes).
    /// </summary>
    public IDisposable BeginCategory(string category)
    {
      return new DisposableCategory(this, category);
    }

    private readonly List<Control> _elements = new List<Control>();
    // Parallel to _elements: each element's category ("" for root). Used to
    // group elements when assembling categorized NamedFrames.
    private readonly List<string> _categories = new List<string>();

    public void Add(Control element)
    {
      if (element == null)
        throw new ArgumentNullException(nameof(element));
      _elements.Add(element);
      // A null category is stored as "", the root group. This keeps _categories the same length as
      // _elements.
      _categories.Add(Category ?? string.Empty);
    }

    public Label AddLabel(string text, bool italic = false, string tooltip = null)
    {
      var label = new Label { Text = text, ToolTip = tooltip, TextAlignment = TextAlignment.Center };
      if (italic)
        label.Font = TextRendering.WithStyleOf(new Font(label.Font.Family, label.Font.Size, FontStyle.Italic), label.Font);
      Add(label);
      return label;
    }

    public CheckBox AddCheck(string text, bool @checked, Action<bool> checkedChanged, string tooltip = null)
    {
      var check = new CheckBox { Text = text, Checked = @checked, ToolTip = tooltip };
      check.CheckedChanged += (sender, e) => checkedChanged(check.Checked.Value);
      Add(check);
      return check;
    }

    public TextBox AddText(string text, Action<string> textChanged, string tooltip = null)
    {
      var box = new TextBox { Text = text, ToolTip = tooltip, TextAlignment = TextAlignment.Center };
      box.TextChanged += (sender, e) => textChanged(box.Text);
      Add(box);
      return box;
    }

    public Control AddSpace(int height = 6)
    {
      // Negative heights are clamped to 0.
      var space = new Space { Height = Math.Max(0, height) };
      Add(space);
      return space;
    }

    /// <summary>
    /// Adds a `Bar` with the given elements, with or without category labels.
    /// </summary>
    public Bar AddBar(bool drawCategoryLabels = false, params BarItem[] elements)
    {
      // Both AddBar overloads set the category-label style on the bar itself before wrapping it.
      // The returned Bar stays usable for later changes.
      var bar = new Bar(elements);
      if (drawCategoryLabels)
        bar.Style = bar.Style.WithCategories();
      else
        bar.Style = bar.Style.WithoutCategories();
      Add(new BarControl(bar));
      return bar;
    }

    public Bar AddBar(bool drawCategoryLabels, int elementHeight, params BarItem[] elements)
    {
      var bar = new Bar(elements);
      if (drawCategoryLabels)
        bar.Style = bar.Style.WithCategories();
      else
        bar.Style = bar.Style.WithoutCategories();
      // Zero or negative heights keep the bar's own element height.
      if (elementHeight > 0)
        bar.ElementHeight = elementHeight;
      Add(new BarControl(bar));
      return bar;
    }

    /// <summary>
    /// The bar added under <paramref name="category"/>, or null.
    /// </summary>
    internal Bar FindBar(string category)
    {
      for (int i = 0; i < _elements.Count; i++)
      {
        // The category match ignores case, and the first bar in that category is returned.
        if (_categories[i].Equals(category, StringComparison.OrdinalIgnoreCase) &&
            _elements[i] is BarControl c)
          return c.Bar;
      }
      return null;
    }

    /// <summary>
    /// Moves category <paramref name="category"/>'s elements to sit below
    /// <paramref name="above"/> (relative display/edit order).
    /// </summary>
    public bool MoveCategoryBelow(string category, string above)
    {
      // A category cannot be placed below itself. Both categories must also already exist, or
      // nothing changes.
      if (string.Equals(category, above, StringComparison.Ordinal))
        return false;
      bool haveAbove = false, haveMoved = false;
      foreach (var c in _categories)
      {
        if (string.Equals(c, category, StringComparison.Ordinal)) haveMoved = true;
        else if (string.Equals(c, above, StringComparison.Ordinal)) haveAbove = true;
      }
      if (!haveAbove || !haveMoved)
        return false;
      // extract the moved block (no rebuild: controls keep their instances)
      var block = new List<Control>();
      // Walking backwards keeps the remaining indices valid after each RemoveAt. The block is
      // collected in reverse order.
      for (int i = _categories.Count - 1; i >= 0; i--)
      {
        if (string.Equals(_categories[i], category, StringComparison.Ordinal))
        {
          block.Add(_elements[i]);
          _categories.RemoveAt(i);
          _elements.RemoveAt(i);
        }
      }
      // re-insert right after the last element of `above`
      for (int i = _categories.Count - 1; i >= 0; i--)
      {
        if (string.Equals(_categories[i], above, StringComparison.Ordinal))
        {
          // Each element is inserted at the same position i + 1, which reverses the reversed block
          // back. For a, b, c the block is c, b, a, and the inserts produce a, b, c after the
          // anchor.
          foreach (var c in block)
          {
            _categories.Insert(i + 1, category);
            _elements.Insert(i + 1, c);
          }
          break;
        }
      }
      return true;
    }

    /// <summary>
    /// Renames category <paramref name="oldName"/> to <paramref name="newName"/>
    /// in this panel, no rebuild (controls keep their instances).
    /// </summary>
    public bool RenameCategory(string oldName, string newName)
    {
      bool renamed = false;
      for (int i = 0; i < _categories.Count; i++)
      {
        if (string.Equals(_categories[i], oldName, StringComparison.Ordinal))
        {
          _categories[i] = newName;
          renamed = true;
        }
      }
      return renamed;
    }

    /// <summary>
    /// Removes a category and its elements, no rebuild (controls keep
    /// their instances).
    /// </summary>
    public bool RemoveCategory(string name)
    {
      bool removed = false;
      for (int i = _categories.Count - 1; i >= 0; i--)
      {
        if (string.Equals(_categories[i], name, StringComparison.Ordinal))
        {
          _elements.RemoveAt(i);
          _categories.RemoveAt(i);
          removed = true;
        }
      }
      return removed;
    }

    public Form ShowAsForm(Control owner, PointF point, RectangleF bounds)
    {
      // Both positions are converted to screen coordinates, because PositionForm works against
      // screen working areas.
      point = owner.PointToScreen(point);
      bounds = owner.RectangleToScreen(bounds);

      var parent = owner?.ParentWindow;

      Control ctrl;

      var content = ToEtoControl();

      int formPadding = 5;

      // On Windows the content is wrapped in a drawn frame with its own padding, so the form
      // padding drops to zero. On other platforms the form pads the bare content by 5.
      if (Rhino.Runtime.HostUtils.RunningOnWindows) // for some reason works on Mac only without frame
      {
        formPadding = 0;
        var frame = new Drawable
        {
          Padding = 5,
          Content = content
        };

        frame.Paint += (sender, e) =>
        {
          e.Graphics.Clear(SystemColors.ControlBackground);
          e.Graphics.DrawRectangle(SystemColors.ControlText, 0, 0, frame.Width - 1, frame.Height - 1);
        };

        ctrl = frame;

      }
      else
      {
        ctrl = content;
      }

      var placement = (point: point, bounds: bounds.AdjustSides(2));

      var form = new Form
      {
        Owner = parent,
        AutoSize = true,
        Content = ctrl,
        Padding = formPadding,
        Resizable = false,
        ShowActivated = true,
        ShowInTaskbar = false,
        Maximizable = false,
        Minimizable = false,
        WindowState = WindowState.Normal,
        WindowStyle = WindowStyle.None,
      };

      // Returns true only when the point lies on no leaf control. Layout containers and frames are
      // searched into breadth-first, using two swapped lists. Any other control under the point
      // returns false, so a drag starts only from background areas and clicks still reach buttons
      // and text boxes.
      static bool overControl(PointF location, Form form)
      {
        var pointSt = form.PointToScreen(location);
        var controls = new List<Control>(form.Content.VisualControls);

        var toAdd = new List<Control>();
        while (controls.Count > 0)
        {
          foreach (var ctrl in controls)
          {
            var S = ctrl.PointToScreen(new PointF(0, 0));
            var E = ctrl.PointToScreen(new PointF(ctrl.Width, ctrl.Height));
            var rect = new RectangleF(S, E);

            if (rect.Contains(pointSt))
            {
              if (ctrl is NamedFrame || ctrl is Space || ctrl is StackLayout || ctrl is TableLayout || ctrl is PixelLayout || ctrl is DynamicLayout)
                toAdd.AddRange(ctrl.VisualControls);
              else
                return false;
            }
          }
          var swap = toAdd;
          toAdd = controls;
          controls = swap;
          toAdd.Clear();
        }
        return true;
      }

      form.MouseUp += (a, mue) =>
      {
        form.Tag = null;
      };

      form.MouseDown += (a, mde) =>
      {
        if (mde.Buttons != MouseButtons.Primary)
          return;
        if (!overControl(mde.Location, form))
          return;
        // Tag holds the form's start location and the start mouse position, both in screen
        // coordinates. MouseMove offsets from these, so moving the form does not change the
        // reference. MouseUp clears Tag to end the drag.
        form.Tag = new PointF[] { form.Location, Mouse.Position };
      };

      form.MouseMove += (a, mve) =>
      {
        if (form.Tag is PointF[] points)
        {
          var offsetX = Mouse.Position.X - points[1].X;
          var offsetY = Mouse.Position.Y - points[1].Y;
          form.Location = new Point((int)(points[0].X + offsetX), (int)(points[0].Y + offsetY));
        }
      };

      // Placement needs a measured size. It is attempted on LoadComplete and GotFocus and unhooks
      // itself after the first attempt with a non-zero size, so later focus changes do not move a
      // form the user has dragged.
      void positionForm(object sender = null, EventArgs e = null)
      {
        if (form.Width <= 0 || form.Height <= 0)
          return;

        form.GotFocus -= positionForm;
        form.LoadComplete -= positionForm;

        PositionForm(form, placement.point, placement.bounds);
      }

      // Widens the form so the content is at least 200 wide, then places it again because the size
      // changed.
      form.Shown += (a, sdke) =>
      {
        const int width = 200;
        var diff = width - content.Width;
        if (diff > 0)
        {
          form.Width += diff;
          PositionForm(form, placement.point, placement.bounds);
        }
      };

      form.GotFocus += positionForm;
      form.LoadComplete += positionForm;

      // The popup closes as soon as it loses focus.
      form.LostFocus += (a, e) =>
      {
        form.Close();
      };

      form.Show();

      return form;
    }

    public Control ToEtoControl()
    {
      var root = new StackLayout
      {
        Spacing = 2,
        Orientation = Orientation.Vertical,
        VerticalContentAlignment = VerticalAlignment.Top,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
      };

      var elems = new Queue<Control>(_elements);
      var cats = new Queue<string>(_categories);

      var bars = new List<BarControl>();

      // Keyboard navigation across every bar, top to bottom. Built once
      // all bars of the layout are known.
      KeyWalker walker = null;

      NamedFrame content;
      while ((content = ConsumeContent(elems, cats)) != null)
      {
        root.Items.Add(new StackLayoutItem(content, HorizontalAlignment.Stretch, false));

        foreach (var ctrl in content.Children)
        {
          if (ctrl is BarControl c)
            bars.Add(c);
        }
      }

      // The walker is created only after every bar is collected. The handlers capture the
      // variable, so they see the finished walker.
      walker = new KeyWalker(bars);
      foreach (var c in bars)
        c.KeyDown += (sender, e) => walker.HandleKey(e);

      root.KeyDown += (sender, e) => walker.HandleKey(e);

      return root;
    }

    /// <summary>
    /// Drives the bars' keyboard selection inside this panel: the tab order,
    /// the direction keys, Enter and Escape.
    ///
    /// A text field hands its caret departures here as well.
    /// </summary>
    private sealed class KeyWalker
    {
      private readonly BarControl[] _rows;

      public KeyWalker(List<BarControl> rows)
      {
        _rows = rows.ToArray();
        foreach (var row in _rows)
        {
          foreach (var item in row.Bar.Elements)
          {
            if (item is TextField box)
            {
              // Each field gets its own closure, which reports departures for that field.
              var host = box;
              host.CaretDeparting = departure => Depart(host, departure);
            }
          }
        }
      }

      /// <summary>
      /// Every element on every bar, top to bottom, left to right.
      /// </summary>
      public IEnumerable<BarItem> Items
      {
        get
        {
          foreach (var row in _rows)
          {
            foreach (var item in row.Bar.Elements)
              yield return item;
          }
        }
      }

      /// <summary>
      /// The index of the bar holding the key selection, or -1 without one.
      /// </summary>
      private int Current
      {
        get
        {
          for (int i = 0; i < _rows.Length; i++)
          {
            if (_rows[i].Bar.KeySelected != null)
              return i;
          }
          return -1;
        }
      }

      public bool HandleKey(KeyEventArgs e)
      {
        if (e.Handled)
          return false;

        switch (e.Key)
        {
          case Keys.Tab:
            // Tab is handled only without modifiers or with Shift alone. Ctrl+Tab and similar
            // combinations fall through to shortcut matching.
            if ((e.Modifiers & ~Keys.Shift) == Keys.None)
            {
              Tab(e.Modifiers.HasFlag(Keys.Shift) ? -1 : 1);
              e.Handled = true;
              return true;
            }
            break;

          case Keys.Escape:
            if (Cancel())
            {
              e.Handled = true;
              return true;
            }
            break;

          case Keys.Down:
            if (Row(1))
            {
              e.Handled = true;
              return true;
            }
            break;

          case Keys.Up:
            if (Row(-1))
            {
              e.Handled = true;
              return true;
            }
            break;

          case Keys.Left:
            if (Step(-1))
            {
              e.Handled = true;
              return true;
            }
            break;

          case Keys.Right:
            if (Step(1))
            {
              e.Handled = true;
              return true;
            }
            break;

          case Keys.Enter:
          case Keys.Space:
            if (Activate())
            {
              e.Handled = true;
              return true;
            }
            break;
        }

        // a text box has first claim on the keys of its own
        foreach (var item in Items)
        {
          if (item.Focus && item is TextField)
            return false;
        }

        BarItem hit = null;
        // The first matching shortcut in panel order wins. Only push buttons and radio toggles
        // react to it.
        foreach (var item in Items)
        {
          var shortcut = item.KeyCode;
          if (shortcut != null && shortcut.Matches(e))
          {
            hit = item;
            break;
          }
        }
        if (hit is PushButton button)
        {
          button.Trigger();
          e.Handled = true;
          return true;
        }
        if (hit is RadioToggle toggle)
        {
          toggle.Toggle();
          e.Handled = true;
          return true;
        }
        return false;
      }

      /// <summary>
      /// Clears the key selection.
      /// </summary>
      public bool Cancel()
      {
        int row = Current;
        if (row < 0)
          return false;
        _rows[row].Bar.SetKeySelected(null);
        return true;
      }

      /// <summary>
      /// Without a selection, <i>Tab</i> picks the first selectable element
      /// and <i>Shift+Tab</i> the last; with one, it steps on and wraps at
      /// the panel's end.
      /// </summary>
      public bool Tab(int direction)
      {
        var flat = Flatten(out int current);
        if (flat.Count == 0)
          return false;

        int start = current;
        // With no selection, the start sits one step outside the list. With k = 1 the first probe
        // is then index 0 going forward, or Count - 1 going backward.
        if (current < 0)
          start = direction > 0 ? -1 : flat.Count;

        for (int k = 1; k <= flat.Count; k++)
        {
          int i = start + direction * k;
          // With no selection the scan runs once across the list without wrapping and stops at
          // either end.
          if (current < 0)
          {
            if (i < 0)
              break;
            if (i >= flat.Count)
              break;
          }
          else
          {
            // Euclidean modulo keeps the index in range when wrapping backwards. With 5 items, i =
            // -1 gives ((-1 % 5) + 5) % 5 = 4, so Shift+Tab from the first item lands on the last.
            i = ((i % flat.Count) + flat.Count) % flat.Count;
          }

          var (row, item) = flat[i];
          if (item.CanKeySelect)
            return Select(row, item);
        }
        return false;
      }

      /// <summary>
      /// Moves the key selection when the caret leaves a selected text field:
      /// sideways within its bar, or up and down to a neighbouring bar.
      /// </summary>
      private bool Depart(TextField field, CaretDeparture departure)
      {
        int row = Current;
        // Only the field that holds the key selection may move it.
        if (row < 0 || _rows[row].Bar.KeySelected != field)
          return false;
        switch (departure)
        {
          case CaretDeparture.Prev:
            return Step(-1);
          case CaretDeparture.Next:
            return Step(1);
          case CaretDeparture.Above:
            return Row(-1);
          case CaretDeparture.Below:
            return Row(1);
          default:
            return false;
        }
      }

      /// <summary>
      /// Every element on every bar, top to bottom, left to right,
      /// plus the index the current selection occupies.
      /// </summary>
      private List<(int row, BarItem item)> Flatten(out int current)
      {
        current = -1;
        var flat = new List<(int, BarItem)>();
        for (int r = 0; r < _rows.Length; r++)
        {
          var bar = _rows[r].Bar;
          foreach (var item in bar.Elements)
          {
            if (item == bar.KeySelected)
              current = flat.Count;
            flat.Add((r, item));
          }
        }
        return flat;
      }

      /// <summary>
      /// Right or Left: moves the selection one step within its own bar.
      /// Does nothing without a selection.
      /// </summary>
      public bool Step(int direction)
      {
        int row = Current;
        if (row < 0)
          return false;
        var bar = _rows[row].Bar;
        var item = bar.KeyStep(bar.KeySelected, direction);
        // A null result from KeyStep means no further selectable element in that direction, and
        // the selection stays where it is.
        if (item == null)
          return false;
        return Select(row, item);
      }

      /// <summary>
      /// <i>Up</i> or <i>Down</i>: moves the selection to the first selectable
      /// element of the nearest bar towards <paramref name="direction"/>.
      /// Does nothing without a selection.
      /// </summary>
      public bool Row(int direction)
      {
        int row = Current;
        if (row < 0)
          return false;
        // Bars with no selectable element are skipped. The search stops at the top or bottom bar
        // without wrapping.
        for (int r = row + direction; r >= 0 && r < _rows.Length; r += direction)
        {
          var item = _rows[r].Bar.KeyStep(null, 1);
          if (item != null)
            return Select(r, item);
        }
        return false;
      }

      /// <summary>
      /// Activates the selected element.
      /// </summary>
      public bool Activate()
      {
        int row = Current;
        if (row < 0)
          return false;
        return _rows[row].Bar.ActivateKeySelected();
      }

      /// <summary>
      /// Moves the selection, gives the bar focus and clears whichever bar
      /// held it before: at most one element of the panel is ever selected.
      /// </summary>
      private bool Select(int row, BarItem item)
      {
        var control = _rows[row];
        if (!control.HasFocus)
          control.Focus();
        // Clearing every other bar keeps at most one selection across the panel. Current relies on
        // this, because it returns the first bar it finds with a selection.
        for (int r = 0; r < _rows.Length; r++)
        {
          if (r != row)
            _rows[r].Bar.SetKeySelected(null);
        }
        control.Bar.SetKeySelected(item);
        return true;
      }
    }

    /// <summary>
    /// `AddSpace(int height)`-placeholder without drawing.
    /// </summary>
    private sealed class Space : Drawable
    {
    }

    private static void PositionForm(Form form, PointF mouse, RectangleF bounds)
    {
      if (form.Width <= 0 || form.Height <= 0)
        return;

      var s_area = Screen.FromRectangle(bounds).WorkingArea.ToRectangle();
      // Shrinks the working area to leave a 5 pixel margin at the screen edges.
      s_area = s_area.AdjustSides(-5);

      var w = form.Width;
      var h = form.Height;

      var adjusted = mouse;

      // Preference order is right of the bounds, then below, left, and above. Each side needs
      // strictly more free room than the form's width or height. If none fits, the mouse point is
      // used.
      if (s_area.Right - bounds.Right > w)
      {
        var x = bounds.Right;
        var y = bounds.MiddleY - h / 2;
        adjusted = new PointF(x, y);
      }
      else if (s_area.Bottom - bounds.Bottom > h)
      {
        var x = bounds.MiddleX - w / 2;
        var y = bounds.Bottom;
        adjusted = new PointF(x, y);
      }
      else if (bounds.Left - s_area.Left > w)
      {
        var x = bounds.Left - w;
        var y = bounds.MiddleY - h / 2;
        adjusted = new PointF(x, y);
      }
      else if (bounds.Top - s_area.Top > h)
      {
        var x = bounds.MiddleX - w / 2;
        var y = bounds.Top - h;
        adjusted = new PointF(x, y);
      }

      // A side placement more than 80 away from the mouse is dropped in favour of the mouse point,
      // so the popup stays near the pointer.
      if (new RectangleF(adjusted.X, adjusted.Y, w, h).DistanceTo(mouse) > 80)
      {
        adjusted = mouse;
      }

      // Clipping keeps the whole form inside the reduced working area, whichever position was
      // chosen.
      adjusted.X = adjusted.X.Clip(s_area.Left, s_area.Right - w);
      adjusted.Y = adjusted.Y.Clip(s_area.Top, s_area.Bottom - h);

      form.Location = adjusted.Round().ToPoint();
    }

    /// <summary>
    /// Takes one run of consecutive elements whose categories match ignoring case. Categories A, A,
    /// B, A give three frames: A with two elements, then B, then A again. Returns null once the
    /// queues are empty.
    /// </summary>
    private NamedFrame ConsumeContent(Queue<Control> elements, Queue<string> categories)
    {
      if (elements.Count == 0)
        return null;

      var consumedElems = new List<Control> { elements.Dequeue() };
      var consumedCat = categories.Dequeue();

      while (categories.Count > 0)
      {
        if (!string.Equals(categories.Peek(), consumedCat, StringComparison.OrdinalIgnoreCase))
          break;

        categories.Dequeue();
        consumedElems.Add(elements.Dequeue());
      }

      return new NamedFrame(consumedCat, consumedElems.ToArray());
    }

    /// <summary>
    /// Disposable returned by BeginCategory; ends the registered category
    /// when disposed, resuming the previous one.
    /// </summary>
    private sealed class DisposableCategory : IDisposable
    {
      private readonly InputPanel _panel;
      private readonly string _previousCategory;

      public DisposableCategory(InputPanel panel, string category)
      {
        _panel = panel ?? throw new ArgumentNullException(nameof(panel));
        _previousCategory = panel.Category;
        panel.Category = category;
      }

      void IDisposable.Dispose()
      {
        // Restores the category in effect when the token was created, so nested BeginCategory
        // scopes unwind correctly if disposed in reverse order.
        _panel.Category = _previousCategory;
      }
    }
  }
}
