#region Using Directives

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Input;

#endregion



namespace RhinoWindows.Controls
{
    [TemplatePart(Name = PART_TextBox, Type = typeof(TextBox))]
    [TemplatePart(Name = PART_UpButton, Type = typeof(ButtonBase))]
    [TemplatePart(Name = PART_DownButton, Type = typeof(ButtonBase))]
    public class DecimalTextBox : Control
    {
        #region Template Parts

        internal const string PART_TextBox = "PART_TextBox";
        internal const string PART_UpButton = "PART_UpButton";
        internal const string PART_DownButton = "PART_DownButton";

        #endregion //Template Parts

        #region Member Variables

        private bool _isSyncingTextAndValueProperties = false;
        private bool _isFromTextBoxTextChanged = false;
        private CultureInfo _cultureInfo = CultureInfo.InvariantCulture;
        private TextBox _textBox;
        private ButtonBase _upButton;
        private ButtonBase _downButton;
        private decimal? _previousNonNullValue;

        #endregion // Member Variables

        #region Methods

        /// <summary>
        /// Commit changes to the text box
        /// </summary>
        /// <returns></returns>
        protected bool CommitTextChange()
        {
            return SyncTextAndValueProperties(true, Text);
        }

        /// <summary>
        /// Updates the textbox with the text also updates the values. 
        /// </summary>
        /// <param name="updateValueFromText"></param>
        /// <param name="text"></param>
        /// <returns>True for success and Otherwise false.</returns>
        protected bool SyncTextAndValueProperties(bool updateValueFromText, String text)
        {
            // Re-entrancy guard. Setting Value or Text below fires OnValueChanged/OnTextChanged,
            // and both call back into this method. Returning true here stops that recursion and
            // reports success, so the outer call's result is the one that counts.
            if (_isSyncingTextAndValueProperties)
            {
                return true;
            }

            _isSyncingTextAndValueProperties = true;
            bool parseSuccessful = true;

            try
            {
                if (updateValueFromText)
                {
                    // Cleared text falls back to DefaultValue. If DefaultValue is null, it falls
                    // back to the last non-null Value, so clearing the box never leaves Value null
                    // once it has held a number. If no number has ever been set, Value becomes
                    // null.
                    if (string.IsNullOrEmpty(text))
                    {
                        // Assigning Value here re-enters through OnValueChanged. The guard flag is
                        // already set, so only _previousNonNullValue and the buttons are updated
                        // there.
                        Value = DefaultValue ?? _previousNonNullValue;
                    }
                    else
                    {
                        try
                        {
                            decimal? newValue = ConvertStringToValue(text);

                            // Value is only assigned when it actually changes. This avoids raising
                            // ValueChanged and re-formatting Text on every keystroke that parses
                            // to the same number.
                            if (!Equals(newValue, Value))
                            {
                                Value = newValue;
                            }
                        }
                        catch (Exception)
                        {
                            parseSuccessful = false;
                        }
                    }
                }

                // Update the Text and validate the Value property (if not a part of a
                // text changed event). Text changed is raised from the text box and 
                // the Text will already be set. I'm not 'Syncing' the text in this 
                // case because if I was we would overwrite the text that has been 
                // entered and that would mess up the user's typing.
                if (!_isFromTextBoxTextChanged)
                {
                    // Setting the null value for text, should show null string and not 
                    // the default string on load. If you want the default string to load,
                    // set the value as the default value as shown below.
                    //
                    // <lb:NumericUpDown DefaultValue="0.000" Value="{Binding amount}"/>
                    if (string.IsNullOrEmpty(Text) && Equals(Value, DefaultValue))
                    {
                        // Show Text as empty even though Value and DefaultValue is null.
                    }
                    else
                        Text = ConvertValueToString();

                    if (TextBox != null)
                    {
                        TextBox.Text = Text;
                    }
                }

                // After a failed parse during typing, the buttons keep their previous state,
                // because Value did not change.
                if (!_isFromTextBoxTextChanged || parseSuccessful)
                {
                    EnableUpDownButtons();
                }
            }
            finally
            {
                _isSyncingTextAndValueProperties = false;
            }

            return parseSuccessful;
        }

        /// <summary>
        /// Any null operand gives false, so a missing limit or null value never counts as out of
        /// range.
        /// </summary>
        private static bool IsLessThan(decimal? d1, decimal? d2)
        {
            return d1.HasValue && d2.HasValue && d1.Value < d2.Value;
        }

        private static bool IsMoreThan(decimal? d1, decimal? d2)
        {
            return d1.HasValue && d2.HasValue && d1.Value > d2.Value;
        }

        /// <summary>
        /// Validates against the limits and returns the value unchanged; it never clamps. A null
        /// value, Minimum or Maximum skips that comparison. Values equal to a limit are allowed.
        /// </summary>
        protected decimal? IsValueInRange(decimal? value)
        {
            if (IsLessThan(value, Minimum))
            {
                throw new ArgumentOutOfRangeException("Minimum", string.Format("Value must be greater than minimum value of {0}", Minimum));                
            }

            if (IsMoreThan(value, Maximum))
            {
                throw new ArgumentOutOfRangeException("Maximum", string.Format("Value must be less than maximum value of {0}", Maximum));                
            }

            return value;
        }

