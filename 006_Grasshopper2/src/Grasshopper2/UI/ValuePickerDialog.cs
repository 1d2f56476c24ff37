/*
 * A modal dialog that lists values as checkboxes when several may be chosen, or as one radio group
 * otherwise. Each item is labelled by its tuple's second item, or by the value's ToString, with
 * the third item as tooltip. A bool array parallel to the values records what is checked. Accept
 * closes with the checked values in item order, and Cancel closes with null. PickOne and PickMany
 * build the dialog and show it modally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Extensions;
namespace Grasshopper2.UI
{
  public class ValuePickerDialog<T> : Dialog<T[]>
  {
    private readonly T[] _values;
    private readonly bool[] _picks;
    /// <summary>
    /// Each item is a tuple of value, label and tooltip.
    /// </summary>
    public ValuePickerDialog(string title, string message, bool allowMultiple, params (T, string, string)[] items) 
    {
      _values = items.Convert(i => i.Item1);
      _picks = new bool[items.Length];

      Title = title;
      Padding = 10;
      ShowInTaskbar = false;
      Minimizable = false;
      Maximizable = false;

      var layout = new StackLayout 
      { 
        Spacing = 10,
        Orientation = Orientation.Vertical,
        HorizontalContentAlignment = HorizontalAlignment.Stretch,
      };

      if (!string.IsNullOrWhiteSpace(message))
      {
        var label = new Label 
        {
          Text = message,
          TextAlignment = TextAlignment.Left
        };

        layout.Items.Add(new StackLayoutItem(label, false));
      }

      if (allowMultiple)
      {
        for (int i = 0; i < items.Length; ++i)
        {
          // j copies the loop index so that each handler writes its own slot.
          int j = i; 
          var checkbox = new CheckBox 
          { 
            Text = items[i].Item2  ?? items[i].Item1.ToString(),
            ToolTip = string.IsNullOrWhiteSpace(items[i].Item3) ? null : items[i].Item3
          };

          checkbox.CheckedChanged += (sender, _) =>
          {
            // An indeterminate checkbox state leaves the slot unchanged.
            if (sender is CheckBox box && box.Checked.HasValue)
              _picks[j] = box.Checked.Value;
          };
          layout.Items.Add(new StackLayoutItem(checkbox, false));
        }
      }
      else
      {
        RadioButton button = null;
        for (int i = 0; i < items.Length; ++i)
        {
          int j = i;
          // Every radio after the first is built with the first as its controller, which puts all
          // of them in one group.
          RadioButton next =
            new RadioButton(button)
            {
              Text = items[i].Item2 ?? items[i].Item1.ToString(),
              ToolTip = string.IsNullOrWhiteSpace(items[i].Item3) ? null : items[i].Item3
            };

          button = button ?? next;
          // Both the button being unchecked and the one being checked raise this event, so only
          // the current choice stays true in _picks. The first change enables Accept.
          next.CheckedChanged += (sender, _) =>
          {
            if (sender is RadioButton btn)
            {
              _picks[j] = btn.Checked;
              DefaultButton.Enabled = true;
            }
          };

          layout.Items.Add(new StackLayoutItem(next, false));
        }
      }

      Content = layout;

      Button done;
      Button cancel;
      done = new Button
      {
        Text = "Accept",
        ToolTip = "Accept the current selection."
      };
      cancel = new Button 
      {
        Text = "Cancel",
        ToolTip = "Abort this entire operation."
      };

      done.Click += (_, __) =>
      {
        var list = new List<T>();
        for (int i = 0; i < _values.Length; ++i)
        {
          if (_picks[i])
            list.Add(_values[i]);
        }

        Close(list.ToArray());
      };
      cancel.Click += (_, __) => Close(null);

      // In single mode, Accept stays disabled until a radio is chosen.
      if (!allowMultiple)
        done.Enabled = false;

      DefaultButton = done;
      AbortButton = cancel;

      PositiveButtons.Add(done);
      NegativeButtons.Add(cancel);
    }

    public static T PickOne(string title, string message, params (T, string, string)[] items)
    {
      var dialog = new ValuePickerDialog<T>(title, message, false, items);

      var pick = dialog.ShowModal();
      // When IsNullOrEmpty reports the result missing, as after Cancel, default(T) is returned;
      // otherwise the single picked value is returned.
      return pick.IsNullOrEmpty() ? default(T) : pick[0];
    }

    public static T[] PickMany(string title, string message, params (T, string, string)[] items)
    {
      var dialog = new ValuePickerDialog<T>(title, message, true, items);

      // Returns null on Cancel, and an empty array if Accept is pressed with nothing checked.
      return dialog.ShowModal();
    }
  }
}
