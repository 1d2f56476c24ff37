/*
 * Panel with two preview buttons, one for the light icon of an SvgSet and one for the dark icon,
 * each with a context menu to edit or remove that variant. Every edit or removal builds a new set
 * with SvgSet.With and assigns it to the SvgSet property. That setter is the single place that
 * renders both previews at m_size and raises the change notification. The edit dialog comes from
 * EditSvg, whose result replaces only the variant that was clicked.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Components;
using Rhino.Runtime.Code.Display;


using static RhinoCodeEditor.UI.Extensions;
using static Rhino.UI.Localization;
namespace RhinoCodeEditor.Controls;

public partial class SVGSelector : Components.BasePanel
{
    /// <summary>
    /// The light and dark preview buttons, placed in that order in the horizontal layout.
    /// </summary>
    private readonly PreviewSplitButton _iconSelectorL;
    private readonly PreviewSplitButton _iconSelectorD;
    protected readonly Window m_owner;
    protected readonly Size m_size;
    protected readonly bool m_sizeSpecific;
    /// <summary>
    /// Starts as Empty and never becomes null, because the setter replaces null with Empty.
    /// </summary>
    protected SvgSet m_svgSet = SvgSet.Empty;

    #region Bindings
    public BindableBinding<SVGSelector, SvgSet> SvgSetBinding
      => new(this, Binding.Property<SvgSet>(nameof(SvgSet)));

    public SvgSet SvgSet
    {
      get => m_svgSet;
      set
      {
        // Both previews are redrawn and listeners notified only when the new set differs from the
        // current one. A missing variant is drawn as Svg.Empty.
        SvgSet newValue = value is not null ? value : SvgSet.Empty;
        if (m_svgSet != newValue)
        {
          m_svgSet = newValue;

          Svg svgLight = m_svgSet.Light ?? Svg.Empty;
          Svg svgDark = m_svgSet.Dark ?? Svg.Empty;
          _iconSelectorL.Image = svgLight.ToEtoBitmap(m_size, Appearance.Light);
          _iconSelectorD.Image = svgDark.ToEtoBitmap(m_size, Appearance.Dark);

          OnPropertyChanged(nameof(SvgSet));
        }
      }
    }
    #endregion Bindings

    /// <summary>
    /// By default the previews are 24×24 and not marked size-specific.
    /// </summary>
    public SVGSelector(Window owner) : this(owner, 24, 24, false) { }
    public SVGSelector(Window owner, int width, int height, bool specificSize = false)
    {
      m_owner = owner;
      m_size = new Size(width, height);
      m_sizeSpecific = specificSize;

      _iconSelectorL = new PreviewSplitButton(width, false);
      _iconSelectorD = new PreviewSplitButton(height, true);

      Content = new StackLayout()
      {
        Spacing = 5,
        Orientation = Orientation.Horizontal,
        VerticalContentAlignment = VerticalAlignment.Center,
        HorizontalContentAlignment = HorizontalAlignment.Left,
        Items =
        {
          null,
          _iconSelectorL,
          _iconSelectorD,
        }
      };

      // Each button gets its own context menu. The edit items reuse the same handlers as a plain
      // click on the button, so both routes behave the same way.
      var ctxL = new ButtonMenuItem { Text = LocalizeString("Edit Icon", 95) };
      var ctxD = new ButtonMenuItem { Text = LocalizeString("Edit Icon", 97) };
      var crmL = new ButtonMenuItem { Text = LocalizeString("Remove Icon", 377) };
      var crmD = new ButtonMenuItem { Text = LocalizeString("Remove Icon", 378) };
      var cxmL = new ContextMenu();
      cxmL.Items.Add(ctxL);
      cxmL.Items.Add(crmL);
      _iconSelectorL.RegisterContextMenu(cxmL);
      var cxmD = new ContextMenu();
      cxmD.Items.Add(ctxD);
      cxmD.Items.Add(crmD);
      _iconSelectorD.RegisterContextMenu(cxmD);
      _iconSelectorL.Click += OnLightClick;
      _iconSelectorD.Click += OnDarkClick;
      ctxL.Click += OnLightClick;
      ctxD.Click += OnDarkClick;
      crmL.Click += OnRemoveLight;
      crmD.Click += OnRemoveDark;
    }

    /// <summary>
    /// EditSvg receives the current light Svg and the light button. Its result replaces only the
    /// light variant, and the SvgSet setter redraws the previews if the set changed.
    /// </summary>
    protected void OnLightClick(object sender, EventArgs e)
    {
      // 1. Model from Current
      SvgSet = SvgSet.With
      (
        Appearance.Light,

        // 2. Interaction
        EditSvg
        (
          SvgSet.Light,
          Appearance.Light,
          _iconSelectorL
        )
      );
      // 3. Update backing-field & UI
      //  handled by property.
    }
    /// <summary>
    /// Mirrors the light handler, but passes the dark variant, the dark appearance and the dark
    /// button.
    /// </summary>
    protected void OnDarkClick(object sender, EventArgs e)
    {
      // 1. Model from Current
      SvgSet = SvgSet.With
      (
        Appearance.Dark,

        // 2. Interaction
        EditSvg
        (
          SvgSet.Dark,
          Appearance.Dark,
          _iconSelectorD
        )
      );
      // 3. Update backing-field & UI
      //  handled by property.
    }
    /// <summary>
    /// The preview is cleared directly first. If the light variant was already empty, the setter
    /// sees no change and skips its redraw, and the preview still shows as empty.
    /// </summary>
    protected void OnRemoveLight(object sender, EventArgs e)
    {
      // 1. Update UI
      _iconSelectorL.Image = Svg.Empty.ToEtoBitmap(m_size, Appearance.Light);
      // 2. Model from Current
      SvgSet = SvgSet.With(Appearance.Light, Svg.Empty);
    }
    /// <summary>
    /// Mirrors the light removal for the dark variant and its preview.
    /// </summary>
    protected void OnRemoveDark(object sender, EventArgs e)
    {
      // 1. Update UI
      _iconSelectorD.Image = Svg.Empty.ToEtoBitmap(m_size, Appearance.Dark);
      // 2. Model from Current
      SvgSet = SvgSet.With(Appearance.Dark, Svg.Empty);
    }
  }
