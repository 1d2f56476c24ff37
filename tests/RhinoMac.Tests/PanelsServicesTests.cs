using System;
using System.Drawing;
using Eto.Forms;
using Rhino.UI;
using Rhino.UI.Internal.TabPanels;
using Rhino.UI.Internal.TabPanels.Controls;
using RhinoMac.Runtime;

/// <summary>
/// Part 020 on the headless Eto platform: the host asks the macOS platform layer (its ServiceLocator)
/// for the panels service and floats a panel's dock bar, which is 020's own Eto window; everything else
/// of the macOS layer needs AppKit.
/// </summary>
public class PanelsServicesTests
{
  [Fact]
  public void FloatingDockBarOpensAtTheFlippedPointAndIsShownAndHiddenById()
  {
    Eto.Headless.Platform.Start();
    var panels = (RhinoMac.PanelsServices)new ServiceLocator().GetService<IPanelsService>();
    var id = Guid.NewGuid();
    FloatingForm window = null;
    Application.Instance.Invoke(() =>
    {
      Eto.Style.Add<FloatingForm>(null, f => window = f);
      var content = new TabPanelCollectionControl();
      content.Controller.Name = "Properties";
      var created = panels.CreateDockBar(new ControlBarCreateOptions
      {
        Id = id,
        Content = content,
        ControlLocation = ControlBarDockLocation.Floating,
        FloatPoint = new Point(100, 100),
        FloatSize = new Size(300, 400),
      });
      Assert.True(created);
    });

    // macOS screen coordinates grow upwards: y 100 on the 1080-high screen is 980.
    Assert.Equal(new Eto.Drawing.Point(100, 980), window.Location);
    Assert.Equal(new Eto.Drawing.Size(300, 400), window.Size);
    Assert.Equal("Properties", window.Title);
    Assert.True(panels.DockBarIdInUse(id));
    Assert.True(panels.DockBarIsVisible(id));

    Application.Instance.Invoke(() => Assert.True(panels.ShowDockBar(id, false)));
    Assert.False(panels.DockBarIsVisible(id));
    Assert.False(panels.ShowDockBar(Guid.NewGuid(), true));

    // The id is taken, and a floating bar needs Eto content.
    Application.Instance.Invoke(() =>
    {
      Assert.Throws<ArgumentException>(() => panels.CreateDockBar(new ControlBarCreateOptions { Id = id, Content = new Panel(), ControlLocation = ControlBarDockLocation.Floating }));
      Assert.Throws<ArgumentException>(() => panels.CreateDockBar(new ControlBarCreateOptions { Id = Guid.NewGuid(), Content = "not a control", ControlLocation = ControlBarDockLocation.Floating }));
    });
  }
}
