using System;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Languages;
using RhinoCodePlatform.Projects;
using RhinoCodePlatform.PriviZa.Editor;
using RhinoCodePlatform.PriviZa.Projects;

namespace RhinoCodePlatformProjects.Tests;

// The project editor's Edit dialog of a command (CommandEditVM, as R3DModifyOneCommand opens it).
public class CommandEditTests
{
  static PriviZaCommandEditable CommandWithHelpLink()
  {
    var link = new Uri("https://example.com/help/hello");
    return new PriviZaCommandEditable(PriviZaCommandKind.Normal, LanguageSpec.CSharp, null, "Hello")
    {
      Description = "Says hello",
      HelpURL = new UriSet(link, link)
    };
  }

  // The dialog shows the help link the command already has.
  [Fact]
  public void EditShowsStoredHelpLink()
  {
    var vm = new CommandEditVM(null, null, CommandWithHelpLink(), "C#");
    Assert.Equal("https://example.com/help/hello", vm.HelpUrlString);
  }

  // Emptying the help field and applying removes the command's link.
  [Fact]
  public void EmptiedHelpFieldClearsLink()
  {
    var cmd = CommandWithHelpLink();
    var vm = new CommandEditVM(null, null, cmd, "C#");
    vm.HelpUrlString = "";
    vm.Apply();
    Assert.Equal(UriSet.Empty, cmd.HelpURL);
  }
}
