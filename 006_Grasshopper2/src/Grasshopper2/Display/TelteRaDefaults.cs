/*
 * Builds a fixed standard and selected guise pair once from hard-coded facet colours and values,
 * then caches it for later reads.
 */
using System;
using Eto.Drawing;
using Grasshopper2.UI.Skinning;
using GrasshopperIO;

namespace Grasshopper2.Display
{
  internal static class TelteRaDefaults
  {
    static readonly Color StandardDiffuse = Color.FromArgb(150, 150, 150, 255);
    const float StandardLuster = 70;
    const float StandardVigour = 1;
    static readonly Color StandardEmission = Color.FromArgb(15, 15, 15, 255);


    static readonly Color SelectedDiffuse = Color.FromArgb(255, 93, 0, 255);
    const float SelectedLuster = 36.7f;
    const float SelectedVigour = 1;
    static readonly Color SelectedEmission = Color.FromArgb(48, 10, 0, 255);

    /// <summary>
    /// Null until HardcodedGuises is first read; later reads return the same instance.
    /// </summary>
    static Guises _cached;

    [Obsolete("Made obsolete for now.")]
    public static Guises HardcodedGuises
    {
      get
      {
        if(_cached is null)
        {
          // The two facets also differ in stripe: standard uses Flat while selected leaves it
          // Unset.
          GuiseFacet standardFacet = new GuiseFacet(StandardDiffuse, StandardLuster, Stripe.Flat, null, StandardVigour, StandardEmission);
          GuiseFacet selectedFacet = new GuiseFacet(SelectedDiffuse, SelectedLuster, Stripe.Unset, null, SelectedVigour, SelectedEmission);

          Guise standard = Defaults.Standard.WithPlanarNatural(standardFacet);
          Guise selected = Defaults.Selected.WithPlanarNatural(selectedFacet);


          // The Guises constructor resolves unset values of the selected guise against the
          // resolved standard one.
          _cached = new Guises(standard, selected);
        }
        return _cached;
      }
    }
  }  
}
