/*
 * Builds a small clickable icon that heads the preview-style editors for one kind of geometry and
 * lets the user reset those styles. Each static factory pairs an icon name and a Nomen text with a
 * "standard" and a "selected" editor control. It wraps both controls in four closures that call
 * LoadNew with either a GrasshopperDefault style or null. Moving the mouse over the 24-pixel icon
 * box sets a hover flag, which repaints a yellow highlight. A mouse press while that flag is set
 * opens a context menu whose items run the four closures.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Defaults;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Tooltip;
using System;

namespace Grasshopper.Preview.UI
{
  /// <summary>
  /// A fixed 32 by 32 FlexControl that draws one icon and exposes reset actions for a pair of style
  /// editors. Instances come only from the factories below.
  /// </summary>
  internal sealed class SemblanceLabel : FlexControl
  {
    /// <summary>
    /// Private, so every instance is built through a factory. The four actions are only stored here
    /// and run later from the context menu.
    /// </summary>
    private SemblanceLabel(IIcon icon, Nomen nomen, Action standardDefault, Action standardUnset, Action selectedDefault, Action selectedUnset)
    {
      Width = 32;
      Height = 32;
      AllowPan = false;
      AllowZoom = false;
      AllowDrop = false;
      Icon = icon;
      Nomen = nomen;
      StandardToDefault = standardDefault;
      StandardToUnset = standardUnset;
      SelectedToDefault = selectedDefault;
      SelectedToUnset = selectedUnset;
      Draw += DrawHandler;
      // The tooltip is shown on hover anywhere over the control, because this handler does not
      // test MouseOver. The menu, by contrast, opens only inside the icon box.
      MouseHover += (_, __) => Frame.Show(Icon, Nomen.Name, Nomen.Info);
      MouseMove += MouseMoveHandler;
      MouseDown += MouseDownHandler;
      MouseLeave += MouseLeaveHandler;
    }

    /// <summary>
    /// Backing field for MouseOver. Write it only through the property, or the control will not
    /// repaint.
    /// </summary>
    private bool _mouseOver;

    #region Properties
    public IIcon Icon { get; }
    public Nomen Nomen { get; }
    /// <summary>
    /// Reset callbacks built by the factories. None of them is called anywhere except from the menu
    /// items in MouseDownHandler.
    /// </summary>
    private Action StandardToDefault { get; }
    private Action StandardToUnset { get; }
    private Action SelectedToDefault { get; }
    private Action SelectedToUnset { get; }
    private bool MouseOver
    {
      get => _mouseOver;
      set
      {
        // Returns early when the state is unchanged, so the many mouse-move events only repaint
        // when the pointer actually crosses the icon box edge.
        if (value == _mouseOver) return;
        _mouseOver = value;
        Invalidate();
      }
    }
    #endregion

    #region Handlers
    private void MouseMoveHandler(object sender, MouseEventArgs e)
    {
      // With Width 32, IconBox spans x 4 to 28 and y 2 to 26. A pointer at (30, 10) therefore
      // clears the flag and removes the highlight, even though it is still inside the control.
      MouseOver = IconBox.Contains(e.Location);
    }

    private void MouseDownHandler(object sender, MouseEventArgs e)
    {
      // Only the hover flag is tested and the mouse button is not, so any button pressed over the
      // icon box opens the menu.
      if (!MouseOver) return;

      // The menu is rebuilt on every press. The item tooltips read Nomen.Name at that moment, and
      // each item's lambda calls one of the stored actions.
      var menu = new ContextMenu();
      menu.AddLabel("Standard");
      menu.AddItem(Cmd.Create("Revert to Default", $"Revert the standard {Nomen.Name} to the Grasshopper default styling.", (_, __) => StandardToDefault()));
      menu.AddItem(Cmd.Create("Revert to Unset", $"Revert the standard {Nomen.Name} to fully inherited settings.", (_, __) => StandardToUnset()));
      menu.AddSeparator();
      menu.AddLabel("Selected");
      menu.AddItem(Cmd.Create("Revert to Default", $"Revert the selected {Nomen.Name} to the Grasshopper default styling.", (_, __) => SelectedToDefault()));
      menu.AddItem(Cmd.Create("Revert to Unset", $"Revert the selected {Nomen.Name} to fully inherited settings.", (_, __) => SelectedToUnset()));
      menu.Show(this);
    }

    private void MouseLeaveHandler(object sender, MouseEventArgs e)
    {
      // Without this reset, the highlight would stay lit after the pointer leaves, because no
      // further move events arrive to clear it.
      MouseOver = false;
    }
    #endregion

    #region Drawing
    /// <summary>
    /// Recomputed from the current Width each time, so the box stays centred horizontally. Width /
    /// 2 uses integer division: a width of 33 gives 16 - 12 = 4, the same x as a width of 32.
    /// </summary>
    private RectangleF IconBox => new RectangleF(Width / 2 - 12, 2, 24, 24);
    private void DrawHandler(object sender, ControlDrawEventArgs e)
    {
      var box = IconBox;
      // This colour is later handed to the icon as the colour it sits on. It is the control's
      // background normally and Yellow2 while hovered, so the icon draws against the right
      // backdrop.
      var color = BackgroundColor;
      if (MouseOver)
      {
        color = OpenColor.Yellow2;
        // The filled and outlined rectangle is the icon box passed through AdjustSides(2), drawn
        // before the icon so the icon paints on top of it.
        e.Graphics.Control.FillRectangle(color, box.AdjustSides(2));
        e.Graphics.Control.DrawRectangle(OpenColor.Yellow9, box.AdjustSides(2));
      }
      // If no icon was found, only the hover highlight is drawn.
      if (Icon != null)
      {
        // An IconContext is built for the graphics of this paint event, holding the icon box and
        // the background colour chosen above.
        var iconCtx = new IconContext(Context.CreateFromGraphics(e.Graphics.Control), IconBox, color);
        Icon.Draw(iconCtx);
      }
    }
    #endregion

    #region Factories
    /// <summary>
    /// In every factory, "Default" loads the matching GrasshopperDefault style into the control and
    /// "Unset" loads null, which the menu describes as fully inherited settings. The controls are
    /// captured by the closures rather than checked here, so a null control fails only when its
    /// menu item is chosen.
    /// </summary>
    public static SemblanceLabel CreatePoints(PointSemblanceControl standard, PointSemblanceControl selected)
    {
      var icon = AbstractIcon.FromName("PointSemblance");
      var nomen = new Nomen("Point Preview", "Points are drawn using a colour, a size, and a symbol. Each of these three properties may either be inherited or overridden.");
      return new SemblanceLabel(icon, nomen,
        () => standard.LoadNew(GrasshopperDefault.Standard.Points),
        () => standard.LoadNew(null),
        () => selected.LoadNew(GrasshopperDefault.Selected.Points),
        () => selected.LoadNew(null));
    }

    /// <summary>
    /// Curves use the CurveSemblanceControl pair with the Curves defaults for the standard and
    /// selected state.
    /// </summary>
    public static SemblanceLabel CreateCurves(CurveSemblanceControl standard, CurveSemblanceControl selected)
    {
      var icon = AbstractIcon.FromName("CurveSemblance");
      var nomen = new Nomen("Curve Preview", "Curves are drawn using a colour, a width, and a dash pattern. Each of these three properties may either be inherited or overridden.");
      return new SemblanceLabel(icon, nomen,
        () => standard.LoadNew(GrasshopperDefault.Standard.Curves),
        () => standard.LoadNew(null),
        () => selected.LoadNew(GrasshopperDefault.Selected.Curves),
        () => selected.LoadNew(null));
    }

    /// <summary>
    /// Naked edges reuse the curve editor type and differ from CreateCurves only in icon, text and
    /// the NakedEdges defaults.
    /// </summary>
    public static SemblanceLabel CreateNakedEdges(CurveSemblanceControl standard, CurveSemblanceControl selected)
    {
      var icon = AbstractIcon.FromName("NakedEdgeSemblance");
      var nomen = new Nomen("Naked Edge Preview", "Edges are drawn using a colour, a width, and a dash pattern. Each of these three properties may either be inherited or overridden.");
      return new SemblanceLabel(icon, nomen,
        () => standard.LoadNew(GrasshopperDefault.Standard.NakedEdges),
        () => standard.LoadNew(null),
        () => selected.LoadNew(GrasshopperDefault.Selected.NakedEdges),
        () => selected.LoadNew(null));
    }

    /// <summary>
    /// Inner edges, same pattern, wired to the InnerEdges defaults.
    /// </summary>
    public static SemblanceLabel CreateInnerEdges(CurveSemblanceControl standard, CurveSemblanceControl selected)
    {
      var icon = AbstractIcon.FromName("InnerEdgeSemblance");
      var nomen = new Nomen("Inner Edge Preview", "Edges are drawn using a colour, a width, and a dash pattern. Each of these three properties may either be inherited or overridden.");
      return new SemblanceLabel(icon, nomen,
        () => standard.LoadNew(GrasshopperDefault.Standard.InnerEdges),
        () => standard.LoadNew(null),
        () => selected.LoadNew(GrasshopperDefault.Selected.InnerEdges),
        () => selected.LoadNew(null));
    }

    /// <summary>
    /// Naked trims, same curve-editor pattern, wired to the NakedTrims defaults.
    /// </summary>
    public static SemblanceLabel CreateNakedTrims(CurveSemblanceControl standard, CurveSemblanceControl selected)
    {
      var icon = AbstractIcon.FromName("NakedTrimSemblance");
      var nomen = new Nomen("Naked Trim Preview", "Trims are drawn using a colour, a width, and a dash pattern. Each of these three properties may either be inherited or overridden.");
      return new SemblanceLabel(icon, nomen,
        () => standard.LoadNew(GrasshopperDefault.Standard.NakedTrims),
        () => standard.LoadNew(null),
        () => selected.LoadNew(GrasshopperDefault.Selected.NakedTrims),
        () => selected.LoadNew(null));
    }

    /// <summary>
    /// Inner trims, same pattern, wired to the InnerTrims defaults.
    /// </summary>
    public static SemblanceLabel CreateInnerTrims(CurveSemblanceControl standard, CurveSemblanceControl selected)
    {
      var icon = AbstractIcon.FromName("InnerTrimSemblance");
      var nomen = new Nomen("Inner Trim Preview", "Trims are drawn using a colour, a width, and a dash pattern. Each of these three properties may either be inherited or overridden.");
      return new SemblanceLabel(icon, nomen,
        () => standard.LoadNew(GrasshopperDefault.Standard.InnerTrims),
        () => standard.LoadNew(null),
        () => selected.LoadNew(GrasshopperDefault.Selected.InnerTrims),
        () => selected.LoadNew(null));
    }

    /// <summary>
    /// Non-manifold edges, same curve-editor pattern, wired to the NonManifold defaults.
    /// </summary>
    public static SemblanceLabel CreateNonManifold(CurveSemblanceControl standard, CurveSemblanceControl selected)
    {
      var icon = AbstractIcon.FromName("NonManifoldSemblance");
      var nomen = new Nomen("Non-manifold Preview", "Non-manifold edges are drawn using a colour, a width, and a dash pattern. Each of these three properties may either be inherited or overridden.");
      return new SemblanceLabel(icon, nomen,
        () => standard.LoadNew(GrasshopperDefault.Standard.NonManifold),
        () => standard.LoadNew(null),
        () => selected.LoadNew(GrasshopperDefault.Selected.NonManifold),
        () => selected.LoadNew(null));
    }

    /// <summary>
    /// Planes take PlaneSemblanceControl editors and reset them to the Planes defaults.
    /// </summary>
    public static SemblanceLabel CreatePlanes(PlaneSemblanceControl standard, PlaneSemblanceControl selected)
    {
      var icon = AbstractIcon.FromName("PlaneSemblance");
      var nomen = new Nomen("Plane Preview", "Planes are drawn using axis and grid lines, each with colours and widths. All of these properties may either be inherited or overridden.");
      return new SemblanceLabel(icon, nomen,
        () => standard.LoadNew(GrasshopperDefault.Standard.Planes),
        () => standard.LoadNew(null),
        () => selected.LoadNew(GrasshopperDefault.Selected.Planes),
        () => selected.LoadNew(null));
    }

    /// <summary>
    /// The four face factories take FaceSemblanceControl editors. This one resets to the
    /// PlanarNatural defaults.
    /// </summary>
    public static SemblanceLabel CreatePlanarNatural(FaceSemblanceControl standard, FaceSemblanceControl selected)
    {
      var icon = AbstractIcon.FromName("PlanarNaturalSemblance");
      var nomen = new Nomen("Planar Natural Preview", "Faces are drawn using a colour, a width, and a dash pattern. Each of these three properties may either be inherited or overridden.");
      return new SemblanceLabel(icon, nomen,
        () => standard.LoadNew(GrasshopperDefault.Standard.PlanarNatural),
        () => standard.LoadNew(null),
        () => selected.LoadNew(GrasshopperDefault.Selected.PlanarNatural),
        () => selected.LoadNew(null));
    }

    /// <summary>
    /// Resets the face editors to the CurvedNatural defaults or to null.
    /// </summary>
    public static SemblanceLabel CreateCurvedNatural(FaceSemblanceControl standard, FaceSemblanceControl selected)
    {
      var icon = AbstractIcon.FromName("CurvedNaturalSemblance");
      var nomen = new Nomen("Curved Natural Preview", "Edges are drawn using a colour, a width, and a dash pattern. Each of these three properties may either be inherited or overridden.");
      return new SemblanceLabel(icon, nomen,
        () => standard.LoadNew(GrasshopperDefault.Standard.CurvedNatural),
        () => standard.LoadNew(null),
        () => selected.LoadNew(GrasshopperDefault.Selected.CurvedNatural),
        () => selected.LoadNew(null));
    }

    /// <summary>
    /// Resets the face editors to the PlanarTrimmed defaults or to null.
    /// </summary>
    public static SemblanceLabel CreatePlanarTrimmed(FaceSemblanceControl standard, FaceSemblanceControl selected)
    {
      var icon = AbstractIcon.FromName("PlanarTrimmedSemblance");
      var nomen = new Nomen("Planar Trimmed Preview", "Trims are drawn using a colour, a width, and a dash pattern. Each of these three properties may either be inherited or overridden.");
      return new SemblanceLabel(icon, nomen,
        () => standard.LoadNew(GrasshopperDefault.Standard.PlanarTrimmed),
        () => standard.LoadNew(null),
        () => selected.LoadNew(GrasshopperDefault.Selected.PlanarTrimmed),
        () => selected.LoadNew(null));
    }

    /// <summary>
    /// Resets the face editors to the CurvedTrimmed defaults or to null, completing the set of face
    /// factories.
    /// </summary>
    public static SemblanceLabel CreateCurvedTrimmed(FaceSemblanceControl standard, FaceSemblanceControl selected)
    {
      var icon = AbstractIcon.FromName("CurvedTrimmedSemblance");
      var nomen = new Nomen("Curved Trimmed Preview", "Trims are drawn using a colour, a width, and a dash pattern. Each of these three properties may either be inherited or overridden.");
      return new SemblanceLabel(icon, nomen,
        () => standard.LoadNew(GrasshopperDefault.Standard.CurvedTrimmed),
        () => standard.LoadNew(null),
        () => selected.LoadNew(GrasshopperDefault.Selected.CurvedTrimmed),
        () => selected.LoadNew(null));
    }
    #endregion
  }
}
