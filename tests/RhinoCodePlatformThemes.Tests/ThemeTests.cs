using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Eto.Drawing;
using Rhino.Runtime.Code;
using RhinoCodeEditor.UI;
using RhinoCodePlatform.Themes;
using static RhinoCodePlatformThemes.Tests.ScriptEditorWindow;

namespace RhinoCodePlatformThemes.Tests;

// The jobs of the editor theme (part 045): the platform's theme takes its icons from its own assembly, or, in design
// mode, from the themes folder of the scripting data folder (PriviZaPathThemeSource), and the script editor window
// (part 055's MainEditor) shows what the theme gives: the icons of its menu commands and its colours.
public class ThemeTests
{
  // The theme's icons as the assembly holds them ("<assembly>.rhino.<key>").
  static readonly string[] s_icons = typeof(PriviZaTheme).Assembly.GetManifestResourceNames()
    .Where(n => n.StartsWith("RhinoCodePlatform.Themes.rhino.")).ToArray();

  static string IconText(string key)
  {
    using var stream = typeof(PriviZaTheme).Assembly.GetManifestResourceStream("RhinoCodePlatform.Themes.rhino." + key);
    return new StreamReader(stream).ReadToEnd();
  }

  [Fact]
  public void AssemblyTheme_TheEditorWindowShowsItsIconsAndColours()
  {
    var theme = PlatformTheme;
    var window = Open();
    try
    {
      Assert.Same(theme, OnUI(() => window.Form.Theme));

      // Every command of the window's menus shows the icon the theme has for it, read from the theme's assembly.
      var commands = window.MenuCommands();
      Assert.Contains(commands, c => c.id == "editor.runCode");
      Assert.All(commands, c => Assert.IsType<Icon>(c.image));
      var run = window.MenuItemsOf("editor.runCode").Single();
      var command = window.Model.Commands.CodeRunCommand;
      var style = OnUI(() => command.CanExecute) ? IconStyle.Default : IconStyle.Off;
      Assert.True(OnUI(() => theme.TryGetIcon(command, out var icon, style, IconSize.Menu) && ReferenceEquals(icon, run.Image)));

      // The browser trays' tabs take the theme's colour for the active tab, the splitters its border colour.
      var tabs = OnUI(() => window.Form.Children.OfType<RhinoCodeEditor.Components.TrayTabs>().SelectMany(t => t).Select(t => t.HighlightColor).ToList());
      Assert.Contains(theme.TrayBrowserActiveTabColor, tabs);
      var splitters = OnUI(() => window.Form.Children.OfType<RhinoCodeEditor.Components.BaseSplitter>().Select(s => s.BackgroundColor).ToList());
      Assert.NotEmpty(splitters);
      Assert.All(splitters, c => Assert.Equal(theme.BorderColor, c));
    }
    finally
    {
      window.Close();
    }
  }

  // A scripting data folder of the test's own (the platform moves the folder from its RootPath setting), with the
  // theme's icon files laid out under themes/; the folder is put back and deleted when the test ends.
  sealed class DataFolder : IDisposable
  {
    readonly string m_before = RhinoCode.Directory;
    public string Root { get; } = Path.Combine(Path.GetTempPath(), $"h045-rhinocode-{Guid.NewGuid():N}");

    public DataFolder() => RhinoCode.SetDirectory(Root);

    public string Write(string themeFolder, string key, string svg)
    {
      var path = Path.Combine(Root, "themes", themeFolder, key);
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllText(path, svg);
      return path;
    }

    public void Dispose()
    {
      RhinoCode.SetDirectory(m_before);
      Directory.Delete(Root, true);
    }
  }

