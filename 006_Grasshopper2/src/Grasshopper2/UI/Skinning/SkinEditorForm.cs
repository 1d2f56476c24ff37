using System;
using System.Collections.Immutable;
using System.ComponentModel;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Diagnostics;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Primitives;

namespace Grasshopper2.UI.Skinning;

/// <summary>
/// A window in which skins can be created, edited, saved and deleted, with a live preview of the changes.
/// </summary>
public sealed class SkinEditorForm : Form
{
  /// <summary>
  /// The one open editor, reused by Open and cleared when that window closes so a later Open builds
  /// a fresh one.
  /// </summary>
  static SkinEditorForm _instance;

  readonly SkinEditorCanvas _canvas;
  readonly TextBox _name;
  readonly RadioButton _lit;
  readonly RadioButton _dim;
  readonly Button _delete;

  /// <summary>
  /// The name that the skin currently displayed has been stored under, or <c>null</c> if it has never been stored.
  /// </summary>
  string _storedName;
  bool _dirty;

  SkinEditorForm()
  {
    Resizable = true;

    _canvas = new SkinEditorCanvas(new SkinDefinition());
    _canvas.DefinitionEdited += (_, _) => Dirty = true;

    Size size = _canvas.PreferredSize;
    Width = size.Width;
    // The extra 40 leaves room for the toolbar row above the canvas, so the preview starts at its
    // preferred size.
    Height = size.Height + 40;

    _name = new TextBox { Width = 160, ToolTip = "The name of this skin, which is also its file name." };
    _name.TextChanged += (_, _) => UpdateTitle();

    var new_ = new Button { Text = "New", ToolTip = "Start a new skin as a copy of this one." };
    new_.Click += (_, _) =>
    {
      if (ConfirmDiscard())
        Duplicate();
    };

    _delete = new Button { Text = "Delete", ToolTip = "Delete this skin from the skins folder." };
    _delete.Click += (_, _) => DeleteStored();

    var save = new Button { Text = "Save", ToolTip = "Store this skin in the skins folder under its name." };
    save.Click += (_, _) => Save();

    var info = new Button { Text = "Info…", ToolTip = "Set the author and description of this skin." };
    info.Click += (_, _) => EditInfo();

    _lit = new RadioButton { Text = "Light", Checked = true };
    // Passing _lit puts both buttons in one group, so checking one unchecks the other.
    _dim = new RadioButton(_lit) { Text = "Dark" };
    // Both handlers fire on a switch, once for the button that lost its check, so each acts only
    // when its own button becomes checked.
    _lit.CheckedChanged += (_, _) =>
    {
      if (_lit.Checked)
        _canvas.Mode = PropertyId.Lit;
    };
    _dim.CheckedChanged += (_, _) =>
    {
      if (_dim.Checked)
        _canvas.Mode = PropertyId.Dim;
    };

    var bar = new StackLayout
    {
      Orientation = Orientation.Horizontal,
      Spacing = 8,
      Padding = new Padding(8, 6),
      VerticalContentAlignment = VerticalAlignment.Center,
      Items =
      {
        new Label { Text = "Skin" },
        _name,
        new_,
        _delete,
        save,
        info,
        new StackLayoutItem(null, true),
        _lit,
        _dim,
      },
    };

    var layout = new TableLayout();
    layout.Rows.Add(new TableRow(bar));
    layout.Rows.Add(new TableRow(_canvas) { ScaleHeight = true });
    Content = layout;

    Closing += (_, e) =>
    {
      // Don't throw away unsaved changes without asking.
      if (!ConfirmDiscard())
        e.Cancel = true;
    };

    Closed += (_, _) =>
    {
      // A newer editor may already be the instance by the time this one closes, and it must not be
      // cleared.
      if (ReferenceEquals(_instance, this))
        _instance = null;
    };
  }

  /// <summary>
  /// Gets the skin being edited.
  /// </summary>
  public SkinDefinition Definition => _canvas.Definition;

  /// <summary>
  /// Gets or sets a value indicating whether the skin has changed since it was last loaded or saved.
  /// </summary>
  bool Dirty
  {
    get => _dirty;
    set
    {
      if (_dirty == value)
        return;
      _dirty = value;
      UpdateTitle();
    }
  }

  void UpdateTitle()
  {
    string name = string.IsNullOrWhiteSpace(_name.Text) ? "Unnamed" : _name.Text;
    Title = $"Skin Editor - {name}{(Dirty ? " *" : string.Empty)}";
  }

  /// <summary>
  /// Puts a stored skin in the editor, or the default skin if <paramref name="name"/> is <c>null</c> or unknown.
  /// </summary>
  /// <param name="name">The name of the skin.</param>
  void LoadSkin(string name)
  {
    SkinDefinition definition;
    if (name is not null && SkinServer.Exists(name))
    {
      definition = SkinServer.Load(name, out string[] warnings);
      foreach (string warning in warnings)
        Logger.Add(Level.Warning, $"Skin '{name}': {warning}");
      _storedName = name;
    }
    else
    {
      // A skin that hasn't been stored yet.
      // Start it off as the default skin, by its author.
      definition = SkinDefinition.Default;
      definition.Author = Settings.UserName.Value;
      definition.Description = string.Empty;
      // A fresh name such as "Skin" or a numbered variant, so the new skin does not overwrite a
      // stored one on its first save.
      name = SkinServer.UniqueName("Skin");
      _storedName = null;
    }

    _canvas.Definition = definition;
    _name.Text = name;
    // Delete only makes sense for a skin that is in the skins folder.
    _delete.Enabled = _storedName is not null;
    Dirty = false;
    UpdateTitle();
  }

