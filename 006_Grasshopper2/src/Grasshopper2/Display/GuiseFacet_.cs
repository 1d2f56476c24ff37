/*
 * Gives GuiseFacet copy-with methods. Each returns a new facet in which one setting is replaced or
 * cleared, and every other setting, Shading included, is carried over from this one. The instance
 * itself never changes, so callers must keep the returned facet. An unset emission is passed on as
 * null, which the constructor maps back to Defaults.UnsetColour.
 */
using Eto.Drawing;

namespace Grasshopper2.Display
{
public partial class GuiseFacet
  {
  public GuiseFacet WithColour(Color diffuse)
    {
    var colour         = diffuse;
    var luster         = Luster;
    var style          = Stripe;
    var wireframe      = Wireframe;
    var vigour         = Vigour;
    // Passing null rather than the stored colour keeps the unset state through the constructor,
    // while a set emission colour is copied as it is.
    Color? emission    = HasEmissionColour ? EmissionColour : null;
    
    return new GuiseFacet(colour, luster, style, wireframe, vigour, emission, Shading);
    }

  /// <summary>
  /// Replaces Luster with the argument, and EmissionColour is copied unchanged.
  /// </summary>
  public GuiseFacet WithLuster(float emission)
    {
    var colour         = Colour;
    var luster         = emission;
    var style          = Stripe;
    var wireframe      = Wireframe;
    var vigour         = Vigour;
    Color? emissio     = HasEmissionColour ? EmissionColour : null;

    return new GuiseFacet(colour, luster, style, wireframe, vigour, emissio, Shading);
    }

  public GuiseFacet WithStripe(Stripe style)
    {
    var colour         = Colour;
    var luster         = Luster;
    var sty            = style;
    var wireframe      = Wireframe;
    var vigour         = Vigour;
    Color? emission    = HasEmissionColour ? EmissionColour : null;
    
    return new GuiseFacet(colour, luster, sty, wireframe, vigour, emission, Shading);
    }

  /// <summary>
  /// Passing null makes the copy's wireframe unset, the same result as WithoutWireframe.
  /// </summary>
  public GuiseFacet WithWireframe(bool? wireframe)
    {
    var colour         = Colour;
    var luster         = Luster;
    var style          = Stripe;
    var wire           = wireframe;
    var vigour         = Vigour;
    Color? emission    = HasEmissionColour ? EmissionColour : null;
    
    return new GuiseFacet(colour, luster, style, wire, vigour, emission, Shading);
    }

  public GuiseFacet WithVigour(float vigour)
    {
    var colour         = Colour;
    var luster         = Luster;
    var style          = Stripe;
    var wireframe      = Wireframe;
    var vig            = vigour;
    Color? emission    = HasEmissionColour ? EmissionColour : null;
    
    return new GuiseFacet(colour, luster, style, wireframe, vig, emission, Shading);
    }

  /// <summary>
  /// The emission is passed straight through, so Defaults.UnsetColour gives an unset emission, the
  /// same result as WithoutEmissionColour.
  /// </summary>
  public GuiseFacet WithEmissionColour(Color emission)
    {
    return new GuiseFacet(Colour, Luster, Stripe, Wireframe, Vigour, emission, Shading);
    }

  /// <summary>
  /// Only the shading layer changes. A null or empty shading leaves HasShading false on the copy.
  /// </summary>
  internal GuiseFacet WithShading(GuiseShading shading)
    {
    var colour         = Colour;
    var luster         = Luster;
    var style          = Stripe;
    var wireframe      = Wireframe;
    var vigour         = Vigour;
    Color? emission    = HasEmissionColour ? EmissionColour : null;
    
    return new GuiseFacet(colour, luster, style, wireframe, vigour, emission, shading);
    }
  
  /// <summary>
  /// With Colour set to Defaults.UnsetColour, HasColour is false, so FullyResolve keeps the
  /// fallback or mesh colour when this facet is the selected one.
  /// </summary>
  public GuiseFacet WithoutColour()
    {
    var colour         = Defaults.UnsetColour;
    var luster         = Luster;
    var style          = Stripe;
    var wireframe      = Wireframe;
    var vigour         = Vigour;
    Color? emission    = HasEmissionColour ? EmissionColour : null;
    
    return new GuiseFacet(colour, luster, style, wireframe, vigour, emission, Shading);
    }

  public GuiseFacet WithoutLuster()
    {
    var colour         = Colour;
    var luster         = Defaults.UnsetNumber;
    var style          = Stripe;
    var wireframe      = Wireframe;
    var vigour         = Vigour;
    Color? emission    = HasEmissionColour ? EmissionColour : null;
    
    return new GuiseFacet(colour, luster, style, wireframe, vigour, emission, Shading);
    }

  /// <summary>
  /// Stripe.Unset is the value HasStripe treats as not set.
  /// </summary>
  public GuiseFacet WithoutStripe()
    {
    var colour         = Colour;
    var luster         = Luster;
    var style          = Stripe.Unset;
    var wireframe      = Wireframe;
    var vigour         = Vigour;
    Color? emission    = HasEmissionColour ? EmissionColour : null;
    
    return new GuiseFacet(colour, luster, style, wireframe, vigour, emission, Shading);
    }

  /// <summary>
  /// default(bool?) is null, so HasWireframe is false on the copy.
  /// </summary>
  public GuiseFacet WithoutWireframe()
    {
    var colour         = Colour;
    var luster         = Luster;
    var style          = Stripe;
    var wireframe      = default(bool?);
    var vigour         = Vigour;
    Color? emission    = HasEmissionColour ? EmissionColour : null;
    
    return new GuiseFacet(colour, luster, style, wireframe, vigour, emission, Shading);
    }

  /// <summary>
  /// NaN is the value HasVigour treats as unset, so the copy carries no vigour and FullyResolve
  /// keeps the earlier value.
  /// </summary>
  public GuiseFacet WithoutVigour()
    {
    var colour         = Colour;
    var luster         = Luster;
    var style          = Stripe;
    var wireframe      = Wireframe;
    var vigour         = float.NaN;
    Color? emission    = HasEmissionColour ? EmissionColour : null;
    
    return new GuiseFacet(colour, luster, style, wireframe, vigour, emission, Shading);
    }

  public GuiseFacet WithoutEmissionColour()
    {
    Color? emission = null;
    return new GuiseFacet(Colour, Luster, Stripe, Wireframe, Vigour, emission, Shading);
    }
  
  /// <summary>
  /// The copy has a null Shading, so Store writes no Shading node for it.
  /// </summary>
  internal GuiseFacet WithoutShading()
    {
    var colour         = Colour;
    var luster         = Luster;
    var style          = Stripe;
    var wireframe      = Wireframe;
    var vigour         = Vigour;
    Color? emission    = HasEmissionColour ? EmissionColour : null;
    
    return new GuiseFacet(colour, luster, style, wireframe, vigour, emission, null);
    }

  /// <summary>
  /// Builds the same copy as WithColour: the tint replaces the diffuse colour outright and is not
  /// blended with it.
  /// </summary>
  public GuiseFacet WithTint(Color tint)
    {
    var colour = tint;
    var luster = Luster;
    var style = Stripe;
    var wireframe = Wireframe;
    var vigour = Vigour;
    Color? emission = HasEmissionColour ? EmissionColour : null;

    return new GuiseFacet(colour, luster, style, wireframe, vigour, emission, Shading);
    }
  }
}
