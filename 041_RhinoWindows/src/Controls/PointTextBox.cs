/*
 * Lets the user view and edit a 3D point through three decimal text boxes plus an optional label,
 * all supplied by the control template. The point is held twice: once in the Value property and
 * once in the separate XValue, YValue and ZValue properties. Property-changed callbacks copy
 * changes in each direction between the two. Changes to Value, LabelText and LabelForegroundColor
 * are raised as bubbling routed events carrying the old and new values. When the control itself
 * gains focus, it passes focus on to the X text box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Rhino.Geometry;

namespace RhinoWindows.Controls
{
  /// <summary>
  /// The template is expected to name its parts with these strings; only the X box is looked up in
  /// the code below.
  /// </summary>
  [TemplatePart(Name = PART_XTextBox, Type = typeof(DecimalTextBox))]
  [TemplatePart(Name = PART_YTextBox, Type = typeof(DecimalTextBox))]
  [TemplatePart(Name = PART_ZTextBox, Type = typeof(DecimalTextBox))]
  [TemplatePart(Name = Part_Label, Type = typeof(ContentControl))]
  public class PointTextBox : Control
  {
    #region properties
    #region Template Attributes

    #region Part Names

    internal const String PART_XTextBox = "PART_XTextBox";
    internal const string PART_YTextBox = "PART_YTextBox";
    internal const string PART_ZTextBox = "PART_ZTextBox";
    internal const String Part_Label = "Part_Label";
    #endregion

    #endregion 


    #region Point3d Value

    /// <summary>
    /// Defaults to the origin and binds two-way, so a binding on Value writes user edits back to
    /// its source; OnValueChanged keeps the coordinate properties in step.
    /// </summary>
    public static DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(Point3d), typeof(PointTextBox),
                                    new FrameworkPropertyMetadata(Point3d.Origin, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnValueChanged)));

    public static readonly RoutedEvent ValueChangedEvent =
        EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Point3d>), typeof(PointTextBox));

    /// <summary>
    /// Each coordinate property shares OnValueXyzChanged, which tells the three apart by comparing
    /// e.Property.
    /// </summary>
    public static DependencyProperty XValueProperty =
        DependencyProperty.Register("XValue", typeof(double), typeof(PointTextBox),
                                    new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueXyzChanged));

    public static DependencyProperty YValueProperty =
        DependencyProperty.Register("YValue", typeof(double), typeof(PointTextBox),
                                    new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueXyzChanged));

    public static DependencyProperty ZValueProperty =
        DependencyProperty.Register("ZValue", typeof(double), typeof(PointTextBox),
                                    new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueXyzChanged));

    /// <summary>
    /// get or set the 3d point value
    /// </summary>
    public Point3d Value
    {
      get
      {
        return (Point3d)GetValue(ValueProperty);
      }
      set { SetValue(ValueProperty, value); }
    }

    /// <summary>
    /// Runs only when Value really changes, so the coordinate setters below cannot loop. For
    /// example, setting Value from (0,0,0) to (1,2,3) sets XValue to 1; OnValueXyzChanged then
    /// rebuilds (1,2,3), which equals the stored Value, so no further callback fires.
    /// </summary>
    private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      PointTextBox p = sender as PointTextBox;
      if (p == null) return;
      Point3d oldValue = (Point3d)e.OldValue;
      Point3d newValue = (Point3d)e.NewValue;
      p.XValue = newValue.X;
      p.YValue = newValue.Y;
      p.ZValue = newValue.Z;
      // The event is raised after the coordinates are updated, so handlers reading XValue, YValue
      // or ZValue see the new point.
      p.OnValueChanged(oldValue, newValue);
    }

    /// <summary>
    /// event raised when the value changes
    /// </summary>
    public event RoutedPropertyChangedEventHandler<Point3d> ValueChanged
    {
      add { AddHandler(ValueChangedEvent, value); }
      remove { RemoveHandler(ValueChangedEvent, value); }
    }

    private void OnValueChanged(Point3d oldValue, Point3d newValue)
    {
      RoutedPropertyChangedEventArgs<Point3d> args = new RoutedPropertyChangedEventArgs<Point3d>(oldValue, newValue);
      args.RoutedEvent = ValueChangedEvent;
      RaiseEvent(args);
    }
   
    /// <summary>
    /// Rebuilds the point from the stored Value with one coordinate replaced. With Value at
    /// (1,2,3), setting XValue to 5 writes (5,2,3) to Value. OnValueChanged then re-sets the
    /// coordinates to the values they already hold, which does nothing, and raises ValueChanged
    /// with (1,2,3) as the old value and (5,2,3) as the new.
    /// </summary>
    private static void OnValueXyzChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      PointTextBox p = sender as PointTextBox;
      if (p == null) return;
      var value = p.Value;
      if (e.Property == XValueProperty)
      {
        value.X = (double) e.NewValue;
      }
      else if (e.Property == YValueProperty)
      {
        value.Y = (double) e.NewValue;
      }
      else if (e.Property == ZValueProperty)
      {
        value.Z = (double) e.NewValue;
      }
      // Writing back through Value sends the edit through the property system, so two-way bindings
      // on Value and the ValueChanged event both see it.
      p.Value = value;
    }

    public double XValue
    {
      get
      {
        return (double)GetValue(XValueProperty);
      }
      set { SetValue(XValueProperty, value); }
    }

    public double YValue
    {
      get
      {
        return (double)GetValue(YValueProperty);
      }
      set { SetValue(YValueProperty, value); }
    }
    public double ZValue
    {
      get
      {
        return (double)GetValue(ZValueProperty);
      }
      set { SetValue(ZValueProperty, value); }
    }
    #endregion Point3d Value
    #region ISReadOnly

    /// <summary>
    /// dependency property for IsReadOnly property
    /// </summary>
    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(PointTextBox),
                                    new UIPropertyMetadata(false, OnReadOnlyChanged));

    /// <summary>
    /// if true, then cannot be edited by the user
    /// </summary>
    public bool IsReadOnly
    {
      get { return (bool)GetValue(IsReadOnlyProperty); }
      set { SetValue(IsReadOnlyProperty, value); }
    }

    /// <summary>
    /// Forwards to the virtual overload so derived classes can react to the read-only flag. The
    /// base overload does nothing, so this control only stores the flag for its template to use.
    /// </summary>
    private static void OnReadOnlyChanged(DependencyObject dependencyObject,
                                        DependencyPropertyChangedEventArgs e)
    {
      PointTextBox vector = dependencyObject as PointTextBox;
      if (vector != null)
        vector.OnReadOnlyChanged((bool)e.OldValue, (bool)e.NewValue);
    }

    protected virtual void OnReadOnlyChanged(bool oldValue, bool newValue)
    {
    }

    #endregion ISReadOnly


    #region LabelText


    /// <summary>
    /// dependency property for label
    /// </summary>
    public static readonly DependencyProperty LabelTextProperty =
        DependencyProperty.Register("LabelText", typeof(string), typeof(PointTextBox),
                                    new FrameworkPropertyMetadata((string)null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLabelTextChanged, CoerceLabelText));

    /// <summary>
    /// Text to display as label
    /// </summary>
    public string LabelText
    {
      get
      {
        // Uses as rather than a cast, so a null stored value comes back as null instead of
        // throwing.
        return GetValue(LabelTextProperty) as string;
      }
      set
      {
        SetValue(LabelTextProperty, value);
      }
    }

    /// <summary>
    /// Forwards the old and new text to the virtual overload, which raises LabelTextChanged.
    /// </summary>
    private static void OnLabelTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      PointTextBox p = sender as PointTextBox;
      if (p == null) return;
      string oldValue = e.OldValue as string;
      string newValue = e.NewValue as string;
      p.OnLabelTextChanged(oldValue, newValue);
    }

    /// <summary>
    /// event raised when the value changes
    /// </summary>
    public event RoutedPropertyChangedEventHandler<string> LabelTextChanged
    {
      add { AddHandler(LableTextChangedEvent, value); }
      remove { RemoveHandler(LableTextChangedEvent, value); }
    }

    /// <summary>
    /// called when value changes. raise events as needed
    /// </summary>
    protected virtual void OnLabelTextChanged(string oldValue, string newValue)
    {
      // The arguments carry the values after coercion, so once text has been assigned, the new
      // value is never null.
      RoutedPropertyChangedEventArgs<string> args = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue);
      args.RoutedEvent = LableTextChangedEvent;
      RaiseEvent(args);
    }

    /// <summary>
    /// called to coerce label text
    /// </summary>
    private static object CoerceLabelText(DependencyObject element, object value)
    {
      // An assigned null is stored as an empty string; any other string passes through unchanged.
      return value as string ?? "";
    }



    protected static readonly RoutedEvent LableTextChangedEvent =
        EventManager.RegisterRoutedEvent("LabelTextChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<String>), typeof(PointTextBox));

    #endregion LabelText

    #region LabelForegroundColor

    /// <summary>
    /// Defaults to the system gray text color and, like the other properties, binds two-way.
    /// </summary>
    public static readonly DependencyProperty LabelForegroundColorProperty = DependencyProperty.Register("LabelForegroundColor",
                                        typeof(Color), typeof(PointTextBox),
                                        new FrameworkPropertyMetadata(SystemColors.GrayTextColor, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                        OnLabelForegroundColorChanged,
                                        CoerceLabelForegroundColor));

    public Color LabelForegroundColor
    {
      get
      {
        return (Color)GetValue(LabelForegroundColorProperty);
      }
      set { SetValue(LabelForegroundColorProperty, value); }
    }

    private static void OnLabelForegroundColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      PointTextBox p = sender as PointTextBox;
      if (p == null) return;
      Color oldValue = (Color)e.OldValue;
      Color newValue = (Color)e.NewValue;
      p.OnLabelForegroundColorChanged(oldValue, newValue);
    }

    /// <summary>
    /// event raised when the value changes
    /// </summary>
    public event RoutedPropertyChangedEventHandler<Color> LabelForegroundColorChanged
    {
      add { AddHandler(LableForegroundColorChangedEvent, value); }
      remove { RemoveHandler(LableForegroundColorChangedEvent, value); }
    }

    /// <summary>
    /// Derived classes that override this must call the base method, or the routed event will not
    /// be raised.
    /// </summary>
    protected virtual void OnLabelForegroundColorChanged(Color oldValue, Color newValue)
    {
      RoutedPropertyChangedEventArgs<Color> args = new RoutedPropertyChangedEventArgs<Color>(oldValue, newValue);
      args.RoutedEvent = LableForegroundColorChangedEvent;
      RaiseEvent(args);
    }

   private static object CoerceLabelForegroundColor(DependencyObject element, object value)
    {
      // Returns the incoming color unchanged, so this coercion never alters the value.
      return (Color)value;
    }

    protected static readonly RoutedEvent LableForegroundColorChangedEvent =
        EventManager.RegisterRoutedEvent("LabelForegroundColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(PointTextBox));


    #endregion
    #endregion
    #region constructor

    /// <summary>
    /// Overriding the default style key makes the theme look up the style and template keyed to
    /// PointTextBox rather than the one for Control. It also gives every instance a one-pixel
    /// border using the system active border brush unless a style or local value overrides it.
    /// </summary>
    static PointTextBox()
    {
      //Override the default Style
      Type ownerType = typeof(PointTextBox);

      DefaultStyleKeyProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(ownerType));
      BorderThicknessProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(new Thickness(1)));
      BorderBrushProperty.OverrideMetadata(ownerType, new FrameworkPropertyMetadata(SystemColors.ActiveBorderBrush));
    }

    /// <summary>
    /// Forwards focus to the X box only when the control itself received focus. Focus events
    /// bubbling up from the inner boxes have a different original source and are ignored, which
    /// stops focus jumping back to X while the user is in Y or Z.
    /// </summary>
    protected override void OnGotFocus(RoutedEventArgs e)
    {
      base.OnGotFocus(e);
      var control = GetTemplateChild(PART_XTextBox) as DecimalTextBox;
      // Before the template is applied, or when it has no usable X box, the control simply keeps
      // focus itself.
      if (e.OriginalSource != this || control == null || !control.Focusable) return;
      control.Focus();
    }


    #endregion //constructor
  }
}
