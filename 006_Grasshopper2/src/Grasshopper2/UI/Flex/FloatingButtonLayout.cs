/*
 * Works out where each floating button is drawn on every frame. PerformLayout first sizes each
 * button from its size animation. It then stacks corner buttons outward along the edges of the
 * rail rectangle and centres anchored buttons on their mapped anchor points. Last, it sets
 * occlusion animation targets so that buttons outside the rail, or overlapping an earlier button,
 * shrink away. Bounds are rebuilt from scratch on each call, so the result depends only on the
 * current animated sizes and on the order of the array, where a lower index takes precedence.
 */
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.Flex
{
  /// <summary>
  /// Manages logic for positioning corner badges, ensuring they're laid out correctly and
  /// do not interfere with other floating buttons.
  /// </summary>
  internal sealed class FloatingButtonLayout
  {
    public const int ButtonThickness  = 1;
    public const int ButtonSizeHalf   = ButtonSize / 2;
    public const int ButtonSize       = 24;
    public const int Growth           = 2;

    private readonly FloatingButton[] _buttons;

    public FloatingButtonLayout(IFlexControl control, RectangleF rail, FloatingButton[] buttons)
    {
      _buttons = buttons ?? throw new ArgumentNullException(nameof(buttons));

      Control = control ?? throw new ArgumentNullException(nameof(control));
      Rail = rail;
    }

    RectangleF Rail { get; }
    IFlexControl Control { get; }

    /// <summary>
    /// Yields the buttons of one position in array order, which is also the order in which the
    /// stack passes lay them out from the corner outward.
    /// </summary>
    IEnumerable<FloatingButton> Buttons(FloatingPosition position)
    {
      for (int i = 0; i < _buttons.Length; ++i)
      {
        if (_buttons[i].Position == position)
          yield return _buttons[i];
      }

      yield break;
    }

    public void PerformLayout(ControlGraphics graphics)
    {
      if (_buttons.Length == 0)
        return;

      ComputeSizes(graphics);
      PerformStackLayout();
      PerformAnchoredLayout();
      PerformOcclusionLogic();
    }

    private void ComputeSizes(ControlGraphics graphics)
    {
      for (int i = 0; i < _buttons.Length; ++i)
      {
        var button = _buttons[i];
        float size = Control.Animate(button.SizeUx);

        // A closing button whose size animation has reached zero is marked Closed here, which
        // raises its StateChanged event; it still takes part in the rest of this layout pass.
        if (button.State == FloatingState.Closing && size.Equals(0f))
          button.State = FloatingState.Closed;
        
        // Bounds are rebuilt around the origin each call, one unit taller than wide. The later
        // passes only move them by relative offsets, so sizing must run first.
        var span = RectangleF.FromCenter(new PointF(0, 0), new SizeF(size, size + 1));
        button.BoundsUx = span;
        button.MarginUx = span.AdjustSides(Growth);
      }
    }

    private void PerformStackLayout()
    {
      PerformStackLayoutTopLeft();
      PerformStackLayoutTopRight();
      PerformStackLayoutBottomLeft();
      PerformStackLayoutBottomRight();
    }

    private void PerformStackLayoutTopLeft()
    {
      var origin = Rail.TopLeft;
      var extent = new RectangleF(origin, SizeF.Empty);

      // The origin starts half a button plus Growth (12 + 2 = 14) outward from the corner. Each
      // button's margin left edge is placed at the origin, and the next button starts where that
      // margin ends, so neighbours abut margin to margin.
      origin.X -= ButtonSize * 0.5f + Growth;

      foreach (var button in Buttons(FloatingPosition.TopLeft))
      {
        button.PositionToRightOf(origin);

        extent.Union(button.MarginUx);
        origin.X = button.MarginUx.Right;
      }
    }

    private void PerformStackLayoutTopRight()
    {
      var origin = Rail.TopRight;
      var extent = new RectangleF(origin, SizeF.Empty);

      // This mirrors the left-hand stacks: the origin moves right and buttons are chained leftward
      // by their margin left edges.
      origin.X += ButtonSize * 0.5f + Growth;

      foreach (var button in Buttons(FloatingPosition.TopRight))
      {
        button.PositionToLeftOf(origin);

        extent.Union(button.MarginUx);
        origin.X = button.MarginUx.Left;
      }
    }

    private void PerformStackLayoutBottomLeft()
    {
      var origin = Rail.BottomLeft;
      var extent = new RectangleF(origin, SizeF.Empty);

      origin.X -= ButtonSize * 0.5f + Growth;

      foreach (var button in Buttons(FloatingPosition.BottomLeft))
      {
        button.PositionToRightOf(origin);

        extent.Union(button.MarginUx);
        origin.X = button.MarginUx.Right;
      }
    }

    private void PerformStackLayoutBottomRight()
    {
      var origin = Rail.BottomRight;
      var extent = new RectangleF(origin, SizeF.Empty);

      origin.X += ButtonSize * 0.5f + Growth;

      foreach (var button in Buttons(FloatingPosition.BottomRight))
      {
        button.PositionToLeftOf(origin);

        extent.Union(button.MarginUx);
        origin.X = button.MarginUx.Left;
      }
    }

    private void PerformAnchoredLayout()
    {
      foreach (var button in Buttons(FloatingPosition.Anchored))
      {
        // Anchors are held in content coordinates and are mapped to control coordinates on every
        // layout pass.
        var center = Control.Map(button.Anchor, CoordinateSystem.Content, CoordinateSystem.Control);
        var span = button.BoundsUx;

        // Only the centre moves; the animated size set in ComputeSizes is kept.
        span = RectangleF.FromCenter(center, span.Size);
        
        button.BoundsUx = span;
        button.MarginUx = span.AdjustSides(Growth);
      }
    }

    private void PerformOcclusionLogic()
    {
      // Nulling an entry in this copy removes a button from later stages, so it can no longer
      // occlude others, while the shared array stays unchanged.
      var candidates = _buttons.Duplicate();

      // Stage 1: Hide buttons that are in a closing or hidden state
      for (int i = 0; i < candidates.Length; ++i)
      {
        switch (candidates[i].State)
        {
          case FloatingState.Hiding:
          case FloatingState.Hidden:
          case FloatingState.Closing:
          case FloatingState.Closed:
            // The occlusion target here is full scale, because these buttons shrink through their
            // size animation instead.
            candidates[i].OcclusionUx += 1.00f;
            candidates[i] = null;
            break;
        }
      }

      // Stage 1: Hide buttons which are fully outside the rail rectangle
      var rail = Rail.AdjustSides(1);

      for (int i = 0; i < candidates.Length; ++i)
      {
        if (candidates[i] is null)
          continue;

        if (!rail.Contains(candidates[i].BoundsUx.Center, 0f))
        {
          // A target of zero makes Draw scale the bounds down toward nothing.
          candidates[i].OcclusionUx += 0.00f;
          candidates[i] = null;
        }
        else if (i == 0)
        {
          // Index 0 is skipped by both collision loops, which stop at 1, so only the rail test can
          // occlude it.
          candidates[i].OcclusionUx += 1.00f;
        }
      }

      // Stage 2: Occlude backwards, layering colliding anchored buttons. Note we count down to 1,
      // not 0, since 0 is the top-most button which will always be displayed.

      for (int i = candidates.Length - 1; i > 0; --i)
      {
        var button = candidates[i];

        if (button?.Position != FloatingPosition.Anchored)
          continue;

        bool collides = false;

        for (int j = 0; j < i; ++j)
        {
          var up = candidates[j];

          if (up is null)
            continue;

          // An anchored button is tested against every earlier surviving candidate, including
          // corner buttons, and the earlier index wins. For example, if the margins of buttons 0
          // and 2 overlap, button 2 is driven to zero while button 0 stays.
          if (up.MarginUx.Intersects(button.MarginUx))
          {
            collides = true;
            break;
          }
        }

        if (collides)
        {
          button.OcclusionUx += 0.00f;
          candidates[i] = null;
        }
        else
        {
          button.OcclusionUx += 1.00f;
        }
      }

      // Stage 3: Check all other buttons for collisions
      for (int i = _buttons.Length - 1; i > 0; --i)
      {
        var button = candidates[i];

        // Anchored buttons are ignored on both sides here, so corner buttons never yield to
        // anchored ones.
        if (button is null || button.Position == FloatingPosition.Anchored)
          continue;

        bool collides = false;

        for (int j = 0; j < i; ++j)
        {
          var up = candidates[j];

          if (up is null || up.Position == FloatingPosition.Anchored)
            continue;

          if (up.MarginUx.Intersects(button.MarginUx))
          {
            collides = true;
            break;
          }
        }

        if (collides)
        {
          button.OcclusionUx += 0.00f;
          candidates[i] = null;
        }
        else
        {
          button.OcclusionUx += 1.00f;
        }
      }
    }
  }
}
