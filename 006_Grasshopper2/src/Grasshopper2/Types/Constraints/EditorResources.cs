/*
 * Holds the constraint editor's floating buttons and a set of icons shared by every instance,
 * since the icons are static and loaded by name when the type initialises. HarvestButtons looks
 * each button up by its text key in a FloatingButtonCollection and keeps it in a field.
 * UpdateButtons then enables or disables those buttons from the editor mode and a summary of the
 * current selection. It also swaps the Parallel button's icon between parallel and concentric.
 * HarvestButtons has to be called before UpdateButtons, which reads the fields directly.
 */
using System.Drawing;
using Eto.Drawing;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Types.Constraints;

internal sealed class EditorResources
{
    /// <summary>
    /// These button fields stay null until HarvestButtons assigns them.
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

    public static readonly IIcon NodeIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintNode");
    public static readonly IIcon LineIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintLine");
    public static readonly IIcon CircleIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintCircle2");
    public static readonly IIcon ArcIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintArc");
    public static readonly IIcon WidthIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintWidth");
    public static readonly IIcon HeightIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintHeight");
    public static readonly IIcon LengthIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintLength");
    public static readonly IIcon RadiusIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintRadius");
    public static readonly IIcon AngleIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintAngle");
    /// <summary>
    /// Requests the same icon name as CoincidentIcon, so both show the same image.
    /// </summary>
    public static readonly IIcon LocationIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintCoincident");
    public static readonly IIcon HorizontalIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintHorizontal");
    public static readonly IIcon VerticalIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintVertical");
    public static readonly IIcon PerpendicularIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintPerpendicular");
    public static readonly IIcon TangentIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintTangent");
    public static readonly IIcon ParallelIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintParallel");
    public static readonly IIcon ConcentricIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintConcentric");
    public static readonly IIcon CoincidentIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintCoincident");
    public static readonly IIcon EqualLengthIcon = Grasshopper2.UI.Icon.AbstractIcon.FromName("ConstraintEquidistant");

    public void HarvestButtons(FloatingButtonCollection collection)
    {
      // The keys are the collection's own names, not the field names: the node button is stored
      // under "Point", and Equal Length is looked up with a space.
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
    /// HarvestButtons must run first, since every button field is read here without a null check.
    /// Only None and the listed drag modes change anything. Any other mode leaves each button
    /// as it was.
    /// </summary>
    public void UpdateButtons(Editor.EditorMode mode, Editor.SelectionDescription sd)
    {
      switch (mode)
      {
        case Editor.EditorMode.None:
        {
          this.ButtonNode.Enabled = true;
          this.ButtonLine.Enabled = true;
          this.ButtonCircle.Enabled = true;
          this.ButtonArc.Enabled = true;

          // Either a line or an arc is enough, so a selection of one arc and no lines turns on
          // both Vertical and Horizontal.
          this.ButtonVertical.Enabled = sd.LineCount >= 1 || sd.ArcCount >= 1;
          this.ButtonHorizontal.Enabled = sd.LineCount >= 1 || sd.ArcCount >= 1;
          // Tangent needs exactly two edges of any kind; three edges disable it.
          this.ButtonTangent.Enabled = sd.EdgeCount == 2;

          // The Parallel button serves two constraints. With two lines only, EdgeCount 2 equals
          // LineCount 2, so it shows the parallel icon. With one arc and one circle, EdgeCount 2
          // equals 1 + 1, so it shows the concentric icon. A mixed pair, such as one line and one
          // circle, matches neither branch and disables it.
          if (sd.EdgeCount >= 2 && sd.EdgeCount == sd.LineCount)
          {
            this.ButtonParallel.Enabled = true;
            this.ButtonParallel.Icon = ParallelIcon;
          }
          else if (sd.EdgeCount >= 2 && sd.EdgeCount == (sd.ArcCount + sd.CircleCount))
          {
            this.ButtonParallel.Enabled = true;
            this.ButtonParallel.Icon = ConcentricIcon;
          }
          else
          {
            // The icon is not reset here, so a disabled button keeps whichever icon it was last
            // given.
            this.ButtonParallel.Enabled = false;
          }
          // Perpendicular needs exactly two edges, and both must be lines.
          this.ButtonPerpendicular.Enabled = sd.EdgeCount == 2 && sd.LineCount == 2;
          // Coincident needs exactly one node plus at least one edge.
          this.ButtonCoincident.Enabled = sd.EdgeCount >= 1 && sd.NodeCount == 1;
          // More than one edge means two or more, in any mix of kinds.
          this.ButtonEqualLength.Enabled = sd.EdgeCount > 1;
          this.ButtonLength.Enabled = sd.EdgeCount > 0;
          this.ButtonRadius.Enabled = sd.ArcCount > 0 || sd.CircleCount > 0;
          // Location depends only on FixedCount, whatever edges are selected.
          this.ButtonLocation.Enabled = sd.FixedCount > 0;

          // Width and Height need a non-empty selection made only of lines. One line plus one arc
          // gives LineCount 1 and EdgeCount 2, so both are disabled.
          this.ButtonWidth.Enabled = sd.EdgeCount > 0 && sd.LineCount == sd.EdgeCount;
          this.ButtonHeight.Enabled = sd.EdgeCount > 0 && sd.LineCount == sd.EdgeCount;

          break;
        }
        // In these drag modes the selection is ignored and the buttons are switched off
        // whatever is selected.
        case Editor.EditorMode.BeginDrag:
        case Editor.EditorMode.Dragging:
        case Editor.EditorMode.BeginYank:
        case Editor.EditorMode.Yanking:
        {
          // Unlike the None case, where the four creation buttons are always on, these modes
          // switch them off too.
          this.ButtonNode.Enabled = false;
          this.ButtonLine.Enabled = false;
          this.ButtonCircle.Enabled = false;
          this.ButtonArc.Enabled = false;
          this.ButtonVertical.Enabled = false;
          this.ButtonHorizontal.Enabled = false;
          this.ButtonTangent.Enabled = false;
          // Only Enabled changes here, so the parallel or concentric icon stays as it was.
          this.ButtonParallel.Enabled = false;
          this.ButtonCoincident.Enabled = false;
          this.ButtonPerpendicular.Enabled = false;
          this.ButtonEqualLength.Enabled = false;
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
