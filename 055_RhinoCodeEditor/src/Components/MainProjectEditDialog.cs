using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor;
using RhinoCodeEditor.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// Eto form for editing project settings.
  /// Differs from the <see cref="ProjectDialog"/> in that it is a save button and no close button.
  /// The submit action just finishes the task.
  /// </summary>
  public class MainProjectEditDialog : ProjectDialog
  {
    public MainProjectEditDialog(Window owner)
      : base(owner)
    {
      // Sets the initial size first; the minimum below keeps the dialog from shrinking under 550
      // by 450.
      this.Size = new Size(650, 500);
      this.MinimumSize = new Size(550, 450);

      // Add Save Button
      var save_pill = new SimpleButton { Style = "dialogs.button" };
      save_pill.TextBinding.BindDataContext<IMainPublisher>(m => m.SaveButtonText);
      save_pill.EnabledBinding.BindDataContext<IMainPublisher>(m => m.CanSave);
      save_pill.Click += (s, e) =>
      {
        // Apply before submit is important
        GetModel()?.ApplyChangesAndSave();
        Submit();
      };

      // Disable Close Button from ProjectDialog
      var panel = new StackLayout { Style="dialogs.stackContent", HorizontalContentAlignment = HorizontalAlignment.Right, VerticalContentAlignment = VerticalAlignment.Center, Orientation = Orientation.Horizontal };
      
      panel.Items.Add(save_pill);
      // The null entry is an empty spacer item in the stack layout, placed after the save button.
      panel.Items.Add(null);

      // Three rows: the identity area takes all extra height, while the save panel and status bar
      // keep their natural height.
      this.Content =
        new TableLayout
        {
          Rows =
          {
            new TableRow { ScaleHeight = true, Cells = { m_identity } },
            new TableRow { ScaleHeight = false, Cells = { panel } },
            new TableRow { ScaleHeight = false, Cells = { m_statusBar } }
          }
        };

        this.TitleBinding.BindDataContext<IMainPublisher>(m => m.EditTitle);
        // Enter activates the save button, so keyboard submit goes through the same apply-and-save
        // path.
        this.DefaultButton = save_pill;
    }

    public MainProjectEditDialog(Window owner, IMainPublisher model)
      : this(owner)
    {
      // Setting the model after the chained constructor lets the bindings made there pick it up.
      this.DataContext = model;
    }

    private void OnSaveClick(object s, EventArgs e)
    {
      GetModel()?.ApplyChangesAndSave();
      Submit();
    }
  }
}
