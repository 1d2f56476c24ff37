/*
 * Shows a gradient preview inside a canvas widget and edits it in three ways: mouse presses, drags
 * and releases go to the owner's interaction responder; a double-click opens an inline text editor
 * that parses a gradient and swaps in its interaction; ShowUi opens a separate editor window.
 * Horizontal pan and zoom change the owner's Parameter0 and Parameter1 pair. DrawHostedControl
 * copies that pair into the interaction before each draw. Owner.Interaction and the owner's
 * parameter pair are the state that the window, the inline editor and the canvas share.
 */
namespace Grasshopper2.Parameters.Special
{
  using System;
  using global::Eto.Drawing;
  using global::Eto.Forms;
  using Extensions;
  using UI;
  using UI.Flex;
  using UI.Canvas;
  using UI.Gradient;
  using G = Types.Colour.Gradient;

  /// <summary>
  /// Gradient editor attribute widget: gradient preview strip with an inline
  /// text editor and a popup editor window.
  /// </summary>
  internal sealed class GradientEditorAttributes : UserInputAttributes<GradientEditorObject>, INestedNavigation
  {
    #region --- fields ---

    /// <summary>
    /// The open popup window, or null when none is open; ShowUi returns early while it is set, so
    /// at most one window exists at a time.
    /// </summary>
    private Form? _form;

    #endregion

    public GradientEditorAttributes(GradientEditorObject owner) : base(owner, 2)
    { }

    protected override bool DrawOnTop
    {
      get
      {
        return true;
      }
    }
    
    #region --- methods ---

    protected override void ShowUi()
    {
      if (_form is not null)
      {
        return;
      }

      var control = new GradientControl();
      control.SetGradient(Owner.Gradient);
      // The owner's interaction is replaced, and a regular solution started, only when the control
      // hands out a different interaction object; layout is refreshed on every change.
      control.GradientChanged += (_, _) =>
      {
        if (!ReferenceEquals(Owner.Interaction, control.Interaction))
        {
          Owner.Interaction = control.Interaction;
          Owner.Document?.Solution.Start(Doc.SolutionMode.Regular);
        }
        Owner.OnLayoutChanged();
      };
      // Copies the control's visible range into the owner so the canvas preview shows the same
      // range as the window.
      control.ViewChanged += (_, _) =>
      {
        Owner.Parameter0 = control.Parameter0;
        Owner.Parameter1 = control.Parameter1;
        Owner.OnLayoutChanged();
      };
      _form = new Form()
      {
        Title = "Gradient Editor",
        ShowInTaskbar = false,
        ClientSize = new Size(800, 200),
        Content = control,
      };
      // Clearing the field on close lets the next ShowUi call open a fresh window.
      _form.Closed += (_, _) => _form = null;
      _form.Owner = Editor.ThisOrRhino;
      _form.Show();
    }

    /// <summary>
    /// Goes to whichever interaction the owner holds at the moment of the event, so grips dragged
    /// here act on the same object the window edits.
    /// </summary>
    protected override Response HostMouseDown(ResponseMouseArgs e)
    {
      return Owner.Interaction.Responder.MouseDown(e);
    }

    protected override Response HostMouseDrag(ResponseMouseArgs e)
    {
      return Owner.Interaction.Responder.MouseDrag(e);
    }

    protected override Response HostMouseUp(ResponseMouseArgs e)
    {
      return Owner.Interaction.Responder.MouseUp(e);
    }

