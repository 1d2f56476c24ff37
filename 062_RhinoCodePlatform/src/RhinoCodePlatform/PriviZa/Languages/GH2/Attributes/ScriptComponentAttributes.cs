/*
 * Keeps the latest progress value and message for a Grasshopper 2 script component, asks the owner
 * to redraw when either changes, and draws a rounded bar with the message below the component or,
 * when zoomed out, along the bottom of the canvas. The base ShowProgress returns whether anything
 * changed, and both derived classes raise Progress only on a true result, so listeners hear of
 * changes and not repeats. The contextual variant hands out capture attributes for other
 * components that forward progress to it tagged with their instance id, so they share one bar.
 */
using System;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;

using RhinoCodePlatform.GH.Context;

namespace RhinoCodePlatform.PriviZa.Languages.GH2.Attributes;

/// <summary>
/// Script component attributes that raise Progress whenever the shown progress changes
/// </summary>
public sealed class ScriptComponentAttributes : ScriptComponentAttributes<global::Grasshopper2.Components.Component>
{
  public event ScriptComponentAttributesHandler Progress;

  public ScriptComponentAttributes(global::Grasshopper2.Components.Component owner) : base(owner)
  {
  }

  public override bool ShowProgress(float progress, string message)
  {
    if (base.ShowProgress(progress, message))
    {
      Progress?.Invoke(this, progress, message);
      return true;
    }
    return false;
  }
}

