// Stand-in for the host SDK: Rhino.UI.Controls.ImageToolTipButton, an Eto button showing an image with a tool tip.
using System;
using Eto.Forms;
using Rhino.Resources.Assets.Rhino.Eto;

namespace Rhino.UI.Controls
{
  public class ImageToolTipButton : Button
  {
    public ImageToolTipButton(string toolTip)
    {
      ToolTip = toolTip;
    }

    public ImageToolTipButton(string toolTip, EventHandler<EventArgs> click) : this(toolTip)
    {
      if (click != null)
        Click += click;
    }

    public ImageToolTipButton(string resourceId, EventHandler<EventArgs> click, string toolTip) : this(toolTip, click)
    {
      Image = Icons.TryGet(resourceId, new Eto.Drawing.Size(16, 16));
    }
  }
}
