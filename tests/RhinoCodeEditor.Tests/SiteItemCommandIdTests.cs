using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Commands;

namespace RhinoCodeEditor.Tests;

public class SiteItemCommandIdTests
{
  // A site item's Copy Path and Reveal commands, offered side by side in the explorer, templates, examples and tests
  // menus: each has its own id, by which key bindings, icons and menus find it.
  [Fact]
  public void SiteItem_CopyPathAndReveal_HaveTheirOwnIds()
  {
    var copy = new SiteCopyPathOneCommand<IMainEditor>(null!, null!, null!);
    var reveal = new SiteRevealOneCommand<IMainEditor>(null!, null!, null!);

    Assert.NotEqual(reveal.Id, copy.Id);
  }
}
