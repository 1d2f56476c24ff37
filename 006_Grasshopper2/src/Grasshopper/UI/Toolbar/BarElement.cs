using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;
namespace Grasshopper.UI.Toolbar
{
#pragma warning disable CA1063
#pragma warning disable 1591

  /// <summary>
  /// An instance of the <see cref="BarElement"/> class enumerates all visible types of toolbar
  /// elements F2 may use for any slotted toolbar.
  /// </summary>
  public abstract class BarElement : AbstractResponsive
  {
    /// <summary>
    /// Press values run from Popped (-1) to Pressed (2); drawing clips every animated value to that
    /// range, so values outside it are never shown.
    /// </summary>
    public const float Popped = -1.0f;
    public const float Level = 0.0f;
    public const float Pushed = 1.0f;
    public const float Pressed = 2.0f;
    /// <summary>
    /// Used as PushButton and PushOption width limits; DropButton sets its own limits from item
    /// widths.
    /// </summary>
    public const int StandardMinimum = 26;
    public const int StandardMaximum = 104;

    /// <summary>
    /// All four sub-element arrays share one length, fixed at construction; index i in each refers
    /// to the same piece.
    /// </summary>
    private readonly SlabF[] _subSlabs;
    private readonly float[] _subMotion;
    private readonly RectangleF[] _subBounds;
    private readonly Animated<float>[] _subAnimation;

    /// <summary>
    /// Initializes a new instance of the <see cref="BarElement"/> class.
    /// </summary>
    protected BarElement(IIcon? icon, Nomen nomen, int subElements)
    {
      Icon     = icon;
      Nomen    = nomen ?? Nomen.Empty;
      Enabled  = true;
      _subSlabs  = new SlabF[subElements];
      _subBounds = new RectangleF[subElements];
      _subAnimation = new Animated<float>[subElements];
      _subMotion = new float[subElements];
      // Each piece starts with a finished animation resting at Popped, so nothing animates on
      // first draw.
      for (int i = 0; i < subElements; i++)
        _subAnimation[i] = Animators.Finished(Popped, Duration.Brief, Motion.Linear);
    }

    /// <summary>
    /// Gets or sets the <see cref="Toolbar.Bar"/> containing this element.
    /// </summary>
    public Bar Bar { get; internal set; }

    /// <summary>
    /// Gets or sets a <see cref="bool"/> value indicating whether or not the element is currently enabled.
    /// </summary>
    public bool Enabled { get; set; }
    /// <summary>
    /// Bar must be assigned before this is called, as Bar.Enabled is read without a null check.
    /// </summary>
    protected bool IsEnabled() => Enabled && Bar.Enabled;

    /// <summary>
    /// Gets or sets the icon that is responsible for drawing the last piece within this element.
    /// </summary>
    public IIcon? Icon { get; }

    /// <summary>
    /// Gets the <see cref="Nomen"/> attached to this element.
    /// </summary>
    public Nomen Nomen { get; }

    /// <summary>
    /// Gets or sets the key-code of the shortcut key associated with this button.
    /// </summary>
    public Keys KeyCode { get; set; }

    /// <summary>
    /// Gets or sets the character associated with the key-code for this button.
    /// </summary>
    /// <remarks>Do not confuse with Grasshopper.Nomen</remarks>
    public char KeyChar { get; set; }

    /// <summary>
    /// Gets or sets a piece of text that describes the control-key interaction, for the
    /// purposes of displaying it in the user control surface.
    /// <para>The key info must describe the chord entry that is appropriate for Grasshopper.</para>
    /// </summary>
    public string? KeyInfo { get; set; }

    /// <summary>
    /// Gets or sets a colour that may take the place of the device colour when drawing this element.
    /// </summary>
    public Color? Colour { set { OnColour = value; OffColour = value; } }

    /// <summary>
    /// Gets or sets a colour that may take the place of the device colour when drawing
    /// this element. The colour set here is used for On status for elements that have
    /// exactly one on-off state.
    /// </summary>
    public Color? OnColour { get; set; }

    /// <summary>
    /// Gets or sets a colour that may take the place of <see cref="Bar.Colour"/> when drawing
    /// this element. The colour set here is used for Off status for elements that have
    /// exactly one on-off state.
    /// </summary>
    public Color? OffColour { get; set; }

