// Compile-only stand-in for Eto.Mac (Eto's macOS platform): the handlers of Eto's controls whose AppKit
// control part 020's styles change (grids, steppers, labels, buttons, drop-downs, combo boxes, text
// boxes, segmented buttons). Each has its Eto widget and its AppKit control; what reads or changes the
// control needs AppKit.
using System.Globalization;
using AppKit;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.Mac.Forms.Controls
{
  public class GridViewHandler : WidgetHandler<NSTableView, GridView, GridView.ICallback>
  {
  }

  public class TreeGridViewHandler : WidgetHandler<NSOutlineView, TreeGridView, TreeGridView.ICallback>
  {
  }

  public class NumericStepperHandler : WidgetHandler<NumericStepperHandler.EtoNumericStepperView, NumericStepper, NumericStepper.ICallback>
  {
    /// <summary>The AppKit view of a numeric stepper: a text field beside a stepper.</summary>
    public class EtoNumericStepperView : NSView
    {
      public NSTextField TextField { get; }
      public NSStepper Stepper { get; }
    }

    public NSTextField TextField => Control.TextField;
    public NSStepper Stepper => Control.Stepper;
    public Font Font { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    public CultureInfo CultureInfo { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    public int MaximumDecimalPlaces { get => throw MacOnly.Error; set => throw MacOnly.Error; }
  }

  public class StepperHandler : WidgetHandler<NSStepper, Stepper, Stepper.ICallback>
  {
    public Font Font { get => throw MacOnly.Error; set => throw MacOnly.Error; }
  }

  public class LabelHandler : WidgetHandler<EtoLabel, Label, Label.ICallback>
  {
    public Font Font { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    public VerticalAlignment VerticalAlignment { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    public TextAlignment TextAlignment { get => throw MacOnly.Error; set => throw MacOnly.Error; }
  }

  /// <summary>The AppKit view of a label.</summary>
  public class EtoLabel : NSTextField
  {
  }

  public class ButtonHandler : WidgetHandler<NSButton, Button, Button.ICallback>
  {
    public Font Font { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    public string Text { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    public Image Image { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    public ButtonImagePosition ImagePosition { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    public Size MinimumSize { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    public NSBezelStyle BezelStyle { get => throw MacOnly.Error; set => throw MacOnly.Error; }
  }

  public class ToggleButtonHandler : WidgetHandler<NSButton, ToggleButton, ToggleButton.ICallback>
  {
    public Font Font { get => throw MacOnly.Error; set => throw MacOnly.Error; }
  }

  public class CheckBoxHandler : WidgetHandler<NSButton, CheckBox, CheckBox.ICallback>
  {
    public Font Font { get => throw MacOnly.Error; set => throw MacOnly.Error; }
  }

  public class RadioButtonHandler : WidgetHandler<NSButton, RadioButton, RadioButton.ICallback>
  {
    public Font Font { get => throw MacOnly.Error; set => throw MacOnly.Error; }
  }

  public class DropDownHandler : WidgetHandler<NSPopUpButton, DropDown, DropDown.ICallback>
  {
    /// <summary>The cell of a drop-down's pop-up button, with its text colours.</summary>
    public class EtoPopUpButtonCell : NSPopUpButtonCell
    {
      public NSColor TextColor { get; set; }
      public NSColor Color { get; set; }
    }

    public Font Font { get => throw MacOnly.Error; set => throw MacOnly.Error; }
  }

  public class ComboBoxHandler : WidgetHandler<NSComboBox, ComboBox, ComboBox.ICallback>
  {
    /// <summary>The cell of a combo box, with its text colour.</summary>
    public class EtoCell : NSComboBoxCell
    {
      public NSColor Color { get; set; }
    }

    public Font Font { get => throw MacOnly.Error; set => throw MacOnly.Error; }
  }

  public class TextBoxHandler : WidgetHandler<EtoTextField, TextBox, TextBox.ICallback>
  {
    public Font Font { get => throw MacOnly.Error; set => throw MacOnly.Error; }
  }

  public class SegmentedButtonHandler : WidgetHandler<NSSegmentedControl, SegmentedButton, SegmentedButton.ICallback>
  {
  }

  public class ButtonSegmentedItemHandler : WidgetHandler<Foundation.NSObject, ButtonSegmentedItem, SegmentedItem.ICallback>
  {
    public string Text { get => throw MacOnly.Error; set => throw MacOnly.Error; }
    public Image Image { get => throw MacOnly.Error; set => throw MacOnly.Error; }
  }
}
