/*
 * A modal dialog that returns true from OK and false from Abort, showing ten numbered checklist
 * boxes, a separate "Solve Example" box, and a button row. The OK button starts disabled.
 * CheckHandler enables it only when every numbered box on the layout is checked. The "Solve
 * Example" state is read from, and written back to, the document's CustomValues under
 * "SolveExample". Control+A or Application+A checks all ten numbered boxes, and the D key with the
 * same modifiers clears them. The boxes are exposed as properties so a caller can read their
 * states.
 */
using System;
using Eto.Forms;
using Eto.Drawing;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI
{
    /// <summary>
    /// Simple checklist dialog.
    /// </summary>
    internal sealed class DocumentationFileCheckList : Dialog<bool>
    {
      /// <summary>
      /// Create the checklist and its events.
      /// </summary>
      public DocumentationFileCheckList (Document doc)
      {
        // Spawn main buttons
        Button bt_accept = new Button ()
        {
          Text = "OK",
          ToolTip = "Complete the checklist.",
          Enabled = false
        };
        Button bt_cancel = new Button ()
        {
          Text = "Abort",
          ToolTip = "Initiate the go-around procedure.",
        };

        // Spawn the checkboxes
        CheckBox scribble = new CheckBox () { Text = ListText[0], ToolTip = "The file contains a single scribble object explaining its inner workings." };
        CheckBox sliders = new CheckBox () { Text = ListText[1], ToolTip = "The file uses descriptively named sliders or other dynamic input objects for setting constants." };
        CheckBox minimal = new CheckBox () { Text = ListText[2], ToolTip = "Every slider or other input object has clear initial values." };
        CheckBox styling = new CheckBox () { Text = ListText[3], ToolTip = "Every slider which represents an amount is set to 'Bar' styling." };
        CheckBox accuracy = new CheckBox () { Text = ListText[4], ToolTip = "Every slider has an appropriate amount of decimals." };
        CheckBox marking = new CheckBox () { Text = ListText[5], ToolTip = "The relevant component needs a Lime Group to mark it as such." };
        CheckBox hidden = new CheckBox () { Text = ListText[6], ToolTip = "Avoid hiding components or parameters as much as possible." };
        CheckBox coloring = new CheckBox () { Text = ListText[7], ToolTip = "The most relevant shapes have a 'Lime' display colour, and auxiliary shapes are 'Pink'." };
        CheckBox selected = new CheckBox () { Text = ListText[8], ToolTip = "No components or wires are unnecessarily selected." };
        CheckBox grouping = new CheckBox () { Text = ListText[9], ToolTip = "Related and extraneous objects are grouped." };
        // The label has no number before a period, so CheckHandler never counts this box and it
        // never gates the OK button.
        CheckBox solving = new CheckBox () { Text = "Solve Example", ToolTip = "Solve this file prior to drawing a documentation preview." };

        // Put the items into a collection
        StackLayout layout = new StackLayout ()
        {
          Orientation = Orientation.Vertical,
          Padding = 8,
          Spacing = 8,
          Items =
            {
              new StackLayoutItem (scribble,     false), new StackLayoutItem (sliders, false), new StackLayoutItem (minimal, false),
              new StackLayoutItem (styling,      false), new StackLayoutItem (accuracy, false),
              new StackLayoutItem (marking,      false), new StackLayoutItem (hidden, false), new StackLayoutItem (coloring,  false),
              new StackLayoutItem (selected,     false), new StackLayoutItem (grouping, false),
              new StackLayoutItem (new Drawable ()
              {
                Height = 20
              }, true),
              new StackLayoutItem (solving, false), new StackLayoutItem (new Drawable ()
              {
                Height = 20
              }, true)
            }
        };

        // Set up event management
        scribble.CheckedChanged += CheckHandler;
        // Only the ten numbered boxes subscribe to CheckHandler. The solve box has its own handler
        // further down.
        sliders.CheckedChanged += CheckHandler;
        marking.CheckedChanged += CheckHandler;
        hidden.CheckedChanged += CheckHandler;
        coloring.CheckedChanged += CheckHandler;
        selected.CheckedChanged += CheckHandler;
        grouping.CheckedChanged  += CheckHandler;
        minimal.CheckedChanged += CheckHandler;
        styling.CheckedChanged += CheckHandler;
        accuracy.CheckedChanged += CheckHandler;

        // The value is read before the handler below is attached, so this initial assignment is
        // not written back to the document. A missing entry defaults to true.
        solving.Checked = doc.CustomValues.Get ("SolveExample", true);
        solving.CheckedChanged += (_, __) =>
        {
          // Checked is a nullable bool, and an indeterminate (null) state is never stored.
          if (solving.Checked != null)
            doc.CustomValues.Set ("SolveExample", solving.Checked.Value);
        };

        // Finalise the dialog
        StackLayout fixedlayout = new StackLayout ()
        {
          Orientation = Orientation.Horizontal,
          Spacing = 8,
          Items =
            {
              new StackLayoutItem (bt_cancel, true), new StackLayoutItem (bt_accept, true)
            }
        };
        // The button row is added last, below the second spacer. CheckHandler also walks this item
        // but skips it because it is not a CheckBox.
        layout.Items.Add (new StackLayoutItem (fixedlayout, false));

        // CheckHandler casts Content back to a StackLayout, so the checklist boxes must stay
        // direct items of this layout.
        Content = layout;
        // Eto maps Escape to AbortButton and Enter to DefaultButton. While OK is disabled, Enter
        // does not accept.
        AbortButton = bt_cancel;
        DefaultButton = bt_accept;
        ButtonAccept = bt_accept;
        ButtonCancel = bt_cancel;
        CheckScribble = scribble;
        CheckSlider = sliders;
        CheckMinimal = minimal;
        CheckStyling = styling;
        CheckAccuracy = accuracy;
        CheckMark = marking;
        CheckHidden = hidden;
        CheckColour = coloring;
        CheckSelected = selected;
        CheckGroups = grouping;
        CheckSolve = solving;

        // Set up final logic
        bt_cancel.Click += (_, __) => Close (false);
        bt_accept.Click += (_, __) => Close (true);
        KeyDown += (_, e) =>
        {          
          // Keyboard shortcuts to check or uncheck all
          if (e.Modifiers == Keys.Control || e.Modifiers == Keys.Application)
          {
            // Keys other than A and D leave this null, so the event stays unhandled and no box
            // changes.
            bool? truth = null;
            if (e.Key == Keys.A)
              truth = true;
            else if (e.Key == Keys.D)
              truth = false;

            if (truth != null)
            {
              // The solve box is deliberately not part of the bulk toggle.
              e.Handled = true;
              scribble.Checked = truth.Value;
              sliders.Checked = truth.Value;
              marking.Checked = truth.Value;
              hidden.Checked = truth.Value;
              coloring.Checked = truth.Value;
              selected.Checked = truth.Value;
              grouping.Checked = truth.Value;
              minimal.Checked = truth.Value;
              styling.Checked = truth.Value;
              accuracy.Checked = truth.Value;
            }
          }
        };
      }

      /// <summary>
      /// Ran by every checkbox, evaluates if all numbered checkboxes are checked and thus if the file is viable.
      /// </summary>
      private void CheckHandler (object sender, EventArgs e)
      {
        // Only the layout's top-level items are inspected, and none of them is nested.
        foreach (var item in (Content as StackLayout).Items)
        {
          if (item.Control is CheckBox c)
          {
            // A box counts as numbered when the text before its first period, trimmed, parses as
            // an integer. For example, " 3. Suitable Defaults" gives "3" and passes, while "Solve
            // Example" has no period, so the whole text is tried and fails.
            if (int.TryParse(c.Text.Split('.')[0].Trim(), out int _))
            {
              // An unchecked or indeterminate box disables OK and stops the scan at once.
              if (c.Checked != true)
              {
                ButtonAccept.Enabled = false;
                return;
              }
            }
          }
        }
        // This is reached only when no numbered box failed the check.
        ButtonAccept.Enabled = true;
      }
      private Button ButtonAccept { get; }
      private Button ButtonCancel { get; }
      public bool SolveFileBeforeDrawing { get; set; }
      /// <summary>
      /// The labels are indexed 0 to 9 in the same order the constructor uses when it assigns them
      /// to the numbered boxes.
      /// </summary>
      private static string[] ListText
      {
        get
        {          
          // The array is built on first access and then reused by every dialog instance. The
          // single-digit entries carry a leading space so that all ten numbers are two characters
          // wide.
          _texts ??= new string[] 
          {
            " 1. Scribble Explanation", " 2. Dynamic Inputs", " 3. Suitable Defaults",
            " 4. Slider Styling", " 5. Slider Accuracy",
            " 6. Mark Target", " 7. Avoid Hidden", " 8. Display Colour",
            " 9. Unselected", "10. Grouping"
          }.OffsetAndAlign (4 ,SystemFonts.Label ());

          return _texts;
        }
      }
      /// <summary>
      /// This is the cache behind ListText and stays null until the first read.
      /// </summary>
      static string[] _texts;
      /// <summary>
      /// These properties hold the same instances placed in the layout, so after the dialog closes
      /// they show the user's final choices.
      /// </summary>
      public CheckBox CheckScribble { get; }
      public CheckBox CheckSlider { get; }
      public CheckBox CheckMinimal { get; }
      public CheckBox CheckStyling { get; }
      public CheckBox CheckAccuracy { get; }
      public CheckBox CheckMark { get; }
      public CheckBox CheckHidden { get; }
      public CheckBox CheckColour { get; }
      public CheckBox CheckSelected { get; }
      public CheckBox CheckGroups { get; }
      /// <summary>
      /// Changes to this box have already been written to the document's "SolveExample" value by
      /// the time the dialog closes.
      /// </summary>
      public CheckBox CheckSolve { get; }
    }
}