    /// <summary>
    /// Gets the default on-colour used by Toolbar elements that don't otherwise request
    /// a specific device colour.
    /// </summary>
    protected static Color DefaultOnColour => SystemColors.Control;

    /// <summary>
    /// Gets the default off-colour used by Toolbar elements that don't otherwise request
    /// a specific device colour.
    /// </summary>
    protected static Color DefaultOffColour => SystemColors.Control.MoveTo(SystemColors.ControlText, 0.15f, false);

    /// <summary>
    /// Configure the element to range between certain width values.
    /// <para>Performing an instant layout operation on the parent control surface is
    /// recommended after setting size limits.</para>
    /// </summary>
    /// <param name="minimum">Must be 0 or more.</param>
    /// <param name="maximum">Must be at least as big as the <paramref name="minimum"/> value.</param>
    public void SetSizeLimits(int minimum, int maximum)
    {
      if (minimum < 0) throw new ArgumentException("Minimum width limit may not be negative.");
      if (maximum < minimum) throw new ArgumentException("Maximum width limit may not be less than Minimum.");
      // Rejecting int.MaxValue as minimum also rules it out as maximum, since maximum must be at
      // least the minimum.
      if (minimum == Int32.MaxValue) throw new ArgumentException("Minimum width limit may not be int.MaxValue.");
      MinimumWidth = minimum;
      MaximumWidth = maximum;
    }

    /// <summary>
    /// Gets the absolute minimum width that value this control. <br/>
    /// By default this value is <see cref="StandardMinimum"/>.
    /// </summary>
    public int MinimumWidth { get; private set; }

    /// <summary>
    /// Gets the maximum width that this control will take on. A wider control will be
    /// grow into its adjacent margins. <br/>
    /// By default this value is <see cref="StandardMaximum"/>.
    /// </summary>
    public int MaximumWidth { get; private set; }

    public RectangleF Bounds { get; internal set; }

    /// <summary>
    /// Yields the shapes computed by the last layout; before the first Draw every entry is a
    /// default rectangle and slab.
    /// </summary>
    internal IEnumerable<(RectangleF, SlabF)> SubElementShapes
    {
      get { for (int i = 0; i < _subBounds.Length; i++) yield return (_subBounds[i], _subSlabs[i]); }
    }

    /// <summary>
    /// Computes the bounds of a sub-element peice, and supports a derived element in having
    /// multiple pieces. By default, the default implementation simply returns the
    /// <paramref name="globalBounds"/> parameter.
    /// </summary>
    /// <param name="subElementIndex"></param>
    /// <param name="globalBounds">Global bounding box of the full element.</param>
    /// <returns>
    /// The sub-element bounding box.
    /// <para>Bounding boxes of sub-elements must not overlap.</para>
    /// </returns>
    protected virtual RectangleF SubElementBounds(int subElementIndex, RectangleF globalBounds) => globalBounds;

    /// <summary>
    /// Computes the corner-radii of a sub-element piece, and supports a derived element in
    /// having differentiated corner-radii for individual pieces. By default, the default
    /// implementation simply returns radii determined by the chapter adjacency of the
    /// calling element.
    /// </summary>
    protected virtual CornerRadii SubElementRadii(int subElementIndex, RectangleF globalBounds)
    {
      var bar = Bar;
      if (bar is null)
      {
        var st = BarStyle.Default;
        // Without a bar the default style is used, but the neighbour checks still read Bar, so
        // callers should expect this path to need a bar too.
        int left  = NeighbourToTheLeft()  ? st.SmallRadius : st.LargeRadius;
        int right = NeighbourToTheRight() ? st.SmallRadius : st.LargeRadius;
        return new CornerRadii(left, left, right, right);
      }
      else
      {
        // Edges that touch a same-chapter neighbour get the small radius so adjacent buttons read
        // as one group; outer edges get the large radius.
        int left  = NeighbourToTheLeft()  ? bar.Style.SmallRadius : bar.Style.LargeRadius;
        int right = NeighbourToTheRight() ? bar.Style.SmallRadius : bar.Style.LargeRadius;
        return new CornerRadii(left, left, right, right);
      }
    }

