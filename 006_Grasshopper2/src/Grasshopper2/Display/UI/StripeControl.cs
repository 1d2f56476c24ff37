/*
 * Holds one surface-styling choice (flat, thin diagonal hatching or wide diagonal hatching) for
 * one of four surface kinds, and supplies its label, help text and value text. IconBox splits the
 * inner area into three side-by-side boxes, one per style, and MouseMove hit-tests the mouse
 * against them to pick a style. MouseDown saves the current Stripe before delegating to MouseMove,
 * so MouseCancel can restore it; a drag therefore has to begin with MouseDown. Adopt copies
 * another control's Stripe only when this one is still Unset.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Display.UI
{
  internal sealed class StripeControl : GuiseControl
  {
    public StripeControl(GuiseIndex index, bool active, Stripe hatching) : base(index, active)
    {
      Stripe = hatching;
    }

    public Stripe Stripe { get; set; }

    #region Adopt
    public override void Adopt(GuiseControl source)
    {
      // An explicit choice here is never overwritten; only an Unset value is filled from the
      // source.
      if (Stripe == Stripe.Unset && source is StripeControl specSource)
        Stripe = specSource.Stripe;
    }
    #endregion

    public RectangleF IconBox(Stripe stripe)
    {
      var inner = Inner.AdjustSides(-2, -2);
      float left, right;
      switch (stripe)
      {
        case Stripe.Unset:
        case Stripe.Flat:
          left = inner.Left;
          // The int casts snap box edges to whole units; if the third point's X is 40.7, the edge
          // becomes 40 for both Flat's right and Thin's left, so neighbouring boxes share one
          // edge.
          right = (int)                                            inner.PointAt(0.33333f, 0).X;
          break;
        case Stripe.Thin:
          left = (int)                                             inner.PointAt(0.33333f, 0).X;
          right = (int)                                            inner.PointAt(0.66666f, 0).X;
          break;
        case Stripe.Wide:
          left = (int)                                             inner.PointAt(0.66666f, 0).X;
          right = inner.Right;
          break;
        default:
          // Any other value gets an empty box, which MouseMove never matches.
          return RectangleF.Empty;
      }


      return RectangleF.FromSides(left, inner.Top, right, inner.Bottom);
    }

    public override string Info
    {
      get
      {
        switch (Index.Property)
        {
          case GuiseProp.PlanarNaturalStripe:
            return $"Flat Surface Styling";
          case GuiseProp.CurvedNaturalStripe:
            return $"Curved Surface Styling";
          case GuiseProp.PlanarTrimmedStripe:
            return $"Flat Trimmed Surface Styling";
          case GuiseProp.CurvedTrimmedStripe:
            return $"Curved Trimmed Surface Styling";
        }
        return "????";
      }
    }

    public override string Message
    {
      get
      {
        var sel = string.Empty;
        // The leading space in sel lets one template read either "styling of planar..." or
        // "styling of selected planar...".
        if (Index.IsSelected)
          sel = $" selected";
        switch (Index.Property)
        {
          case GuiseProp.PlanarNaturalStripe:
            return $"Specify the styling of{sel} planar untrimmed surfaces.";
          case GuiseProp.CurvedNaturalStripe:
            return $"Specify the styling of{sel} curved untrimmed surfaces.";
          case GuiseProp.PlanarTrimmedStripe:
            return $"Specify the styling of{sel} planar trimmed surfaces.";
          case GuiseProp.CurvedTrimmedStripe:
            return $"Specify the styling of{sel} curved trimmed surfaces.";
        }
        return $"???? ????";
      }
    }

    public override string Value
    {
      get
      {
        switch (Stripe)
        {
          case Stripe.Unset:
          case Stripe.Flat:
            return "Flat styling";
          case Stripe.Thin:
            return "Thin diagonal hatching";
          case Stripe.Wide:
            return "Wide diagonal hatching";
        }
        return "????";
      }
    }

    /// <summary>
    /// Stripe as it was when the drag began, used by MouseCancel.
    /// </summary>
    Stripe _stripeOrigin;

    public bool MouseDown(PointF mouse)
    {
      _stripeOrigin = Stripe;
      return MouseMove(mouse);
    }

    public bool MouseMove(PointF mouse)
    {
      // Stays Unset when the mouse is outside all three boxes, so the method returns false and
      // leaves Stripe unchanged.
      var newStripe = Stripe.Unset;
      foreach (var stripe in new[] { Stripe.Flat, Stripe.Thin, Stripe.Wide })
      {
        var box = IconBox(stripe);
        if (box.Contains(mouse))
        {
          newStripe = stripe;
          break;
        }
      }

      if (newStripe == Stripe.Unset)
        return false;

      if (newStripe != Stripe)
      {
        Stripe = newStripe;
        // Returns true only when the pick actually changed Stripe.
        return true;
      }

      return false;
    }

    public bool MouseCancel()
    {
      // Returns true only when reverting to the saved style changed Stripe.
      if (Stripe != _stripeOrigin)
      {
        Stripe = _stripeOrigin;
        return true;
      }
      else
        return false;
    }
  }
}
