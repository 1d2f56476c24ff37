/*
 * Holds a user-edited list of named values, each with a selected flag, and outputs the values of
 * the selected items as a tree when the solution runs. Loading reads either the current
 * parallel-array layout or an older node layout, and Store writes the parallel arrays back.
 * Construction, loading, Set and Mode changes call RepairSelection, so that in ShowOne and ShowAll
 * a non-empty list has exactly one selected item. The grid editor window, the display toggles and
 * the Select methods all act on the same _items array. Edits that change the output expire this
 * object and start or delay a solution, while StateChanged tells listeners to redraw.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using GrasshopperIO.DataBase;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Diagnostics;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using EtoForms = global::Eto.Forms;

namespace Grasshopper2.Parameters.Special
{
  [IoId("00000000-58e4-43e4-970c-354ece1e30cd")]
  [Author("SampleAuthor")]
  public sealed class ValueListObject : Parameter, ISolutionPriority
  {
    /// <summary>
    /// The open editor window, or null when none is shown; ShowUi refuses to open a second one
    /// while this is set, and OnGridFormClosed clears it.
    /// </summary>
    private EtoForms.Form? _gridForm;
    /// <summary>
    /// Items in display order; Set replaces the whole array, while the Select methods change
    /// Selected on its elements in place.
    /// </summary>
    private ValueListItem[] _items;
    /// <summary>
    /// Backing field for Mode; constructors write it directly, bypassing the setter's repair and
    /// expiry.
    /// </summary>
    private ValueListMode _mode;

    public ValueListObject()
      : base
      (
        new Nomen
        (
          "Value List",
          "A filtered list of user defined, named values.",
          "Params", "Input", 30
        ),
        Access.Tree
      )
    {
      UserName = "list";
      _items =
      [
        new ValueListItem("True", "true", true, null),
        new ValueListItem("False", "false", false, null)
      ];
      _mode = ValueListMode.ShowAll;
    }

    /// <summary>
    /// A null array becomes empty, and RepairSelection applies the mode's rule to the supplied
    /// items, which the default constructor never saw.
    /// </summary>
    internal ValueListObject(ValueListItem[] items, ValueListMode mode) : this()
    {
      _items = items ?? Array.Empty<ValueListItem>();
      _mode = mode;
      RepairSelection();
    }

    public ValueListObject(IReader reader) : base(reader)
    {
      // Mode is read before the items because the RepairSelection call at the end depends on it.
      _mode = (ValueListMode)reader.Integer32("Mode");
      var selection = reader.BooleanArray("ListSelection");

      // A "ListItems" child marks the older layout; otherwise the items come from parallel arrays.
      var listNode = reader.FindReader("ListItems");
      if (listNode != null)
      {
        _items = ReadObsoleteListItemsFromFile(listNode, selection);
      }
      else
      {
        var names = reader.StringArray("ItemNames");
        var texts = reader.StringArray("ItemTexts");
        var metas = reader.StorableArray<MetaData>("ItemMetas");
        // Arrays of unequal length are cut to the shortest, so 5 names, 5 texts and 4 selection
        // flags give 4 items.
        var num = Maths.Min(names.Length, texts.Length, selection.Length);
        _items = new ValueListItem[num];

        for (var i = 0; i < _items.Length; i++)
        {
          var item = new ValueListItem(names[i], texts[i], selection[i]);
          // Store writes ItemMetas only when some item has meta data, so the array can be absent.
          if (metas is not null && !metas[i].IsNullOrEmpty())
          {
            item = item.WithMeta(metas[i]);
          }

          _items[i] = item;
        }
      }

      // Loaded flags can break the mode's rule, for example two items selected in ShowAll, and
      // repair then keeps only the first.
      RepairSelection();
      OnStateChanged();
    }

    /// <summary>
    /// Reads a count "n" and then one child per index holding Name and Text. Any exception is
    /// logged and gives an empty list rather than failing the load.
    /// </summary>
    private static ValueListItem[] ReadObsoleteListItemsFromFile(IReader reader, bool[] selection)
    {
      try
      {
        var node = (Node)reader;
        var count = node.Integer32("n");
        if (count > 0)
        {
          var items = new ValueListItem[count];
          for (var i = 0; i < count; i++)
          {
            string name;
            string text;

            var nd = node.FindNode(new Name("i", i));
            if (nd is null)
            {
              // A missing child gets a placeholder name from its one-based ordinal, so index 0 is
              // named after the ordinal of 1 with empty text.
              name = "item " + (i + 1).ToEnglishOrdinal();
              text = string.Empty;
            }
            else
            {
              name = nd.String("Name");
              text = nd.String("Text");
            }

            var item = new ValueListItem(name, text, selection[i]);
            item = item.WithMeta(reader.Storable<MetaData>("Meta"));
            items[i] = item;
          }

          return items;
        }
      }
      catch (Exception ex)
      {
        Logger.Add(ex, "ValueListObject.ReadObsoleteListItemsFromFile()");
      }

      return Array.Empty<ValueListItem>();
    }

    /// <summary>
    /// Mode is always written, but the arrays only when the list is non-empty. All three arrays
    /// come from the same array under the lock that ProcessResult also takes, so their lengths
    /// match.
    /// </summary>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Integer32("Mode", (int)Mode);

      lock (this)
      {
        if (ItemCount > 0)
        {
          writer.StringArray("ItemNames", _items.Convert(i => i.Name));
          writer.StringArray("ItemTexts", _items.Convert(i => i.Text));
          writer.BooleanArray("ListSelection", _items.Convert(i => i.Selected));

          // The meta array is left out when every entry is null.
          var metas = _items.Convert(item => item.Meta);
          if (!metas.IsNullOrOnlyHasNulls())
          {
            writer.StorableArray("ItemMetas", metas);
          }
        }
      }
    }

    protected override IAttributes CreateAttributes() => new ValueListAttributes(this);

    public override Types.Assistant.ITypeAssistant? TypeAssistantWeak => null;


    public override void AppendToInputPanel(UI.InputPanel.InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendStateInput(panel, true, false);
      AppendDisplayModifiers(panel);
      AppendListEditor(panel);
    }

    private void AppendDisplayModifiers(UI.InputPanel.InputPanel panel)
    {
      using (panel.BeginCategory("Display"))
      {
        var bar = new UI.Toolbar.Bar { ElementHeight = 32 };
        bar.Style = bar.Style.WithCategories();

        var ico_single = UI.Icon.AbstractIcon.FromName("ListSingleDisplay");
        var ico_all = UI.Icon.AbstractIcon.FromName("ListMultiDisplay");
        var ico_pick = UI.Icon.AbstractIcon.FromName("ListMultiSelect");

        // Each callback acts only when its toggle turns on, so a toggle switched off by a sibling
        // does nothing; assigning Mode runs the setter's repair and expiry.
        bar.AddRadioToggle(ico_single, "Layout.Layout.Single Item//Display and automatically select only a single item.", Mode == ValueListMode.ShowOne,
          arg => { if (arg) { Mode = ValueListMode.ShowOne; } }).OnColour = Eto.Drawing.OpenColor.Cyan1;

        bar.AddRadioToggle(ico_all, "Layout.Layout.Multiple Items//Display the entire list, but allow only a single item to be selected.", Mode == ValueListMode.ShowAll,
          arg => { if (arg) { Mode = ValueListMode.ShowAll; } }).OnColour = Eto.Drawing.OpenColor.Cyan2;

        bar.AddRadioToggle(ico_pick, "Layout.Layout.Multiple Items and Selection//Display the entire list and allow all items to be selected individually.", Mode == ValueListMode.PickAll,
          arg => { if (arg) { Mode = ValueListMode.PickAll; } }).OnColour = Eto.Drawing.OpenColor.Cyan3;

        panel.Add(new UI.Toolbar.BarControl(bar));
      }
    }

    private void AppendListEditor(UI.InputPanel.InputPanel panel)
    {
      using (panel.BeginCategory("List"))
      {
        var bar = new UI.Toolbar.Bar();

        var entry_button = bar.AddPushButton(null,
          "Edit List//Edit the list contained inside this object.", ShowUi);
        // Disabled while an editor window exists, matching the guard in ShowUi.
        entry_button.Enabled = _gridForm is null;
        entry_button.SetSizeLimits(50, int.MaxValue);

        panel.Add(new UI.Toolbar.BarControl(bar));
      }
    }

    private void ShowUi()
    {
      if (_gridForm is not null) { return; }

      // Each item is wrapped as a grid row; rows the user adds start as unselected items with
      // empty name and text.
      var rows = _items.Convert(item => new ValueListItemGridEntry(item));
      var grid = new UI.EntryGrid.GridControl(rows, () => new ValueListItemGridEntry(new ValueListItem(string.Empty, string.Empty, false)));
      grid.SetTitle("Named Values", "Edit the named values in this Value List object.");

      // Every grid edit rebuilds the full array from each row's last valid name and item and
      // passes it to Set with copySelection true. Selection is therefore kept by position:
      // inserting a row at index 0 moves the selection onto a different item.
      grid.StateModified += (sender, args) =>
      {
        Document?.Modify();
        var items = new List<ValueListItem>();
        foreach (var entry in grid.Entries)
        {
          if (entry is ValueListItemGridEntry vlentry)
          {
            var name = vlentry.NameT.LastValidState.Value;
            var item = vlentry.ItemT.LastValidState.Value;

            item = item.WithName(name);
            items.Add(item);
          }
        }
        Set(items.ToArray(), true);
      };

      var size = new global::Eto.Drawing.Size(400, 300);
      // The window is centred on the mouse by moving the cursor position back by half its 400 by
      // 300 size.
      _gridForm = new EtoForms.Form
      {
        Location = global::Eto.Forms.Mouse.Position.Move(-size / 2).ToPoint(),
        ClientSize = size,
        MinimumSize = new global::Eto.Drawing.Size(400, 300),
        ShowActivated = true,
        ShowInTaskbar = false,
        Title = $"Named Values in '{DisplayName}'",
        Content = grid,
        WindowStyle = Rhino.Runtime.HostUtils.RunningOnWindows ? EtoForms.WindowStyle.Utility : EtoForms.WindowStyle.Default,
        Owner = UI.Editor.ThisOrRhino
      };

      // The handler detaches itself on close, so a closed form does not stay referenced through
      // this event.
      _gridForm.Closed += OnGridFormClosed;

      _gridForm.Show();
    }

    /// <summary>
    /// Clears _gridForm only when the closed form is the current one, and ignores any exception
    /// raised while detaching.
    /// </summary>
    private void OnGridFormClosed(object? sender, EventArgs e)
    {
      try
      {
        if (sender is EtoForms.Form form)
        {
          form.Closed -= OnGridFormClosed;
        }

        if (sender == _gridForm)
        {
          _gridForm = null;
        }
      }
      catch
      {
      }
    }

    public event EventHandler? StateChanged;

    /// <summary>
    /// Listeners are notified first, then the layout is marked changed so the attributes can resize
    /// to the list.
    /// </summary>
    private void OnStateChanged()
    {
      StateChanged?.Invoke(this, new EventArgs());
      OnLayoutChanged();
    }

    public int ItemCount => _items is null ? 0 : _items.Length;

    /// <summary>
    /// The index must lie in 0..ItemCount-1. An item whose value is null gives null rather than a
    /// wrapped pair.
    /// </summary>
    public IPear? Pear(int index)
    {
      if (_items[index].Item is null)
      {
        return null;
      }

      return Garden.IPear(_items[index].Item, _items[index].Meta);
    }

    internal ValueListItem ItemInternal(int index) => _items[index];

    public bool ItemSelected(int index) => _items[index].Selected;

    /// <summary>
    /// Unlike Pear, items with null values are passed on to Garden.IPear as they are.
    /// </summary>
    public IEnumerable<IPear?> Items => _items.Convert(item => Garden.IPear(item.Item, item.Meta));

    /// <summary>
    /// Swaps in a new item array and expires the solution only when the selected output differs
    /// from before.
    /// </summary>
    internal void Set(ValueListItem[] items, bool copySelection)
    {
      var prev = _items;

      // Capture old selection details
      var oldSelection = new List<ValueListItem>();
      foreach (var prevItem in prev)
      {
        if (prevItem.Selected)
        {
          oldSelection.Add(prevItem);
        }
      }

      // Copy over selection if needed.
      if (copySelection)
      {
        // Flags are copied by position, and extra items start unselected: with 3 old items where
        // index 1 was selected, a new array of 4 gets index 1 selected and index 3 cleared.
        for (var i = 0; i < items.Length; i++)
        {
          if (i < prev.Length)
          {
            items[i].Selected = prev[i].Selected;
          }
          else
          {
            items[i].Selected = false;
          }
        }
      }

      // Assigned before repair because RepairSelection works on _items.
      _items = items;
      RepairSelection();

      // Capture new selection details
      var newSelection = new List<ValueListItem>();
      foreach (var newItem in items)
      {
        if (newItem.Selected)
        {
          newSelection.Add(newItem);
        }
      }

      // Compare selections to see if they're structurally equal.
      // If they are, we don't have to either expire or modify the document.
      var areEqual = oldSelection.Count == newSelection.Count;
      // Selections are compared first by count and ordinal names, then by value and meta through
      // PearEquality. Renaming the selected item from "a" to "b" therefore counts as a change.
      if (areEqual)
      {
        for (var i = 0; i < oldSelection.Count; i++)
        {
          if (!string.Equals(oldSelection[i].Name, newSelection[i].Name, StringComparison.Ordinal))
          {
            areEqual = false;
            break;
          }
        }
      }

      if (areEqual)
      {
        for (var i = 0; i < oldSelection.Count; i++)
        {
          var pearOld = Garden.IPear(oldSelection[i].Item, oldSelection[i].Meta);
          var pearNew = Garden.IPear(newSelection[i].Item, newSelection[i].Meta);
          if (!Garden.PearEquality(pearOld, pearNew, true))
          {
            areEqual = false;
            break;
          }
        }
      }

      // Raised even when the output is unchanged, so names and layout on screen still refresh.
      OnStateChanged();

      if (!areEqual)
      {
        // The expiry is delayed rather than started at once, because Set runs from the editor's
        // change event.
        Document!.Solution.DelayedExpire(this);
      }
    }

    public ValueListMode Mode
    {
      get => _mode;

      set
      {
        // The solution restarts only when repair changed the selection. Switching to PickAll never
        // restarts, because repair returns false in that mode.
        if (value != _mode)
        {
          _mode = value;
          if (RepairSelection())
          {
            Expire();
            Document?.Solution.Start();
          }

          OnStateChanged();
        }
      }
    }

    /// <summary>
    /// Returns true only when flags were changed. In ShowAll, [F,T,T] becomes [F,T,F] and [F,F,F]
    /// becomes [T,F,F]. It also raises StateChanged itself, so the Mode setter raises it a second
    /// time.
    /// </summary>
    private bool RepairSelection()
    {
      if (ItemCount == 0)
      {
        return false;
      }

      if (Mode == ValueListMode.PickAll)
      {
        return false;
      }

      var foundFirst = false;
      var removeRest = false;
      for (var i = 0; i < _items.Length; i++)
      {
        if (_items[i].Selected)
        {
          foundFirst = true;
          for (var j = i + 1; j < _items.Length; j++)
          {
            if (_items[j].Selected)
            {
              removeRest = true;
              _items[j].Selected = false;
            }
          }
          break;
        }
      }

      if (!foundFirst)
      {
        _items[0].Selected = true;
      }

      if (removeRest || !foundFirst)
      {
        OnStateChanged();
        return true;
      }

      return false;
    }

    /// <summary>
    /// Moves the first selected item one step back, wrapping from index 0 to the last item. In
    /// PickAll only that first item moves, and with nothing selected the flags stay unchanged but
    /// the object still expires. Lists of 0 or 1 items return early.
    /// </summary>
    public void SelectPrev()
    {
      if (ItemCount <= 1)
      {
        return;
      }

      for (var i = 0; i < _items.Length; i++)
      {
        if (_items[i].Selected)
        {
          _items[i].Selected = false;
          if (i == 0)
          {
            _items[_items.Length - 1].Selected = true;
          }
          else
          {
            _items[i - 1].Selected = true;
          }

          break;
        }
      }

      Expire();
      Document?.Solution.Start();
    }

    /// <summary>
    /// Mirrors SelectPrev forward, wrapping from the last item to index 0.
    /// </summary>
    public void SelectNext()
    {
      if (ItemCount <= 1)
      {
        return;
      }

      for (var i = 0; i < _items.Length; i++)
      {
        if (_items[i].Selected)
        {
          _items[i].Selected = false;
          if (i == _items.Length - 1)
          {
            _items[0].Selected = true;
          }
          else
          {
            _items[i + 1].Selected = true;
          }

          break;
        }
      }

      Expire();
      Document?.Solution.Start();
    }

    /// <summary>
    /// Does nothing if the item is already selected. In ShowOne and ShowAll every other item is
    /// cleared, so exactly one stays selected.
    /// </summary>
    public void SelectItem(int index)
    {
      if (!_items[index].Selected)
      {
        switch (Mode)
        {
          case ValueListMode.ShowOne:
          case ValueListMode.ShowAll:
            for (var i = 0; i < _items.Length; i++)
            {
              if (i == index)
              {
                _items[i].Selected = true;
              }
              else
              {
                _items[i].Selected = false;
              }
            }
            break;

          case ValueListMode.PickAll:
            _items[index].Selected = true;
            break;
        }

        Expire();
        Document?.Solution.Start();
      }
    }

    /// <summary>
    /// Single-selection modes return before any change or expiry, so the only selected item cannot
    /// be cleared.
    /// </summary>
    public void DeselectItem(int index)
    {
      if (_items[index].Selected)
      {
        switch (Mode)
        {
          case ValueListMode.ShowOne:
          case ValueListMode.ShowAll:
            return;

          case ValueListMode.PickAll:
            _items[index].Selected = false;
            break;
        }

        Expire();
        Document?.Solution.Start();
      }
    }


    /// <summary>
    /// Emits the selected values in list order. An empty list adds an error message and sets an
    /// empty tree.
    /// </summary>
    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      List<IPear> outputs = new List<IPear>();
      lock (this)
      {
        if (_items.IsNullOrEmpty())
        {
          intermediateResult.AddMessage(Message.Error("Empty List", "This value list contains no items to be selected."));
        }
        else
        {
          for (var i = 0; i < _items.Length; i++)
          {
            if (_items[i].Selected)
            {
              outputs.Add(Garden.IPear(_items[i].Item, _items[i].Meta));
            }
          }
        }
      }

      var tree = Garden.ITreeFromIPears(outputs);
      intermediateResult.SetTree(tree);
      return intermediateResult;
    }
  }
}
