/*
 * Holds a list of named values, each with a selection flag, plus a display mode, and outputs the
 * selected values as a tree when the solution runs. In ShowOne and ShowAll, RepairSelection cuts a
 * non-empty list's selection to exactly one item, while PickAll allows any number. The select
 * methods, the Mode setter and Set change flags and then expire the object. StateChanged lets the
 * canvas attributes resize and redraw. A grid editor window edits names, values and metadata, and
 * its edits are pushed back through Set.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;
using Grasshopper.UI.EntryGrid;
using Grasshopper.UI.Icon;
using Grasshopper.UI.InputPanel;
using Grasshopper.UI.Toolbar;
using GrasshopperIO;
using Rhino.Runtime;

namespace Grasshopper.Parameters.Special
{
  [IoId("00000000-58e4-43e4-970c-354ece1e30cd")]
  public sealed class ValueListObject : Parameter, ISolutionPriority
  {
    #region Init
    /// <summary>
    /// A new list starts with two items, True selected and False not, in ShowAll mode.
    /// </summary>
    public ValueListObject () : base(
      new Nomen(
        "Value List",
        "A filtered list of user defined, named values.",
        "Params",
        "Input"
      ),
      Access.Tree
    )
    {
      UserName = "list";

      _items = new[]
      {
        new ListItem(new NamedPear("True", "true"), true),
        new ListItem(new NamedPear("False", "false"), false)
      };

      _mode = ValueListMode.ShowAll;
    }

    public ValueListObject (IReader reader) : base(reader)
    {
      // The mode is read before the items, so RepairSelection below applies the stored mode's
      // rules.
      _mode = (ValueListMode)reader.Integer32("Mode");

      // A missing item array gives an empty list. Selection flags are read by the same index as
      // the items.
      var ins = reader.StorableArray<NamedPear>("ListItems");
      var ssl = reader.BooleanArray("ListSelection");
      _items = new ListItem[ins == null ? 0 : ins.Length];
      for (var i = 0; i < _items.Length; i++)
        _items[i] = new ListItem(ins[i], ssl[i]);

      RepairSelection();
      OnStateChanged();
    }

    public override void Store (IWriter writer)
    {
      base.Store(writer);

      writer.Integer32("Mode", (Int32)Mode);

      // Items are written only when there are some. An empty list is stored without the two arrays
      // and reads back with zero items.
      lock (this)
      {
        if (ItemCount > 0)
        {
          writer.StorableArray("ListItems", _items.Convert(i => i.NPear));
          writer.BooleanArray("ListSelection", _items.Convert(i => i.Selected));
        }
      }
    }
    #endregion

    #region Unmanaged Fields
    /// <summary>
    /// The open list editor window, or null when none is open; ShowUi opens at most one at a time.
    /// </summary>
    private Form _gridForm;
    #endregion

    #region Managed Fields
    private ListItem[] _items;
    private ValueListMode _mode;
    #endregion

    #region Public Overrides
    protected override IAttributes CreateAttributes()
    {
      return new ValueListAttributes(this);
    }

    public override void AppendToInputPanel(InputPanel panel)
    {
      AppendUserNameInput(panel);
      AppendStateInput(panel, true, false);

      AppendDisplayModifiers(panel);
      AppendListEditor(panel);
    }

    private void AppendDisplayModifiers(InputPanel panel)
    {
      using (panel.BeginCategory("Display"))
      {
        var bar = new Bar { ElementHeight = 32 };

        bar.Style = bar.Style.WithCategories();

        var singleDisplayIcon = AbstractIcon.FromName("ListSingleDisplay");
        var multiDisplayIcon = AbstractIcon.FromName("ListMultiDisplay");
        var multiSelectIcon = AbstractIcon.FromName("ListMultiSelect");

        bar.AddPushOption(singleDisplayIcon,
            "Layout.Layout.Single Item//Display and automatically select only a single item.",
            Mode == ValueListMode.ShowOne,
            arg =>
            {
              if (arg) Mode = ValueListMode.ShowOne;
            })
          .OnColour = OpenColor.Cyan1;

        bar.AddPushOption(multiDisplayIcon,
            "Layout.Layout.Multiple Items//Display the entire list, but allow only a single item to be selected.",
            Mode == ValueListMode.ShowAll,
            arg =>
            {
              if (arg) Mode = ValueListMode.ShowAll;
            })
          .OnColour = OpenColor.Cyan2;

        bar.AddPushOption(multiSelectIcon,
            "Layout.Layout.Multiple Items and Selection//Display the entire list and allow all items to be selected individually.",
            Mode == ValueListMode.PickAll,
            arg =>
            {
              if (arg) Mode = ValueListMode.PickAll;
            })
          .OnColour = OpenColor.Cyan3;

        panel.Add(new BarControl(bar));
      }
    }

    private void AppendListEditor(InputPanel panel)
    {
      using (panel.BeginCategory("List"))
      {
        var bar = new Bar();
        var but = bar.AddPushButton(
          null, 
          "Edit List//Edit the list contained inside this object.", 
          ShowUi
        );

        but.OnColour = OpenColor.Teal7;
        // The button is disabled while an editor window is open, as of the moment the panel was
        // built.
        but.Enabled = _gridForm == null;
        but.SetSizeLimits(50, int.MaxValue);

        panel.Add(new BarControl(bar));
      }
    }

    /// <summary>
    /// Opens a non-modal grid of the current items, centred on the mouse. Every grid change
    /// rebuilds the full item list from the rows and passes it to Set with copySelection true, so
    /// selection stays with row positions rather than with values.
    /// </summary>
    private void ShowUi()
    {
      if (_gridForm != null) return;

      var entries = _items.Convert(i => new ListItemEntry(i));
      // New rows start with no name, no value and no selection.
      var grid = GridControl.Populate(entries, () => new ListItemEntry(new ListItem(new NamedPear(null, null), false)));
      grid.SetTitle("Named Values", "Edit the named values in this Value List object.");
      grid.StateModified += (sender, args) =>
      {
        var vals = new List<ListItem>();
        foreach (var entry in grid.Entries)
          if (entry is ListItemEntry item)
            vals.Add(item.Item);

        Set(vals.ToArray(), true);
      };
      
      var size = new Size(400, 300);
      _gridForm = new Form
      {
        Location = (Mouse.Position - size / 2.0f).ToPoint(),
        ClientSize = size,
        MinimumSize = new Size(400, 300),
        ShowActivated = true,
        ShowInTaskbar = false,
        Title = $"Named Values in '{DisplayName}'",
        Content = grid,
        WindowStyle = HostUtils.RunningOnWindows ? WindowStyle.Utility : WindowStyle.Default,
        Owner = Editor.ThisOrRhino
      };

      // The handler is declared before it is assigned so it can remove itself from Closed.
      // Clearing _gridForm lets a new editor open later.
      EventHandler<EventArgs> closed = null;
      closed = (sender, e) =>
      {
        try
        {
          if (sender is Form f)
            f.Closed -= closed;

          if (sender == _gridForm)
            _gridForm = null;
        }
        catch (Exception)
        {
          // This is easy - bail out!
        }
      };
      _gridForm.Closed += closed;

      _gridForm.Show();
    }

    /// <summary>
    /// A grid row over one ListItem. Edits never change the ListItem in place; they replace Item
    /// with a new one that keeps the Selected flag.
    /// </summary>
    private sealed class ListItemEntry : GridEntry<String, IPear>
    {
      public ListItemEntry(ListItem item) : base(new TextAndFailureAndData<String>(item.NPear.Name, item.NPear.Name, null),
        new TextAndFailureAndData<IPear>(item.NPear.Pear, item.NPear.Text, null))
      {
        Item = item;
      }

      public ListItem Item { get; set; }

      public override Boolean HasName => true;
      public override Boolean CanEditName => true;
      public override String NamePlaceholder => "no name";

      public override Boolean HasItem => true;
      public override Boolean CanEditItem => true;
      public override String ItemPlaceholder => "null";

      public override IIcon Icon => Item.TypeIcon;
      public override String IconTitle => "Datum Type";
      public override String IconMessage => Item.TypeInfo;

      public override Boolean HasMeta => true;
      public override Boolean CanEditMeta => !CurrentItem.Data.IsEmpty;
      public override MetaData MetaData
      {
        get => CurrentItem.Data.Meta;

        // Applies the metadata both to the value shown in the row and to the stored item, each
        // only when that value is non-empty.
        set
        {
          var cd = CurrentItem.Data;
          if (!cd.IsEmpty)
          {
            cd = cd.WithMeta(value);
            LoadItem(new TextAndFailureAndData<IPear>(cd, CurrentItem.Text, CurrentItem.Failure));
          }

          if (!Item.NPear.Pear.IsEmpty)
            Item = new ListItem(Item.NPear.WithMeta(value), Item.Selected);
        }
      }

      /// <summary>
      /// Names are trimmed. An empty or blank name fails with a failure spanning the whole text and
      /// leaves Item unchanged.
      /// </summary>
      protected override Boolean ParseName(String text, out String name, out ParseFailure failure)
      {
        name = text?.Trim() ?? String.Empty;
        if (String.IsNullOrWhiteSpace(name))
        {
          name = String.Empty;
          failure = new ParseFailure("Name ought not be an empty string.", 0, Int32.MaxValue);
          return false;
        }

        Item = new ListItem(Item.NPear.WithName(name), Item.Selected);
        failure = null;
        return true;
      }

      /// <summary>
      /// Any text is accepted. NamedPear builds the value from the text and keeps the current
      /// metadata.
      /// </summary>
      protected override Boolean ParseItem(String text, out IPear item, out ParseFailure failure)
      {
        var np = new NamedPear(Item.NPear.Name, text, CurrentItem.Data.Meta);
        item = np.Pear;
        Item = new ListItem(np, Item.Selected);
        failure = null;

        return true;
      }
    }
    #endregion

    #region Public Interface
    public event EventHandler StateChanged;
    /// <summary>
    /// StateChanged is raised before the display-changed notification, so the attributes' height is
    /// updated first.
    /// </summary>
    private void OnStateChanged()
    {
      StateChanged?.Invoke(this, new EventArgs());
      OnDisplayChanged();
    }

    /// <summary>
    /// Item, ItemInternal and ItemSelected index the array directly and do no range check.
    /// </summary>
    public Int32 ItemCount => _items == null ? 0 : _items.Length;
    public NamedPear Item(Int32 index)
    {
      return _items[index].NPear;
    }
    internal ListItem ItemInternal(Int32 index)
    {
      return _items[index];
    }
    public Boolean ItemSelected(Int32 index)
    {
      return _items[index].Selected;
    }
    public IEnumerable<NamedPear> Items => _items.Convert(i => i.NPear);

    /// <summary>
    /// A named value plus its selection flag. The value is fixed and only Selected changes.
    /// TypeIcon is computed once and is null for values that are not a common type.
    /// </summary>
    internal class ListItem
    {
      public readonly NamedPear NPear;

      public ListItem(NamedPear pear, Boolean selected)
      {
        NPear = pear;
        Selected = selected;

        TypeIcon = NamedPear.IsCommonType(pear.Pear, out MetaType type) ? type.AsIcon() : null;
      }

      public Boolean Selected { get; set; }
      public IIcon TypeIcon { get; }
      public String TypeInfo => ToMetaType(NPear.Type).AssociatedMessage(NPear.Text);

      /// <summary>
      /// Maps the parser behind the value to a meta type for the info message. Any other parser
      /// gives MetaType.None.
      /// </summary>
      private static MetaType ToMetaType (Parser parser) =>
#pragma warning disable CS8846
        parser switch
        {
          Parser.Text      => MetaType.Text,
          Parser.Booleans  => MetaType.Boolean,
          Parser.Numbers   => MetaType.Number,
          Parser.Angles    => MetaType.Angle,
          Parser.Intervals => MetaType.Interval,
          Parser.Functions => MetaType.Function,
          Parser.Dates     => MetaType.DateTime,
          Parser.Times     => MetaType.TimeSpan,
          Parser.Guids     => MetaType.Guid,
          Parser.Points    => MetaType.Point,
          Parser.Vectors   => MetaType.Vector,
          Parser.Planes    => MetaType.Plane,
          Parser.Colours   => MetaType.Colour,
          Parser.Gradients => MetaType.Gradient,
          _                => MetaType.None
        };
#pragma warning restore CS8846
    }
    #endregion

    #region Private Interface
    /// <summary>
    /// Replaces the items. With copySelection, each new item takes the flag of the old item at the
    /// same index, and extra items start unselected; this changes the passed objects. After repair,
    /// the selected values before and after are compared in order. DelayedExpire runs only if they
    /// differ, so renaming the selected item without changing its value only raises StateChanged.
    /// </summary>
    internal void Set(ListItem[] items, Boolean copySelection)
    {
      var pvci = _items;
      var pcLs = new List<ListItem>();
      foreach (var i in pvci)
        if (i.Selected)
          pcLs.Add(i);

      if (copySelection)
        for (var i = 0; i < items.Length; i++)
          if (i < pvci.Length)
            items[i].Selected = pvci[i].Selected;
          else
            items[i].Selected = false;

      _items = items;
      RepairSelection();

      var ncLs = new List<ListItem>();
      foreach (var i in items)
        if (i.Selected)
          ncLs.Add(i);

      var same = pcLs.Count == ncLs.Count;
      if (same)
        for (var i = 0; i < pcLs.Count; i++)
          if (!NamedPear.AreEqual(pcLs[i].NPear.Pear, ncLs[i].NPear.Pear, true, true))
          {
            same = false;
            break;
          }

      OnStateChanged();

      if (!same)
        Document.Solution.DelayedExpire(this);
    }

    public ValueListMode Mode
    {
      get => _mode;

      // A new mode repairs the selection under its rules, and the solution restarts only if a flag
      // changed. For example, PickAll with two selected items switched to ShowAll drops the
      // second.
      set
      {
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
    /// Returns true when flags changed, and empty lists and PickAll are left alone. Otherwise the
    /// first selected item is kept and later ones are cleared, or item 0 is selected when none was.
    /// So [off, on, on] becomes [off, on, off], and [off, off] becomes [on, off].
    /// </summary>
    private Boolean RepairSelection()
    {
      if (ItemCount == 0)
        return false;

      if (Mode == ValueListMode.PickAll)
        return false;

      var any = false;
      var mul = false;

      for (var i = 0; i < _items.Length; i++)
        if (_items[i].Selected)
        {
          any = true;

          for (var j = i + 1; j < _items.Length; j++)
            if (_items[j].Selected)
            {
              mul = true;
              _items[j].Selected = false;
            }

          break;
        }

      if (!any)
        _items[0].Selected = true;

      if (mul || !any)
      {
        OnStateChanged();
        return true;
      }
      return false;
    }

    /// <summary>
    /// Moves the first selected item back one step, wrapping from first to last: with 3 items and
    /// item 0 selected, item 2 becomes selected. Lists of 0 or 1 items are left alone, and in
    /// PickAll only the first selected item moves.
    /// </summary>
    public void SelectPrev()
    {
      if (ItemCount <= 1)
        return;

      var n = _items.Length - 1;
      for (var i = 0; i <= n; i++)
        if (_items[i].Selected)
        {
          _items[i].Selected = false;

          if (i == 0)
          {
            _items[n].Selected = true;
            break;
          }

          _items[i - 1].Selected = true;
          break;
        }

      Expire();
      Document?.Solution.Start();
    }

    /// <summary>
    /// Mirrors SelectPrev, wrapping from the last item to the first.
    /// </summary>
    public void SelectNext()
    {
      if (ItemCount <= 1)
        return;

      var n = _items.Length - 1;
      for (var i = 0; i <= n; i++)
        if (_items[i].Selected)
        {
          _items[i].Selected = false;

          if (i == n)
          {
            _items[0].Selected = true;
            break;
          }

          _items[i + 1].Selected = true;
          break;
        }

      Expire();
      Document?.Solution.Start();
    }

    /// <summary>
    /// Selecting an already selected item does nothing. ShowOne and ShowAll clear every other item,
    /// while PickAll adds to the selection.
    /// </summary>
    public void SelectItem(Int32 index)
    {
      if (_items[index].Selected)
        return;

      switch (Mode)
      {
        case ValueListMode.ShowOne:
        case ValueListMode.ShowAll:
          for (var i = 0; i < _items.Length; i++)
            if (i == index)
              _items[i].Selected = true;
            else
              _items[i].Selected = false;

          break;

        case ValueListMode.PickAll:
          _items[index].Selected = true;
          break;
      }

      Expire();
      Document?.Solution.Start();
    }

    /// <summary>
    /// Only PickAll clears a flag. The single-select modes return unchanged, so one item stays
    /// selected.
    /// </summary>
    public void DeselectItem(Int32 index)
    {
      if (!_items[index].Selected)
        return;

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
    #endregion

    #region Result Computation
    /// <summary>
    /// Collects the selected values in list order, under the same lock as Store. An empty list adds
    /// an error and still sets a tree built from no values.
    /// </summary>
    protected override SolutionData ProcessResult (Solution solution, SolutionData intermediateResult)
    {
      var pears = new List<IPear>();

      lock (this)
      {
        if (_items.IsNullOrEmpty())
          intermediateResult.AddMessage(Message.Error("Empty List", "This value list contains no items to be selected."));
        else
          for (var i = 0; i < _items.Length; i++)
            if (_items[i].Selected)
              pears.Add(_items[i].NPear.Pear);
      }

      var tree = Garden.ITreeFromIPears(pears);
      intermediateResult.SetTree(tree);

      return intermediateResult;
    }
    #endregion
  }
}
