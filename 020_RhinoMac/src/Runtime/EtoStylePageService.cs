/*
 * Applies the host's look to Eto containers on macOS. Each call paints the container with the
 * theme's content background and registers styles that shrink stepper controls to the small
 * control size. When the RhinoPanels feature is on, it also puts the host's panel styles ahead of
 * the container's own provider through MergedStyleProvider. The background color is built once and
 * shared by all containers, and the panel merge happens at most once per container, tracked by a
 * private property key.
 */
using System.ComponentModel;

using AppKit;
using Eto;
using Eto.Forms;
using Rhino.UI;
using Rhino.UI.Runtime;
using Eto.Mac.Forms.Controls;
using Eto.Forms.ThemedControls;
using Eto.Mac;
using Rhino.UI.Theme;
using Rhino.UI.Controls;

namespace RhinoMac.Runtime
{
  class EtoStylePageService : IEtoStylePageService
  {
    /// <summary>
    /// Dynamic color cached for all containers: AppKit runs the provider lambda whenever the color
    /// is resolved for an appearance, so one instance follows theme changes.
    /// </summary>
    static NSColor _backgroundColor;

    static void ApplySmallControlSize(object control)
    {
      // Only Regular is lowered; controls already at another size, and objects that are not
      // NSControl, are left as they are.
      if (control is NSControl c && c.ControlSize == NSControlSize.Regular)
        c.ControlSize = NSControlSize.Small;
    }

    void IEtoStylePageService.ApplyRhinoStyle(object eto_control)
    {
      if (eto_control is not Eto.Forms.Container container)
        return;

      if (_backgroundColor == null)
      {
        _backgroundColor = NSColor.GetColor(null, appearance =>
          ThemeSettings.Content.Background.ToNSUI());
      }

      container.BackgroundColor = _backgroundColor.ToEto();
      // Each handler type reaches its native stepper through a different member, hence three
      // registrations.
      container.Styles.Add<StepperHandler>(null, h=> ApplySmallControlSize(h.Control));
      container.Styles.Add<NumericStepperHandler>(null, h=> ApplySmallControlSize(h.Stepper));
      container.Styles.Add<ThemedTextStepperHandler>(null, h => ApplySmallControlSize(h.Stepper.ControlObject));
      if (Rhino.UI.Runtime.EtoStyles.Features.HasFlag(Rhino.UI.Runtime.EtoStyles.EtoStyleFeatures.RhinoPanels))
      {
        // Opting out here still leaves the background and stepper styles set above.
        if (RhinoLayout.TryGetDisablePanelColorStyling(container, out var disableColorStyling) && disableColorStyling == RhinoLayout.DisablePanelColorStylingProperty.All)
        {
          return;
        }

        if (container.StyleProvider?.Inherit == false)
        {
          return;
        }

        // TrySet returns false when the flag already holds true, so a repeat call on the same
        // container stops here instead of wrapping the provider in a second merge.
        if (!container.Properties.TrySet(IsStyled, true, false))
        {
          return;
        }

        var panelStyleProvider = EtoStyles.GetPanelStyles();
        if (container.StyleProvider != null)
        {
          // Panel styles go first, so the container's own styles, applied after them, win on any
          // property both set.
          container.StyleProvider = new MergedStyleProvider(panelStyleProvider, container.StyleProvider);
        }
        else
        {
          container.StyleProvider = panelStyleProvider;
        }
      }
    }

    static readonly object IsStyled = new object();
  }

  class MergedStyleProvider : IStyleProvider
  {
    readonly IStyleProvider rhinoStyles;
    readonly IStyleProvider styleProvider;

    public MergedStyleProvider(IStyleProvider rhinoStyles, IStyleProvider styleProvider)
    {
      this.rhinoStyles = rhinoStyles;
      this.styleProvider = styleProvider;
    }

    public bool Inherit => styleProvider.Inherit;

    public void ApplyCascadingStyle(object container, object widget, string style)
    {
      // When the inner provider does not inherit, the host styles are skipped and only its own
      // apply; every apply method follows this rule.
      if (styleProvider.Inherit)
        rhinoStyles.ApplyCascadingStyle(container, widget, style);
      styleProvider.ApplyCascadingStyle(container, widget, style);
    }

    public void ApplyDefault(object widget)
    {
      if (styleProvider.Inherit)
        rhinoStyles.ApplyDefault(widget);
      styleProvider.ApplyDefault(widget);
    }

    public void ApplyStyle(object widget, string style)
    {
      if (styleProvider.Inherit)
        rhinoStyles.ApplyStyle(widget, style);
      styleProvider.ApplyStyle(widget, style);
    }
  }
}