        protected virtual decimal? ConvertStringToValue(string text)
        {
            if (String.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // Get the Value from the text. This is where you would parse a unit symbol
            // and turn it into a number. For example 10 would be turned into 10,000 if the
            // string was "10k"
            var textValue = ConvertValueToString();

            if (text.Equals(textValue))
            {
                return Value;
            }

            var cultureInfo = CultureInfo;

            // Parsing accepts a sign on either side, thousands separators and an exponent in the
            // current CultureInfo. So with the invariant culture, "1,234.5", "5-" and "1e2" all
            // parse.
            var parsedValue = decimal.Parse(text,
                NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite |
                NumberStyles.AllowLeadingSign |
                NumberStyles.AllowTrailingSign |
                NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowThousands |
                NumberStyles.AllowExponent, cultureInfo);

            // An out-of-range result throws instead of being clamped. The caller treats that the
            // same as a parse failure.
            return IsValueInRange(parsedValue);
        }

        protected string ConvertValueToString()
        {
            return ConvertValueToString(Value);
        }

        /// <summary>
        /// A null value formats as an empty string. Callers rely on this to show an empty box.
        /// </summary>
        protected string ConvertValueToString(decimal? value)
        {
            if (!value.HasValue)
            {
                return string.Empty;
            }

            // Uses the "N" format, so the output has group separators and exactly DecimalPlaces
            // digits, rounded. Example: 1234.5 with 2 places gives "1,234.50" in the invariant
            // culture. CoerceDecimalPlaces keeps the count at 0 or above, so the empty fallback is
            // not reached through the property.
            string format = "N" + (DecimalPlaces >= 0 ? DecimalPlaces.ToString(CultureInfo.InvariantCulture) : "");

            return value.Value.ToString(format, CultureInfo);
        }

        /// <summary>
        /// A button is disabled when one more step would cross its limit, or when there is no Value
        /// to step from. Example: Value 9.95, Increment 0.1, Maximum 10 turns Up off even though
        /// 0.05 of room remains.
        /// </summary>
        private void EnableUpDownButtons()
        {
            var canIncrease = true;
            var candecrease = true;

            if (IsReadOnly)
            {
                canIncrease = candecrease = false;
            }
            else if (!Value.HasValue)
            {
                canIncrease = candecrease = false;
            }
            else
            {
                if (Maximum.HasValue)
                {
                    if (Value.Value + Increment > Maximum.Value)
                    {
                        canIncrease = false;
                    }
                }

                if (Minimum.HasValue)
                {
                    if (Value.Value - Increment < Minimum.Value)
                    {
                        candecrease = false;
                    }
                }
            }

            if (UpButton != null)
            {
                UpButton.IsEnabled = canIncrease;
            }

            if (DownButton != null)
            {
                DownButton.IsEnabled = candecrease;
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // A control created with only Text set is parsed into Value here. When Value is
            // already set, Value is formatted into Text instead. Earlier property callbacks skip
            // syncing until IsInitialized is true.
            bool fromTextBox = !Value.HasValue;
            SyncTextAndValueProperties(fromTextBox, Text);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Reassigning each part through its property unhooks handlers from the parts of any
            // previous template before hooking the new ones.
            TextBox = GetTemplateChild(PART_TextBox) as TextBox;
            UpButton = GetTemplateChild(PART_UpButton) as ButtonBase;
            DownButton = GetTemplateChild(PART_DownButton) as ButtonBase;

            EnableUpDownButtons();
        }

        /// <summary>
        /// Focus on the control itself is forwarded to the inner box, so tabbing in lands on
        /// editable, fully selected text.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);

            if (TextBox == null || !TextBox.Focusable)
            {
                return;
            }

            TextBox.Focus();
            TextBox.SelectAll();
        }

		#endregion //Methods
        
        #region Default Value

        /// <summary>
        /// Controls the value of Value property when the Value property is explicitly
        /// set to null. If DefaultValue is set to a value then the Value property will
        /// be set to DefaultValue when set to null.
        /// </summary>
        public decimal? DefaultValue
        {
            // If you provide custom logic in the Get and Set methods in a DependencyProperty,
            // be aware that this code will not be executed when property is set in XAML with
            // the some value objects:
            // http://msdn.microsoft.com/en-us/library/ms752914.aspx
            get { return GetValue(DefaultValueProperty) as decimal?; }
            set { SetValue(DefaultValueProperty, value); }
        }

        // OnDefaultValueChanged Property Changed Callback
        private static void OnDefaultValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var numericUpDown = sender as DecimalTextBox;
            if (numericUpDown == null)
            {
                return;
            }

            var oldDefaultValue = (decimal?)e.OldValue;
            var newDefaultValue = (decimal?)e.NewValue;

            numericUpDown.OnDefaultValueChanged(oldDefaultValue, newDefaultValue);
        }

        /// <summary>
        /// Identifies the DefaultValue dependency property
        /// </summary>
        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(
            "DefaultValue",
            typeof(decimal?),
            typeof(DecimalTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDefaultValueChanged));

        // DefaultValueChanged Routed Event
        /// <summary>Event raised after the value of the DefaultValue property changes</summary>
        public event RoutedPropertyChangedEventHandler<decimal?> DefaultValueChanged
        {
            add { AddHandler(DefaultValueChangedEvent, value); }
            remove { RemoveHandler(DefaultValueChangedEvent, value); }
        }

