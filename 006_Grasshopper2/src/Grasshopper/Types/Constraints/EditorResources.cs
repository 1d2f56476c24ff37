/*
 * Keeps the floating buttons of a constraint editor, plus a shared set of constraint icons, and
 * switches those buttons on or off from the editor's mode and what is selected. HarvestButtons
 * must run first: it looks up each button by its label in a FloatingButtonCollection and stores it
 * in a field. UpdateButtons then writes Enabled on those stored references, and Icon on the
 * parallel button, so calling it earlier would dereference null fields. The icons are static and
 * are resolved once, when the type is initialized, so every editor instance shares them.
 */
using Grasshopper.UI.Flex;
using Grasshopper.UI.Icon;

namespace Grasshopper.Types.Constraints
{
  /// <summary>
  /// Helper class for managing editor resources.
  /// </summary>
  internal sealed class EditorResources
  {
    /// <summary>
    /// Each of these stays null until HarvestButtons assigns it.
    /// </summary>
    public FloatingButton ButtonNode;
    public FloatingButton ButtonLine;
    public FloatingButton ButtonCircle;
    public FloatingButton ButtonArc;
    public FloatingButton ButtonTangent;
    public FloatingButton ButtonParallel;
    public FloatingButton ButtonPerpendicular;
    public FloatingButton ButtonVertical;
    public FloatingButton ButtonHorizontal;
    public FloatingButton ButtonCoincident;
    public FloatingButton ButtonEqualLength;
    public FloatingButton ButtonWidth;
    public FloatingButton ButtonHeight;
    public FloatingButton ButtonLocation;
    public FloatingButton ButtonLength;
    public FloatingButton ButtonRadius;

    /// <summary>
    /// LocationIcon and CoincidentIcon are loaded from the same icon name.
    /// </summary>
    public static readonly IIcon NodeIcon = AbstractIcon.FromName("ConstraintNode");
    public static readonly IIcon LineIcon = AbstractIcon.FromName("ConstraintLine");
    public static readonly IIcon CircleIcon = AbstractIcon.FromName("ConstraintCircle2");
    public static readonly IIcon ArcIcon = AbstractIcon.FromName("ConstraintArc");
    public static readonly IIcon WidthIcon = AbstractIcon.FromName("ConstraintWidth");
    public static readonly IIcon HeightIcon = AbstractIcon.FromName("ConstraintHeight");
    public static readonly IIcon LengthIcon = AbstractIcon.FromName("ConstraintLength");
    public static readonly IIcon RadiusIcon = AbstractIcon.FromName("ConstraintRadius");
    public static readonly IIcon AngleIcon = AbstractIcon.FromName("ConstraintAngle");
    public static readonly IIcon LocationIcon = AbstractIcon.FromName("ConstraintCoincident");
    public static readonly IIcon HorizontalIcon = AbstractIcon.FromName("ConstraintHorizontal");
    public static readonly IIcon VerticalIcon = AbstractIcon.FromName("ConstraintVertical");
    public static readonly IIcon PerpendicularIcon = AbstractIcon.FromName("ConstraintPerpendicular");
    public static readonly IIcon TangentIcon = AbstractIcon.FromName("ConstraintTangent");
    public static readonly IIcon ParallelIcon = AbstractIcon.FromName("ConstraintParallel");
    public static readonly IIcon ConcentricIcon = AbstractIcon.FromName("ConstraintConcentric");
    public static readonly IIcon CoincidentIcon = AbstractIcon.FromName("ConstraintCoincident");
    public static readonly IIcon EqualLengthIcon = AbstractIcon.FromName("ConstraintEquidistant");

    /// <summary>
    /// The keys must match the labels the collection was built with, for example "Point" feeds
    /// ButtonNode and "Equal Length" contains a space.
    /// </summary>
    public void HarvestButtons(FloatingButtonCollection collection)
    {
      this.ButtonNode = collection["Point"];
      this.ButtonLine = collection["Line"];
      this.ButtonCircle = collection["Circle"];
      this.ButtonArc = collection["Arc"];
      this.ButtonTangent = collection["Tangent"];
      this.ButtonParallel = collection["Parallel"];
      this.ButtonPerpendicular = collection["Perpendicular"];
      this.ButtonVertical = collection["Vertical"];
      this.ButtonHorizontal = collection["Horizontal"];
      this.ButtonCoincident = collection["Coincident"];
      this.ButtonEqualLength = collection["Equal Length"];
      this.ButtonWidth = collection["Width"];
      this.ButtonHeight = collection["Height"];
      this.ButtonLocation = collection["Location"];
      this.ButtonLength = collection["Length"];
      this.ButtonRadius = collection["Radius"];
    }

