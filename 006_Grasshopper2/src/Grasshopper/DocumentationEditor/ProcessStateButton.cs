/*
 * A custom-drawn control that shows a documentation ProcessState as a coloured, labelled box and
 * lets the user change it through its context menu, which OnMouseDown also opens on a primary
 * click. Each menu command writes the State property. The setter ignores unchanged values and
 * otherwise repaints and raises ProcessStateChanged. Hover tracking only changes how dark the
 * border is drawn.
 */
using System;
using System.Runtime.CompilerServices;

using Eto.Drawing;
using Eto.Forms;

using Grasshopper.Extensions;

namespace Grasshopper.DocumentationEditor
{
  internal sealed class ProcessStateButton : Drawable
  {
    private DocumentationPlatform.ProcessState _state;
    /// <summary>
    /// True while the pointer is over the control; OnPaint reads it to shade the border.
    /// </summary>
    private bool _hover;

    public event EventHandler<EventArgs> ProcessStateChanged;

    public ProcessStateButton()
    {
      // Assigned to the field rather than the property, so construction raises no
      // ProcessStateChanged.
      _state = DocumentationPlatform.ProcessState.Finished;

      Height = 24;

      ToolTip = "Set the process state of this documentation content";

      Paint += OnPaint;
      MouseDown += OnMouseDown;
      MouseEnter += OnMouseEnter;
      MouseLeave += OnMouseLeave;

      // Six items, one per assignable state; Create is not offered here, so it can only be set
      // through the State setter.
      ContextMenu contextMenu = new ContextMenu
      {
        Items =
        {
          new ButtonMenuItem
          {
            Text = "Write",
            Command = new Command(AssignWrite),
            ToolTip = "Someone is working on this content, do not modify it without their consent."
          },

          new ButtonMenuItem
          {
            Text = "Proof",
            Command = new Command(AssignProof),
            ToolTip = "This content is being proofread by someone other than the author."
          },

          new ButtonMenuItem
          {
            Text = "Review",
            Command = new Command(AssignReview),
            ToolTip = "This content needs to be reviewed for superficial mistakes."
          },

          new ButtonMenuItem
          {
            Text = "Finished",
            Command = new Command(AssignFinished),
            ToolTip = "This content is complete and ought not be touched unless someone finds a mistake."
          },

          new ButtonMenuItem
          {
            Text = "Rewrite",
            Command = new Command(AssignRewrite),
            ToolTip = "This content is being rewritten by the author due to proofing comments."
          },

          new ButtonMenuItem
          {
            Text = "Postpone",
            Command = new Command(AssignPostpone),
            ToolTip = "This content hit a snag and further work on it has been postponed lest it gums up the works."
          },
        }
      };

      ContextMenu = contextMenu;
    }

    private void AssignWrite(object sender, EventArgs e)
    {
      State = DocumentationPlatform.ProcessState.Write;
    }

    private void AssignProof(object sender, EventArgs e)
    {
      State = DocumentationPlatform.ProcessState.Proof;
    }

    private void AssignReview(object sender, EventArgs e)
    {
      State = DocumentationPlatform.ProcessState.Review;
    }

    private void AssignRewrite(object sender, EventArgs e)
    {
      State = DocumentationPlatform.ProcessState.Rewrite;
    }

    private void AssignFinished(object sender, EventArgs e)
    {
      State = DocumentationPlatform.ProcessState.Finished;
    }

    private void AssignPostpone(object sender, EventArgs e)
    {
      State = DocumentationPlatform.ProcessState.Postpone;
    }

    public DocumentationPlatform.ProcessState State
    {
      get => _state;
      set
      {
        // Setting the current value again does nothing: no repaint and no event.
        if (_state == value) return;
        _state = value;

        Invalidate();
        // Raised after the field is updated, so handlers that read State get the new value.
        ProcessStateChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    private void OnMouseLeave(object sender, MouseEventArgs e)
    {
      _hover = false;
      Invalidate();
    }

    private void OnMouseEnter(object sender, MouseEventArgs e)
    {
      _hover = true;
      Invalidate();
    }

    private void OnMouseDown(object sender, MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary)
      {
        ContextMenu.Show(this);
      }
    }

    private void OnPaint(object sender, PaintEventArgs e)
    {
      // A disabled button draws as a blank area, with no state colour, label or border.
      if (!Enabled)
      {
        e.Graphics.Clear(BackgroundColor);
        return;
      }

      // Background and text colours come from the state's Palette.
      var (back, fore) = State.Palette();
      e.Graphics.Clear(back);

      // The label is the enum name, placed 5 pixels from the left and centred vertically at Height
      // / 2 (12 for the default height of 24).
      e.Graphics.DrawAnchoredText(SystemFonts.Label(), fore, State.ToString(), TextAnchor.CentreLeft, new PointF(5.0f, Height / 2));

      // Scales the background into a darker border, darker still while hovered: a back colour of
      // (0.8, 0.6, 0.4) gives (0.32, 0.24, 0.16) on hover and (0.56, 0.42, 0.28) otherwise.
      float mod = _hover ? 0.4f : 0.7f;

      var border = new Color(back.R * mod, back.G * mod, back.B * mod, 1.0f);

      // Width - 1 and Height - 1 keep the outline's right and bottom edges inside the control.
      e.Graphics.DrawRectangle(border, new RectangleF(0.0f, 0.0f, Width - 1.0f, Height - 1.0f));
    }
  }
}
