using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WControls = System.Windows.Controls;
using WMedia = System.Windows.Media;

namespace RhinoWindows.Controls
{
  /// <summary>
  /// A font family and variation picker.
  /// </summary>
  public partial class WpfFontPicker : WControls.UserControl
  {
    public WpfFontPicker()
    {
      InitializeComponent();

      SelectedFamily = new WMedia.FontFamily("Arial");
      familyCombo.ItemsSource = WMedia.Fonts.SystemFontFamilies;
    }

    #region Properties

    /// <summary>
    /// Dependency property for the currently selected font family
    /// </summary>
    public static readonly DependencyProperty SelectedFamilyProperty = DependencyProperty.Register("SelectedFamily", typeof(FontFamily), typeof(WpfFontPicker), new PropertyMetadata(null, FontFamilyChangedCallback));

    static void FontFamilyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var picker = d as WpfFontPicker;
      var oldTypeface = picker.SelectedTypeface;
      // The flag makes the typeface callback ignore the list change, which can clear the selection
      // through the combo binding.
      picker.settingTypefaceList = true;
      var typefaces = GetTypefaces(picker.SelectedFamily).ToList();
      d.SetValue(AvailableFamilyTypefacesProperty, typefaces);
      picker.settingTypefaceList = false;

      // When the family change came from selecting a typeface, that typeface is restored rather
      // than replaced by the closest match.
      if (picker.settingTypeface)
      {
        if (oldTypeface?.FontFamily.Source == picker.SelectedFamily?.Source)
        {
          picker.SelectedTypeface = oldTypeface;
          return;
        }
      }

      // Falls back from an exact style, weight and stretch match to looser matches, then regular,
      // then the first face; an empty family leaves it null.
      Typeface chosen = null;
      if (oldTypeface != null)
      {
        // try to find a typeface with the same style, weight, and stretch
        foreach (var tf in typefaces)
        {
          if (tf.Weight == oldTypeface.Weight && tf.Stretch == oldTypeface.Stretch && tf.Style == oldTypeface.Style)
          {
            chosen = tf;
            break;
          }
        }
        if (chosen == null)
        {
          // try to find with just the style and weight
          foreach (var tf in typefaces)
          {
            if (tf.Weight == oldTypeface.Weight && tf.Style == oldTypeface.Style)
            {
              chosen = tf;
              break;
            }
          }
        }
        if (chosen == null)
        {
          // try to find with just the style
          foreach (var tf in typefaces)
          {
            if (tf.Style == oldTypeface.Style)
            {
              chosen = tf;
              break;
            }
          }
        }
        if (chosen == null)
        {
          // try to find with just the weight
          foreach (var tf in typefaces)
          {
            if (tf.Weight == oldTypeface.Weight)
            {
              chosen = tf;
              break;
            }
          }
        }
      }
      if (chosen == null)
      {
        // try to find 'Regular', 'Normal'
        chosen = typefaces.FirstOrDefault(r => r.Style == FontStyles.Normal && r.Weight == FontWeights.Normal && r.Stretch == FontStretches.Normal);
      }
      if (chosen == null)
      {
        // just get the first option
        chosen = typefaces.FirstOrDefault();
      }

      picker.SelectedTypeface = chosen;
    }

    /// <summary>
    /// Gets the list of typefaces that are supported by the family
    /// </summary>
    /// <value>The typefaces.</value>
    static IEnumerable<Typeface> GetTypefaces(FontFamily family)
    {
      if (family == null) yield break;
      foreach (var tf in family.GetTypefaces())
      {
        // Synthesized bold and oblique faces are left out so only faces the font really contains
        // are listed.
        if (tf.IsBoldSimulated || tf.IsObliqueSimulated)
          continue;
        yield return tf;
      }
    }

    /// <summary>
    /// Gets or sets the selected font family
    /// </summary>
    /// <value>The selected family.</value>
    public FontFamily SelectedFamily
    {
      get { return (FontFamily)GetValue(SelectedFamilyProperty); }
      set { SetValue(SelectedFamilyProperty, value); }
    }

    /// <summary>
    /// Dependency property for the currently selected typeface
    /// </summary>
    public static readonly DependencyProperty SelectedTypefaceProperty = DependencyProperty.Register("SelectedTypeface", typeof(Typeface), typeof(WpfFontPicker), new PropertyMetadata(null, TypefaceChangedCallback));

    static void TypefaceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var picker = d as WpfFontPicker;
      // Changes made while the family or its typeface list is being set are internal and are not
      // treated as selections.
      if (picker.settingTypeface || picker.settingTypefaceList)
        return;

      var oldValue = e.OldValue as Typeface;
      var typeface = e.NewValue as Typeface;
      if (picker.SelectedFamily?.Source != typeface?.FontFamily.Source)
      {
        // Selecting a face from another family moves the family first; the flag makes the family
        // callback keep this face.
        picker.settingTypeface = true;
        picker.SelectedFamily = typeface?.FontFamily;
        picker.settingTypeface = false;
      }
      // ValueChanged fires only for a non-null face different from the previous one.
      if (typeface != null && !typeface.Equals(oldValue))
      {
        picker.ValueChanged?.Invoke(picker, EventArgs.Empty);
      }
    }


    /// <summary>
    /// Gets or sets the selected typeface.
    /// </summary>
    /// <value>The selected typeface.</value>
    public Typeface SelectedTypeface
    {
      get { return (Typeface)GetValue(SelectedTypefaceProperty); }
      set { SetValue(SelectedTypefaceProperty, value); }
    }
    bool settingTypeface;

    bool settingTypefaceList;

    /// <summary>
    /// Dependency property for the AvailableFamilyTypefaces dependency property. This set doesn't need to be easily accessible.
    /// </summary>
    static readonly DependencyPropertyKey AvailableFamilyTypefacesProperty = DependencyProperty.RegisterReadOnly(
        "AvailableFamilyTypefaces", typeof(IEnumerable<Typeface>), typeof(WpfFontPicker), null
    );

    /// <summary>
    /// Gets the available family typefaces both to within this assembly and to outher assemblies
    /// </summary>
    public IEnumerable<Typeface> AvailableFamilyTypefaces => ((IEnumerable<Typeface>)GetValue(AvailableFamilyTypefacesProperty.DependencyProperty));

    #endregion
    #region Events

    /// <summary>
    /// Occurs when the value of the SelectedTypeface changes
    /// </summary>
    public event EventHandler ValueChanged;

    #endregion
  }
}
