/*
 * Produces a copy of a facet whose colour, luster and stripe are resolved against a fallback by
 * passing each to Defaults.Resolve. The two overloads differ in their fallback: a point guise or
 * another facet.
 */
using Eto.Drawing;

namespace Grasshopper2.Display
{
partial class GuiseFacet
  {
  /// <summary>
  /// Diffuse is resolved against a colour derived from the point's colour, luster against
  /// Defaults.Glow and stripe against Stripe.Flat. Wireframe, vigour, emission and shading are
  /// copied from basis untouched, so they may remain unset.
  /// </summary>
  internal static GuiseFacet Resolve(GuiseFacet basis, GuisePoint fallback)
    {
    var diffuse        = basis.Colour;
    var luster         = basis.Luster;
    var style          = basis.Stripe;

    Defaults.Resolve(ref diffuse, Defaults.AutoDiffuseColour(fallback.Colour));
    Defaults.Resolve(ref luster,  Defaults.Glow);
    Defaults.Resolve(ref style,   Stripe.Flat);

    var colour         = diffuse;
    var glow           = luster;
    var sty            = style;
    var wire           = basis.Wireframe;
    var vig            = basis.Vigour;
    Color? emission    = basis.HasEmissionColour ? basis.EmissionColour : (Color?) null;

    return new GuiseFacet(colour, glow, sty, wire, vig, emission, basis.Shading);
    }

  /// <summary>
  /// Colour, luster and stripe are resolved against the fallback's values. Wireframe, vigour and
  /// emission come from basis when set and otherwise from fallback, and stay unset when neither has
  /// them. The two shading layers are combined with GuiseShading.Merge.
  /// </summary>
  internal static GuiseFacet Resolve(GuiseFacet basis, GuiseFacet fallback)
    {
    var diffuse        = basis.Colour;
    var luster         = basis.Luster;
    var style          = basis.Stripe;

    Defaults.Resolve(ref diffuse, fallback.Colour);
    Defaults.Resolve(ref luster,  fallback.Luster);
    Defaults.Resolve(ref style,   fallback.Stripe);

    var colour         = diffuse;
    var glow           = luster;
    var sty            = style;
    var wire           = basis.HasWireframe ? basis.Wireframe : fallback.Wireframe;
    var vig            = basis.HasVigour    ? basis.Vigour    : fallback.Vigour;
    Color? emission    = basis.HasEmissionColour ? basis.EmissionColour : fallback.HasEmissionColour ? fallback.EmissionColour : (Color?) null;
    var shading        = GuiseShading.Merge(basis.Shading, fallback.Shading);

    return new GuiseFacet(colour, glow, sty, wire, vig, emission, shading);
    }
  }
}
