/*
 * Draws the process state of a term, spec or topic as a coloured label and lets the writer change
 * it. A primary mouse press opens the context menu, and each menu command sets State. Setting
 * State repaints the control and raises ProcessStateChanged, but only when the value differs; this
 * holds whether it is set from the menu or from code. Painting takes its backdrop and text colours
 * from the state's palette, and the outline turns darker while the pointer is over the control.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using DocumentationPlatform;

namespace Grasshopper2.DocumentationEditor
{
  /// <summary>A drop list for picking the ProcessState of a term, spec or topic.</summary>
  internal sealed class ProcessStateButton : Drawable
  {
    #region Events

    /// <summary>The state has been changed by the writer.</summary>
    public event EventHandler<EventArgs> ProcessStateChanged;

    #endregion

    #region Fields

    /// <summary>
    /// Starts as Finished and is changed only through State, so the field, the repaint and the
    /// event stay in step.
    /// </summary>
    private ProcessState _state;
    /// <summary>
    /// Set by the mouse enter and leave handlers, and read only to choose how bright the outline
    /// is.
    /// </summary>
    private bool _hover;

    #endregion

    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="ProcessStateButton"/> class.</summary>
    public ProcessStateButton()
    {
      _state=ProcessState.Finished;

      // The text is anchored at Height/2, so at this height it sits 12 pixels down.
      Height=24;
      ToolTip="Set the process state of this documentation content";

      Paint+=OnPaint;
      MouseDown+=OnMouseDown;
      MouseEnter+=OnMouseEnter;
      MouseLeave+=OnMouseLeave;

      ContextMenu=new ContextMenu
      {
        Items=
        {
          new ButtonMenuItem{Text="Write", Command=new Command(AssignWrite), ToolTip="Someone is working on this content, do not modify it without their consent."},
          new ButtonMenuItem{Text="Proof", Command=new Command(AssignProof), ToolTip="This content is being proofread by someone other than the author."},
          new ButtonMenuItem{Text="Review", Command=new Command(AssignReview), ToolTip="This content needs to be reviewed for superficial mistakes."},
          new ButtonMenuItem{Text="Finished", Command=new Command(AssignFinished), ToolTip="This content is complete and ought not be touched unless someone finds a mistake."},
          new ButtonMenuItem{Text="Rewrite", Command=new Command(AssignRewrite), ToolTip="This content is being rewritten by the author due to proofing comments."},
          new ButtonMenuItem{Text="Postpone", Command=new Command(AssignPostpone), ToolTip="This content hit a snag and further work on it has been postponed lest it gums up the works."}
        }
      };
    }

    #endregion

    /// <summary>
    /// Each handler goes through State, so picking the state that is already shown does nothing.
    /// </summary>
    private void AssignWrite(object sender,EventArgs e) {State=ProcessState.Write;}
    private void AssignProof(object sender,EventArgs e) {State=ProcessState.Proof;}
    private void AssignReview(object sender,EventArgs e) {State=ProcessState.Review;}
    private void AssignRewrite(object sender,EventArgs e) {State=ProcessState.Rewrite;}
    private void AssignFinished(object sender,EventArgs e) {State=ProcessState.Finished;}
    private void AssignPostpone(object sender,EventArgs e) {State=ProcessState.Postpone;}

    #region Properties

    /// <summary>Get or set the displayed process state.</summary>
    public ProcessState State
    {
      get {return _state;}
      set
      {
        // This early return stops a repeated value from repainting or raising the event.
        if (_state==value)
          return;

        _state=value;
        Invalidate();

        // Raised after the field is set, so handlers that read State get the new value.
        ProcessStateChanged?.Invoke(this,EventArgs.Empty);
      }
    }

    #endregion

    private void OnMouseLeave(object sender,MouseEventArgs e) {_hover=false; Invalidate();}
    private void OnMouseEnter(object sender,MouseEventArgs e) {_hover=true; Invalidate();}

    private void OnMouseDown(object sender,MouseEventArgs e)
    {
      if (e.Buttons==MouseButtons.Primary)
        ContextMenu.Show(this);
    }

    private void OnPaint(object sender,PaintEventArgs e)
    {
      // A disabled control shows only its background, with no text or outline.
      if (!Enabled)
      {
        e.Graphics.Clear(BackgroundColor);
        return;
      }

      (Color back,Color text)=State.Palette();

      //Main backdrop
      e.Graphics.Clear(back);

      //Text
      e.Graphics.DrawAnchoredText(OsFonts.Label(), text, State.ToString(), TextAnchor.CentreLeft, new PointF(5,Height/2));

      // The outline is the backdrop scaled per channel: a channel of 0.8 becomes 0.32 under hover
      // and 0.56 otherwise.
      float outlineBrightness=_hover ? 0.4f : 0.7f;
      Color outline=new Color(back.R*outlineBrightness,back.G*outlineBrightness,back.B*outlineBrightness);
      // Drawing to Width-1 and Height-1 keeps the one-pixel outline inside the control's bounds.
      e.Graphics.DrawRectangle(outline,new RectangleF(0,0,Width-1,Height-1));
    }
  }
}
