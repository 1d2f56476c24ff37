/*
 * Supplies the collapsed "Install a plugin manually" row with one cyan Install… button. AsIsolated
 * hands back this same instance instead of a copy.
 */
using Grasshopper.UI.Icon;
using Eto.Drawing;

namespace Grasshopper.Framework
{
  internal sealed class PluginStoreInstallItem : PluginStoreStandardItem
  {
    public PluginStoreInstallItem() : base(StandardIcons.Add(), "Install a plugin manually", null)
    {
      this.Values = new object[] { true };

      this.Expanded = false;

      this.CreateButtons(
        new PluginStoreButton("Install", "Install…", OpenColor.Cyan8)
      );
    }

    public override PluginStoreAbstractItem AsIsolated()
    {
      return this;
    }
  }
}