        /// <summary>
        /// Called when the value of the DefaultValue property changes
        /// </summary>
        /// <param name="oldDefaultValue">Previous DefaultValue value.</param>
        /// <param name="newDefaultValue">The new DefaultValue value.</param>
        protected virtual void OnDefaultValueChanged(decimal? oldDefaultValue, decimal? newDefaultValue)
        {
            // Sync the text box
            if (this.IsInitialized)
                this.SyncTextAndValueProperties(false, null);

            // Raise the DefaultValueChanged event so applications can be alerted when this property changes.
            var e = new RoutedPropertyChangedEventArgs<decimal?>(oldDefaultValue, newDefaultValue)
            {
                RoutedEvent = DecimalTextBox.DefaultValueChangedEvent
            };
            this.RaiseEvent(e);
        }

        /// <summary>
        /// Identifies the DefaultValueChanged routed event
        /// </summary>
        protected static readonly RoutedEvent DefaultValueChangedEvent = EventManager.RegisterRoutedEvent(
            "DefaultValueChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<decimal?>),
            typeof(DecimalTextBox));

        #endregion //DefaultValue

        #region Value

        /// <summary>
        /// Gets or sets the decimal value of this control.
        /// </summary>
        public decimal? Value
        {
            // If you provide custom logic in the Get and Set methods in a DependencyProperty,
            // be aware that this code will not be executed when property is set in XAML with
            // the some value objects:
            // http://msdn.microsoft.com/en-us/library/ms752914.aspx
            get { return GetValue(ValueProperty) as decimal?; }
            set { SetValue(ValueProperty, value); }
        }

        // OnValueChanged Property Changed Callback
        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var numericUpDown = sender as DecimalTextBox;
            if (numericUpDown == null)
            {
                return;
            }

            var oldValue = (decimal?)e.OldValue;
            var newValue = (decimal?)e.NewValue;

            numericUpDown.OnValueChanged(oldValue, newValue);
        }