    /// <summary>
    /// Adds a new target to the running animation rather than jumping, so the press state eases in
    /// over the animation duration.
    /// </summary>
    protected void Animate(int subElementIndex, float value) => _subAnimation[subElementIndex] += value;

    public override Response RespondToMouseDown(MouseEventArgs e)
    {
      // Disabled elements skip hit-testing and fall back to the base response.
      if (Bar.Enabled && Enabled)
        for (int i = 0; i < _subBounds.Length; i++)
          if (_subBounds[i].Contains(e.Location, 0f))
            return RespondToMouseDown(e, i);
      // Reached when enabled but the point falls in no sub-element, such as a gap between pieces.
      return base.RespondToMouseDown(e);
    }
    protected abstract Response RespondToMouseDown(MouseEventArgs e, int subElementIndex);

    public void Draw(Context context)
    {
      if (Bounds.IsEmpty)
        return;
      // Drawing needs the bar for radii and enabled state, so an unattached element draws nothing.
      if (Bar is null)
        return;

      PreDraw(context);
      // Layout must run before drawing because DrawSubElements reads the motion and slabs stored
      // here.
      LayoutSubElements(context);
      DrawSubElements(context);
    }

    private void LayoutSubElements(Context context)
    {
      for (int i = 0; i < _subBounds.Length; i++)
      {
        RectangleF bnds = SubElementBounds(i, Bounds);
        _subBounds[i]   = bnds;

        // The slab grows downward as it rises: at v = -1 (Popped) the top moves up 1 and the
        // height grows by 3; at v = 2 (Pressed) there is no offset or extra height.
        float v = context.Animate(_subAnimation[i]).Clip(Popped, Pressed);
        _subMotion[i]   = v;
        float h = Pressed - v;
        bnds.Y      += v;
        bnds.Height += h;
        // Radii are taken from the full element bounds, not the sub-element bounds.
        var radii = SubElementRadii(i, Bounds);
        _subSlabs[i] = new SlabF(bnds, h, radii);
      }
    }
    private void DrawSubElements(Context context)
    {
      var onColour  = OnColour  ?? DefaultOnColour;
      var offColour = OffColour ?? DefaultOffColour;
      for (int i = 0; i < _subSlabs.Length; i++)
      {
        // Colour blend: motion 0.5 gives q = 0.5, halfway from off to on colour; Popped (-1) clips
        // to 0 and Pressed (2) clips to 1.
        float q      = _subMotion[i] / Pushed;
        var   colour = offColour.MoveTo(onColour, q.Clip(0.0f, 1.0f), darken: true);
        var   shade  = new Shade(colour,
                                 text: colour.Darken(0.7f),
                                 outline: colour.Contrast(0.8f));
        // Disabled elements keep their shade but get a hatched overlay drawn over them.
        if (!IsEnabled())
          shade = shade.WithOverlay(FillDescription.Hatched(new Color(0.8f, 0.8f, 0.8f, 0.4f),
                                                            new Color(0.5f, 0.5f, 0.5f, 0.5f),
                                                            thickness: 0.5f));
        DrawSubElement(context, i, _subSlabs[i], shade);
      }
    }
    protected abstract void DrawSubElement(Context context, int index, SlabF slab, Shade shade);

    protected virtual void PreDraw(Context context) { }

    protected bool NeighbourToTheLeft()
    {
      var bar = Bar;
      int index = bar.IndexOf(this);
      // Index 0 has no left neighbour and -1 means not in the bar; both count as no neighbour.
      if (index < 1)
        return false;
      var neighbour = bar[index - 1];
      // A spacer always breaks a group, even between elements of the same chapter.
      if (neighbour is Spacer)
        return false;
      if (String.Equals(this.Nomen.Chapter, neighbour.Nomen.Chapter, StringComparison.Ordinal))
        return true;
      return false;
    }
    protected bool NeighbourToTheRight()
    {
      var bar = Bar;
      int index = bar.IndexOf(this);
      // The last element, or one not in the bar, has no right neighbour.
      if (index < 0 || index >= bar.Count - 1)
        return false;
      var neighbour = bar[index + 1];
      if (neighbour is Spacer)
        return false;
      if (String.Equals(this.Nomen.Chapter, neighbour.Nomen.Chapter, StringComparison.Ordinal))
        return true;
      return false;
    }
  }
}
