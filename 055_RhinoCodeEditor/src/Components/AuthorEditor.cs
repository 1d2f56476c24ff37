/*
 * Builds a form panel of seven label-and-textbox rows that show and edit the fields of the data
 * context's current author. Every control is bound through the panel's DataContext, read as
 * TModel, so the panel shows nothing useful until a data context of that type is assigned. Label
 * text comes from the model's label properties, each textbox's Text follows one field of Current,
 * its Enabled follows HasCurrent, and its Theme follows this panel's own Theme. The constructor
 * creates and binds all controls first, then stacks them in one vertical layout and assigns it as
 * Content.
 */
using Eto.Forms;
using Eto.Drawing;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using Theme = RhinoCodeEditor.UI.Theme;

namespace RhinoCodeEditor.Components
{
  /// <summary>
  /// TModel must be a reference type implementing IMainAuthorsEditor, which supplies the label
  /// texts, HasCurrent and Current used by every binding below.
  /// </summary>
  public class AuthorEditor<TModel> : EditorPanel where TModel : class, IMainAuthorsEditor
  {
    public AuthorEditor()
    {
      // The first pair shows AuthorEmailLabelText and edits Current.Email under the name
      // variables, and the second pair shows AuthorNameLabelText and edits Current.Name; these two
      // labels are bold and the other five are not.
      var label_name = CreateLabel(true);
      label_name.BindDataContext(t => t.Text, (TModel m) => m.AuthorEmailLabelText);
      var textbox_name = new SafeTextBox { Style = "dialogs.safeTextBox" };
      // Enabled tracks HasCurrent, so the box cannot be typed into while the model reports no
      // current author.
      textbox_name.BindDataContext(t => t.Enabled, (TModel m) => m.HasCurrent);
      textbox_name.BindDataContext(t => t.Text, (TModel m) => m.Current.Email);
      // Unlike the other bindings, Theme is bound to this panel rather than to the data context,
      // so a theme set on the panel reaches each textbox.
      textbox_name.Bind(t => t.Theme, this, m => m.Theme);

      var label_comment = CreateLabel(true);
      label_comment.BindDataContext(t => t.Text, (TModel m) => m.AuthorNameLabelText);
      var textbox_comment = new SafeTextBox { Style = "dialogs.safeTextBox" };
      textbox_comment.BindDataContext(t => t.Enabled, (TModel m) => m.HasCurrent);
      textbox_comment.BindDataContext(t => t.Text, (TModel m) => m.Current.Name);
      textbox_comment.Bind(t => t.Theme, this, m => m.Theme);

      var label_company = CreateLabel(false);
      label_company.BindDataContext(t => t.Text, (TModel m) => m.AuthorCompanyLabelText);
      var textbox_company = new SafeTextBox { Style = "dialogs.safeTextBox" };
      textbox_company.BindDataContext(t => t.Enabled, (TModel m) => m.HasCurrent);
      textbox_company.BindDataContext(t => t.Text, (TModel m) => m.Current.Company);
      textbox_company.Bind(t => t.Theme, this, m => m.Theme);

      var label_phone = CreateLabel(false);
      label_phone.BindDataContext(t => t.Text, (TModel m) => m.AuthorPhoneLabelText);
      var textbox_phone = new SafeTextBox { Style = "dialogs.safeTextBox" };
      textbox_phone.BindDataContext(t => t.Enabled, (TModel m) => m.HasCurrent);
      textbox_phone.BindDataContext(t => t.Text, (TModel m) => m.Current.Phone);
      textbox_phone.Bind(t => t.Theme, this, m => m.Theme);

      var label_address = CreateLabel(false);
      label_address.BindDataContext(t => t.Text, (TModel m) => m.AuthorAddressLabelText);
      var textbox_address = new SafeTextBox { Style = "dialogs.safeTextBox" };
      textbox_address.BindDataContext(t => t.Enabled, (TModel m) => m.HasCurrent);
      textbox_address.BindDataContext(t => t.Text, (TModel m) => m.Current.Address);
      textbox_address.Bind(t => t.Theme, this, m => m.Theme);

      var label_country = CreateLabel(false);
      label_country.BindDataContext(t => t.Text, (TModel m) => m.AuthorCountryLabelText);
      var textbox_country = new SafeTextBox { Style = "dialogs.safeTextBox" };
      textbox_country.BindDataContext(t => t.Enabled, (TModel m) => m.HasCurrent);
      textbox_country.BindDataContext(t => t.Text, (TModel m) => m.Current.Country);
      textbox_country.Bind(t => t.Theme, this, m => m.Theme);

      var label_url = CreateLabel(false);
      label_url.BindDataContext(t => t.Text, (TModel m) => m.AuthorUrlLabelText);
      var textbox_url = new SafeTextBox { Style = "dialogs.safeTextBox" };
      textbox_url.BindDataContext(t => t.Enabled, (TModel m) => m.HasCurrent);
      textbox_url.BindDataContext(t => t.Text, (TModel m) => m.Current.Url);
      textbox_url.Bind(t => t.Theme, this, m => m.Theme);

      // The outer table separates rows vertically by Ruler.Spacing and adds no horizontal gap.
      var layout = new TableLayout { Spacing = new Size(0, Ruler.Spacing) };

      // Each row sits in its own styled inner table, so column widths are not shared between rows;
      // the labels still line up because CreateLabel gives them all the same width.
      layout.Rows.Add(new TableLayout()
      {
        Style = "dialogs.tableLayout",
        Rows =
        {
          new TableRow
          {
            // ScaleWidth makes the textbox cell take all width left after the fixed-width label.
            Cells = { label_name, new TableCell{ScaleWidth = true, Control= textbox_name } }
          }
        }
      });

      layout.Rows.Add(new TableLayout()
      {
        Style = "dialogs.tableLayout",
        Rows =
        {
          new TableRow
          {
            Cells = { label_comment, new TableCell{ScaleWidth = true, Control= textbox_comment } }
          }
        }
      });

      layout.Rows.Add(new TableLayout()
      {
        Style = "dialogs.tableLayout",
        Rows =
        {
          new TableRow
          {
            Cells = { label_company, new TableCell{ScaleWidth = true, Control= textbox_company } }
          }
        }
      });

      layout.Rows.Add(new TableLayout()
      {
        Style = "dialogs.tableLayout",
        Rows =
        {
          new TableRow
          {
            Cells = { label_phone, new TableCell{ScaleWidth = true, Control= textbox_phone } }
          }
        }
      });

      layout.Rows.Add(new TableLayout()
      {
        Style = "dialogs.tableLayout",
        Rows =
        {
          new TableRow
          {
            Cells = { label_address, new TableCell{ScaleWidth = true, Control= textbox_address } }
          }
        }
      });

      layout.Rows.Add(new TableLayout()
      {
        Style = "dialogs.tableLayout",
        Rows =
        {
          new TableRow
          {
            Cells = { label_country, new TableCell{ScaleWidth = true, Control= textbox_country } }
          }
        }
      });

      layout.Rows.Add(new TableLayout()
      {
        Style = "dialogs.tableLayout",
        Rows =
        {
          new TableRow
          {
            Cells = { label_url, new TableCell{ScaleWidth = true, Control= textbox_url } }
          }
        }
      });

      // Content is set only after all seven rows are added, so the panel receives the finished
      // layout.
      Content = layout;
    }

    /// <summary>
    /// Protected so a subclass can build extra labels that match these rows.
    /// </summary>
    protected Label CreateLabel(bool bold)
    {
      // Each label gets the same width, Ruler.MinProjectLabelWidth, and is aligned to the top-left
      // of its cell, so text starts at the same edge in every row.
      var label = new Label { Width = Ruler.MinProjectLabelWidth, TextAlignment = TextAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
      // Only bold requests change the font; otherwise the label keeps its default font.
      if (bold) label.Font = SystemFonts.Bold();
      return label;
    }
  }
}