    protected override Response HostMouseDoubleClick(ResponseMouseArgs e)
    {
      var canvas = UI.Editor.Instance?.Canvas;
      if (canvas is null)
      {
        return Response.Ignored;
      }
      // Taken before any edit, so the undo record holds the gradient as it was when editing began;
      // undoRecorded limits it to one record per inline session, added on the first input that
      // changes the interaction.
      var originalGradient = Owner.Gradient;
      var undoSnapshot = new GradientEditorObject.GradientEditorUndoAction(Owner);
      var undoRecorded = false;
      var text = originalGradient.ToString();
      canvas.ShowInlineEditor(Stack[3],
        text,
        (input) =>
        {
          var result = Parsing.Interpret.Gradient(Parsing.Fragments.Create(input, Parsing.Fragmentation.Default));
          if (!result.Success)
          {
            return result;
          }
          // A parsed gradient without an interaction is rejected, with the failure spanning the
          // whole input from 0 to Int32.MaxValue.
          var interaction = result.Value?.Interaction;
          if (interaction is null)
          {
            return Parsing.Result<G>.Fail(
              "Gradient cannot be edited inline.",
              input ?? String.Empty,
              0,
              Int32.MaxValue);
          }
          if (!ReferenceEquals(Owner.Interaction, interaction))
          {
            Owner.Interaction = interaction;
            if (!undoRecorded)
            {
              Owner.AddUndoRecord(new Undo.VerbNoun("Edit", "Gradient"), undoSnapshot);
              undoRecorded = true;
            }
          }

          return result;
        },
        () =>
        {
          // The second callback puts back the interaction that was current before the inline
          // editor opened, unless it is null or already in place.
          var original = originalGradient?.Interaction;
          if (original is not null && !ReferenceEquals(Owner.Interaction, original))
          {
            Owner.Interaction = original;
          }
        });

      return Response.Handled;
    }

    #endregion

    #region --- nested navigation ---

    MotionType INestedNavigation.MotionTypes
    {
      get
      {
        return MotionType.PanHorizontal | MotionType.Zoom;
      }
    }

    RectangleF INestedNavigation.MotionBoundary
    {
      get
      {
        return HostingBounds;
      }
    }

    bool INestedNavigation.BeginPan(PointF from, out Object state)
    {
      // The starting pair is stored as decimals, and each ContinuePan step computes from this
      // start state and the track.
      state = ((Decimal)Owner.Parameter0, (Decimal)Owner.Parameter1);
      return true;
    }

    bool INestedNavigation.ContinuePan(PointF from, Single dx, Single dy, Object state)
    {
      var originals = ((Decimal, Decimal))state;
      // Only the horizontal part of the drag is used; dy is ignored.
      var track = new Eto.Forms.TrackF(from, from.Move(dx, 0));

      originals = Eto.Forms.Movement.HorizontalLimitPan(HostingBounds, track, originals);
      Owner.Parameter0 = (Double)originals.Item1;
      Owner.Parameter1 = (Double)originals.Item2;

      return true;
    }

    bool INestedNavigation.BeginZoom(PointF from, out Object state)
    {
      state = ((Decimal)Owner.Parameter0, (Decimal)Owner.Parameter1);
      return true;
    }

    bool INestedNavigation.ContinueZoom(PointF from, Single dy, Object state)
    {
      var originals = ((Decimal, Decimal))state;
      // Only the vertical drag drives zoom.
      var track = new Eto.Forms.TrackF(from, from.Move(0, dy));

      originals = Eto.Forms.Movement.LimitZoom(HostingBounds, track, originals);
      Owner.Parameter0 = (Double)originals.Item1;
      Owner.Parameter1 = (Double)originals.Item2;

      return true;
    }

    #endregion

    #region --- overrides ---

    protected override void DrawHostedControl(Eto.Drawing.Context context, UI.Skinning.Skin skin, RectangleF bounds)
    {
      var interaction = Owner.Interaction;
      if (interaction is not null)
      {
        interaction.Parameter0 = Owner.Parameter0;
        interaction.Parameter1 = Owner.Parameter1;
        // The bounds are adjusted by half a unit on each side before the gradient is drawn, and
        // then the interface is drawn over it.
        interaction.Bounds = bounds.AdjustSides(-0.5f);
        interaction.DrawGradient(context);
        interaction.DrawInterface(context);
      }
    }

    #endregion
  }
}
