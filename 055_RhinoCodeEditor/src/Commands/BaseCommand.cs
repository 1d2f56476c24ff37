using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Eto.Forms;
using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.Menus;
using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Commands
{
  /// <summary>
  /// An Eto command adding icon, group, highlight and lock state, each raising PropertyChanged so
  /// bound controls update.
  /// </summary>
  public abstract class BaseCommand : Eto.Forms.Command, ICommand, INotifyPropertyChanged
  {
    private bool _highlighted;
    private bool _isLocked;
    private string _iconId = string.Empty;

    /// <summary>
    /// Denotes the command can be used via outside callers via scripts. Disable to keep command internal.
    /// </summary>
    public bool IsPublicCommand { get; protected set; } = true;

    public BaseCommand()
    {
      // IconId starts as the current ID; a CommandIdAttribute on the type then overrides ID, icon,
      // shortcut and public flag.
      IconId = ID;

      // See if this command type has the CommandIDAttribute applied to it.
      var attrib = GetType().GetCustomAttributes(typeof(CommandIdAttribute), false).FirstOrDefault() as CommandIdAttribute;
      if (attrib != null)
      {
        ID = attrib.ID;
        // This must be set again: IconId is already non-empty from above, so the ID setter would
        // not update it.
        IconId = ID;
        Shortcut = attrib.Shortcut;
        IsPublicCommand = attrib.IsPublicCommand;
      }
    }

    /// <summary>
    /// Gets or sets the unique string for this command for menu and editing purposes.
    /// </summary>
    public new string ID
    {
      get => base.ID;
      set
      {
        base.ID = value;

        // Only an empty icon id is filled, so an icon set explicitly survives later ID changes.
        if (string.IsNullOrEmpty(IconId))
        {
          IconId = value;
        }
      }
    }

    /// <summary>
    /// Gets or sets the icon that is associated with the command.
    /// </summary>
    public string IconId
    {
      get => _iconId;
      set
      {
        _iconId = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Gets or sets the command title.
    /// </summary>
    public string Title
    {
      // Title and Description wrap Eto's MenuText and ToolTip to add change notifications.
      get => MenuText;
      set
      {
        MenuText = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Gets or sets the command description.
    /// </summary>
    public string Description
    {
      get => ToolTip;
      set
      {
        ToolTip = value;
        OnPropertyChanged();
      }
    }

    private string _group = string.Empty;

    public string Group
    {
      get => _group;
      set
      {
        _group = value;
        OnPropertyChanged();
      }
    }

    public bool Highlighted
    {
      get => _highlighted;
      set
      {
        _highlighted = value;
        OnPropertyChanged();
      }
    }

    public override MenuItem CreateMenuItem() => new CommandMenuItem(this);

    public virtual CommandButton CreateButton(bool compact = false)
    {
      return new CommandButton(this, compact);
    }

    public virtual LegacyCommandPromptItem CreatePromptItem() => new LegacyCommandPromptItem(this);

    public bool IsLocked
    {
      get => _isLocked;
      set
      {
        _isLocked = value;
        // Unlocking always re-enables, even if the command was disabled before it was locked.
        Enabled = !_isLocked;
      }
    }

    public override bool Enabled
    {
      get => base.Enabled;
      set
      {
        base.Enabled = value;
        // This reports "Enabled", so lock changes reach listeners through this setter.
        OnPropertyChanged();
      }
    }

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling member, e.g. "Title" when called from the Title
    /// setter.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string memberName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(memberName));
    }

    #endregion
  }
}