        /// <summary>
        /// Identifies the Value dependency property
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof(decimal?),
            typeof(DecimalTextBox),
            new FrameworkPropertyMetadata(null, // No default value. This is for decimal? and decimal? default is null.
                                          FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                          OnValueChanged, CoerceValue));

        // ValueChanged Routed Event
        /// <summary>Event raised after the value of the Value property changes</summary>
        public event RoutedPropertyChangedEventHandler<decimal?> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Called when the value of the Value property changes
        /// </summary>
        /// <param name="oldValue">Previous Value value.</param>
        /// <param name="newValue">The new Value value.</param>
        protected virtual void OnValueChanged(decimal? oldValue, decimal? newValue)
        {
            // Remembers the last number so that clearing the text can fall back to it when there
            // is no DefaultValue.
            if (newValue.HasValue)
            {
                _previousNonNullValue = newValue;
            }

            // Before initialization, syncing is left to OnInitialized, so values set in XAML in
            // any order are formatted once.
            if (this.IsInitialized)
                this.SyncTextAndValueProperties(false, null);

            EnableUpDownButtons();

            // Raise the ValueChanged event so applications can be alerted when this property changes.
            var e = new RoutedPropertyChangedEventArgs<decimal?>(oldValue, newValue)
            {
                RoutedEvent = DecimalTextBox.ValueChangedEvent
            };
            this.RaiseEvent(e);
        }

        /// <summary>
        /// Identifies the ValueChanged routed event
        /// </summary>
        protected static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<decimal?>),
            typeof(DecimalTextBox));

        #endregion //Value

        #region Coerce Value

        // Coerces the value to a valid value
        private static object CoerceValue(DependencyObject element, object value)
        {
            // Coercion validates rather than adjusts. An out-of-range Value throws from SetValue,
            // so the new Value is never stored.
            decimal? newValue = value as decimal?;

            var decimalTextBox = element as DecimalTextBox;
            if (decimalTextBox != null)
            {
                newValue = decimalTextBox.IsValueInRange(newValue);
            }

            return newValue;
        }

        #endregion // CoerceValue

        #region Minimum

        /// <summary>
        /// Gets or sets the minimum value for the Value property.
        /// </summary>
        public decimal? Minimum
        {
            // If you provide custom logic in the Get and Set methods in a DependencyProperty,
            // be aware that this code will not be executed when property is set in XAML with
            // the some value objects:
            // http://msdn.microsoft.com/en-us/library/ms752914.aspx
            get { return (GetValue(MinimumProperty) as decimal?); }
            set { SetValue(MinimumProperty, value); }
        }

        // OnMinimumChanged Property Changed Callback
        private static void OnMinimumChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var numericUpDown = sender as DecimalTextBox;
            if (numericUpDown == null)
            {
                return;
            }

            var oldMinimum = e.OldValue as decimal?;
            var newMinimum = e.NewValue as decimal?;

            numericUpDown.OnMinimumChanged(oldMinimum, newMinimum);
        }

        /// <summary>
        /// Identifies the Minimum dependency property
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum",
            typeof(decimal?),
            typeof(DecimalTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMinimumChanged, CoerceMinimum));

        // MinimumChanged Routed Event
        /// <summary>Event raised after the value of the Minimum property changes</summary>
        public event RoutedPropertyChangedEventHandler<decimal?> MinimumChanged
        {
            add { AddHandler(MinimumChangedEvent, value); }
            remove { RemoveHandler(MinimumChangedEvent, value); }
        }

        /// <summary>
        /// Called when the value of the Minimum property changes
        /// </summary>
        /// <param name="oldValue">Previous Minimum value.</param>
        /// <param name="newValue">The new Minimum value.</param>
        protected virtual void OnMinimumChanged(decimal? oldValue, decimal? newValue)
        {
            // Raise the MinimumChanged event so applications can be alerted when this property changes.
            var e = new RoutedPropertyChangedEventArgs<decimal?>(oldValue, newValue)
            {
                RoutedEvent = DecimalTextBox.MinimumChangedEvent
            };
            this.RaiseEvent(e);
        }

        /// <summary>
        /// Identifies the MinimumChanged routed event
        /// </summary>
        protected static readonly RoutedEvent MinimumChangedEvent = EventManager.RegisterRoutedEvent(
            "MinimumChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<decimal?>),
            typeof(DecimalTextBox));

        // Coerces the value to a valid value
        private static object CoerceMinimum(DependencyObject element, object value)
        {
            // The new Minimum must be strictly below the current Maximum, otherwise SetValue
            // throws. Setting both in XAML therefore depends on order when the old pair conflicts.
            var decimalTextBox = element as DecimalTextBox;
            var newValue = value as decimal?;
            if (decimalTextBox != null && newValue.HasValue)
            {
                if (decimalTextBox.Maximum.HasValue)
                {
                    if (newValue.Value >= decimalTextBox.Maximum.Value)
                    {
                        throw new ArgumentException("Minimum value must be less than Maximum value");
                    }
                }
            }

            return newValue;
        }

        #endregion // Minimum

        #region Maximum

        /// <summary>
        /// Gets or sets the maximum value for the Value property.
        /// </summary>
        public decimal? Maximum
        {
            // If you provide custom logic in the Get and Set methods in a DependencyProperty,
            // be aware that this code will not be executed when property is set in XAML with
            // the some value objects:
            // http://msdn.microsoft.com/en-us/library/ms752914.aspx
            get { return (GetValue(MaximumProperty) as decimal?); }
            set { SetValue(MaximumProperty, value); }
        }

        // OnMaximumChanged Property Changed Callback
        private static void OnMaximumChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var numericUpDown = sender as DecimalTextBox;
            if (numericUpDown == null)
            {
                return;
            }

            var oldMaximum = e.OldValue as decimal?;
            var newMaximum = e.NewValue as decimal?;

            numericUpDown.OnMaximumChanged(oldMaximum, newMaximum);
        }

        /// <summary>
        /// Identifies the Maximum dependency property
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum",
            typeof(decimal?),
            typeof(DecimalTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMaximumChanged, CoerceMaximum));

        // MaximumChanged Routed Event
        /// <summary>Event raised after the value of the Maximum property changes</summary>
        public event RoutedPropertyChangedEventHandler<decimal?> MaximumChanged
        {
            add { AddHandler(MaximumChangedEvent, value); }
            remove { RemoveHandler(MaximumChangedEvent, value); }
        }

        /// <summary>
        /// Called when the value of the Maximum property changes
        /// </summary>
        /// <param name="oldValue">Previous Maximum value.</param>
        /// <param name="newValue">The new Maximum value.</param>
        protected virtual void OnMaximumChanged(decimal? oldValue, decimal? newValue)
        {
            // Raise the MaximumChanged event so applications can be alerted when this property changes.
            var e = new RoutedPropertyChangedEventArgs<decimal?>(oldValue, newValue)
            {
                RoutedEvent = DecimalTextBox.MaximumChangedEvent
            };
            this.RaiseEvent(e);
        }

        /// <summary>
        /// Identifies the MaximumChanged routed event
        /// </summary>
        public static readonly RoutedEvent MaximumChangedEvent = EventManager.RegisterRoutedEvent(
            "MaximumChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<decimal?>),
            typeof(DecimalTextBox));

        // Coerces the value to a valid value
        private static object CoerceMaximum(DependencyObject element, object value)
        {
            // The new Maximum must be strictly above the current Minimum. Equal limits are
            // rejected.
            var decimalTextBox = element as DecimalTextBox;
            var newValue = value as decimal?;
            if (decimalTextBox != null && newValue.HasValue)
            {
                if (decimalTextBox.Minimum.HasValue)
                {
                    if (newValue.Value <= decimalTextBox.Minimum.Value)
                    {
                        throw new ArgumentException("Maximum value must be greater than Minimum value");
                    }
                }
            }

            return newValue;
        }

        #endregion // Maximum

        #region Increment

        /// <summary>
        /// Gets or sets the incremental value for the increment operation.
        /// </summary>
        public decimal Increment
        {
            // If you provide custom logic in the Get and Set methods in a DependencyProperty,
            // be aware that this code will not be executed when property is set in XAML with
            // the some value objects:
            // http://msdn.microsoft.com/en-us/library/ms752914.aspx
            get { return (decimal)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        // OnIncrementChanged Property Changed Callback
        private static void OnIncrementChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var numericUpDown = sender as DecimalTextBox;
            if (numericUpDown == null)
            {
                return;
            }

            var oldIncrement = (decimal)e.OldValue;
            var newIncrement = (decimal)e.NewValue;

            numericUpDown.OnIncrementChanged(oldIncrement, newIncrement);
        }

        /// <summary>
        /// Identifies the Increment dependency property
        /// </summary>
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment",
            typeof(decimal),
            typeof(DecimalTextBox),
            new FrameworkPropertyMetadata((decimal)0.1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIncrementChanged, CoerceIncrement));

        // IncrementChanged Routed Event
        /// <summary>Event raised after the value of the Increment property changes</summary>
        public event RoutedPropertyChangedEventHandler<decimal> IncrementChanged
        {
            add { AddHandler(IncrementChangedEvent, value); }
            remove { RemoveHandler(IncrementChangedEvent, value); }
        }

        /// <summary>
        /// Called when the value of the Increment property changes
        /// </summary>
        /// <param name="oldValue">Previous Increment value.</param>
        /// <param name="newValue">The new Increment value.</param>
        protected virtual void OnIncrementChanged(decimal oldValue, decimal newValue)
        {
            // Raise the IncrementChanged event so applications can be alerted when this property changes.
            var e = new RoutedPropertyChangedEventArgs<decimal>(oldValue, newValue)
            {
                RoutedEvent = DecimalTextBox.IncrementChangedEvent
            };
            this.RaiseEvent(e);

			if (this.IsInitialized)
                EnableUpDownButtons();
        }

        /// <summary>
        /// Identifies the IncrementChanged routed event
        /// </summary>
        public static readonly RoutedEvent IncrementChangedEvent = EventManager.RegisterRoutedEvent(
            "IncrementChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<decimal>),
            typeof(DecimalTextBox));

        #endregion // Increment

        #region CoerceIncrement

        // Ensures the increment is greater than zero
        private static object CoerceIncrement(DependencyObject element, object value)
        {
            // A zero or negative step throws, so Up always increases and Down always decreases.
            decimal newValue = (decimal)value;
            if (newValue <= 0)
            {
                throw new ArgumentException("Increment value must be greater than 0");
            }

            return newValue;
        }

        #endregion // CoerceIncrement

        #region Text

        /// <summary>
        /// Text value.
        /// </summary>
        public string Text
        {
            get { return GetValue(TextProperty) as string; }
            set { SetValue(TextProperty, value); }
        }

        // OnTextChanged Property Changed Callback
        private static void OnTextChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var numericUpDown = dependencyObject as DecimalTextBox;
            if (numericUpDown == null)
            {
                return;
            }

            string oldText = (string)e.OldValue;
            string newText = (string)e.NewValue;

            // This method is also a hook point for constructing advanced data binding logic.
            numericUpDown.OnTextChanged(oldText, newText);
        }

        /// <summary>
        /// Called when the value of the Text property changes
        /// </summary>
        /// <param name="oldValue">Previous Text value.</param>
        /// <param name="newValue">The new Text value.</param>
        protected virtual void OnTextChanged(string oldValue, string newValue)
        {
            // Typing reaches here through TextBoxTextChanged. A Text set from code is parsed and,
            // outside typing, reformatted.
            if (this.IsInitialized)
                this.SyncTextAndValueProperties(true, this.Text);
        }

        /// <summary>
        ///  Identifies the Text dependency property
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(DecimalTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged, null, false, UpdateSourceTrigger.LostFocus));

        #endregion // Text

        #region DecimalPlaces Property

        public int DecimalPlaces
        {
            get { return (int)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        // OnDecimalPlacesChanged Property Changed Callback
        private static void OnDecimalPlacesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var numericUpDown = sender as DecimalTextBox;
            if (numericUpDown == null)
            {
                return;
            }

            var oldDecimalPlaces = (int)e.OldValue;
            var newDecimalPlaces = (int)e.NewValue;

            numericUpDown.OnDecimalPlacesChanged(oldDecimalPlaces, newDecimalPlaces);
        }

        /// <summary>
        /// Identifies the DecimalPlaces dependency property
        /// </summary>
        public static readonly DependencyProperty DecimalPlacesProperty = DependencyProperty.Register(
            "DecimalPlaces",
            typeof(int),
            typeof(DecimalTextBox),
            new FrameworkPropertyMetadata(4, // Number of decimal places.
                                          FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                          OnDecimalPlacesChanged, CoerceDecimalPlaces));

        // DecimalPlacesChanged Routed Event
        /// <summary>Event raised after the value of the DecimalPlaces property changes</summary>
        public event RoutedPropertyChangedEventHandler<int> DecimalPlacesChanged
        {
            add { AddHandler(DecimalPlacesChangedEvent, value); }
            remove { RemoveHandler(DecimalPlacesChangedEvent, value); }
        }

        /// <summary>
        /// Called when the value of the DecimalPlaces property changes
        /// </summary>
        /// <param name="oldValue">Previous DecimalPlaces value.</param>
        /// <param name="newValue">The new DecimalPlaces value.</param>
        protected virtual void OnDecimalPlacesChanged(int oldValue, int newValue)
        {
            // Raise the DecimalPlacesChanged event so applications can be alerted when this property changes.
            var e = new RoutedPropertyChangedEventArgs<int>(oldValue, newValue)
            {
                RoutedEvent = DecimalTextBox.DecimalPlacesChangedEvent
            };
            this.RaiseEvent(e);

            // Update the text with the new format. Update the value postion as well.
            SyncTextAndValueProperties(false, string.Empty);
        }

        /// <summary>
        /// Identifies the DecimalPlacesChanged routed event
        /// </summary>
        protected static readonly RoutedEvent DecimalPlacesChangedEvent = EventManager.RegisterRoutedEvent(
            "DecimalPlacesChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<int>),
            typeof(DecimalTextBox));

        #endregion // DecimalPlaces Property

        #region DecimalPlaces Coerce Value

        // Coerces the DecimalPlaces value to a valid value
        private static object CoerceDecimalPlaces(DependencyObject element, object value)
        {
            // Negative counts are raised to 0 places instead of being rejected.
            return Math.Max(0, (int)value);
        }

        #endregion // DecimalPlaces Coerce Value

        #region IsReadOnly Property

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

		public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly",
            typeof(bool),
            typeof(DecimalTextBox),
            new UIPropertyMetadata(false, OnReadOnlyChanged));

        private static void OnReadOnlyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var numericUpDown = dependencyObject as DecimalTextBox;
            if (numericUpDown != null)
            {
                numericUpDown.OnReadOnlyChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        protected virtual void OnReadOnlyChanged(bool oldValue, bool newValue)
        {
        }

        #endregion // IsReadOnly Property

        #region UpdateOnEndScroll Property

        public bool UpdateOnEndScroll
        {
            get { return (bool)GetValue(UpdateOnEndScrollProperty); }
            set { SetValue(UpdateOnEndScrollProperty, value); }
        }

        public static readonly DependencyProperty UpdateOnEndScrollProperty = DependencyProperty.Register(
            "UpdateOnEndScroll",
            typeof(bool),
            typeof(DecimalTextBox),
            new UIPropertyMetadata(false, OnUpdateOnEndScrollChanged));

        private static void OnUpdateOnEndScrollChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var numericUpDown = dependencyObject as DecimalTextBox;
            if (numericUpDown != null)
            {
                numericUpDown.OnUpdateOnEndScrollChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        protected virtual void OnUpdateOnEndScrollChanged(bool oldValue, bool newValue)
        {
        }

        #endregion // UpdateOnEndScroll Property

        #region ArrowsVisibility Property

        public Visibility ArrowsVisibility
        {
            get { return (Visibility)GetValue(ArrowsVisibilityProperty); }
            set { SetValue(ArrowsVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ArrowsVisibilityProperty = DependencyProperty.Register(
            "ArrowsVisibility",
            typeof(Visibility),
            typeof(DecimalTextBox),
            new UIPropertyMetadata(Visibility.Visible, OnArrowsVisibilityChanged));

        private static void OnArrowsVisibilityChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var numericUpDown = dependencyObject as DecimalTextBox;
            if (numericUpDown != null)
            {
                numericUpDown.OnArrowsVisibilityChanged((Visibility)e.OldValue, (Visibility)e.NewValue);
            }
        }

        protected virtual void OnArrowsVisibilityChanged(Visibility oldValue, Visibility newValue)
        {
        }

        #endregion // ArrowsVisibility Property
  
        #region LabelText Property

        public string LabelText
        {
            get { return GetValue(LabelTextProperty) as string; }
            set { SetValue(LabelTextProperty, value); }
        }

        // OnLabelTextChanged Property Changed Callback
        private static void OnLabelTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var numericUpDown = sender as DecimalTextBox;
            if (numericUpDown == null)
            {
                return;
            }

            var oldLabelText = e.OldValue as string;
            var newLabelText = e.NewValue as string;

            numericUpDown.OnLabelTextChanged(oldLabelText, newLabelText);
        }

        /// <summary>
        /// Identifies the LabelText dependency property
        /// </summary>
        public static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register(
            "LabelText",
            typeof(string),
            typeof(DecimalTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLabelTextChanged, CoerceLabelText));

        // LabelTextChanged Routed Event
        /// <summary>Event raised after the value of the LabelText property changes</summary>
        public event RoutedPropertyChangedEventHandler<string> LabelTextChanged
        {
            add { AddHandler(LableTextChangedEvent, value); }
            remove { RemoveHandler(LableTextChangedEvent, value); }
        }

        /// <summary>
        /// Called when the value of the LabelText property changes
        /// </summary>
        /// <param name="oldValue">Previous LabelText value.</param>
        /// <param name="newValue">The new LabelText value.</param>
        protected virtual void OnLabelTextChanged(string oldValue, string newValue)
        {
            // Raise the LabelTextChanged event so applications can be alerted when this property changes.
            var e = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue)
            {
                RoutedEvent = DecimalTextBox.LableTextChangedEvent
            };
            this.RaiseEvent(e);
        }
        /// <summary>
        /// Identifies the LabelTextChanged routed event
        /// </summary>
        protected static readonly RoutedEvent LableTextChangedEvent = EventManager.RegisterRoutedEvent(
            "LabelTextChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<string>),
            typeof(DecimalTextBox));

        // Coerces the value to a valid value
        private static object CoerceLabelText(DependencyObject element, object value)
        {
            // Null is coerced to the empty string, so LabelText never reads null.
            return value as string ?? "";
        }
        #endregion // LabelText

        #region LabelForegroundColor Property

        public Color LabelForegroundColor
        {
            get { return (Color)GetValue(LabelForegroundColorProperty); }
            set { SetValue(LabelForegroundColorProperty, value); }
        }

        // OnLabelForegroundColorChanged Property Changed Callback
        private static void OnLabelForegroundColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var numericUpDown = sender as DecimalTextBox;
            
            if (numericUpDown == null)
            {
                return;
            }

            var oldLabelForegroundColor = (Color)e.OldValue;
            var newLabelForegroundColor = (Color)e.NewValue;

            numericUpDown.OnLabelForegroundColorChanged(oldLabelForegroundColor, newLabelForegroundColor);
        }

        /// <summary>
        /// Identifies the LabelForegroundColor dependency property
        /// </summary>
        public static readonly DependencyProperty LabelForegroundColorProperty = DependencyProperty.Register(
            "LabelForegroundColor",
            typeof(Color),
            typeof(DecimalTextBox),
            new FrameworkPropertyMetadata(SystemColors.GrayTextColor, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLabelForegroundColorChanged, CoerceLabelForegroundColor));

        // LabelForegroundColorChanged Routed Event
        /// <summary>Event raised after the value of the LabelForegroundColor property changes</summary>
        public event RoutedPropertyChangedEventHandler<Color> LabelForegroundColorChanged
        {
            add { AddHandler(LableForegroundColorChangedEvent, value); }
            remove { RemoveHandler(LableForegroundColorChangedEvent, value); }
        }

        /// <summary>
        /// Called when the value of the LabelForegroundColor property changes
        /// </summary>
        /// <param name="oldValue">Previous LabelForegroundColor value.</param>
        /// <param name="newValue">The new LabelForegroundColor value.</param>
        protected virtual void OnLabelForegroundColorChanged(Color oldValue, Color newValue)
        {
            // Raise the LabelForegroundColorChanged event so applications can be alerted when this property changes.
            var e = new RoutedPropertyChangedEventArgs<Color>(oldValue, newValue)
            {
                RoutedEvent = DecimalTextBox.LableForegroundColorChangedEvent
            };
            this.RaiseEvent(e);
        }
        /// <summary>
        /// Identifies the LabelForegroundColorChanged routed event
        /// </summary>
        protected static readonly RoutedEvent LableForegroundColorChangedEvent = EventManager.RegisterRoutedEvent(
            "LabelForegroundColorChanged",
            RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<Color>),
            typeof(DecimalTextBox));

        // Coercess the value to a valid value
        private static object CoerceLabelForegroundColor(DependencyObject element, object value)
        {
            return (Color)value;
        }
        #endregion // LabelForegroundColor

        #region Properties

        /// <summary>
        /// Gets or sets the culture used to format and parse the value.
        /// </summary>
        protected CultureInfo CultureInfo
        {
            get { return _cultureInfo; }
            set { _cultureInfo = value; }
        }

        #region Constructors

        static DecimalTextBox()
        {
            Type forType = typeof(DecimalTextBox);
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(forType, new FrameworkPropertyMetadata(forType));
            // These defaults apply to every instance unless a style or local value overrides them.
            Control.BorderThicknessProperty.OverrideMetadata(forType, new FrameworkPropertyMetadata(new Thickness(1)));
            Control.BorderBrushProperty.OverrideMetadata(forType, new FrameworkPropertyMetadata(SystemColors.ActiveBorderBrush));
        }

        #endregion //Constructors

        #region Template Child Properties

        #region TextBox

        private TextBox TextBox
        {
            get { return _textBox; }
            set
            {
                // The old box's handlers are removed before it is cleared, so a template swap leaves
                // no stale subscriptions and the clearing does not reach Text. KeyDown and
                // GotKeyboardFocus are not removed here.
                if (_textBox != null)
                {
                    TextBox.LostFocus -= TextBoxLostFocus;
                    TextBox.TextChanged -= TextBoxTextChanged;
                    _textBox.Text = string.Empty;
                }

                _textBox = value;

                if (_textBox == null)
                {
                    return;
                }

                // The new box is filled before TextChanged is hooked, so this initial fill does
                // not go back through TextBoxTextChanged.
                _textBox.Text = Text;

                _textBox.LostFocus += TextBoxLostFocus;
                _textBox.TextChanged += TextBoxTextChanged;

                _textBox.KeyDown += TextBoxKeyDown;

                _textBox.GotKeyboardFocus += new KeyboardFocusChangedEventHandler((object sender, KeyboardFocusChangedEventArgs e) =>
                    {
                        _textBox.SelectAll();                        
                    });
            }
        }
        #endregion // TextBox

        #region UpButton

        private ButtonBase UpButton
        {
            get { return _upButton; }
            set
            {
                // Unhook from the old UpButton event
                UnHookButtonBase(_upButton);

                // Assign the new value to the _upButton member variable
                _upButton = value;

                if (_upButton == null)
                {
                    return;
                }

                // Subscribe to the events from the new UpButton
                HookButtonBase(_upButton);
            }
        }

        #endregion // UpButton

        #region DownButton

        private ButtonBase DownButton
        {
            get { return _downButton; }
            set
            {
                // Unhook from the old DownButton event
                UnHookButtonBase(_downButton);

                // Assign the new value to the _downButton member variable
                _downButton = value;

                if (_downButton == null)
                {
                    return;
                }

                // Subscribe to the events from the new DownButton
                HookButtonBase(_downButton);
            }
        }      
        #endregion // DownButton

        #endregion //Template Child Properties

        #endregion //Properties


        #region Event Handlers

        #region Button Events

        /// <summary>
        /// Pending value while stepping with UpdateOnEndScroll on. It is null outside a press, and
        /// a null pending value stays null through the nullable arithmetic.
        /// </summary>
        private decimal? m_scroll_value;

        private void OnButtonClick(Object sender, RoutedEventArgs e)
        {
            var value = Value;
            // Stepping needs a starting number, so clicks do nothing while Value is null.
            if (value == null || sender == null)
            {
                return;
            }

            // Deferred mode. Each click moves only m_scroll_value, which
            // OnPreviewMouseLeftButtonDown seeded from Value. The display follows the pending
            // number, and Value is committed once in OnPreviewMouseLeftButtonUp.
            if (UpdateOnEndScroll)
            {
                // Update scroll value.
                if(sender.Equals(UpButton))
                    m_scroll_value += Increment;
                else if (sender.Equals(DownButton))
                    m_scroll_value -= Increment;
                else
                    return;

                // The pending value is clamped here, not left to Value's coercion, because
                // coercion throws on out-of-range values. Example: Maximum 1.0, pending 0.95,
                // Increment 0.1 gives 1.05, which is clamped to 1.0.
                if(Maximum != null)
                    if (m_scroll_value > Maximum)
                        m_scroll_value = Maximum;

                if (Minimum != null)
                    if (m_scroll_value < Minimum)
                        m_scroll_value = Minimum;

                // The text is rewritten while stepping with the sync flag forced on, so
                // OnTextChanged returns at once and Value stays untouched until the mouse is
                // released. The flag is restored to its saved state rather than cleared, so an
                // enclosing sync is not broken.
                var currentSync = _isSyncingTextAndValueProperties;
                _isSyncingTextAndValueProperties = true;
                Text = ConvertValueToString(m_scroll_value);
                if (_textBox != null)
                    _textBox.Text = Text;
                _isSyncingTextAndValueProperties = currentSync;
            }
            else
            {
                // Immediate mode sets Value directly and skips clamping. A step past a limit
                // reaches IsValueInRange during coercion and throws. Normally EnableUpDownButtons
                // has already disabled the button that would do this.
                var newValue = value.Value;

                if (sender.Equals(UpButton))
                {
                    newValue += Increment;
                }
                else if (sender.Equals(DownButton))
                {
                    newValue -= Increment;
                }

                Value = newValue;
            }
        }

        private void UnHookButtonBase(ButtonBase button)
        {
            if (button == null)
            {
                return;
            }

            button.Click -= OnButtonClick;
            button.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            button.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
        }

        private void HookButtonBase(ButtonBase button)
        {
            button.Click += OnButtonClick;
            button.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            button.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// Seeds the pending stepping value before Click runs. ButtonBase raises
        /// PreviewMouseLeftButtonDown before Click, so the first step adds to the current Value
        /// rather than to null.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(Object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            m_scroll_value = Value;
        }

        /// <summary>
        /// Preview mouse-up runs whether or not a Click followed, and it runs for both buttons. It
        /// always clears the pending value, so the next press starts again from Value.
        /// </summary>
        private void OnPreviewMouseLeftButtonUp(Object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (UpdateOnEndScroll)
            {
                // With deferred updates on, this is the single point where stepping reaches Value.
                // If no Click happened, m_scroll_value still equals Value and nothing changes.
                Value = m_scroll_value;
            }
            m_scroll_value = null;
        }

        #endregion // Button Events

        #region TextBox Events

        /// <summary>
        /// Leaving the box commits the text, reformatting it from Value or restoring it after a bad
        /// entry.
        /// </summary>
        private void TextBoxLostFocus(Object sender, RoutedEventArgs e)
        {
            CommitTextChange();
            TextBox.SelectAll();
        }

        /// <summary>
        /// Return commits the typed text. The key is marked handled only when the commit fails, so
        /// a failed commit does not go on to reach outer handlers such as a default button.
        /// </summary>
        private void TextBoxKeyDown(Object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            var commitChanges = CommitTextChange();
            e.Handled = !commitChanges;
        }

        /// <summary>
        /// Each keystroke pushes the box text into Text with the flag set. Value is updated if the
        /// text parses, but the box is not reformatted while the user types.
        /// </summary>
        private void TextBoxTextChanged(Object sender, TextChangedEventArgs e)
        {
            try
            {
                // If the user typed the change then set the Text property
                _isFromTextBoxTextChanged = true;
                Text = TextBox.Text;
            }
            finally
            {
                // The flag is cleared in finally so a parse or handler exception cannot leave
                // later syncs thinking they came from typing.
                _isFromTextBoxTextChanged = false;
            }
        }

        #endregion // TextBox Events

        #endregion //Event Handlers
    }
}
