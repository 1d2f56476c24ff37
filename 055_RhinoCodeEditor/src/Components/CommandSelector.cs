/*
 * Builds the command palettes: a prompt window that lists ICommand items from the aspect set as
 * DataContext. Each row shows an icon, a title and the name of the command's short keys, and the
 * hovered or current command's description appears in a label below the grid. SiteCommandSelector
 * adds two enumerate toggles to the search tray. SiteGroupsCommandSelector adds a strip of group
 * tabs, switches groups from the keyboard, and submits a command at once when its short keys are
 * pressed in the search box. InitForm runs inside the base constructor, before DataContext is
 * assigned, so every binding it creates is data-context bound. TextPositionGetter supplies a
 * localized line-or-line:column prompt.
 */
namespace RhinoCodeEditor.Components
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Eto.Drawing;
  using Eto.Forms;
  using Rhino.Runtime.Code.Editor;
  using Rhino.Runtime.Code.Editor.Aspects;
  using Rhino.Runtime.Code.Editor.Commands;
  using Rhino.Runtime.Code.Editor.Models;
  using Ruler = UI.Ruler;
  using Binding = Eto.Forms.Binding;

  public class CommandSelector : SelectItemPrompt<ICommand>
  {
    /// <summary>
    /// Source of the display names for short keys. While it is null, rows draw no key text.
    /// </summary>
    protected Aspects.KeysVM m_keysVM;

    /// <summary>
    /// Wraps the KeysAspect property by name so a parent can bind it. Each get creates a new
    /// binding object.
    /// </summary>
    public BindableBinding<CommandSelector, Aspects.KeysVM> KeysAspectBinding
    {
      get => new BindableBinding<CommandSelector, Aspects.KeysVM>(this, Binding.Property<Aspects.KeysVM>(nameof(KeysAspect)));

    }
    public Aspects.KeysVM KeysAspect
    {
      get => m_keysVM;
      set
      {
        // Assigning the same reference again does nothing. A new value raises a change and
        // repaints, so every row redraws its key names.
        if (m_keysVM == value) return;
        m_keysVM = value;
        OnPropertyChanged(nameof(KeysAspect));
        Invalidate();
      }
    }
    /// <summary>
    /// A two-pixel progress bar placed between the search tray and the grid. Only the groups
    /// variant binds its busy state.
    /// </summary>
    protected readonly SimpleProgress m_progress = new(ProgressMessageKind.Searching, 2, 128, 6, 4) { Height = 2 };
    /// <summary>
    /// Holds the description of the hovered command, or of the model's current command.
    /// </summary>
    protected readonly PromptLabel m_desc = new() { Height = Ruler.ItemHeight, VerticalAlignment = VerticalAlignment.Center };

    /// <summary>
    /// Leaves DataContext unset, so the caller or a subclass must assign it.
    /// </summary>
    protected CommandSelector(Window owner)
      : base(owner)
    {
      InitForm();
    }

    public CommandSelector(Window owner, ICommandsPromptAspect commands)
      : base(owner)
    {
      InitForm();
      // Assigned after InitForm, so the bindings created there resolve against this aspect.
      DataContext = commands;
    }

    public CommandSelector(Window owner, ICommandsPromptAspect commands, bool hideOnClose)
      : this(owner, commands)
    {
      // Set after the chained constructor, so it replaces the false that InitForm wrote.
      m_hideOnClose = hideOnClose;
    }

    protected override void OnPromptShowing()
    {
      // Asks for a 550 by 400 prompt; the helper returns the final size and location from the
      // owner.
      UI.Extensions.GetPromptGeometry(Owner, 550, 400, out var size, out var location);
      ClientSize = size;
      Location = location;
    }

    protected override TableLayout CreateLayout()
    {
      // Rows from top to bottom: search tray, progress bar, grid (the only row that stretches),
      // description label.
      var layout = new TableLayout
      {
        BackgroundColor = Colors.Transparent,
        Spacing = Size.Empty,
        Rows =
        {
          m_fieldTray, m_progress,
          new TableRow { ScaleHeight = true, Cells = { m_grid } },
          m_desc
        }
      };
      return layout;
    }

    protected override void OnItemMouseHover(ICommand item)
    {
      base.OnItemMouseHover(item);

      // Hovering sets the label directly instead of through its binding. A blank description hides
      // the label rather than showing an empty line.
      var hasDescription = !string.IsNullOrWhiteSpace(item.Description);
      m_desc.Visible = hasDescription;
      m_desc.Text = hasDescription ? item.Description : string.Empty;
    }

    protected override void OnItemMouseLeave()
    {
      base.OnItemMouseLeave();

      // Clears the text that hover set. The data-context binding fills the label again when
      // Current changes.
      m_desc.Visible = false;
      m_desc.Text = string.Empty;
    }

    protected virtual void InitForm()
    {
      m_hideOnClose = false;

      // The search box placeholder follows the prompt text of the site aspect.
      m_fieldTray.SearchBox.PlaceholderTextBinding.BindDataContext((ISitePromptAspect m) => m.Prompt);
      m_desc.TextBinding.BindDataContext((ICommandsPromptAspect m) => m.Current.Description);
      // Visibility comes from the description text through a one-way conversion: null or
      // whitespace hides the label.
      m_desc.VisibleBinding.Convert(null, (string v) => !string.IsNullOrWhiteSpace(v)).BindDataContext((ICommandsPromptAspect m) => m.Current.Description);
      m_desc.ThemeBinding.Bind(this, c => c.Theme);
    }

    /// <summary>
    /// A row: hover fill, the command's icon (toggled when its mode is on), its title and, at the
    /// right edge, the name of its short keys.
    /// </summary>
    protected override void Paint(ICommand command, CellPaintEventArgs args, bool hover)
    {
      // Without a theme there are no colours or fonts, so the row is left blank.
      if (Theme is null || command is null)
        return;

      var x = 0; var g = args.Graphics; var rect = (Rectangle)args.ClipRectangle;

      // Selected rows skip the rounded hover fill.
      if (hover && !args.IsSelected)
      {
        using var path = UI.Extensions.CreateRoundedRectanglePath(rect, 3);
        g.FillPath(Theme.PromptHoverColor, path);
      }

      if (Theme.TryGetIcon(command, out Icon icon, GetIconStyle(command)))
      {
        // Centres the icon vertically, e.g. a row 24 high with a 16-high icon gives y = 4.
        var y = Convert.ToInt32((rect.Height - icon.Height) / 2f);
        g.DrawImage(icon, x, y);
        // Moves the title to the right of the icon, or keeps it at x = 0 when the theme has no
        // icon.
        x += icon.Width + Ruler.Spacing;
      }

      var font = Theme.FontPrimary;
      var yy = UI.Extensions.GetVisuallyAlignedY(font, rect.Height);
      g.DrawText(font, Theme.TextActiveColor, x, yy, command.Title);

      // Key names are drawn only when a KeysVM is assigned and the command's Keys is a ShortKeys.
      if (m_keysVM is { } vm && command.Keys is Commands.ShortKeys keys)
        DrawKeys(vm, Theme, g, font, rect.Width, yy, keys.Keys);
    }

    #region utility

    protected static void DrawKeys(Aspects.KeysVM vm, UI.Theme theme, Graphics g, Font font, int width, float y, Keys keys)
    {
      // Right-aligns the key name: x = width minus measured text width minus padding. With width
      // 500 and text width 60, x is 440 minus the padding.
      var text = vm.GetName(keys);
      var x = width - Convert.ToInt32(g.MeasureString(font, text).Width) - Ruler.Padding;
      g.DrawText(font, theme.TextColor, x, y, text);
    }

    /// <summary>
    /// Only an IToggleCommand whose Mode is true gets the toggled style. Other commands, and a
    /// false or null Mode, get the default style.
    /// </summary>
    protected static UI.IconStyle GetIconStyle(ICommand command) => (command as IToggleCommand)?.Mode == true
      ? UI.IconStyle.Toggled
      : UI.IconStyle.Default;

    #endregion
  }

  public class SiteGroupsCommandSelector : CommandSelector
  {
    /// <summary>
    /// Tab strip for the site's command groups, inserted between the progress bar and the grid.
    /// </summary>
    protected readonly GroupsSelector m_groups = new() { Height = Ruler.TrayHeight };

    public SiteGroupsCommandSelector(Window owner) : base(owner) { }
    public SiteGroupsCommandSelector(Window owner, ISitePromptGroupsAspect commands)
      : base(owner, commands) { }

    /// <summary>
    /// Runs from the base constructor. C# runs field initializers before the base constructor, so
    /// m_groups already exists here.
    /// </summary>
    protected override void InitForm()
    {
      base.InitForm();
      // This toggle runs the enumerate-any command and is visible only while the current group can
      // enumerate hidden items.
      var enumerateToggle = new Components.ToggleButton(true);
      enumerateToggle.CommandBinding.BindDataContext((ISitePromptGroupsAspect m) => m.ToggleEnumerateAnyCommand);
      enumerateToggle.VisibleBinding.BindDataContext((ISitePromptGroupsAspect m) => m.Groups.Current.CanEnumerateHidden);
      enumerateToggle.ThemeBinding.Bind(this, t => t.Theme);
      m_fieldTray.RightTray.AddToTray(enumerateToggle, false);
      // Releasing any key hides the tab key hints. A KeyDown with the modifier held shows them, so
      // they appear while the modifier is held.
      m_fieldTray.SearchBox.KeyUp += (s, e) => m_groups.DrawKeys(false);
      m_fieldTray.SearchBox.KeyDown += (s, e) =>
      {
        // Keys are ignored unless the model is a groups aspect.
        if(this.GetModel() is not ISitePromptGroupsAspect model)
          return;

        m_groups.DrawKeys(e.Modifiers.HasFlag(UI.Extensions.Modifier));
        // Group switching is tried first. The command scan still runs afterwards, whether or not a
        // group key was handled.
        HandleGroupsEvents(e, model);
        HandleCommandsEvents(e, model);
      };
      // The progress bar shows busy while the asynchronous query runs.
      m_progress.IsBusyBinding.BindDataContext((ISelectorAsyncAspect<ICommand> m) => m.IsQuerying);
      m_progress.ThemeBinding.Bind(this, c => c.Theme);
      // Two-way binding: a tab click writes the model's CurrentIndex, and a change in the model
      // repaints the strip.
      m_groups.CurrentIndexBinding.BindDataContext((ISitePromptGroupsAspect m) => m.Groups.CurrentIndex, DualBindingMode.TwoWay);
      // The strip is hidden unless more than one group is enabled.
      m_groups.VisibleBinding.Convert(null, (int c) => c > 1).BindDataContext((ISitePromptGroupsAspect m) => m.Groups.EnabledGroupsCount);
      // One-way data store: the groups aspect is exposed as an enumerable of SiteGroup, and the
      // reverse conversion returns null.
      m_groups.DataStoreBinding.Convert(_ => (ISiteGroupsAspect)null, e => e?.CastEnumerable()).BindDataContext((ISitePromptGroupsAspect m) => m.Groups);
      m_groups.KeysArtistBinding.Bind(this, c => c.KeysAspect);
      m_groups.ThemeBinding.Bind(this, c => c.Theme);

      // The modifier plus Left or Right steps to the previous or next group. Any other key is
      // offered to the selector-shortcut helper, which may return a group index to select.
      static void HandleGroupsEvents(KeyEventArgs e, ISitePromptGroupsAspect model)
      {
        switch (e.Key)
        {
          case Keys.Left:
            if (UI.Extensions.Modifier == e.Modifiers)
            {
              e.Handled = true;
              model.Groups.TrySelectPrev();
            }
            break;
          case Keys.Right:
            if (UI.Extensions.Modifier == e.Modifiers)
            {
              e.Handled = true;
              model.Groups.TrySelectNext();
            }
            break;
          default:
            if(UI.Extensions.TryHandleSelectorShortcut(e, out var index))
              model.Groups.CurrentIndex = index;
            break;
        }
      }

      void HandleCommandsEvents(KeyEventArgs e, ISitePromptGroupsAspect model)
      {
        // Checks only commands whose Keys is a ShortKeys. Each key combination is split into its
        // modifier bits and its key bits.
        foreach (var command in model.GetItems().Where(c => c.Keys is Commands.ShortKeys))
        {
          var keys = (Commands.ShortKeys)command.Keys;
          var mods = keys.Keys & Keys.ModifierMask;
          var cmds = keys.Keys & Keys.KeyMask;

          // The key part matches when the digit-shortcut helper accepts it or when it equals the
          // pressed key.
          if (UI.Extensions.TryHandleDigitShortcut(e, cmds) || cmds == e.Key)
          {
            // Passes when the pressed modifiers are a subset of the command's modifiers. With no
            // modifiers pressed this passes only for commands that need no modifier.
            if (mods.HasFlag(e.Modifiers) && (mods == Keys.None || e.Modifiers != Keys.None))
            {
              // The first matching command becomes current and is submitted. Returning stops the
              // scan, so at most one command runs per key press.
              model.Current = command;
              e.Handled = true;
              Submit();
              return;
            }
          }
        }
      }
    }

    protected override TableLayout CreateLayout()
    {
      // Same rows as the base layout, with the group strip added just above the grid.
      var layout = new TableLayout
      {
        BackgroundColor = Colors.Transparent,
        Spacing = Size.Empty,
        Rows =
        {
          m_fieldTray, m_progress, m_groups,
          new TableRow { ScaleHeight = true, Cells = { m_grid } },
          m_desc
        }
      };
      return layout;
    }

    /// <summary>
    /// Paints the enabled groups as equal-width tabs and maps clicks back to group indexes.
    /// </summary>
    protected class GroupsSelector : BaseItemsDrawable<SiteGroup>
    {
      protected const int BORDER = 1;
      /// <summary>
      /// Last mouse position over the strip; null once the mouse leaves.
      /// </summary>
      protected PointF? m_hover;
      protected Aspects.KeysVM m_keysVM;
      /// <summary>
      /// Set by DrawKeys; while it is true, each tab shows its modifier-plus-digit hint.
      /// </summary>
      protected bool m_drawKeys;

      public BindableBinding<GroupsSelector, int> CurrentIndexBinding
      {
        get => new BindableBinding<GroupsSelector, int>(this, Binding.Property((GroupsSelector m) => m.CurrentIndex));
      }
      /// <summary>
      /// Hides the base CurrentIndex and is backed by m_selectedIndex. The index counts all groups
      /// in the store, disabled ones included.
      /// </summary>
      public new int CurrentIndex
      {
        get => m_selectedIndex;
        set { if (m_selectedIndex == value) return; m_selectedIndex = value; OnPropertyChanged(nameof(CurrentIndex)); Invalidate(); }
      }

      public BindableBinding<GroupsSelector, Aspects.KeysVM> KeysArtistBinding
      {
        get => new BindableBinding<GroupsSelector, Aspects.KeysVM>(this, Binding.Property<Aspects.KeysVM>(nameof(KeysArtist)));
      }
      public Aspects.KeysVM KeysArtist
      {
        get => m_keysVM;
        set { if (m_keysVM == value) return; m_keysVM = value; OnPropertyChanged(nameof(KeysArtist)); Invalidate(); }
      }

      public void DrawKeys(bool drawKeys) { m_drawKeys = drawKeys; Invalidate(); }

      protected override void OnPaint(PaintEventArgs e)
      {
        if (Theme is null || m_datastore is null)
          return;

        var g = e.Graphics; var rect = e.ClipRectangle; var font = Theme.FontMedium; var x = 0;
        // Tab width is the strip width divided by the number of enabled groups, rounded. For
        // example, 500 / 3 gives 166.67, which rounds to 167.
        var store = m_datastore.ToArray(); var width = Convert.ToInt32(rect.Width / store.Count(s => s.Enabled));
        using var pen = new Pen(Theme.BorderColor, 1f);

        for (int i = 0; i < store.Length; i++)
        {
          var item = store[i];
          if (item.Enabled)
          {
            var width2 = x + width;
            // Compares the item's position in the full array, disabled groups included, with the
            // selected index.
            var selected = Array.IndexOf(store, item) == m_selectedIndex;
            // The tab counts as hovered when the mouse X lies strictly inside its bounds.
            var hovered = m_hover.HasValue && m_hover.Value.X > x && m_hover.Value.X < width2;
            var size = (Size)g.MeasureString(font, item.Title);
            // Centres the title horizontally within the tab and vertically within the strip.
            var xx = Convert.ToInt32((width - size.Width) / 2f);
            var yy = Convert.ToInt32((rect.Height - size.Height) / 2f);

            Color color;
            if (hovered || selected)
            {
              g.FillRectangle(Theme.TabActiveColor, x, 0, width, rect.Height);
              color = Theme.TextActiveColor;
            }
            else
              color = Theme.TextColor;

            g.DrawText(font, color, x + xx, yy, item.Title);

            // Hotkeys
            if (m_drawKeys)
            if (m_keysVM is { } vm)
            {
              // The digit comes from the position in the full store. For example, the third group
              // shows the modifier plus 3 even if an earlier group is disabled.
              var keys = UI.Extensions.Modifier | (Keys.D1 + i);
              // Passing the tab's right edge as the width makes DrawKeys right-align the hint
              // inside this tab.
              CommandSelector.DrawKeys(vm, Theme, g, font, width2 - Ruler.Padding - 1, yy, keys);
            }

            x += width;

            // Draws a divider one pixel left of the next tab's start, except after the last
            // element of the store.
            if (i < store.Length - 1)
            {
              var y = Convert.ToSingle(x - 1);
              g.DrawLine(pen, y, 0, y, rect.Height);
            }
          }
        }

        // Draws the outer border last, so it sits on top of the tab fills.
        g.DrawRectangle(pen, 0, 0, rect.Width - 1, rect.Height - 1);
      }

      protected override void OnMouseMove(MouseEventArgs e)
      {
        base.OnMouseMove(e);
        // Stores the position and repaints, so the hover fill follows the mouse.
        m_hover = e.Location;
        Invalidate();
      }

      protected override void OnMouseLeave(MouseEventArgs e)
      {
        base.OnMouseLeave(e);
        m_hover = default;
        Invalidate();
      }

      protected override void OnMouseUp(MouseEventArgs e)
      {
        base.OnMouseUp(e);
        // A click inside the strip selects that group. Through the two-way binding, the choice
        // reaches the model.
        if (TryFindGroup((Point)e.Location, out var index))
        {
          CurrentIndex = index;
        }
        Invalidate();
      }

      /// <summary>
      /// Collects the store indexes of the enabled groups, then walks equal-width tabs until the
      /// point lies inside one. Points past the last tab clamp to it. For example, Width 300 with
      /// enabled indexes [0, 2, 3] gives tabs 100 wide, and X = 150 returns index 2.
      /// </summary>
      protected bool TryFindGroup(Point point, out int index)
      {
        if(m_datastore is null)
        {
          index = 0;
          return false;
        }

        var i = 0; var indexes = new List<int>();
        foreach (var item in m_datastore)
        {
          if (item.Enabled)
            indexes.Add(i);
          i++;
        }
        var ii = 0; var x = 0; var width = Convert.ToInt32(Width / indexes.Count);
        while (point.X > x + width && ii < indexes.Count - 1)
        {
          x += width;
          ii++;
        }
        index = indexes[ii];
        return true;
      }

      /// <summary>
      /// -1 means no group is selected yet.
      /// </summary>
      protected int m_selectedIndex = -1;
    }
  }

  /// <summary>
  /// A command prompt whose search tray holds two toggles: the first runs the enumerate-any command
  /// and the second runs the enumerate-projects command.
  /// </summary>
  public class SiteCommandSelector : CommandSelector
  {
    public SiteCommandSelector(Window owner) : base(owner) { }
    public SiteCommandSelector(Window owner, ISitePromptAspect commands)
      : base(owner, commands) { }

    protected override void InitForm()
    {
      base.InitForm();
      var toggle0 = new Components.ToggleButton(true);
      toggle0.CommandBinding.BindDataContext((ISitePromptAspect m) => m.ToggleEnumerateAnyCommand);
      toggle0.ThemeBinding.Bind(this, t => t.Theme);
      m_fieldTray.RightTray.AddToTray(toggle0, false);
      var toggle1 = new Components.ToggleButton(true);
      toggle1.CommandBinding.BindDataContext((ISitePromptAspect m) => m.ToggleEnumerateProjectsCommand);
      toggle1.ThemeBinding.Bind(this, t => t.Theme);
      m_fieldTray.RightTray.AddToTray(toggle1, false);
    }
  }

  public class TextPositionGetter : Rhino.Runtime.Code.Editor.Aspects.TextPositionGetter
  {
    public TextPositionGetter()
    {
      // The localized text has a {0} slot for the separator. Filling it with ':' yields forms like
      // "12:20".
      m_prompt = Rhino.UI.Localization.LocalizeString("Enter line or line{0}column number e.g. (12 or 12{0}20)", 1388);
      m_prompt = string.Format(m_prompt, ':');

      // The information message is pushed once, at construction, under m_msgId.
      Messages.Push(new Rhino.Runtime.Code.Editor.Models.Message(m_msgId, m_prompt, Rhino.Runtime.Code.Editor.Models.MessageKind.Information));
    }

    protected string m_prompt;

    /// <summary>
    /// The same text serves as both the prompt and the error message.
    /// </summary>
    protected override string GetPromptMessage() => m_prompt;
    protected override string GetErrorMessage() => m_prompt;
  }
}
