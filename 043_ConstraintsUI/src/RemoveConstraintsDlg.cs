/*
 * Modal Eto dialog for choosing which constraints that reference a deleted object should be
 * deleted. It shows a grid backed by an observable collection, with an editable checkbox column
 * and a read-only text column, plus Cancel and OK buttons that both close the dialog.
 * ShowRemovedConstraintsDialog is the entry point for a named-parameters event.
 */
namespace ConstraintsUI
{
  using Eto.Drawing;
  using Eto.Forms;
  using Rhino;
  using Rhino.DocObjects;
  using Rhino.Resources;
  using Rhino.Runtime;
  using Rhino.UI;
  using System;
  using System.Collections.ObjectModel;
  using ConstraintsUI.ConstraintsSDK;

  class RemoveConstraintsDlg : Dialog
  {
    private Label instructionsLabel;
    private GridView constraintsView;
    private ObservableCollection<GridItem> constraintItems;

    private Button okBtn;
    private Button cancelBtn;

    private RhinoDoc doc;

    public RemoveConstraintsDlg(Guid[] idsToCheck, RhinoDoc doc)
    {
      instructionsLabel = new Label();
      constraintsView = new GridView();
      constraintItems = new ObservableCollection<GridItem>();
      okBtn = new Button();
      cancelBtn = new Button();

      Title = "Remove Constraints";
      Icon = Rhino.Resources.Assets.Rhino.Eto.Icons.TryGet(ResourceIds.Tabs_TabConstraintsSvg, new Size(32, 32));
      this.doc = doc;

      instructionsLabel.Text = "These constraints reference a deleted object. Select constraints to delete.";

      // The cell indices 0 and 1 read from each GridItem's values, so a row must supply a bool
      // first and text second.
      constraintsView.Columns.Add(new GridColumn { DataCell = new CheckBoxCell(0), HeaderText = "Delete", Editable = true });
      constraintsView.Columns.Add(new GridColumn { DataCell = new TextBoxCell(1), HeaderText = "Constraints", Editable = false, Expand = true });

      Content = new TableLayout
      {
        Padding = new Padding(2),
        Spacing = new Size(5, 5),
        Rows =
        {
          new TableRow(instructionsLabel),
          new TableRow(constraintsView),
          new TableRow(
            new TableLayout
            {
              Padding = new Padding(2),
              Spacing = new Size(5, 5),
              Rows =
              {
                new TableRow(new TableCell(cancelBtn, true), new TableCell(okBtn, true))
              }
            })
        }
      };

      okBtn.Text = "OK";
      cancelBtn.Text = "Cancel";

      okBtn.Click += OkBtn_Click;
      cancelBtn.Click += CancelBtn_Click;

      // Because the grid is bound to an observable collection, items added to it later appear
      // without rebinding.
      constraintsView.DataStore = constraintItems;
    }

    void CancelBtn_Click(object sender, EventArgs e)
    {
      Close();
    }

    void OkBtn_Click(object sender, EventArgs e)
    {
      Close();
    }

    public static void ShowRemovedConstraintsDialog(object sender, NamedParametersEventArgs args)
    {
      // Shows the dialog only when the named parameters carry both docSerial and constraintIds and
      // the serial still resolves to an open document. Otherwise it returns silently.
      if (args.TryGetUnsignedInt("docSerial", out var docSerial))
      {
        var doc = RhinoDoc.FromRuntimeSerialNumber(docSerial);

        if (args.TryGetGuids("constraintIds", out Guid[] constraintIds) && doc != null)
        {
          var dlg = new RemoveConstraintsDlg(constraintIds, doc);
          dlg.ShowModal(RhinoEtoApp.MainWindow);
        }
      }
    }
  }
}
