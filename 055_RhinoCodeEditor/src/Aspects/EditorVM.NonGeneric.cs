/*
 * Editor view model that creates its commands, menu and code aspects and binds each of them back
 * to itself. Replacing its theme registry raises a property-change notification.
 */
using RhinoCodeEditor.UI;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Models;

namespace RhinoCodeEditor.Aspects
{
  public class EditorVM :
    MiniEditor  <EditorVM, EditorCommandsVM, EditorMenuBarVM, EditorCodesVM>
  {
    protected ThemeRegistry m_themes;
    public ThemeRegistry Themes
    {
      get => m_themes;
      set
      {
        // Assigning the registry it already holds returns early, so no notification is raised.
        if (m_themes == value) { return; }
        m_themes = value;
        OnPropertyChanged();
      }
    }

    public EditorVM(ThemeRegistry themes) :
      base(new LaunchOptions(), new EditorCommandsVM(), new EditorMenuBarVM(), new EditorCodesVM())
    {
      m_commands.Bind(this);
      m_menus.Bind(this);
      m_codes.Bind(this);
      Themes = themes;
    }
  }
}
