/*
 * Defines a parameter for colour gradients, with an inline value control. The control is an
 * underlined, link-coloured label that opens a menu of standard gradients when pressed. Picking an
 * entry records an undo step, replaces the persistent data with a one-item tree holding that
 * gradient and schedules the parameter to expire. The label is sized to fit the widest menu text.
 * It starts by showing the first stored gradient, or a prompt when there is none.
 */
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Display;
using Grasshopper2.Eto;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using System;
using System.Linq;
using Math = System.Math;

namespace Grasshopper2.Parameters.Standard {
  [IoId("00000000-9EEF-462E-B314-4BA92AB62FF6")]
  [Author("JohnS")]
  public class GradientParameter : Parameter<Gradient> {
    public GradientParameter()
    : base(
        new Nomen(
          "Gradient",
          "Colour Gradient. A one-dimensional colour progression.",
          "Params",
          "Data",
          2,
          Rank.Normal
        ))
    {
    }

    public GradientParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) {
    }

    public GradientParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access) {
    }

    public GradientParameter(IReader reader) : base(reader) {
    }

    protected override IIcon IconInternal
      => StandardIcons.Parameters.Gradient;

    public override Control CreateValueControl() {
      var f = SystemFonts.Default();
      var label = new global::Eto.Forms.Label {
        TextAlignment = TextAlignment.Center,
        TextColor = SystemColors.LinkText,
        Font = new Font(f.Typeface, f.Size, FontDecoration.Underline).WithStyleOf(f),
        Cursor = Cursors.Pointer
      };

      // Created once per control, so every undo record this label makes carries the same id.
      var runtimeId = Guid.NewGuid();
      var menu = new ContextMenu();
      StandardGradients.PopulateContextMenu(menu, (sender, e) => {
        if (sender is not Command cmd) { return; }
        if (cmd.CommandParameter is not Nomen key) { return; }

        if (StandardGradients.GetStandardGradient(key) is not { } gradient) { return; }
        label.Text = key.Name;

        // The chosen gradient becomes the single item of a new tree, which replaces any existing
        // data.
        var tree = Garden.TreeFromPears(new[] { Garden.Pear(gradient) });

        AddUndoRecord(new VerbNoun("Set", "Gradient"), new PersistentDataAction(this, runtimeId));
        PersistentData = tree;
        Document?.Solution.DelayedExpire(this);
      });

      // Measuring needs the menu to be populated already, so this runs after PopulateContextMenu.
      // It uses the label's underlined font so the widths match what is drawn.
      var font = label.Font;
      float w = font.MeasureString("Choose gradient…").Width;
      foreach (var item in menu.Items) {
        w = Math.Max(w, font.MeasureString(item.Text).Width);
        if (item is not ButtonMenuItem grp) { continue; }

        foreach (var e in grp.Items) {
          w = Math.Max(w, font.MeasureString(e.Text).Width);
        }
      }

      // The widest text is rounded up and 4 is added: a widest text of 117.3 gives a width of 122.
      label.Width = (int)Math.Ceiling(w) + 4;

      // Null when there is no persistent data or no non-null item; in that case the prompt text
      // stays.
      object? val = PersistentDataWeak?.NonNullItems.FirstOrDefault();

      label.Text = "Choose gradient…";
      if (val is not null) {
        label.Text = val.ToString();
      }

      label.MouseDown += (sender, e) => menu.Show(label);

      return label;
    }
  }
}
