/*
 * Extends the WPF RichTextBox so its content can be bound either as a FlowDocument through the
 * Document dependency property or as a serialized RTF or XAML string through RichText, and exposes
 * the formatting of the current selection as bindable properties. Document content flows into
 * RichText through UpdateRichTextString, which runs at construction, on lost focus, on each text
 * change while UpdateOnTextChanged is true, and when RichTextAsXaml changes. Strings assigned to
 * RichText from outside flow back into the document through RichTextStringToDocument, and
 * m_disable_text_sync stops a string just produced from the document from being parsed back into
 * it. Selection changes and executed routed commands refresh the IsSelection* flags and
 * SelectionFontFamily. Setting SelectionFontFamily applies that font to the selection or to the
 * word at the caret, with two flags keeping that path from re-entering itself. RightMargin and
 * PageWidth recompute each other relative to the viewport width.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using Rhino.Runtime;
using TextRange = System.Windows.Documents.TextRange;

namespace RhinoWindows.Controls
{
  /// <summary>
  /// BindableRichTextBox allows the rich document content to be bound
  /// to a FlowDocument or to a String.
  ///
  /// Additionally provides properties about the state of the selected
  /// rich text such as if the selection is currently bold, italic, etc.
  /// </summary>
  public class BindableRichTextBox : RichTextBox
  {
    /// <summary>
    /// When true, changes to the RichText property are ignored.
    /// RichTextStringToDocument is not called while this property is set to True.
    /// This is necessary because whenever the text or document changes we call UpdateRichTextString. Doing so triggers a RichText_Changed event,
    /// which if left enabled would then have a chance to change the value of Document that we were attempting to update if the updated RichText string
    /// contained changes to the document.
    /// </summary>
    private bool m_disable_text_sync;

    /// <summary>
    /// Indicates the text property of the textbox is being updated by the UpdateISelectionStateProperties method
    /// </summary>
    protected bool m_in_update_is_selection_state_properties;

    /// <summary>
    /// This is used to prevent recursion in SetSelectionFontFamily
    /// </summary>
    private bool m_in_set_selection_font_family;

    /// <summary>
    /// Returns a default, empty FlowDocument.
    /// </summary>
    /// <returns>The default document.</returns>
    private FlowDocument DefaultDocument()
    {
      // Each call builds a new document, so separate controls never share one default instance;
      // zero page padding removes the FlowDocument's own padding around its content.
      return new FlowDocument
      {
        FontFamily = new FontFamily("Arial"),
        FontSize = 12.0,
        PagePadding = new Thickness(0)
      };
    }

    /// <summary>
    /// Starts with the default Arial 12 document and an initial RichText string serialized from it.
    /// </summary>
    public BindableRichTextBox()
    {
      // Assigning this class's Document property, not only the base one, runs OnDocumentChanged,
      // which is what hands the document to the underlying RichTextBox for display.
      Document = DefaultDocument();

      // Must run after the document is assigned, because the initial RichText value is serialized
      // from the document.
      OnConstruct();
    }

    /// <summary>
    /// Shows the caller's document and also stores it in this class's Document dependency property.
    /// </summary>
    public BindableRichTextBox(FlowDocument document)
        : base(document)
    {
      // The base constructor already displays the document, but this class's Document property
      // defaults to null, so this assignment still fires the change callback and the property and
      // the displayed document end up holding the same object.
      Document = document;

      // Serializes the supplied content so RichText matches it from the start.
      OnConstruct();
    }

    /// <summary>
    /// Initialization shared by the constructors
    /// </summary>
    private void OnConstruct()
    {
      // update the rich text on construction
      UpdateRichTextString();
    }

    /// <summary>
    /// Writes plain text, not RTF or XAML, over the range from document start to end; the edit
    /// raises TextChanged like a user edit, so RichText follows it when UpdateOnTextChanged is
    /// true.
    /// </summary>
    public void ReplaceMyText(string text)
    {
      TextPointer docStart = this.Document.ContentStart;
      if (docStart != null)
      {
        // The text replaces the whole content of the document.
        new TextRange(docStart, this.Document.ContentEnd).Text = text;
      }
    }

    protected override void OnInitialized(EventArgs e)
    {
      // Base runs first so the control is fully initialized before the handler is registered.
      base.OnInitialized(e);

      // A preview-executed handler runs before the command changes the document, so the refresh is
      // queued with Dispatcher.BeginInvoke and runs after the command has finished; it fires for
      // every routed command whose Executed event reaches this control, not only formatting ones.
      CommandManager.AddPreviewExecutedHandler(
          // This is added to the command manager on initialized instead the constructor to give this object
          // the chance to have it's parent controls constructor run first.
          this,
          // afterwards, commands like MakeItalic, MakeBold, and others in EditingCommands class
          // will modify the documentation, but the changes made in this way are not reflected in IsSelectionItalic, IsSelectionBold, etc.

          (sender, args) => Dispatcher.BeginInvoke(
              new Action(UpdateIsSeclectionStateProperties)));
    }

    /// <summary>
    /// Called when losing focus. Ensures bound text/documents are kept up to date when losing focus
    /// </summary>
    protected override void OnLostFocus(RoutedEventArgs e)
    {
      // Lost focus is the point where pending edits are committed to both bindable forms: the
      // Document binding source and the RichText string.
      base.OnLostFocus(e);

      // ensure any binding on the Document property is updated
      var doc_binding = BindingOperations.GetBinding(this, DocumentProperty);
      if (doc_binding is not null)
      {
        // Only Default and LostFocus triggers are pushed here; PropertyChanged bindings already
        // update on their own and Explicit bindings are left for the caller to push.
        if (doc_binding.UpdateSourceTrigger == UpdateSourceTrigger.Default ||
        doc_binding.UpdateSourceTrigger == UpdateSourceTrigger.LostFocus)
        {
          var doc_binding_expression = BindingOperations.GetBindingExpression(this, DocumentProperty);
          // The expression can be null even when a binding is set, so the push is skipped in that
          // case.
          doc_binding_expression?.UpdateSource();
        }
      }

      // update bindable properties
      UpdateRichTextString();
    }

    /// <summary>
    /// Called when text changes
    /// </summary>
    /// <param name="e"></param>
    protected override void OnTextChanged(TextChangedEventArgs e)
    {
      // Base is called first so TextChanged handlers on the control run before RichText is
      // rebuilt.
      base.OnTextChanged(e);

      // If true, then we update the rich text string on every text change - this may be too much; instead try setting UpdateOnTextChanged to false to only update onlostfocus
      if (UpdateOnTextChanged)
      {
        // Serializes the whole document on every change, so the cost grows with document size
        // rather than with the size of the edit.
        UpdateRichTextString();
      }
    }

    /// <summary>
    /// Triggered when the text selection has changed.
    /// </summary>
    protected override void OnSelectionChanged(RoutedEventArgs e)
    {
      base.OnSelectionChanged(e);
      // Runs after base so Selection already reflects the new range when the formatting properties
      // are read from it.
      UpdateIsSeclectionStateProperties();
    }

    #region Document Property

    /// <summary>
    /// Hides RichTextBox.Document behind a dependency property of the same name so the document can
    /// be bound; the displayed document changes only through OnDocumentChanged.
    /// </summary>
    public FlowDocument Document
    {
      get { return GetValue(DocumentProperty) as FlowDocument; }
      set { SetValue(DocumentProperty, value); }
    }

    /// <summary>
    /// Two-way by default, so a binding written without a Mode sends the document back to its
    /// source; OnLostFocus does that push for Default and LostFocus triggers.
    /// </summary>
    public static DependencyProperty DocumentProperty = DependencyProperty.Register(
        "Document", typeof(FlowDocument), typeof(BindableRichTextBox),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            OnDocumentChanged));

    private static void OnDocumentChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      // Casting with as lets a callback for another type return quietly and turns a null value
      // into a null document instead of throwing.
      var target = sender as BindableRichTextBox;
      if (target is null) { return; }
      var oldValue = e.OldValue as FlowDocument;
      var newValue = e.NewValue as FlowDocument;
      target.OnDocumentChanged(oldValue, newValue);
    }

    public static readonly RoutedEvent DocumentChangedEvent = EventManager.RegisterRoutedEvent(
        "DocumentChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<FlowDocument>), typeof(BindableRichTextBox));

    public event RoutedPropertyChangedEventHandler<FlowDocument> DocumentChanged
    {
      add { AddHandler(DocumentChangedEvent, value); }
      remove { RemoveHandler(DocumentChangedEvent, value); }
    }

    /// <summary>
    /// The routed event carries both the previous and the new document.
    /// </summary>
    private void OnDocumentChanged(FlowDocument oldValue, FlowDocument newValue)
    {
      var e = new RoutedPropertyChangedEventArgs<FlowDocument>(oldValue, newValue)
      {
        RoutedEvent = DocumentChangedEvent
      };
      // base.Document is the document the RichTextBox actually renders and edits, so this line is
      // what makes a new value visible.
      base.Document = newValue;
      // The event is raised on the new FlowDocument itself, not on this control, so it starts its
      // bubbling route from the document element.
      newValue.RaiseEvent(e);
    }

    #endregion Document Property

    #region RichText Property

    /// <summary>
    /// This is the rich text property, it takes a string that represents an rtf or xaml document.
    /// It is equivalent to the Document above except it is a string rather than a
    /// FlowDocument. Upon changing either the FlowDocument or RichTextString,
    /// the value of the other is automatically updated.
    /// </summary>
    public string RichText
    {
      get { return (string)GetValue(RichTextProperty); }
      set { SetValue(RichTextProperty, value); }
    }

    /// <summary>
    /// Defaults to the empty string and binds two-way by default, so strings serialized by
    /// UpdateRichTextString reach the binding source. The property system runs the callback only
    /// when the stored value actually changes, so assigning an identical string does not reload the
    /// document.
    /// </summary>
    public static DependencyProperty RichTextProperty = DependencyProperty.Register(
        "RichText", typeof(string), typeof(BindableRichTextBox),
        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            OnRichTextChanged));

    private static void OnRichTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      var target = sender as BindableRichTextBox;
      if (target is null) { return; }
      // The casts are direct because the property is typed as string; a null value stays null.
      var oldValue = (string)e.OldValue;
      var newValue = (string)e.NewValue;
      target.OnRichTextChanged(oldValue, newValue);
    }

    public static readonly RoutedEvent RichTextChangedEvent = EventManager.RegisterRoutedEvent(
        "RichTextChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<string>), typeof(BindableRichTextBox));

    public event RoutedPropertyChangedEventHandler<string> RichTextChanged
    {
      add { AddHandler(RichTextChangedEvent, value); }
      remove { RemoveHandler(RichTextChangedEvent, value); }
    }

    /// <summary>
    /// Handles both directions: values assigned from outside are loaded into the document, while
    /// values written by UpdateRichTextString only raise the event.
    /// </summary>
    private void OnRichTextChanged(string oldValue, string newValue)
    {
      // While UpdateRichTextString is writing, the flag is set, so the string just serialized from
      // the document is not parsed back into that same document.
      if (!m_disable_text_sync)
      {
        // The string is parsed in the format chosen by RichTextAsXaml.
        RichTextStringToDocument(newValue);
      }
      var e = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue)
      {
        RoutedEvent = RichTextChangedEvent
      };
      // RichTextChanged is raised whether or not the document was reloaded, so listeners also see
      // changes that came from editing.
      RaiseEvent(e);
    }

    #endregion RichText Property

    #region UpdateOnTextChanged Property

    /// <summary>
    /// Determines if bound richtext properties are updated on text changed (e.g. don't wait until lost focus to update.)
    /// </summary>
    public bool UpdateOnTextChanged
    {
      get { return (bool)GetValue(UpdateOnTextChangedProperty); }
      set { SetValue(UpdateOnTextChangedProperty, value); }
    }

    /// <summary>
    /// Defaults to true, so RichText follows every edit unless this is turned off; with false it is
    /// refreshed on lost focus and on format changes only.
    /// </summary>
    public static readonly DependencyProperty UpdateOnTextChangedProperty = DependencyProperty.Register(
        "UpdateOnTextChanged", typeof(bool), typeof(BindableRichTextBox),
        new UIPropertyMetadata(true, OnUpdateOnTextChangedChanged));

    private static void OnUpdateOnTextChangedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      // The pattern match skips callbacks for objects of other types instead of throwing.
      if (dependencyObject is BindableRichTextBox target)
      {
        target.OnUpdateOnTextChangedChanged((bool)e.OldValue, (bool)e.NewValue);
      }
    }

    public static readonly RoutedEvent OnUpdateOnTextChangedChangedEvent = EventManager.RegisterRoutedEvent(
        "UpdateOnTextChangedChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BindableRichTextBox));

    public event RoutedPropertyChangedEventHandler<bool> UpdateOnTextChangedChanged
    {
      add { AddHandler(OnUpdateOnTextChangedChangedEvent, value); }
      remove { RemoveHandler(OnUpdateOnTextChangedChangedEvent, value); }
    }

    protected virtual void OnUpdateOnTextChangedChanged(bool oldValue, bool newValue)
    {
      var e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue)
      {
        RoutedEvent = OnUpdateOnTextChangedChangedEvent
      };
      RaiseEvent(e);
    }

    #endregion UpdateOnTextChanged Property

    #region SelectionFontFamilySource Property

    /// <summary>
    /// SelectionFontFamily in code-behind, populated with the string representation of the current font-family to use when SelectionFontFamily changed in
    /// XAML. The binding mechanism doesn't allow for direct binding to control FontFamily in code-behind, so we set
    /// the string source instead.
    /// </summary>
    public string SelectionFontFamilySource
    {
      // Has no public setter; UpdateIsSeclectionStateProperties writes it with SetValue, giving
      // the Source string of the selection's font family, or empty when the selection mixes fonts
      // or none is found.
      get { return (string)GetValue(SelectionFontFamilySourceProperty); }
    }

    /// <summary>
    /// Its change callback only raises SelectionFontFamilySourceChanged; nothing here applies the
    /// string back to the text.
    /// </summary>
    public static DependencyProperty SelectionFontFamilySourceProperty = DependencyProperty.Register(
        "SelectionFontFamilySource", typeof(string), typeof(BindableRichTextBox),
        new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            OnSelectionFontFamilySourceChanged));

    private static void OnSelectionFontFamilySourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      var target = sender as BindableRichTextBox;
      if (target is null) { return; }
      var oldValue = (string)e.OldValue;
      var newValue = (string)e.NewValue;
      target.OnSelectionFontFamilySourceChanged(oldValue, newValue);
    }

    public static readonly RoutedEvent SelectionFontFamilySourceChangedEvent = EventManager.RegisterRoutedEvent(
        "SelectionFontFamilySourceChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<string>), typeof(BindableRichTextBox));

    public event RoutedPropertyChangedEventHandler<string> SelectionFontFamilySourceChanged
    {
      add { AddHandler(SelectionFontFamilySourceChangedEvent, value); }
      remove { RemoveHandler(SelectionFontFamilySourceChangedEvent, value); }
    }

    private void OnSelectionFontFamilySourceChanged(string oldValue, string newValue)
    {
      var e = new RoutedPropertyChangedEventArgs<string>(oldValue, newValue)
      {
        RoutedEvent = SelectionFontFamilySourceChangedEvent
      };
      RaiseEvent(e);
    }

    #endregion SelectionFontFamilySource Property

    #region SelectionFontFamily Property

    /// <summary>
    /// SelectionFontFamily bindable to XAML.
    ///
    /// This is updated with information from Selection
    /// </summary>
    public FontFamily SelectionFontFamily
    {
      // Writing this property, through a binding or code, applies the font to the selection by way
      // of OnSelectionFontFamilyChanged; after a selection refresh it holds null when the
      // selection mixes fonts.
      get { return (FontFamily)GetValue(SelectionFontFamilyProperty); }
      set { SetValue(SelectionFontFamilyProperty, value); }
    }

    /// <summary>
    /// Defaults to null and binds two-way, so a font picker bound to it both shows and sets the
    /// selection's font.
    /// </summary>
    public static DependencyProperty SelectionFontFamilyProperty = DependencyProperty.Register(
        "SelectionFontFamily", typeof(FontFamily), typeof(BindableRichTextBox),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            OnSelectionFontFamilyChanged));

    private static void OnSelectionFontFamilyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      var target = sender as BindableRichTextBox;
      if (target is null) { return; }
      var oldValue = (FontFamily)e.OldValue;
      var newValue = (FontFamily)e.NewValue;
      target.OnSelectionFontFamilyChanged(oldValue, newValue);
    }

    public static readonly RoutedEvent SelectionFontFamilyChangedEvent = EventManager.RegisterRoutedEvent(
        "SelectionFontFamilyChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<FontFamily>), typeof(BindableRichTextBox));

    public event RoutedPropertyChangedEventHandler<FontFamily> SelectionFontFamilyChanged
    {
      add { AddHandler(SelectionFontFamilyChangedEvent, value); }
      remove { RemoveHandler(SelectionFontFamilyChangedEvent, value); }
    }

    /// <summary>
    /// Applies the new font only when it is a different object from the previous one.
    /// </summary>
    private void OnSelectionFontFamilyChanged(FontFamily oldValue, FontFamily newValue)
    {
      if (!ReferenceEquals(oldValue, newValue))
      {
        var e = new RoutedPropertyChangedEventArgs<FontFamily>(oldValue, newValue)
        {
          RoutedEvent = SelectionFontFamilyChangedEvent
        };
        // The event is raised before the font is applied, so handlers see the change even when
        // SetSelectionFontFamily then returns early.
        RaiseEvent(e);
        // During UpdateIsSeclectionStateProperties this call returns at once, so reading the
        // selection's font into this property never writes the font back into the document.
        SetSelectionFontFamily(newValue);
      }
    }

    #endregion SelectionFontFamily Property

    #region IsSelectionBold Property

    /// <summary>
    /// Getter only; the value is written by UpdateIsSeclectionStateProperties and is true only when
    /// the whole selection has FontWeights.Bold, so heavier or lighter weights such as SemiBold or
    /// Black, and mixed selections, read as false.
    /// </summary>
    public bool IsSelectionBold
    {
      get { return (bool)GetValue(IsSelectionBoldProperty); }
    }

    /// <summary>
    /// Default false matches an empty or unformatted selection before the first refresh.
    /// </summary>
    public static readonly DependencyProperty IsSelectionBoldProperty = DependencyProperty.Register(
        "IsSelectionBold", typeof(bool), typeof(BindableRichTextBox),
        new UIPropertyMetadata(false, OnIsSelectionBoldChanged));

    private static void OnIsSelectionBoldChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      if (dependencyObject is BindableRichTextBox target)
      {
        target.OnIsSelectionBoldChanged((bool)e.OldValue, (bool)e.NewValue);
      }
    }

    public static readonly RoutedEvent OnIsSelectionBoldChangedEvent = EventManager.RegisterRoutedEvent(
        "IsSelectionBoldChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BindableRichTextBox));

    public event RoutedPropertyChangedEventHandler<bool> IsSelectionBoldChanged
    {
      add { AddHandler(OnIsSelectionBoldChangedEvent, value); }
      remove { RemoveHandler(OnIsSelectionBoldChangedEvent, value); }
    }

    protected virtual void OnIsSelectionBoldChanged(bool oldValue, bool newValue)
    {
      var e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue)
      {
        RoutedEvent = OnIsSelectionBoldChangedEvent
      };
      RaiseEvent(e);
    }

    #endregion IsSelectionBold Property

    #region IsSelectionItalic Property

    /// <summary>
    /// Getter only; true only for FontStyles.Italic across the whole selection, so Oblique text and
    /// a selection mixing styles read as false.
    /// </summary>
    public bool IsSelectionItalic
    {
      get { return (bool)GetValue(IsSelectionItalicProperty); }
    }

    public static readonly DependencyProperty IsSelectionItalicProperty = DependencyProperty.Register(
        "IsSelectionItalic", typeof(bool), typeof(BindableRichTextBox),
        new UIPropertyMetadata(false, OnIsSelectionItalicChanged));

    private static void OnIsSelectionItalicChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      if (dependencyObject is BindableRichTextBox target)
      {
        target.OnIsSelectionItalicChanged((bool)e.OldValue, (bool)e.NewValue);
      }
    }

    public static readonly RoutedEvent OnIsSelectionItalicChangedEvent = EventManager.RegisterRoutedEvent(
        "IsSelectionItalicChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BindableRichTextBox));

    public event RoutedPropertyChangedEventHandler<bool> IsSelectionItalicChanged
    {
      add { AddHandler(OnIsSelectionItalicChangedEvent, value); }
      remove { RemoveHandler(OnIsSelectionItalicChangedEvent, value); }
    }

    protected virtual void OnIsSelectionItalicChanged(bool oldValue, bool newValue)
    {
      var e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue)
      {
        RoutedEvent = OnIsSelectionItalicChangedEvent
      };
      RaiseEvent(e);
    }

    #endregion IsSelectionItalic Property

    #region IsSelectionUnderlined Property

    /// <summary>
    /// Getter only; read from the start of the selection, not the whole range, by walking up from
    /// the element that holds the start position, and true only when the first decoration found
    /// there is an underline.
    /// </summary>
    public bool IsSelectionUnderlined
    {
      get { return (bool)GetValue(IsSelectionUnderlinedProperty); }
    }

    public static readonly DependencyProperty IsSelectionUnderlinedProperty = DependencyProperty.Register(
        "IsSelectionUnderlined", typeof(bool), typeof(BindableRichTextBox),
        new UIPropertyMetadata(false, OnIsSelectionUnderlinedChanged));

    private static void OnIsSelectionUnderlinedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      if (dependencyObject is BindableRichTextBox target)
      {
        target.OnIsSelectionUnderlinedChanged((bool)e.OldValue, (bool)e.NewValue);
      }
    }

    public static readonly RoutedEvent OnIsSelectionUnderlinedChangedEvent = EventManager.RegisterRoutedEvent(
        "IsSelectionUnderlinedChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BindableRichTextBox));

    public event RoutedPropertyChangedEventHandler<bool> IsSelectionUnderlinedChanged
    {
      add { AddHandler(OnIsSelectionUnderlinedChangedEvent, value); }
      remove { RemoveHandler(OnIsSelectionUnderlinedChangedEvent, value); }
    }

    protected virtual void OnIsSelectionUnderlinedChanged(bool oldValue, bool newValue)
    {
      var e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue)
      {
        RoutedEvent = OnIsSelectionUnderlinedChangedEvent
      };
      RaiseEvent(e);
    }

    #endregion IsSelectionUnderlined Property

    #region IsSelectionJustifiedLeft

    /// <summary>
    /// Unlike the bold and italic flags this one has a public setter, but a value set from outside
    /// lasts only until the next selection refresh, which recomputes it from the selection's
    /// TextAlignment.
    /// </summary>
    public bool IsSelectionJustifiedLeft
    {
      get { return (bool)GetValue(IsSelectionJustifiedLeftProperty); }
      set { SetValue(IsSelectionJustifiedLeftProperty, value); }
    }

    public static readonly DependencyProperty IsSelectionJustifiedLeftProperty = DependencyProperty.Register(
        "IsSelectionJustifiedLeft", typeof(bool), typeof(BindableRichTextBox),
        new UIPropertyMetadata(false, OnIsSelectionJustifiedLeftChanged));

    private static void OnIsSelectionJustifiedLeftChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      if (dependencyObject is BindableRichTextBox target)
      {
        target.OnIsSelectionJustifiedLeftChanged((bool)e.OldValue, (bool)e.NewValue);
      }
    }

    public static readonly RoutedEvent OnIsSelectionJustifiedLeftChangedEvent = EventManager.RegisterRoutedEvent(
        "IsSelectionJustifiedLeftChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BindableRichTextBox));

    public event RoutedPropertyChangedEventHandler<bool> IsSelectionJustifiedLeftChanged
    {
      add { AddHandler(OnIsSelectionJustifiedLeftChangedEvent, value); }
      remove { RemoveHandler(OnIsSelectionJustifiedLeftChangedEvent, value); }
    }

    protected virtual void OnIsSelectionJustifiedLeftChanged(bool oldValue, bool newValue)
    {
      var e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue)
      {
        RoutedEvent = OnIsSelectionJustifiedLeftChangedEvent
      };
      RaiseEvent(e);
    }

    #endregion IsSelectionJustifiedLeft

    #region IsSelectionJustifiedCenter

    /// <summary>
    /// Follows the same rule as IsSelectionJustifiedLeft, for TextAlignment.Center; an outside
    /// value is overwritten by the next refresh.
    /// </summary>
    public bool IsSelectionJustifiedCenter
    {
      get { return (bool)GetValue(IsSelectionJustifiedCenterProperty); }
      set { SetValue(IsSelectionJustifiedCenterProperty, value); }
    }

    public static readonly DependencyProperty IsSelectionJustifiedCenterProperty = DependencyProperty.Register(
        "IsSelectionJustifiedCenter", typeof(bool), typeof(BindableRichTextBox),
        new UIPropertyMetadata(false, OnIsSelectionJustifiedCenterChanged));

    private static void OnIsSelectionJustifiedCenterChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      if (dependencyObject is BindableRichTextBox target)
      {
        target.OnIsSelectionJustifiedCenterChanged((bool)e.OldValue, (bool)e.NewValue);
      }
    }

    public static readonly RoutedEvent OnIsSelectionJustifiedCenterChangedEvent = EventManager.RegisterRoutedEvent(
        "IsSelectionJustifiedCenterChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BindableRichTextBox));

    public event RoutedPropertyChangedEventHandler<bool> IsSelectionJustifiedCenterChanged
    {
      add { AddHandler(OnIsSelectionJustifiedCenterChangedEvent, value); }
      remove { RemoveHandler(OnIsSelectionJustifiedCenterChangedEvent, value); }
    }

    protected virtual void OnIsSelectionJustifiedCenterChanged(bool oldValue, bool newValue)
    {
      var e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue)
      {
        RoutedEvent = OnIsSelectionJustifiedCenterChangedEvent
      };
      RaiseEvent(e);
    }

    #endregion IsSelectionJustifiedCenter

    #region IsSelectionJustifiedRight

    /// <summary>
    /// Follows the same rule as IsSelectionJustifiedLeft, for TextAlignment.Right; an outside value
    /// is overwritten by the next refresh.
    /// </summary>
    public bool IsSelectionJustifiedRight
    {
      get { return (bool)GetValue(IsSelectionJustifiedRightProperty); }
      set { SetValue(IsSelectionJustifiedRightProperty, value); }
    }

    public static readonly DependencyProperty IsSelectionJustifiedRightProperty = DependencyProperty.Register(
        "IsSelectionJustifiedRight", typeof(bool), typeof(BindableRichTextBox),
        new UIPropertyMetadata(false, OnIsSelectionJustifiedRightChanged));

    private static void OnIsSelectionJustifiedRightChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      if (dependencyObject is BindableRichTextBox target)
      {
        target.OnIsSelectionJustifiedRightChanged((bool)e.OldValue, (bool)e.NewValue);
      }
    }

    public static readonly RoutedEvent OnIsSelectionJustifiedRightChangedEvent = EventManager.RegisterRoutedEvent(
        "IsSelectionJustifiedRightChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BindableRichTextBox));

    public event RoutedPropertyChangedEventHandler<bool> IsSelectionJustifiedRightChanged
    {
      add { AddHandler(OnIsSelectionJustifiedRightChangedEvent, value); }
      remove { RemoveHandler(OnIsSelectionJustifiedRightChangedEvent, value); }
    }

    protected virtual void OnIsSelectionJustifiedRightChanged(bool oldValue, bool newValue)
    {
      var e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue)
      {
        RoutedEvent = OnIsSelectionJustifiedRightChangedEvent
      };
      RaiseEvent(e);
    }

    #endregion IsSelectionJustifiedRight

    #region IsSelectionJustified Property

    /// <summary>
    /// Getter only; means TextAlignment.Justify. After a refresh at most one of the four alignment
    /// flags is true, and all four are false when the selected paragraphs differ in alignment.
    /// </summary>
    public bool IsSelectionJustified
    {
      get { return (bool)GetValue(IsSelectionJustifiedProperty); }
    }

    public static readonly DependencyProperty IsSelectionJustifiedProperty = DependencyProperty.Register(
        "IsSelectionJustified", typeof(bool), typeof(BindableRichTextBox),
        new UIPropertyMetadata(false, OnIsSelectionJustifiedChanged));

    private static void OnIsSelectionJustifiedChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      if (dependencyObject is BindableRichTextBox target)
      {
        target.OnIsSelectionJustifiedChanged((bool)e.OldValue, (bool)e.NewValue);
      }
    }

    public static readonly RoutedEvent OnIsSelectionJustifiedChangedEvent = EventManager.RegisterRoutedEvent(
        "IsSelectionJustifiedChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BindableRichTextBox));

    public event RoutedPropertyChangedEventHandler<bool> IsSelectionJustifiedChanged
    {
      add { AddHandler(OnIsSelectionJustifiedChangedEvent, value); }
      remove { RemoveHandler(OnIsSelectionJustifiedChangedEvent, value); }
    }

    protected virtual void OnIsSelectionJustifiedChanged(bool oldValue, bool newValue)
    {
      var e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue)
      {
        RoutedEvent = OnIsSelectionJustifiedChangedEvent
      };
      RaiseEvent(e);
    }

    #endregion IsSelectionJustified Property

    #region IsSelectionBulletList Property

    /// <summary>
    /// Getter only; true only when the nearest List above the selection start uses the Disc marker,
    /// so Circle, Square, Box and other bullet styles read as false.
    /// </summary>
    public bool IsSelectionBulletList
    {
      get { return (bool)GetValue(IsSelectionBulletListProperty); }
    }

    public static readonly DependencyProperty IsSelectionBulletListProperty = DependencyProperty.Register(
        "IsSelectionBulletList", typeof(bool), typeof(BindableRichTextBox),
        new UIPropertyMetadata(false, OnIsSelectionBulletListChanged));

    private static void OnIsSelectionBulletListChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      if (dependencyObject is BindableRichTextBox target)
      {
        target.OnIsSelectionBulletListChanged((bool)e.OldValue, (bool)e.NewValue);
      }
    }

    public static readonly RoutedEvent OnIsSelectionBulletListChangedEvent = EventManager.RegisterRoutedEvent(
        "IsSelectionBulletListChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BindableRichTextBox));

    public event RoutedPropertyChangedEventHandler<bool> IsSelectionBulletListChanged
    {
      add { AddHandler(OnIsSelectionBulletListChangedEvent, value); }
      remove { RemoveHandler(OnIsSelectionBulletListChangedEvent, value); }
    }

    protected virtual void OnIsSelectionBulletListChanged(bool oldValue, bool newValue)
    {
      var e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue)
      {
        RoutedEvent = OnIsSelectionBulletListChangedEvent
      };
      RaiseEvent(e);
    }

    #endregion IsSelectionBulletList Property

    #region IsSelectionNumberList Property

    /// <summary>
    /// Getter only; true only for the Decimal marker, so letter and Roman numeral lists read as
    /// false, as does a selection outside any list.
    /// </summary>
    public bool IsSelectionNumberList
    {
      get { return (bool)GetValue(IsSelectionNumberListProperty); }
    }

    public static readonly DependencyProperty IsSelectionNumberListProperty = DependencyProperty.Register(
        "IsSelectionNumberList", typeof(bool), typeof(BindableRichTextBox),
        new UIPropertyMetadata(false, OnIsSelectionNumberListChanged));

    private static void OnIsSelectionNumberListChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      if (dependencyObject is BindableRichTextBox target)
      {
        target.OnIsSelectionNumberListChanged((bool)e.OldValue, (bool)e.NewValue);
      }
    }

    public static readonly RoutedEvent OnIsSelectionNumberListChangedEvent = EventManager.RegisterRoutedEvent(
        "IsSelectionNumberListChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<bool>), typeof(BindableRichTextBox));

    public event RoutedPropertyChangedEventHandler<bool> IsSelectionNumberListChanged
    {
      add { AddHandler(OnIsSelectionNumberListChangedEvent, value); }
      remove { RemoveHandler(OnIsSelectionNumberListChangedEvent, value); }
    }

    protected virtual void OnIsSelectionNumberListChanged(bool oldValue, bool newValue)
    {
      var e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue)
      {
        RoutedEvent = OnIsSelectionNumberListChangedEvent
      };
      RaiseEvent(e);
    }

    #endregion IsSelectionNumberList Property

    #region RichTextAsXaml Property

    /// <summary>
    /// Chooses the string format for both directions: false, the default, means RTF and true means
    /// FlowDocument XAML. A string already stored in RichText is not converted; it is replaced by a
    /// fresh serialization.
    /// </summary>
    public bool RichTextAsXaml
    {
      get { return (bool)GetValue(RichTextAsXamlProperty); }
      set { SetValue(RichTextAsXamlProperty, value); }
    }

    public static readonly DependencyProperty RichTextAsXamlProperty = DependencyProperty.Register(
        "RichTextAsXaml", typeof(bool), typeof(BindableRichTextBox),
        new UIPropertyMetadata(false, OnRichTextAsXamlChanged));

    private static void OnRichTextAsXamlChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      if (dependencyObject is BindableRichTextBox target)
      {
        target.OnRichTextAsXamlChanged((bool)e.OldValue, (bool)e.NewValue);
      }
    }

    public static readonly RoutedEvent OnRichTextAsXamlChangedEvent = EventManager.RegisterRoutedEvent(
        "RichTextAsXamlChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<bool>),
        typeof(BindableRichTextBox));

    public event RoutedPropertyChangedEventHandler<bool> RichTextAsXamlChanged
    {
      add { AddHandler(OnRichTextAsXamlChangedEvent, value); }
      remove { RemoveHandler(OnRichTextAsXamlChangedEvent, value); }
    }

    /// <summary>
    /// Switching format re-serializes the current document rather than reparsing the old string in
    /// the new format.
    /// </summary>
    protected virtual void OnRichTextAsXamlChanged(bool oldValue, bool newValue)
    {
      // Runs before the event is raised, so RichTextAsXamlChanged handlers already find RichText
      // in the new format.
      UpdateRichTextString();
      var e = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue)
      {
        RoutedEvent = OnRichTextAsXamlChangedEvent
      };
      RaiseEvent(e);
    }

    #endregion RichTextAsXaml Property

    #region TextHeight Property

    /// <summary>
    /// Gets or sets the height of the rendered text. The height of the box is the max of the Height (or ActualHeight)
    /// and the TextHeight property.
    /// </summary>
    public double TextHeight
    {
      get { return (double)GetValue(TextHeightProperty); }
      set { SetValue(TextHeightProperty, value); }
    }

    public static readonly DependencyProperty TextHeightProperty = DependencyProperty.Register(
        "TextHeight", typeof(double), typeof(BindableRichTextBox),
        new UIPropertyMetadata(OnTextHeightChanged));

    private static void OnTextHeightChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
    }

    protected virtual void OnTextHeightChanged(double oldTextHeight, double newTextHeight)
    {
      UpdateLayout();
    }

    #endregion TextHeight Property

    #region RightMargin Property

    /// <summary>
    /// Expressed in thousandths of ViewportWidth: 1000 makes PageWidth equal to the viewport width
    /// and 500 makes it half of it.
    /// </summary>
    public double RightMargin
    {
      get { return (double)GetValue(RightMarginProperty); }
      set { SetValue(RightMarginProperty, value); }
    }

    public static readonly DependencyProperty RightMarginProperty = DependencyProperty.Register(
        "RightMargin", typeof(double), typeof(BindableRichTextBox),
        new UIPropertyMetadata(OnRightMarginChanged));

    private static void OnRightMarginChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      if (sender is BindableRichTextBox target)
      {
        var oldValue = (double)e.OldValue;
        var newValue = (double)e.NewValue;
        // Clamps only the value passed to OnRightMarginChanged; the stored property keeps what was
        // set. Example with an 800 wide viewport: setting 1500 computes PageWidth 800 from 1000,
        // OnPageWidthChanged then writes RightMargin back as 1000 when the document's width
        // changes, and that pass finds PageWidth already 800, so the cycle stops.
        if (newValue < 0.0)
        {
          newValue = 0.0;
        }
        else if (newValue > 1000.0)
        {
          newValue = 1000.0;
        }

        target.OnRightMarginChanged(oldValue, newValue);
      }
    }

    protected virtual void OnRightMarginChanged(double oldRightMargin, double newRightMargin)
    {
      // UpdateLayout runs first so ViewportWidth reflects the current size; before the control has
      // a viewport, a width of 0 or less, nothing is computed.
      UpdateLayout();
      var viewport_width = ViewportWidth;
      if (viewport_width <= 0) { return; }
      // Example: RightMargin 250 with an 800 wide viewport gives PageWidth 250 * 800 / 1000 = 200.
      var page_width = (newRightMargin * viewport_width / 1000.0);
      // The inequality check is what stops RightMargin and PageWidth from setting each other
      // endlessly once their values agree.
      if (PageWidth != page_width)
      {
        PageWidth = page_width;
      }
    }

    #endregion RightMargin Property

    #region PageWidth Property

    public double PageWidth
    {
      get { return (double)GetValue(PageWidthProperty); }
      // The CLR setter turns negatives into 0; Math.Max passes NaN through, and OnPageWidthChanged
      // ignores NaN. Bindings and direct SetValue calls bypass this setter and so this clamp.
      set { SetValue(PageWidthProperty, Math.Max(0.0, value)); }
    }

    public static readonly DependencyProperty PageWidthProperty = DependencyProperty.Register(
        "PageWidth", typeof(double), typeof(BindableRichTextBox),
        new UIPropertyMetadata(OnPageWidthChanged));

    private static void OnPageWidthChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      if (sender is BindableRichTextBox target)
      {
        var oldValue = (double)e.OldValue;
        var newValue = (double)e.NewValue;
        target.OnPageWidthChanged(oldValue, newValue);
      }
    }

    protected virtual void OnPageWidthChanged(double oldPageWidth, double newPageWidth)
    {
      // UpdateLayout first so ViewportWidth is current before it is used to derive RightMargin.
      UpdateLayout();
      // Document.PageWidth is the width the text is laid out in; NaN is skipped so the document
      // keeps its previous width, and an unchanged width also skips the RightMargin update.
      if (Document.PageWidth != newPageWidth && !double.IsNaN(newPageWidth))
      {
        Document.PageWidth = newPageWidth;
        // No RightMargin can be derived from a zero or negative page width or from a viewport that
        // is empty or infinite, so RightMargin keeps its value in those cases.
        if (newPageWidth <= 0 || ViewportWidth <= 0 || double.IsInfinity(ViewportWidth)) { return; }
        // Inverse of the formula in OnRightMarginChanged: PageWidth 200 in an 800 wide viewport
        // gives 200 * 1000 / 800 = 250.
        var right_margin = (newPageWidth * 1000.0 / ViewportWidth);
        if (RightMargin != right_margin)
        {
          RightMargin = right_margin;
        }
      }
    }

    #endregion PageWidth Property

    /// <summary>
    /// Saves the document to RichText pproperty
    /// </summary>
    private void UpdateRichTextString()
    {
      // The flag must stay set across the SetValue call, since OnRichTextChanged runs
      // synchronously inside it and checks the flag there.
      m_disable_text_sync = true;
      var richText = RichTextStringFromDocument();
      // SetValue is used directly; either way the change callback and RichTextChanged run only
      // when the new string differs from the stored one.
      SetValue(RichTextProperty, richText);
      m_disable_text_sync = false;
    }

    /// <summary>
    /// Loads Document from provided RTD string
    /// </summary>
    /// <param name="richTextString"></param>
    public void RichTextStringToDocument(string richTextString)
    {
      // Without a document there is nothing to load into, and the string stays as set.
      if (Document is null) { return; }

      // A null or empty string clears every block, then re-serializes, so RichText ends up holding
      // the serialized empty document rather than the empty string that was assigned.
      if (string.IsNullOrEmpty(richTextString))
      {
        Document.Blocks.Clear();
        UpdateRichTextString();
        return;
      }

      // The string is encoded as UTF-8 bytes, matching the StreamReader used when saving.
      using var stream = new MemoryStream(Encoding.UTF8.GetBytes(richTextString));
      // Only ArgumentException and XamlParseException are caught and dropped, leaving RichText
      // holding the rejected string; other exception types still propagate to the caller.
      try
      {
        var range = new TextRange(Document.ContentStart, Document.ContentEnd);
        string range_format = RichTextAsXaml ? DataFormats.Xaml : DataFormats.Rtf;
        // TextRange.Load replaces the whole content range with the parsed document.
        range.Load(stream, range_format);
      }
      catch (ArgumentException)
      {
        // Rich text string is not valid, ignore it
      }
      catch (XamlParseException)
      {
        // Rich text string is not valid, ignore it
      }
    }

    /// <summary>
    /// Returns a a document string
    /// </summary>
    public string RichTextStringFromDocument()
    {
      // Serializes the full content range in memory, in the format chosen by RichTextAsXaml.
      using var stream = new MemoryStream();
      var range = new TextRange(Document.ContentStart, Document.ContentEnd);
      string range_format = RichTextAsXaml ? DataFormats.Xaml : DataFormats.Rtf;
      range.Save(stream, range_format);
      using var reader = new StreamReader(stream);
      // Save leaves the stream positioned at its end; the reader has not read anything yet, so
      // rewinding after creating it is still in time.
      stream.Position = 0;
      // StreamReader decodes as UTF-8 by default, the same encoding RichTextStringToDocument uses
      // when loading.
      return reader.ReadToEnd();
    }

    /// <summary>
    /// Updates the properties that indicate if the selected text
    /// is some combination of bold, italic, underlined, font type,
    /// etc.
    /// </summary>
    protected void UpdateIsSeclectionStateProperties()
    {
      // The flag covers the whole refresh so that writing SelectionFontFamily below does not send
      // the font back into the document through SetSelectionFontFamily.
      m_in_update_is_selection_state_properties = true;
      var selection = Selection;

      object val = DependencyProperty.UnsetValue;

      // Update font type to font-family of current selection
      val = selection is null ? DependencyProperty.UnsetValue : selection.GetPropertyValue(FontFamilyProperty);
      // TextRange.GetPropertyValue returns UnsetValue when the selection mixes values, which here
      // yields an empty source string and a null SelectionFontFamily.
      SetValue(SelectionFontFamilySourceProperty,
          (val != DependencyProperty.UnsetValue) ? ((FontFamily)val).Source : string.Empty);
      SetValue(SelectionFontFamilyProperty, val as FontFamily);

      // Selection bold
      val = selection is null ? DependencyProperty.UnsetValue : selection.GetPropertyValue(FontWeightProperty);
      // Bold, italic and alignment are read across the whole selection, so a selection only partly
      // bold reads false.
      SetValue(IsSelectionBoldProperty,
          (val != DependencyProperty.UnsetValue) && ((FontWeight)val == FontWeights.Bold));

      // Selection italics
      val = selection is null ? DependencyProperty.UnsetValue : selection.GetPropertyValue(FontStyleProperty);
      SetValue(IsSelectionItalicProperty,
          (val != DependencyProperty.UnsetValue) && ((FontStyle)val == FontStyles.Italic));

      // Selection underline
      var textDecorations = GetPropertyValue(selection, Paragraph.TextDecorationsProperty) as TextDecorationCollection;
      // Underline uses the local GetPropertyValue walk from the selection start, because the
      // decoration may sit on an enclosing Inline or Paragraph rather than on the run itself; only
      // the first entry of the collection is checked.
      SetValue(IsSelectionUnderlinedProperty,
          textDecorations != null && textDecorations.Count > 0 && textDecorations[0].Location == TextDecorationLocation.Underline);

      // Only the List that contains the selection start is consulted, so a selection reaching from
      // a list into plain text still counts as a list.
      var selection_list_style = GetSelectionListType(selection);
      SetValue(IsSelectionBulletListProperty,
          selection_list_style == TextMarkerStyle.Disc);
      SetValue(IsSelectionNumberListProperty,
          selection_list_style == TextMarkerStyle.Decimal);

      // Get the selection alignment
      val = selection is null ? DependencyProperty.UnsetValue : selection.GetPropertyValue(Block.TextAlignmentProperty);

      // Check if selection justified left
      SetValue(IsSelectionJustifiedLeftProperty,
          (val != DependencyProperty.UnsetValue) &&
          ((TextAlignment)val == TextAlignment.Left));

      // Check if selection justified center
      SetValue(IsSelectionJustifiedCenterProperty,
          (val != DependencyProperty.UnsetValue) &&
          ((TextAlignment)val == TextAlignment.Center));

      // Check if selection justified right
      SetValue(IsSelectionJustifiedRightProperty,
          (val != DependencyProperty.UnsetValue) &&
          ((TextAlignment)val == TextAlignment.Right));

      // Check if selection justified
      SetValue(IsSelectionJustifiedProperty,
          (val != DependencyProperty.UnsetValue) &&
          ((TextAlignment)val == TextAlignment.Justify));
      m_in_update_is_selection_state_properties = false;
    }

    /// <summary>
    /// Finds the List node that is an ancestor of the provided range's selection. Returns null if there is no such
    /// List ancestor.
    /// </summary>
    /// <param name="range">The selection to inspect for List ancestors</param>
    /// <returns>The list ancestor - if no ancestor exists returns null</returns>
    private static List FindListAncestor(TextRange range)
    {
      if (range.Start is null) { return null; }
      // Walks the logical tree upward from the element holding the start position and returns the
      // nearest List; for nested lists that is the innermost one.
      for (var element = range.Start.Parent; element is not null; element = LogicalTreeHelper.GetParent(element))
      {
        if (element is List list)
        {
          return list;
        }
      }

      return null;
    }

    /// <summary>
    /// Inspects the ancestors of the provided range's selection to determine if the selection is a list. If it is, the list type is returned.
    /// </summary>
    /// <returns>TextMarkerStyle of the list ancestor - if no ancestor exists returns TextMarkerStyle.None</returns>
    private static TextMarkerStyle GetSelectionListType(TextRange selection)
    {
      // A null selection reads as no list instead of throwing.
      if (selection is null) { return TextMarkerStyle.None; }
      var list = FindListAncestor(selection);
      // No List ancestor gives TextMarkerStyle.None, so neither list flag is set.
      return list?.MarkerStyle ?? TextMarkerStyle.None;
    }

    /// <summary>
    /// Returns the value of the specified formatting property at the specified text position.
    /// </summary>
    /// <param name="textRange">Text position.</param>
    /// <param name="formattingProperty">Text formatting property.</param>
    /// <returns>Value of the specified formatting property at the specified position or null
    /// if such a value does not exist.</returns>
    private static object GetPropertyValue(TextRange textRange, DependencyProperty formattingProperty)
    {
      // Only the start position is inspected; null for a missing range or start means the property
      // is treated as not set.
      if (textRange is null || textRange.Start is null) { return null; }
      var element = textRange.Start.Parent as DependencyObject;
      // Climbs only through Inline, Paragraph and TextBlock ancestors; at a Section, ListItem,
      // FlowDocument or any other element the loop ends and null is returned.
      while (element is Inline or Paragraph or TextBlock)
      {
        var value = element.GetValue(formattingProperty);
        // A null value or an empty collection, such as a TextDecorationCollection with no entries,
        // counts as not set. Example: if the Run holds no decorations but its Paragraph has an
        // underline, the loop moves up to the Paragraph and returns that collection.
        var is_value_invalid = value is IEnumerable enumerable ? !enumerable.Cast<object>().Any() : value is null;
        // TextBlock is not a TextElement, so after a TextBlock is checked the next element is null
        // and the loop ends.
        element = (element as TextElement)?.Parent;

        // If improper value, go up and try again
        if (is_value_invalid) { continue; }

        return value;
      }

      return null;
    }

    public void SetSelectionFontFamily(FontFamily fontFamily)
    {
      // Returns at once during a selection refresh, on a re-entrant call while a font is already
      // being applied, or for a null font.
      if (m_in_update_is_selection_state_properties || m_in_set_selection_font_family || fontFamily is null) { return; }

      var doc = Document;
      if (doc is null) { return; }

      var selection = Selection;
      if (selection is null) { return; }

      // Set before any document change, so changes raised while the font is applied cannot start a
      // second application.
      m_in_set_selection_font_family = true;
      try
      {
        // An empty selection has no text to format, so the font is given to the word at the caret
        // or to new content instead.
        if (selection.IsEmpty)
        {
          // With no paragraph at the caret, a new Paragraph with the font is appended after the
          // last block of the document, not at the caret.
          if (selection.Start.Paragraph is null)
          {
            var paragraph = new Paragraph
            {
              FontFamily = fontFamily
            };
            doc.Blocks.Add(paragraph);
          }
          else // need to insert some run and select it
          {
            // The caret position also drives the block search below when no word is found.
            var textPointer = CaretPosition;
            TextRange word = null;
            if (textPointer is not null)
            {
              // enlarge selection around the cursor location
              var x = GetCharCountBefore(textPointer);
              var y = GetCharCountAfter(textPointer);
              // Example: caret after "wor" in "hello world" gives x = 3 and y = 2, so the range
              // covers "world"; a caret between spaces or punctuation gives 0 and 0, and no range
              // is made.
              if (x > 0 || y > 0)
              {
                // Offsets count symbols; inside one text run each character is one symbol, which
                // is why both counts come only from the run at the caret.
                var start = textPointer.GetPositionAtOffset(-x);
                var end = textPointer.GetPositionAtOffset(y);

                if (start is not null && end is not null)
                {
                  word = new TextRange(start, end);
                  word.ApplyPropertyValue(Inline.FontFamilyProperty, fontFamily);
                }
              }
            }

            // Runs only when no word range was made, looking for the block whose content strictly
            // surrounds the caret.
            for (var block = doc.Blocks.FirstOrDefault(); word is null && block is not null; block = block.NextBlock)
            {
              if (block.ContentStart.CompareTo(textPointer) == -1 &&
                  block.ContentEnd.CompareTo(textPointer) == 1)
              {
                // A block that is not a Paragraph, such as a List or Table, stops the search with
                // no change to the document.
                if (block is not Paragraph paragraph) { break; }
                var run = new Run
                {
                  FontFamily = fontFamily
                };
                // The empty Run is appended at the end of the paragraph's inlines, not at the
                // caret, and the caret is then moved into it.
                paragraph.Inlines.Add(run);

                // run will extend to whatever will be typed at its end pointer
                CaretPosition = run.ElementStart;

                break;
              }
            }
          }
        }
        else
        {
          // A non-empty selection gets the font over its full span.
          var range = new TextRange(selection.Start, selection.End);

          range.ApplyPropertyValue(Inline.FontFamilyProperty, fontFamily);
        }
      }
      catch (Exception e)
      {
        // Errors are reported through HostUtils.ExceptionReport instead of propagating to the
        // property system or the caller.
        HostUtils.ExceptionReport(e);
      }
      finally
      {
        // Cleared in finally so a failure does not leave later font changes blocked.
        m_in_set_selection_font_family = false;
      }
    }

    //this is used when the user simply places cursor somewhere without selecting text
    private static int GetCharCountBefore(TextPointer textPointer)
    {
      // GetTextInRun returns only the text back to the nearest element boundary, so a word split
      // across differently formatted runs is counted only up to that boundary. The text is
      // reversed to count characters back from the caret until the first Unicode separator or
      // punctuation mark.
      var textRun = textPointer.GetTextInRun(LogicalDirection.Backward);
      // Text that is empty or whitespace only counts as zero characters.
      if (!string.IsNullOrWhiteSpace(textRun))
      {
        return textRun.Reverse()
            .TakeWhile(c => !char.IsSeparator(c) && !char.IsPunctuation(c))
            .Count();
      }

      return 0;
    }

    private static int GetCharCountAfter(TextPointer textPointer)
    {
      // Same counting as GetCharCountBefore, forward from the caret without reversing; the result
      // is the distance to the end of the word.
      var textRun = textPointer.GetTextInRun(LogicalDirection.Forward);
      if (!string.IsNullOrWhiteSpace(textRun))
      {
        return textRun
            .TakeWhile(c => !char.IsSeparator(c) && !char.IsPunctuation(c))
            .Count();
      }

      return 0;
    }
  }
}