    /// <summary>
    /// In Idle mode the four drawing tools are always on, and each constraint button is on only
    /// when the selection counts in sd satisfy its rule. Each call overwrites every button's state
    /// except in the Add modes.
    /// </summary>
    public void UpdateButtons(Editor.EditorMode mode, Editor.SelectionDescription sd)
    {
      switch (mode)
      {
        case Editor.EditorMode.Idle:
          this.ButtonNode.Enabled = true;
          this.ButtonLine.Enabled = true;
          this.ButtonCircle.Enabled = true;
          this.ButtonArc.Enabled = true;
          // Vertical and horizontal need at least one line or arc in the selection, so a selection
          // of circles alone leaves them off.
          this.ButtonVertical.Enabled = sd.LineCount >= 1 || sd.ArcCount >= 1;
          this.ButtonHorizontal.Enabled = sd.LineCount >= 1 || sd.ArcCount >= 1;
          // Tangent needs exactly two edges of any kind.
          this.ButtonTangent.Enabled = sd.EdgeCount == 2;
          // The parallel button also serves as the concentric button. Two or more edges that are
          // all lines show the parallel icon, and two or more that are all arcs or circles show
          // the concentric icon. Mixed selections turn it off, for example 2 lines and 1 arc gives
          // EdgeCount 3, LineCount 2 and ArcCount + CircleCount 1, so neither branch matches. The
          // icon is left as it was when the button is disabled.
          if (sd.EdgeCount >= 2 && sd.EdgeCount == sd.LineCount)
          {
            this.ButtonParallel.Enabled = true;
            this.ButtonParallel.Icon = ParallelIcon;
          }
          else if (sd.EdgeCount >= 2 && sd.EdgeCount == sd.ArcCount + sd.CircleCount)
          {
            this.ButtonParallel.Enabled = true;
            this.ButtonParallel.Icon = ConcentricIcon;
          }
          else this.ButtonParallel.Enabled = false;
          this.ButtonPerpendicular.Enabled = sd.EdgeCount == 2 && sd.LineCount == 2;
          // Coincident needs at least one edge together with exactly one node.
          this.ButtonCoincident.Enabled = sd.EdgeCount >= 1 && sd.NodeCount == 1;
          this.ButtonEqualLength.Enabled = sd.EdgeCount > 1;
          this.ButtonLength.Enabled = sd.EdgeCount > 0;
          this.ButtonRadius.Enabled = sd.ArcCount > 0 || sd.CircleCount > 0;
          // Location depends only on the count of fixed items, not on edges or nodes.
          this.ButtonLocation.Enabled = sd.FixedCount > 0;
          // Width and height need at least one edge, and every selected edge must be a line.
          this.ButtonWidth.Enabled = sd.EdgeCount > 0 && sd.LineCount == sd.EdgeCount;
          this.ButtonHeight.Enabled = sd.EdgeCount > 0 && sd.LineCount == sd.EdgeCount;
          break;

        // While a shape is being added, the buttons keep whatever states the previous call gave
        // them.
        case Editor.EditorMode.AddNode:
        case Editor.EditorMode.AddLine:
        case Editor.EditorMode.AddCircle:
        case Editor.EditorMode.AddArc:
          break;

        // Every other mode disables all sixteen buttons.
        default:
          this.ButtonNode.Enabled = false;
          this.ButtonLine.Enabled = false;
          this.ButtonCircle.Enabled = false;
          this.ButtonArc.Enabled = false;
          this.ButtonVertical.Enabled = false;
          this.ButtonHorizontal.Enabled = false;
          this.ButtonTangent.Enabled = false;
          this.ButtonParallel.Enabled = false;
          this.ButtonCoincident.Enabled = false;
          this.ButtonEqualLength.Enabled = false;
          this.ButtonPerpendicular.Enabled = false;
          this.ButtonLength.Enabled = false;
          this.ButtonRadius.Enabled = false;
          this.ButtonLocation.Enabled = false;
          this.ButtonWidth.Enabled = false;
          this.ButtonHeight.Enabled = false;
          break;
      }
    }
  }
}