  // Both sources look an icon up by its key, then (zen) in the normal folder, then without hover (the caller fills the
  // plain icon), then without disabled too (the caller dims it); toggled, errored, size and dark mode have no fallback.
  [Fact]
  public void Sources_FindTheExactIconFirst_ThenThePlainOneTheCallerDerivesTheLookFrom()
  {
    using var data = new DataFolder();
    const string svg = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 16 16\"/>";
    data.Write("rhino", "x_compact.svg", svg);
    data.Write("rhino", "x_compact_toggled.svg", svg);
    data.Write("rhino", "x_compact_hover.svg", svg);
    data.Write("rhino", "y_compact.svg", svg);
    data.Write("rhino.zen", "z_compact.svg", svg);

    var path = OnUI(() => new PriviZaPathThemeSource("rhino", "rhino.zen"));
    (bool found, bool hoverify, bool disablify) Find(ThemeSource source, string id, IconStyle style, IconSize size = IconSize.Compact, bool isDark = false, bool isZen = false)
    {
      // The theme asks its source on the UI thread.
      return OnUI(() =>
      {
        var found = source.TryGetIcon(id, new Size(16, 16), style, size, isDark, isZen, out var icon, out var hoverify, out var disablify);
        Assert.Equal(found, icon is not null);
        return (found, found && hoverify, found && disablify);
      });
    }

    Assert.Equal((true, false, false), Find(path, "x", IconStyle.Default));
    Assert.Equal((true, false, false), Find(path, "x", IconStyle.Hover));
    Assert.Equal((true, true, false), Find(path, "y", IconStyle.Hover));
    Assert.Equal((true, false, true), Find(path, "y", IconStyle.Off));
    Assert.Equal((true, true, true), Find(path, "y", IconStyle.Hover | IconStyle.Off));
    Assert.Equal((true, true, false), Find(path, "x", IconStyle.Toggled | IconStyle.Hover));
    Assert.Equal((true, false, false), Find(path, "x", IconStyle.Toggled | IconStyle.Errored));
    Assert.Equal((false, false, false), Find(path, "x", IconStyle.Errored));
    Assert.Equal((false, false, false), Find(path, "x", IconStyle.Default, IconSize.Menu));
    Assert.Equal((false, false, false), Find(path, "x", IconStyle.Default, isDark: true));
    Assert.Equal((true, false, false), Find(path, "x", IconStyle.Default, isZen: true));
    Assert.Equal((true, false, false), Find(path, "z", IconStyle.Default, isZen: true));
    Assert.Equal((false, false, false), Find(path, "z", IconStyle.Default));

    // The assembly's source: its zen icons ("rhino.zen") fall back to its normal ones ("rhino"); a disabled command's
    // menu icon is the plain one, dimmed.
    var assembly = OnUI(() => new PriviZaAssemblyThemeSource("rhino", "rhino.zen"));
    Assert.Equal((true, false, false), Find(assembly, "editor.runCode", IconStyle.Default, IconSize.Menu, isZen: true));
    Assert.Equal((true, false, true), Find(assembly, "editor.runCode", IconStyle.Off, IconSize.Menu));
    Assert.Equal((false, false, false), Find(assembly, "editor.runCode", IconStyle.Default, IconSize.Compact));
  }

  [Fact]
  public async Task PathTheme_TheWindowShowsTheIconsOfTheThemesFolder_AndFollowsItsChanges()
  {
    // The theme's icons copied into the themes/rhino folder of the test's own data folder, all but the one of the tab
    // close command (as the platform's design mode asks: "Copy all icons from rhino/ ... to this path").
    using var data = new DataFolder();
    const string closeIcon = "editor_icons_tabs_close_menu.svg";
    foreach (var key in s_icons.Select(n => n.Substring("RhinoCodePlatform.Themes.rhino.".Length)).Where(k => k != closeIcon))
      data.Write("rhino", key, IconText(key));

    var theme = PlatformTheme;
    var window = Open();
    try
    {
      var assemblyRunIcon = window.MenuItemsOf("editor.runCode").Single().Image;
      Assert.NotNull(assemblyRunIcon);

      // Design mode: the platform gives its theme the themes folder as its source (Registrar.ToggleDesignMode).
      Assert.True(PriviZaPathThemeSource.HasThemesFolder());
      OnUI(() => theme.Source = new PriviZaPathThemeSource("rhino", "rhino.zen"));

      // The window shows the folder's icons: the run command a new one; "Close" (the tab close icon in menus) none.
      var run = await Until(() => window.MenuItemsOf("editor.runCode").Single().Image, i => i is not null && !ReferenceEquals(i, assemblyRunIcon), "the run command's icon from the folder");
      Assert.IsType<Icon>(run);
      Assert.Null(window.MenuItemsOf("editor.closeCurrentCode").Single().Image);

      // An icon written into the folder while the window is open shows in it.
      data.Write("rhino", closeIcon, IconText(closeIcon));
      await Until(() => window.MenuItemsOf("editor.closeCurrentCode").Single().Image, i => i is not null, "the close command's icon written into the folder");
    }
    finally
    {
      OnUI(() => theme.Source = new PriviZaAssemblyThemeSource("rhino", "rhino.zen"));
      window.Close();
    }
  }
}