  /// <summary>
  /// Makes a copy of what's being edited, under a new name.
  /// </summary>
  void Duplicate()
  {
    SkinDefinition definition = Definition.Duplicate();
    definition.Author = Settings.UserName.Value;

    // A name that cannot be stored falls back to "Skin", then UniqueName keeps the copy from
    // clashing with a stored skin.
    string name = _name.Text.Trim();
    if (!SkinServer.IsValidName(name))
      name = "Skin";

    // The copy has never been stored, so the first Save treats it as new and asks before replacing
    // anything.
    _storedName = null;
    _canvas.Definition = definition;
    _name.Text = SkinServer.UniqueName(name);
    _delete.Enabled = false;
    Dirty = false;
    UpdateTitle();
  }

  void Save()
  {
    string name = _name.Text.Trim();
    if (!SkinServer.IsValidName(name))
    {
      MessageBox.Show(this, $"'{name}' cannot be used as a skin name. It has to be usable as a file name and may not be 'Default'.", "Skin Name", MessageBoxType.Warning);
      return;
    }

    // A stored skin whose name has since been edited is moved to the new name rather than saved
    // twice.
    if (_storedName is not null && !string.Equals(_storedName, name, StringComparison.Ordinal))
    {
      // The skin has been saved under a different name before, or under a different case.
      if (SkinServer.Exists(name) && !string.Equals(_storedName, name, StringComparison.OrdinalIgnoreCase))
      {
        MessageBox.Show(this, $"A skin called '{name}' already exists.", "Skin Name", MessageBoxType.Warning);
        return;
      }

      SkinServer.Rename(_storedName, name);
    }
    else if (_storedName is null && SkinServer.Exists(name))
    {
      if (MessageBox.Show(this, $"A skin called '{name}' already exists. Replace it?", "Skin Name", MessageBoxButtons.YesNo, MessageBoxType.Question)
          != DialogResult.Yes)
      {
        return;
      }
    }

    SkinServer.Save(name, Definition);
    _storedName = name;
    _delete.Enabled = true;
    Dirty = false;
  }

  void DeleteStored()
  {
    if (_storedName is null)
      return;

    if (MessageBox.Show(this, $"Delete the skin '{_storedName}'? This cannot be undone.", "Delete Skin", MessageBoxButtons.YesNo, MessageBoxType.Warning)
        != DialogResult.Yes)
    {
      return;
    }

    SkinServer.Delete(_storedName);
    // Cleared directly so the discarded edits of the deleted skin raise no save prompt in
    // LoadSkin.
    _dirty = false;
    LoadSkin(null);
  }

  /// <summary>
  /// Offers to save the changes so far if there are any, then tells whether it's OK to throw them away.
  /// </summary>
  bool ConfirmDiscard()
  {
    if (!Dirty)
      return true;

    switch (MessageBox.Show(this, $"Save the changes to the skin '{_name.Text}'?", "Unsaved Skin", MessageBoxButtons.YesNoCancel, MessageBoxType.Warning, MessageBoxDefaultButton.Yes))
    {
      case DialogResult.Yes:
        Save();
        // Save returns without clearing Dirty when the name is invalid, taken or the replace
        // prompt is refused, which then blocks the discard.
        return !Dirty; // Saving may have failed.
      case DialogResult.No:
        return true;
      default:
        // Cancel, or closing the prompt some other way, keeps the changes and aborts whatever
        // asked.
        return false;
    }
  }

  void EditInfo()
  {
    var author = new TextBox { Text = Definition.Author, Width = 300 };
    var description = new TextArea { Text = Definition.Description, Width = 300, Height = 80, Wrap = true };
    var ok = new Button { Text = "OK" };
    var cancel = new Button { Text = "Cancel" };

    var dialog = new Dialog
    {
      Title = "Skin Information",
      Padding = new Padding(12),
      DefaultButton = ok,
      AbortButton = cancel,
      Content = new TableLayout
      {
        Spacing = new Size(8, 6),
        Rows =
        {
          new TableRow(new Label { Text = "Author" }, author),
          new TableRow(new Label { Text = "Description" }, description),
          new TableRow(null, TableLayout.HorizontalScaled(null, ok, cancel)),
        },
      },
    };

    ok.Click += (_, _) =>
    {
      // Compared trimmed, so adding or removing only spaces around the text does not mark the skin
      // as changed, though the text is still stored as typed.
      bool changed = Definition.Author != author.Text.Trim()
        || Definition.Description != description.Text.Trim();
      Definition.Author = author.Text;
      Definition.Description = description.Text;
      if (changed)
        Dirty = true;
      dialog.Close();
    };
    cancel.Click += (_, _) => dialog.Close();

    dialog.ShowModal(this);
  }

  /// <summary>
  /// Shows the editor, or reuses the one that's already open, and puts a skin in it.
  /// </summary>
  /// <param name="name">The name of the skin. The skin that's in use is shown if it is <c>null</c>.</param>
  public static SkinEditorForm Open(string name = null)
  {
    // With no name given, the skin that is in use is the one shown.
    name ??= SkinServer.Current;

    if (_instance is null)
    {
      _instance = new SkinEditorForm();
      _instance.LoadSkin(name);
      _instance.Show();
    }
    else
    {
      // Discard a different skin's unsaved changes only, so reopening the editor never loses any.
      if (!string.Equals(_instance._storedName ?? string.Empty, name, StringComparison.OrdinalIgnoreCase)
          && _instance.ConfirmDiscard())
      {
        _instance.LoadSkin(name);
      }

      _instance.BringToFront();
      _instance.Focus();
    }

    return _instance;
  }
}