/// <summary>
/// Base attributes for script components that draw a progress bar and message below the component
/// </summary>
public abstract class ScriptComponentAttributes<TComponent> : ComponentAttributes, IScriptAttribute
  where TComponent : Component
{
  protected readonly TComponent m_owner;
  protected bool m_hasprogress;

  protected double m_progress;
  protected string m_progressMessage = string.Empty;
  protected static readonly Color s_pbarBgColor = Color.FromArgb(50, 77, 0, 255);
  protected static readonly Color s_pbarFgColor = Color.FromArgb(140, 235, 0, 255);
  protected static readonly bool s_centerProgress = false;

  public ScriptComponentAttributes(TComponent owner) : base(owner)
  {
    m_owner = owner;
  }

  public virtual bool ShowProgress(float progress, string message)
  {
    // A change in either the value or the message counts as an update; an identical repeat returns
    // false and triggers no redraw.
    bool updated = m_progress != progress || !message.Equals(m_progressMessage);
    if (updated)
    {
      m_progress = progress;
      m_progressMessage = message;
      // The bar is drawn only strictly between 0 and 1, so 0 and 1 both hide it while the value is
      // still stored.
      m_hasprogress = m_progress > 0.0 && m_progress < 1.0;
      Owner.OnDisplayChanged();
      // One iteration of the Eto application loop is run on the UI thread so pending redraws can
      // be processed while the script is still busy; with no application instance this step is
      // skipped.
      Application.Instance?.Invoke(Application.Instance.RunIteration);
    }

    return updated;
  }

  protected override void DrawForeground(Context context, global::Grasshopper2.UI.Skinning.Skin skin, Capsule capsule, global::Grasshopper2.UI.Skinning.Shade shade)
  {
    base.DrawForeground(context, skin, capsule, shade);

    if (m_hasprogress)
      DrawProgress(context);
  }

  protected void DrawProgress(Context context)
  {
    Eto.Drawing.Graphics graphics = context.Graphics;

    Canvas canvas = context.Control as Canvas;
    // Below 0.9 zoom on a Canvas, the inverse of the current transform is applied to cancel zoom
    // and pan, so the bar is laid out in control pixels against the canvas inner bounds; the saved
    // transform is restored on both exits.
    bool flexControl = canvas is not null && context.Zoom < 0.9;
    RectangleF flexBounds = flexControl ? canvas.InnerBounds : Bounds;

    var previousMatrix = graphics.CurrentTransform;
    graphics.SaveTransform();

    if (flexControl)
      graphics.MultiplyTransform(Matrix.Inverse(previousMatrix));

    int smoothness = flexControl ? 4 : 2;
    int barHeight = flexControl ? 8 : 6;
    // On the canvas the bar leaves 150 pixels on each side, e.g. a 1000 pixel wide canvas gives a
    // 700 pixel bar starting at Left + 150.
    int barWidth = flexControl ? (int)flexBounds.Width - 300 : (int)flexBounds.Width;

    // A canvas narrower than 400 pixels leaves under 100 for the bar, so nothing is drawn.
    if (flexControl && barWidth < 100)
    {
      graphics.RestoreTransform();
      return;
    }

    int barX = flexControl ? (int)flexBounds.Left + 150 : (int)flexBounds.Left;
    int barY = flexControl ? (int)flexBounds.Bottom - 50 : (int)flexBounds.Bottom + 4;

    var barRect = new Rectangle(barX, barY, barWidth, barHeight);
    // The filled part scales with progress, e.g. a 200 by 6 bar at 0.25 gives 50 by 6, which
    // Inflate(-1, -1) shrinks to 48 by 4 so a one pixel rim of background shows around it.
    var progressRect = new Rectangle(barX, barY, (int)(barWidth * m_progress), barHeight);
    progressRect.Inflate(-1, -1);

    using var barPath = CreateRoundedRectanglePath(barRect, smoothness);
    using var progressPath = CreateRoundedRectanglePath(progressRect, smoothness - 1);

    using var barBrush = new SolidBrush(s_pbarBgColor);
    using var progressBrush = new SolidBrush(s_pbarFgColor);
    using var border = new SolidBrush(s_pbarBgColor);
    using var pen = new Pen(border, 1f);

    graphics.FillPath(barBrush, barPath);
    graphics.FillPath(progressBrush, progressPath);

    if (!string.IsNullOrEmpty(m_progressMessage))
    {
      var font = global::Grasshopper2.Eto.Drawing.StandardFonts.Mono(FontSize.Small, FontStyle.None);
      var textSize = graphics.MeasureString(font, m_progressMessage);

      var textX = flexControl || !s_centerProgress ? barX + 1 : barX + (flexBounds.Width - textSize.Width) / 2;
      var textY = flexControl ? barY - textSize.Height - 5 : barY + barHeight + 4;

      graphics.DrawText(font, barBrush, textX, textY, m_progressMessage);
    }

    graphics.RestoreTransform();
  }

  /// <summary>
  /// Builds a closed outline from four quarter arcs, each in a square of side twice the radius,
  /// going clockwise from the top-left corner through top-right, bottom-right and bottom-left;
  /// CloseFigure adds the straight edges.
  /// </summary>
  protected static GraphicsPath CreateRoundedRectanglePath(Rectangle rect, int cornerRadius)
  {
    GraphicsPath path = new GraphicsPath();

    int diameter = cornerRadius * 2;
    var size = new Size(diameter, diameter);
    var arcRect = new Rectangle(rect.Location, size);

    path.AddArc(arcRect, 180, 90);

    arcRect.X = rect.Right - diameter;
    path.AddArc(arcRect, 270, 90);

    arcRect.Y = rect.Bottom - diameter;
    path.AddArc(arcRect, 0, 90);

    arcRect.X = rect.Left;
    path.AddArc(arcRect, 90, 90);

    path.CloseFigure();
    return path;
  }
}

/// <summary>
/// Script component attributes that report progress of captured components together with their instance id through Progress
/// </summary>
public class ScriptComponentAttributes_Contextual : ScriptComponentAttributes<Component>
{
  public event ScriptComponentAttributes_ContextualHandler Progress;

  public ScriptComponentAttributes_Contextual(Component owner) : base(owner)
  {
  }

  public ComponentAttributes CreateCaptureAttributes(Component component)
  {
    return new GH_ScriptComponentCaptureAttributes(component, this);
  }

  public bool ShowProgress(Guid id, float progress, string message)
  {
    if (base.ShowProgress(progress, message))
    {
      Progress?.Invoke(this, id, progress, message);
      return true;
    }
    return false;
  }

  /// <summary>
  /// The instance id is read once at construction and attached to every progress report sent to the
  /// parent.
  /// </summary>
  sealed class GH_ScriptComponentCaptureAttributes : ComponentAttributes, IScriptAttribute
  {
    private readonly Guid _instanceId;
    private readonly ScriptComponentAttributes_Contextual _parent;

    public GH_ScriptComponentCaptureAttributes(Component component, ScriptComponentAttributes_Contextual parent) : base(component)
    {
      _instanceId = component.InstanceId;
      _parent = parent;
    }

    public bool ShowProgress(float progress, string message)
    {
      return _parent.ShowProgress(_instanceId, progress, message);
    }
  }
}
