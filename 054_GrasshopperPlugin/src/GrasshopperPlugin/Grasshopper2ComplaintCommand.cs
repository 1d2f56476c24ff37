/*
 * Builds a vertical complaint form of text inputs, check boxes, a drop-down and a button, and
 * opens it in a window. The local helper Item appends each control to the shared stack, so the
 * call order sets the top-to-bottom order on screen.
 */
using Rhino;
using Rhino.Commands;
using System.Runtime.InteropServices;
using Eto.Forms;

namespace GrasshopperPlugin
{
  [Guid("5d9e5405-4d39-445e-98ed-7ef7c7f5eb4a")]
  [CommandStyle(Style.Hidden)]
  public class Grasshopper2ComplaintCommand : Grasshopper2AbstractCommand
  {
    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      var stack = new StackLayout 
      {
        Orientation = Orientation.Vertical,
      };

      Item(new TextBox() { PlaceholderText = "Feature" });

      Item(new CheckBox() { Text = "Contact me when you've fixed it." });
      Item(new CheckBox() { Text = "Contact me if you have questions." });

      // An empty Label serves as a blank vertical gap between groups.
      Item(new Label());

      Item(new Label() { Text = "Details:" });
      // Only this item expands, so any extra height goes to the details box.
      Item(new TextArea(), expand: true);

      Item(new Label());

      Item(new Label() { Text = "This is costing me:" });
      Item(new DropDown()
      {
        Items = { "Money", "Brain cells", "Friends" }
      });

      Item(new Label());

      Item(new CheckBox() { Text = "Attach my current file to this complaint." });
      Item(new CheckBox() { Text = "Attach a screenshot of Rhino to this complaint." });

      Item(new Label());

      Item(new Button() { Text = "Submit" });

      var form = new Form
      {
        AutoSize = true,
        Content = stack,
        Title = "I am not happy and I'm making it your problem",
      };
      // Show opens the window without blocking, so Run reports success before anything is entered.
      form.Show();
      return Result.Success;

      // Captures stack, so each call above adds a stretched row to the form's content.
      StackLayoutItem Item(Control control, bool expand = false)
      {
        var item = new StackLayoutItem(control, expand)
        {
          HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        stack.Items.Add(item);
        return item;
      }
    }

    public override string EnglishName => "G2Complaint";
  }
}
