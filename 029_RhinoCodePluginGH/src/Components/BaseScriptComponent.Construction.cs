namespace RhinoCodePluginGH.Components;

using RhinoCodePluginGH.Parameters;
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;

using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Storage;

using RhinoCodePlatform.GH;
using RhinoCodePlatform.GH.Context;
using RhinoCodePlatform.PriviZa.Languages.GH1;
using RhinoCodePlatform.PriviZa.Languages.GH1.Attributes;

using Aspects = Rhino.Runtime.Code.Editor.Aspects;

using Drawing2D = System.Drawing.Drawing2D;

using EtoDrawing = Eto.Drawing;

#if WINFORMS
using Forms = System.Windows.Forms;
#endif

#nullable disable

public abstract partial class BaseScriptComponent<TScriptParam, TLibraryParam> :
  GH_Component,
  IScriptObject,
  IScriptComponent,
  IScriptAttribute,
  IScriptCommand,
  IGH_VariableParameterComponent
where TScriptParam : BaseScriptParam, new()
where TLibraryParam : BaseScriptLibraryParam, new()
{
  #region ScriptTransformCommand

  protected abstract partial class ScriptTransformCommand : EditorTextCommand<ScriptEditorVM>
  {
    protected readonly BaseScriptComponent<TScriptParam, TLibraryParam> m_owner;
    protected readonly bool m_addSolve;
    protected readonly bool m_addPreview;
    protected readonly string m_actionTitle;

    protected ScriptTransformCommand (string id, BaseScriptComponent<TScriptParam, TLibraryParam> owner, bool addSolve, bool addPreview, string actionTitle)
    {
      Id = id;
      m_owner = owner;

      m_addSolve = addSolve;
      m_addPreview = addPreview;
      m_actionTitle = actionTitle;
    }

    public override void Bind (ScriptEditorVM editor)
    {
      base.Bind (editor);

      // Watching IsRunning keeps CanExecute current when a run starts or stops.
      Bind (OnModelChanged, editor.Codes, nameof (Aspects.ICodesAspect.IsRunning));
    }

    public override Task Execute (CancellationToken token)
    {
      // Only the first code in the editor is transformed; with no code or no transformer nothing
      // runs and a completed task is returned.
      if (m_editor.Codes.TryGet (0, out Code code) &&
          TryGetTransformer (code, out var transformer))
      {
        if (m_editor.Actions.TryGetStack (code.Id, out var stack))
        {
          var text = (string) code.Text;
          var action = new Action (
            m_actionTitle, this, code.Id, text);

          // The action group wraps the transform so it becomes one undoable step in this code's
          // stack; the group is disposed when Execute returns, after TryExecute has been called.
          using var group = stack.With (action);
          return group.TryExecute (() =>
          {
            // The returned task is taken from ExecuteTransform whatever its bool result;
            // cancellation is checked only after the call, so an already started transform is not
            // stopped.
            ExecuteTransform (text, code.Id, out var task);

            if (token.IsCancellationRequested)
              return Task.CompletedTask;

            return task;
          });
        }
        else
        {
          return ExecuteTransform ((string) code.Text, code.Id, out var task) ? task : Task.CompletedTask;
        }
      }

      return Task.CompletedTask;
    }

    protected override void OnCodeTextChanged (Code code, Code.TextChangedArgs args)
    {
      base.OnCodeTextChanged (code, args);

      // Only text changes to the first code, the one Execute works on, refresh CanExecute.
      if (m_editor.Codes.TryGet (0, out Code _code) &&
          _code.Id == code.Id)
      {
        OnModelChanged ();
      }
    }

    protected virtual void OnModelChanged ()
    {
      // Transforms are disabled while code runs so the text is not rewritten during a run.
      CanExecute = !m_editor.Codes.IsRunning;
    }
  }

  #endregion

  #region ComponentAttributes
  protected class ComponentAttributes : GH_ScriptComponentAttributes<BaseScriptComponent<TScriptParam, TLibraryParam>>
  {
    public ComponentAttributes (BaseScriptComponent<TScriptParam, TLibraryParam> owner) : base (owner) { }

    public override void SetupTooltip (PointF canvasPoint, GH_TooltipDisplayEventArgs e)
    {
      base.SetupTooltip (canvasPoint, e);

      if (!string.IsNullOrEmpty (m_owner.Tooltip))
        e.Text = m_owner.Tooltip;
    }

    protected override void Render (GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
      base.Render (canvas, graphics, channel);
      // No cone when the script comes from an input parameter, since that editor does not belong
      // to this component's own script.
#if WINFORMS
      if (m_owner.Context.HasScript && !m_owner.UsingScriptInputParam && m_owner.Context.HasVisibleEditor)
      {
        DrawEditorCone (canvas, graphics, channel);
      }
#endif
    }

    public override GH_ObjectResponse RespondToMouseDoubleClick (GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      m_owner.Context.OpenScript ();
      return GH_ObjectResponse.Handled;
    }

#if WINFORMS // the editor's cone is measured with Windows Forms window metrics: only in the build on the older SDK's Windows Forms build
    protected virtual void DrawEditorCone (GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
      var screen = m_owner.Context.ScriptEditor.GetScreen ();
      var rect = m_owner.Context.ScriptEditor.GetBounds ();
      var bounds = Bounds;

      rect.Inset (new EtoDrawing.Padding (5));

      if (channel == GH_CanvasChannel.Objects)
      {
        // The cone is drawn only in the Objects channel and only in Selection or Control mode, so
        // it appears once per redraw.
        if (canvas.DrawingMode == GH_CanvasMode.Selection ||
            canvas.DrawingMode == GH_CanvasMode.Control)
        {
          // Rebuilding from RectangleF converts the Eto rectangle before it is mapped to
          // System.Drawing screen space on the editor's screen.
          rect = new EtoDrawing.Rectangle ((EtoDrawing.RectangleF) rect);
          var rt = Rhino.UI.EtoExtensions.ToSystemDrawingScreen (rect, screen);
          // s_border_deflate holds negative border sizes, so this shrinks the rectangle by the 3D
          // border plus 4 by 2 pixels, then shifts it 2 pixels left, to match the editor window's
          // visible frame.
          rt.Inflate (s_border_deflate.Width - 4, s_border_deflate.Height - 2);
          rt.Offset (-2, 0);

          var rt_client = canvas.RectangleToClient (rt);
          // Screen pixels go to client space, then through the viewport into canvas space, so the
          // cone corners share the coordinate system of the component Bounds.
          var exclude = canvas.Viewport.UnprojectRectangle (rt_client);
          var from = Color.Transparent;
          var A = new PointF (exclude.Left, exclude.Top);
          var B = new PointF (exclude.Right, exclude.Top);
          var C = new PointF (exclude.Left, exclude.Bottom);
          var D = new PointF (exclude.Right, exclude.Bottom);
          var A1 = new PointF (bounds.Left, bounds.Top);
          var B1 = new PointF (bounds.Right, bounds.Top);
          var C1 = new PointF (bounds.Left, bounds.Bottom);
          var D1 = new PointF (bounds.Right, bounds.Bottom);

          // Each side is filled only when the component's bounds stick out past that edge of the
          // editor rectangle; otherwise that face would be hidden behind the editor and is
          // skipped.
          if (bounds.Top < exclude.Top)
            BoxSide (graphics, Color.FromArgb (155, 255, 255, 255), from, A, B, A1, B1);

          if (bounds.Right > exclude.Right)
            BoxSide (graphics, Color.FromArgb (155, 240, 240, 240), from, B, D, B1, D1);

          if (bounds.Bottom > exclude.Bottom)
            BoxSide (graphics, Color.FromArgb (155, 120, 120, 120), from, C, D, C1, D1);

          if (bounds.Left < exclude.Left)
            BoxSide (graphics, Color.FromArgb (155, 240, 240, 240), from, A, C, A1, C1);

          BoxEdge (graphics, Color.Black, Color.Transparent, 1, A, A1, Forms.AnchorStyles.Top | Forms.AnchorStyles.Left);
          BoxEdge (graphics, Color.Black, Color.Transparent, 1, B, B1, Forms.AnchorStyles.Top | Forms.AnchorStyles.Right);
          BoxEdge (graphics, Color.Black, Color.Transparent, 1, D, D1, Forms.AnchorStyles.Bottom | Forms.AnchorStyles.Right);
          BoxEdge (graphics, Color.Black, Color.Transparent, 1, C, C1, Forms.AnchorStyles.Bottom | Forms.AnchorStyles.Left);
        }
      }
    }

    private static void BoxSide (Graphics graphics, Color from, Color to, PointF A, PointF B, PointF C, PointF D)
    {
      // Builds the gradient axis across the side: when A and B share an X (a vertical side) the
      // axis runs along X from the midpoint of A-B to the midpoint of C-D, otherwise along Y. The
      // unused coordinate is zero on both ends, so the brush varies only across the side.
      var A1 = new PointF (
        A.X != B.X ? 0 : (A.X + B.X) * .5f,
        A.X == B.X ? 0 : (A.Y + B.Y) * .5f);

      var A2 = new PointF (
        A.X != B.X ? 0 : (C.X + D.X) * .5f,
        A.X == B.X ? 0 : (C.Y + D.Y) * .5f);

      using var brush = new Drawing2D.LinearGradientBrush (A1, A2, from, to);
      using var path = new Drawing2D.GraphicsPath ();
      // TileFlipXY mirrors the gradient beyond its two end points, so parts of the quad outside
      // the axis span still shade smoothly instead of repeating with a hard seam.
      brush.WrapMode = Drawing2D.WrapMode.TileFlipXY;
      path.AddLine (A, B);
      path.AddLine (B, D);
      path.AddLine (D, C);
      path.CloseFigure ();
      graphics.FillPath (brush, path);
    }
    private static void BoxEdge (Graphics graphics, Color from, Color to, float size, PointF A, PointF B, Forms.AnchorStyles side)
    {
      using var brush = new Drawing2D.LinearGradientBrush (A, B, from, to);
      using var pen = new Pen (brush, size);
      if (!IsVisibleExtrusionEdge (B, A, side))
      {
        pen.DashStyle = Drawing2D.DashStyle.Dash;
        pen.DashPattern = new[] { 5f, 5f };
        pen.DashCap = Drawing2D.DashCap.Triangle;
      }

      graphics.DrawLine (pen, A, B);
    }

    /// <summary>
    /// An edge joining back to front is drawn solid only when it points outward on its anchored
    /// sides. For example, with Top set, back.Y 10 and front.Y 50 gives visible; back.Y 60 does
    /// not, and the edge is dashed.
    /// </summary>
    private static bool IsVisibleExtrusionEdge (PointF back, PointF front, Forms.AnchorStyles sides)
    {
      var visible = false;
      if ((sides & Forms.AnchorStyles.Top) == Forms.AnchorStyles.Top)
        visible |= back.Y < front.Y;
      else if ((sides & Forms.AnchorStyles.Bottom) == Forms.AnchorStyles.Bottom)
        visible |= back.Y > front.Y;

      if ((sides & Forms.AnchorStyles.Right) == Forms.AnchorStyles.Right)
        visible |= back.X > front.X;
      else if ((sides & Forms.AnchorStyles.Left) == Forms.AnchorStyles.Left)
        visible |= back.X < front.X;

      return visible;
    }
    #region Cone Fields
    private static readonly Size s_border_deflate = new Size (
      -Forms.SystemInformation.Border3DSize.Width,
      -Forms.SystemInformation.Border3DSize.Height);
    #endregion
#endif
  }
  #endregion

  private ScriptSolveState _state = ScriptSolveState.Idle ();

  protected bool m_marshInputs = true;
  protected bool m_marshOutputs = true;
  protected bool m_marshGuids = true;
  protected bool m_graftStandardOutputLines = true;

  protected BaseScriptComponent ()
  {
  }

  protected BaseScriptComponent (Guid guid, string icon, string defaultIcon, string name, string nickname, string description, string category, string subCategory) : base (name, nickname, description, category, subCategory)
  {
    ComponentGuid = guid;

    // Icons load from the concrete subclass's assembly, so each derived component carries its own
    // resources.
    m_icon = AssemblyResources.GetBitmap (GetType ().Assembly, icon);
    m_defaultIcon = AssemblyResources.GetBitmap (GetType ().Assembly, defaultIcon);
    // The address is built from InstanceGuid as it is at construction time.
    m_baseUri = CreateBaseUri (InstanceGuid);
  }

  public override Guid ComponentGuid { get; }

  public string Tooltip {get; set;} = string.Empty;

  public override void AddedToDocument (GH_Document document)
  {
    base.AddedToDocument (document);
    Context.InitLanguages (document);
    // DocumentRemoved is a server-wide event; the handler filters by document ID and unsubscribes
    // itself.
    Instances.DocumentServer.DocumentRemoved += DocumentServer_DocumentRemoved;
    document.SolutionStart += Document_SolutionStart;
    document.SolutionEnd += Document_SolutionEnd;
  }

  public override void RemovedFromDocument (GH_Document document)
  {
    base.RemovedFromDocument (document);

    // DocumentRemoved is not unsubscribed here; it stays attached until the owning document is
    // removed.
    document.SolutionStart -= Document_SolutionStart;
    document.SolutionEnd -= Document_SolutionEnd;
    Context.EndEdit ();
  }

  private static Uri CreateBaseUri (Guid id)
  {
    // The GUID is lower-cased so the same instance always maps to the same address text.
    return new Uri ($@"{RhinoCode.Base}grasshopper/1/{id.ToString ().ToLower ()}/");
  }

  private void DocumentServer_DocumentRemoved (GH_DocumentServer sender, GH_Document doc)
  {
    // Compares by DocumentID; both sides may be null, and two nulls count as a match.
    if (doc?.DocumentID == OnPingDocument ()?.DocumentID)
    {
      Context.EndEdit ();
      Instances.DocumentServer.DocumentRemoved -= DocumentServer_DocumentRemoved;
      doc.SolutionStart -= Document_SolutionStart;
      doc.SolutionEnd -= Document_SolutionEnd;
    }
  }

  private void Document_SolutionStart (object _1, GH_SolutionEventArgs _2)
  {
    Context.BeginSolution ();
  }

  private void Document_SolutionEnd (object _1, GH_SolutionEventArgs _2)
  {
    Context.EndSolution ();
  }

  static BaseScriptComponent ()
  {
    // Templates are registered once per closed generic type, since a static constructor runs for
    // each type argument pair.
    TemplatesLibrary = new SiteTemplateLibrary<SourceCode> (new Uri (Rhino.Runtime.Code.RhinoCode.Base, "ghTemplates"));
    TemplatesLibrary.Add (Grasshopper1Script.PY3Script);
    TemplatesLibrary.Add (Grasshopper1Script.PY3ScriptWithPackage);
    TemplatesLibrary.Add (Grasshopper1Script.PY3ScriptInstance);
    TemplatesLibrary.Add (Grasshopper1Script.PY3ScriptInstanceWithDraw);
    TemplatesLibrary.Add (Grasshopper1Script.PY2Script);
    TemplatesLibrary.Add (Grasshopper1Script.PY2ScriptInstance);
    TemplatesLibrary.Add (Grasshopper1Script.PY2ScriptInstanceWithDraw);
    TemplatesLibrary.Add (Grasshopper1Script.CSScript);
    TemplatesLibrary.Add (Grasshopper1Script.CSScriptWithPackage);
    TemplatesLibrary.Add (Grasshopper1Script.CSScriptInstance);
    TemplatesLibrary.Add (Grasshopper1Script.CSScriptInstanceWithDraw);

    ExamplesLibrary = new SiteTemplateLibrary<SourceCode> (new Uri (Rhino.Runtime.Code.RhinoCode.Base, "ghExamples"));
  }
}
