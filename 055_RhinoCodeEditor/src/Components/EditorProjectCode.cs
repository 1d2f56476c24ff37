/*
 * Builds a resizable dialog for editing a project's name and image set, bound to an
 * IMainProjectCode model. The constructor creates the controls and binds them to model properties.
 * Name, ImageSet and ShowTipDots are bound two-way, so edits flow back. The controls are laid out
 * as an image-picker row, a name row, a right-aligned submit row and a status bar. Subclasses add
 * rows to the name table through AddAdditionalOptions, which runs before that table is placed in
 * the content. AddSpacer gives them a spacer row that fits the table's three columns.
 */
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.Controls;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Display;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Models;
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Components
{
  public abstract class EditorProjectCode : EditorDialog
  {
    public EditorProjectCode(Window owner) : base(owner)
    {
      this.Resizable = true;
      // The dialog opens at 450x400 but can be shrunk to 300x300.
      this.MinimumSize = new Size(300, 300);
      this.Size = new Size(450, 400);

      var imagePicker = new SVGSelector(owner);
      // TwoWay, so choosing an image set in the picker writes it back to the model's ImageSet.
      imagePicker.SvgSetBinding.BindDataContext<IMainProjectCode>(
        m => m.ImageSet,
        DualBindingMode.TwoWay);
      imagePicker.ThemeBinding.Bind<EditorProjectCode>(this, c => c.Theme);


      var tipImages = new TipDot();
      // Every tip dot binds to the dialog's Card and ShowTipDots, so one dialog toggle shows or
      // hides all dots together.
      tipImages.CardBinding.Bind<EditorProjectCode>(this, c => c.Card);
      tipImages.TipBinding.BindDataContext<IMainProjectCode>(m => m.ImageSetTip);
      tipImages.ShowDotBinding.Bind<EditorProjectCode>(this, c => c.ShowTipDots);
      tipImages.ThemeBinding.Bind<EditorProjectCode>(this, c => c.Theme);

      var nameLabel = new ProjectFieldLabel(true, VerticalAlignment.Center);
      nameLabel.TextBinding.BindDataContext<IMainProjectCode>(m => m.NameLabelText);
      nameLabel.ThemeBinding.Bind<EditorProjectCode>(this, c => c.Theme);

      var tipName = new TipDot();
      tipName.CardBinding.Bind<EditorProjectCode>(this, c => c.Card);
      tipName.TipBinding.BindDataContext<IMainProjectCode>(m => m.NameTip);
      tipName.ShowDotBinding.Bind<EditorProjectCode>(this, c => c.ShowTipDots);
      tipName.ThemeBinding.Bind<EditorProjectCode>(this, c => c.Theme);

      var nameTextBox = new SafeTextBox()
      {
        Style = "dialogs.safeTextBox",
      };

      nameTextBox.TextBinding.BindDataContext<IMainProjectCode>(m => m.Name, DualBindingMode.TwoWay);
      nameTextBox.ThemeBinding.Bind<EditorProjectCode>(this, t => t.Theme);

      // catch Esc and Cntrl-W events
      nameTextBox.InnerTextBox.KeyDown += (s, e) =>
      {
        // Each key press is handed to MaybeCancelDialog, which decides whether it closes the
        // dialog.
        MaybeCancelDialog(e);
      };

      var submitButton = new SimpleButton()
      {
        Height = Ruler.ButtonHeight,
      };
      submitButton.TextBinding.BindDataContext<IMainProjectCode>(m => m.SubmitButtonText);
      // The button is enabled only while the model's CanApply is true; a click calls Submit.
      submitButton.EnabledBinding.BindDataContext<IMainProjectCode>(m => m.CanApply);
      submitButton.Click += (s, e) =>
      {
        Submit();
      };

      // ProgramLanguage
      var programTypeLabel = new ControlBoardLabel();
      programTypeLabel.TextBinding.BindDataContext<IMainProjectCode>(m => m.LanguageLabelText);
      programTypeLabel.ThemeBinding.Bind<EditorProjectCode>(this, t => t.Theme);
      this.m_statusBar.RightTray.InsertToTray(0, programTypeLabel);
      TitleBinding.BindDataContext<IMainProjectCode>(m => m.Title);

      var dropdownRow = new StackLayout()
      {
        Style = "dialogs.horizRightStackLayout",
        Items = { null, tipImages, imagePicker }
      };

      var projectNameRow = new TableLayout()
      {
        Style = "dialogs.tableLayout",
        Rows =
        {
          new TableRow()
          {
            // Three columns: label, tip dot, and a text box that takes all spare width.
            Cells =
            {
              nameLabel,
              tipName,
              new TableCell() { ScaleWidth = true, Control = nameTextBox }
            }
          }
        }
      };

      // Runs before the table is placed in Content, so rows a subclass adds are laid out with the
      // name row.
      AddAdditionalOptions(projectNameRow);

      this.CardBinding.BindDataContext<IMainProjectCode>(m => m.TipCard);
      this.MessagesBinding.BindDataContext<IMainProjectCode>(m => m.Messages);
      this.ShowTipDotsTipBinding.BindDataContext<IMainProjectCode>(m => m.ShowTipDotsButtonTip);
      this.ShowTipDotsBinding.BindDataContext<IMainProjectCode>(m => m.ShowTipDots, DualBindingMode.TwoWay);

      this.Content =
      new TableLayout()
      {
        Rows =
        {
          new TableRow()
          {
            // Only this content row grows vertically; the status bar row keeps its height.
            ScaleHeight = true,
            Cells =
            {
              new TableLayout()
              {
                Style = "dialogs.tableContent",
                Rows =
                {
                  new TableRow(){ Cells = { dropdownRow } },
                  new TableRow(){ ScaleHeight = true, Cells = { projectNameRow } },

                  new TableRow(){ Cells=
                    { new StackLayout()
                      {
                        Style = "dialogs.horizRightStackLayout",
                        Items = { null, submitButton }
                      }
                    }
                  }
                },
              }
            }
          },
          new TableRow(){ Cells = { this.m_statusBar } }
        },
        //End TableLayout #0-0
      };

      // Focuses the name box so the user can type straight away.
      nameTextBox.Focus();
      // Pressing Enter activates the submit button, which runs the same Submit as a click.
      this.DefaultButton = submitButton;
    }

    public EditorProjectCode(Window owner, IMainProjectCode vm) : this(owner)
    {
      // Setting DataContext after the base constructor has created every binding makes them all
      // resolve against this model at once.
      this.DataContext = vm;
    }

    protected IMainProjectCode GetModel()
    {
      // Returns null when the data context is not an IMainProjectCode.
      return this.DataContext as IMainProjectCode;
    }

    /// <summary>
    /// Does nothing by default; subclasses override it to add rows to the name table.
    /// </summary>
    protected virtual void AddAdditionalOptions(TableLayout layout)
    {
    }

    protected static void AddSpacer(TableLayout layout)
    {
      // Two empty non-scaling cells keep the label and tip-dot columns aligned, and the vertical
      // spacer sits in the scaling third column.
      layout.Rows.Add(new TableRow()
      {
        Cells =
        {
          new TableCell(){ScaleWidth = false},
          new TableCell(){ScaleWidth = false},
          new TableCell(){ScaleWidth = true, Control = SpacerPanel.NewV()}
        }
      });
    }
  }
}
